/*
 * Tests the RTC wrappers of both engine families: join, mute and leave state, volume levels passed
 * from the native callbacks to the engine, the device-volume event, and the end of callbacks after
 * Dispose. Callbacks are raised by invoking the bridge objects' private delegate fields through
 * reflection. A last test loads the assemblies into a separate AppDomain without
 * RainLiveBridge.dll and expects both wrapper constructors to throw NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rain.Agora;
using Rain.Live;
using Rain.Live.Agora;
using Rain.Live.Tencent;
using Rain.Tencent;
using Xunit;

namespace RainLive.Tests
{
    public class RainLiveTests
    {
        // Raises a callback of the bridge object as the native SDK would.
        private static void Fire(object bridge, string name, params object[] args)
        {
            // The field name must match a private instance field of the bridge. Otherwise GetField
            // returns null and GetValue throws, while a field with no subscriber is null and
            // nothing is invoked.
            var handlers = (Delegate)bridge.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bridge);
            handlers?.DynamicInvoke(args);
        }

        private static string[] Levels(RainRtcEngine engine)
        {
            // Formats each volume entry as "user:volume", with a null user id shown as "null", so
            // whole lists compare as string arrays.
            return engine.Volumes.Select(v => (v.UserId ?? "null") + ":" + v.Volume).ToArray();
        }

        [Fact]
        public void AgoraLiveJoinsMutesAndLeaves()
        {
            using (var engine = new RainAgoraRtcEngine(new RainAgoraRtcEngineContext("app", IntPtr.Zero, AreaCode.Global)))
            {
                int joined = 0;
                engine.Joined += (s, e) => joined++;

                Assert.True(engine.JoinChannel("lesson-1", null, "token"));
                Assert.True(engine.IsJoined);
                Assert.True(engine.MuteLocalAudio(true));
                Assert.True(engine.LocalAudioMuted);
                Assert.True(engine.MuteLocalAudio(false));
                Assert.False(engine.LocalAudioMuted);
                Assert.True(engine.LeaveChannel());
                Assert.False(engine.IsJoined);
                // A single successful join raises Joined exactly once.
                Assert.Equal(1, joined);
            }
        }

        [Fact]
        public void AgoraVolumesReachEngineScaledWithStringUids()
        {
            var context = new RainAgoraRtcEngineContext("app", IntPtr.Zero, AreaCode.CN);
            using (var engine = new RainAgoraRtcEngine(context))
            {
                // The arguments are the volume array, the count (2) and a total of 255. Volumes
                // are scaled to 0–100: 255 becomes 100, and 128 becomes 50 (128*100/255, about
                // 50.2). Uid 0 shows up as a null user id.
                Fire(context.Instance, "OnAudioVolumeIndication", new[]
                {
                    new AudioVolumeInfo { UId = 0, Volume = 255, Vad = 1 },
                    new AudioVolumeInfo { UId = 42, Volume = 128 },
                }, 2u, 255);
                Assert.Equal(new[] { "null:100", "42:50" }, Levels(engine));

                // Local noise without voice activity counts as silence.
                Fire(context.Instance, "OnAudioVolumeIndication", new[] { new AudioVolumeInfo { UId = 0, Volume = 200, Vad = 0 } }, 1u, 200);
                // The list holds only the newest indication, so the earlier entries are gone. With
                // Vad 0, the local volume of 200 reports as 0.
                Assert.Equal(new[] { "null:0" }, Levels(engine));
            }
        }

        [Fact]
        public void AgoraDeviceVolumeChangesReachTheEvent()
        {
            var context = new RainAgoraRtcEngineContext("app", IntPtr.Zero, AreaCode.Global);
            using (new RainAgoraRtcEngine(context))
            {
                string changed = null;
                context.OnAudioDeviceVolumeChanged += (type, volume, muted) => changed = type + ":" + volume + ":" + muted;
                // Type 1 reaches the handler as AUDIO_RECORDING_DEVICE, and the volume and muted
                // flag pass through unchanged.
                Fire(context.Instance, "OnAudioDeviceVolumeChanged", 1, 128, true);
                Assert.Equal("AUDIO_RECORDING_DEVICE:128:True", changed);
            }
        }

        [Fact]
        public void TencentLiveJoinsMutesAndKeepsAudibleSpeakers()
        {
            var callback = new RainTencentRtcCloudCallback();
            using (var engine = new RainTencentRtcCloud(callback, 1400000001))
            {
                Assert.True(engine.JoinChannel("1001", "teacher", "sig"));
                Assert.True(engine.IsJoined);
                Assert.True(engine.MuteLocalAudio(true));
                Assert.True(engine.LocalAudioMuted);

                Fire(callback.Instance, "OnUserVoiceVolume", new[]
                {
                    new TRTCVolumeInfo { UserId = "", Volume = 0 },
                    new TRTCVolumeInfo { UserId = "A", Volume = 0 },
                    new TRTCVolumeInfo { UserId = "B", Volume = 30 },
                }, 3u, 30u);
                // User A, silent, is dropped. The empty local id stays even at 0, and B's 30 is
                // kept without scaling.
                Assert.Equal(new[] { ":0", "B:30" }, Levels(engine));

                Assert.True(engine.LeaveChannel());
                Assert.False(engine.IsJoined);
            }
        }

        [Fact]
        public void TencentDisposeStopsCallbacks()
        {
            var callback = new RainTencentRtcCloudCallback();
            var bridge = callback.Instance;
            // The engine is not in a using block because the test disposes it between the two
            // raised errors.
            var engine = new RainTencentRtcCloud(callback, 1400000001);
            int errors = 0;
            callback.OnError += (code, msg, arg) => errors++;

            Fire(bridge, "OnError", -1302, "mic", IntPtr.Zero);
            engine.Dispose();
            // Raised after Dispose, this error no longer reaches the handler, so the count stays
            // at 1.
            Fire(bridge, "OnError", -1302, "mic", IntPtr.Zero);
            Assert.Equal(1, errors);
        }

        [Fact]
        public void WithoutBridgeTheWrappersAreNotSupported()
        {
            // The program folder without the bridge: everything but RainLiveBridge.dll.
            var dir = Path.Combine(Path.GetTempPath(), "RainLiveNoBridge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                if (Path.GetFileName(file) != "RainLiveBridge.dll") File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            // With the copy folder as ApplicationBase, the new domain resolves its assemblies
            // there, where RainLiveBridge.dll is absent.
            var domain = AppDomain.CreateDomain("NoBridge", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                // ConstructWrappers runs inside the other domain, and its result comes back
                // through SetData and GetData.
                domain.DoCallBack(ConstructWrappers);
                Assert.Equal("NotSupportedException NotSupportedException", domain.GetData("result"));
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, so the assemblies it loaded
                // from there are no longer in use.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Each constructor has its own try block, so both outcomes are recorded. "built" means no
        /// exception was thrown.
        /// </summary>
        private static void ConstructWrappers()
        {
            string agora, tencent;
            try { new RainAgoraRtcEngineContext("app", IntPtr.Zero, AreaCode.Global); agora = "built"; }
            catch (Exception e) { agora = e.GetType().Name; }
            try { new RainTencentRtcCloudCallback(); tencent = "built"; }
            catch (Exception e) { tencent = e.GetType().Name; }
            AppDomain.CurrentDomain.SetData("result", agora + " " + tencent);
        }
    }
}
