/*
 * Runs the program end to end through its entry point and checks both exit codes and the objects
 * stored in the bucket. Run invokes the entry point with the arguments and returns its int result.
 * Stored reads an object back from the scriptuploads.example bucket as text. Test files are
 * written to the working directory.
 */
using Amazon.S3;
using System.IO;
using Xunit;

namespace AmazonS3FilePusher.Tests
{
    // Needs the S3 stand-in: node stubs/s3rver.js dotnet test tests
    public class PusherTests
    {
        /// <summary>
        /// Thirty-two hex digits in mixed case, used as the caller-supplied hash.
        /// </summary>
        const string Hash = "0123456789abcdefABCDEF0123456789";

        static int Run(params string[] args) =>
            (int)typeof(AmazonS3FilePusher).Assembly.EntryPoint.Invoke(null, new object[] { args });

        static string Stored(string key)
        {
            var client = new AmazonS3Client("YOUR_ACCESS_KEY_ID", "YOUR_SECRET_ACCESS_KEY", new AmazonS3Config { ForcePathStyle = true });
            var response = client.GetObjectAsync("scriptuploads.example", key).GetAwaiter().GetResult();
            return new StreamReader(response.ResponseStream).ReadToEnd();
        }

        [Fact]
        public void StoresUnderComputedHash()
        {
            File.WriteAllText("a.ps1", "hello\n");
            Assert.Equal(0, Run("a.ps1"));
            // With no hash argument, the expected key is 0x, a value derived from the file's
            // contents, a slash and the file name.
            Assert.Equal("hello\n", Stored("0xb1946ac92492d2347c6235b4d2611184/a.ps1"));
        }

        [Fact]
        public void StoresUnderGivenHash()
        {
            File.WriteAllText("b.ps1", "b");
            Assert.Equal(0, Run("b.ps1", Hash));
            Assert.Equal("b", Stored("0x" + Hash + "/b.ps1"));
            // A hash that already has the 0x prefix is also accepted, and its letter case is kept
            // in the key.
            Assert.Equal(0, Run("b.ps1", "0x" + Hash.ToLower()));
            Assert.Equal("b", Stored("0x" + Hash.ToLower() + "/b.ps1"));
        }

        [Fact]
        public void BadArgumentsExitWithThree()
        {
            // Exit code 3 is expected for a 33-digit hash, a non-hex digit, no arguments, and an
            // extra third argument.
            Assert.Equal(3, Run("b.ps1", Hash + "0"));
            Assert.Equal(3, Run("b.ps1", "0x" + Hash.Replace('a', 'g')));
            Assert.Equal(3, Run());
            Assert.Equal(3, Run("b.ps1", Hash, "c"));
        }

        [Fact]
        public void StripsLongPathPrefixes()
        {
            File.WriteAllText("c.ps1", "c");
            Assert.Equal(0, Run(@"\\?\c.ps1", Hash));
            Assert.Equal("c", Stored("0x" + Hash + "/c.ps1"));
            File.WriteAllText(@"\\srv\share\d.ps1", "d");
            // The \\?\UNC\ prefix is expected to reduce to the \\srv\share path that was written
            // above.
            Assert.Equal(0, Run(@"\\?\UNC\srv\share\d.ps1", Hash));
            Assert.Equal("d", Stored("0x" + Hash + "/d.ps1"));
        }

        [Fact]
        public void FailuresExitWithReason()
        {
            Assert.Equal(1, Run("missing.ps1", Hash));
            File.WriteAllText("e.ps1", "e");
            var pusher = new AmazonS3FilePusher { Key = "YOUR_ACCESS_KEY_ID", Secret = "YOUR_SECRET_ACCESS_KEY" };
            // Calls TransferFile directly, so a bucket that does not exist should map to S3Failed
            // without going through the entry point.
            Assert.Equal(TransferResult.S3Failed, pusher.TransferFile("e.ps1", "no-such-bucket", "e.ps1"));
        }
    }
}
