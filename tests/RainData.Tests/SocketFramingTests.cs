using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RainData.Tests
{
    /// <summary>
    /// Rain.Data.Utils.ReceiveData, the JSON framing that AppServer and PotServer read their
    /// loopback sockets with: one call gives one object, or empty while an object is incomplete.
    /// </summary>
    public class SocketFramingTests
    {
        /// <summary>ReceiveData on its own thread; a call still blocked after 3 s fails the test.</summary>
        private static string Receive(Socket socket, bool ignoreInvalid = false)
        {
            Task<string> call = Task.Run(() => Rain.Data.Utils.ReceiveData(socket, ignoreInvalid));
            if (!call.Wait(3000))
            {
                socket.Close(); // ends the blocked read
                throw new TimeoutException("ReceiveData still blocked after 3 s");
            }
            return call.Result;
        }

        [Fact]
        public void BackToBackSplitAndNestedObjectsComeOneByOne()
        {
            using (var pair = new SocketPair())
            {
                pair.Send("{\"a\":1}{\"b\":{\"c\":[1,{\"d\":null}]}}\r\n{\"e\":\"课堂\"}");
                Assert.Equal("{\"a\":1}", Receive(pair.Server));
                Assert.Equal("{\"b\":{\"c\":[1,{\"d\":null}]}}", Receive(pair.Server));
                Assert.Equal("{\"e\":\"课堂\"}", Receive(pair.Server));

                pair.Send("{\"f\":");
                Assert.True(string.IsNullOrEmpty(Receive(pair.Server))); // the caller loops on empty
                pair.Send("2}");
                Assert.Equal("{\"f\":2}", Receive(pair.Server));

                pair.Send("garbage\r\n{\"g\":3}");
                Assert.Equal("{\"g\":3}", Receive(pair.Server, ignoreInvalid: true));
            }
        }

        /// <summary>
        /// An object written over several CRLF lines: the next object starts right after its '}'.
        /// </summary>
        [Fact]
        public void IndentedObjectIsFramedWhole()
        {
            using (var pair = new SocketPair())
            {
                pair.Send("{\r\n  \"a\": 1\r\n}{\"b\":2}");
                Assert.Equal("{\"a\":1}", Receive(pair.Server));
                Assert.Equal("{\"b\":2}", Receive(pair.Server));
            }
        }

        /// <summary>A character whose UTF-8 bytes arrive in two reads comes out whole.</summary>
        [Fact]
        public void CharacterSplitBetweenReadsIsKept()
        {
            using (var pair = new SocketPair())
            {
                byte[] b = Encoding.UTF8.GetBytes("{\"e\":\"课堂\"}");
                pair.Client.GetStream().Write(b, 0, 7); // ends after the first byte of 课
                Thread.Sleep(100);
                Assert.True(string.IsNullOrEmpty(Receive(pair.Server)));
                pair.Client.GetStream().Write(b, 7, b.Length - 7);
                Thread.Sleep(100);
                Assert.Equal("{\"e\":\"课堂\"}", Receive(pair.Server));
            }
        }

        /// <summary>
        /// The peer closing ends the wait with an empty result and a socket no longer connected,
        /// which is how AppServer and PotServer tell a closed connection.
        /// </summary>
        [Fact]
        public void PeerCloseEndsTheWait()
        {
            using (var pair = new SocketPair())
            {
                pair.Client.Close();
                Assert.True(string.IsNullOrEmpty(Receive(pair.Server)));
                Assert.False(pair.Server.Connected);
            }
        }
    }
}
