/*
 * Exercises the crypto helpers twice, once through SignUtils and once through the older
 * Rain.Utils, by choosing the method per run with a flag, so both must agree on behaviour. The
 * flow mirrors a download check: hash a file to MD5 hex, sign or verify that text with RSA keys
 * given as XML, and let Check decide whether a downloaded file is kept, emptied or left alone.
 * Failures are expected to come back as empty strings, null or false rather than exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Rain;
using Xunit;

namespace RainData.Tests
{
    /// <summary>AES, RSA and the signed-file check, in SignUtils and in the older Rain.Utils.</summary>
    public class CryptoTests
    {
        /// <summary>
        /// The non-ASCII rows check that the text survives the UTF-8 round trip; the 32-character
        /// row checks the length rule at a block boundary.
        /// </summary>
        [Theory]
        [InlineData(false, "课堂 quiz")]
        [InlineData(true, "课堂 quiz")]
        [InlineData(false, "0123456789abcdef0123456789abcdef")] // a whole block gets a whole block of padding
        public void AesRoundTrip(bool olderUtils, string text)
        {
            // The casts give both arms of the conditional a single delegate type, since a bare
            // method group has none.
            Func<string, string> encrypt = olderUtils ? (Func<string, string>)Utils.Encrypt : SignUtils.Encrypt;
            Func<string, string> decrypt = olderUtils ? (Func<string, string>)Utils.Decrypt : SignUtils.Decrypt;

            string cipher = encrypt(text);
            // Every cipher, decoded from Base64, must be a whole multiple of 32 bytes.
            Assert.Equal(0, Convert.FromBase64String(cipher).Length % 32);
            Assert.Equal(text, decrypt(cipher));
            // Input that is not Base64 must yield an empty string, not an exception.
            Assert.Equal("", decrypt("not base64")); // failures are swallowed
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RsaSignsAndVerifiesAndEncrypts(bool olderUtils)
        {
            // Two fresh keys: key does the signing and encryption, other is a wrong key whose
            // decryption must fail.
            using (var key = new RSACryptoServiceProvider(1024))
            using (var other = new RSACryptoServiceProvider(1024))
            {
                // What Check verifies: the signature of the file's MD5 hex.
                byte[] data = Encoding.UTF8.GetBytes(olderUtils ? Utils.ComputeHash(Encoding.ASCII.GetBytes("abc")) : SignUtils.ComputeHash(Encoding.ASCII.GetBytes("abc")));
                // The standard MD5 of "abc" in upper-case hex; the UTF-8 bytes of this text, not
                // the raw digest, are what gets signed.
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Encoding.UTF8.GetString(data));
                string pub = key.ToXmlString(false), priv = key.ToXmlString(true);
                RSAParameters pubParams = key.ExportParameters(false), privParams = key.ExportParameters(true);

                // Sign takes the private key as XML and returns Base64, while Verify takes the
                // public XML and the raw signature bytes; the one-byte payload stands for altered
                // data and must not verify.
                string sig = olderUtils ? Utils.Sign(priv, data) : SignUtils.Sign(priv, data);
                bool valid = olderUtils ? Utils.Verify(pub, data, Convert.FromBase64String(sig)) : SignUtils.Verify(pub, data, Convert.FromBase64String(sig));
                bool forged = olderUtils ? Utils.Verify(pub, new byte[] { 1 }, Convert.FromBase64String(sig)) : SignUtils.Verify(pub, new byte[] { 1 }, Convert.FromBase64String(sig));
                Assert.True(valid);
                Assert.False(forged);
                // SignUtils' overload that takes the key object must produce the same signature as
                // the XML one.
                if (!olderUtils) Assert.Equal(sig, SignUtils.Sign(key, data));

                byte[] secret = olderUtils ? Utils.RSAEncrypt(data, pubParams, true) : SignUtils.RSAEncrypt(data, pubParams, true);
                Assert.Equal(data, olderUtils ? Utils.RSADecrypt(secret, privParams, true) : SignUtils.RSADecrypt(secret, privParams, true));
                // Decrypting with the wrong private key must give null rather than throw.
                Assert.Null(olderUtils ? Utils.RSADecrypt(secret, other.ExportParameters(true), true) : SignUtils.RSADecrypt(secret, other.ExportParameters(true), true));
            }
        }

        /// <summary>
        /// A custom delegate is needed because the generic Func types cannot carry ref parameters;
        /// both Check methods fit it.
        /// </summary>
        private delegate bool CheckFn(string path, string md5, ref FileStream fs, ref bool checkHasError, bool needDelete);

        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void CheckRejectsAnUnsignedFile(bool olderUtils, bool needDelete)
        {
            // The file holds ten bytes and carries no signature, so the certificate check cannot
            // pass whatever MD5 text is given.
            CheckFn check = olderUtils ? (CheckFn)Utils.Check : SignUtils.Check;
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not signed");
            FileStream fs = null;
            bool hasError = false;
            try
            {
                Assert.False(check(file, "c2ln", ref fs, ref hasError, needDelete));
                Assert.True(hasError);
                // With needDelete the file is emptied and left open for the re-download.
                Assert.Equal(needDelete, fs != null && fs.CanWrite);
                fs?.Dispose();
                // Without needDelete the ten bytes stay on disk; with it the file has been
                // truncated to zero.
                Assert.Equal(needDelete ? 0 : 10, new FileInfo(file).Length);
            }
            finally { File.Delete(file); }
        }

        /// <summary>
        /// A file signed with a self-made certificate fails the trust check even though its MD5
        /// signature, made with that certificate's key, matches; it is emptied for the re-download.
        /// </summary>
        [Fact]
        public void CheckRejectsAFileSignedWithAnUntrustedCertificate()
        {
            // A fixed Base64 signature for the embedded file, checked against that file's own
            // certificate key below.
            const string signature = "ZY50IKpbCghhDk7T0nq7poRImXGSvipMEOBS5/TxKbvF0Yjf2r1YuT+7OImVwsZZQxdNyxl3TPDioARnwVikgk7NeCN6E560b68N33PclBicnOSanbZQ3mDxhifBJVcTzHpCTf7cgG00rXkxciyqRWpLmbUNn+1W7lHctqOJYJc=";
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            // The signed executable is an embedded resource copied to a unique .exe path, because
            // CreateFromSignedFile reads from a path.
            using (Stream res = typeof(CryptoTests).Assembly.GetManifestResourceStream("signed.exe"))
            using (FileStream copy = File.Create(file))
                res.CopyTo(copy);
            FileStream fs = null;
            bool hasError = false;
            try
            {
                // Takes the public key of the certificate embedded in the signed file, as XML, so
                // Verify can use it.
                string key = new X509Certificate2(X509Certificate.CreateFromSignedFile(file).GetRawCertData()).PublicKey.Key.ToXmlString(false);
                // Proves the signature itself is good, so the false from Check must come from the
                // certificate and not from the hash.
                Assert.True(SignUtils.Verify(key, Encoding.UTF8.GetBytes(SignUtils.ComputeHash(File.ReadAllBytes(file))), Convert.FromBase64String(signature)));
                Assert.False(SignUtils.Check(file, signature, ref fs, ref hasError));
                // Unlike the unsigned file, this rejection does not set hasError.
                Assert.False(hasError);
                Assert.Equal(0, new FileInfo(file).Length);
            }
            finally
            {
                // Check may leave the stream open on the emptied file; it is closed before the
                // delete.
                fs?.Dispose();
                File.Delete(file);
            }
        }
    }
}
