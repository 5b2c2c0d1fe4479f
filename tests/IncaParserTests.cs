/*
 * Tests IncaParser's in-memory and file-based hide/show pairs against fixed key, IV and plaintext
 * bytes. xUnit builds a new instance for each test and calls Dispose afterwards. So each test gets
 * its own temporary directory from the field initializer, and that directory is deleted
 * recursively when the test ends. The write helper puts named files there so tests never share
 * paths.
 */
using System;
using System.IO;
using Xunit;

namespace com.bratanix.Tests
{
    public class IncaParserTests : IDisposable
    {
        private static readonly byte[] KEY = Convert.FromHexString("2b7e151628aed2a6abf7158809cf4f3c");
        private static readonly byte[] IV = Convert.FromHexString("000102030405060708090a0b0c0d0e0f");
        private static readonly byte[] PLAIN = Convert.FromHexString("6bc1bee22e409f96e93d7e117393172a");

        private readonly IncaParser parser = new IncaParser();
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void MemHide_MatchesNistCbcVector()
        {
            byte[] result = parser.IncaMemHide(PLAIN, KEY, IV);

            // A 16-byte input is expected to come back as 32 bytes, so only the first 16 bytes are
            // compared with the expected block.
            Assert.Equal(32, result.Length);
            Assert.Equal(Convert.FromHexString("7649abac8119b246cee98e9b12e9197d"), result[..16]);
        }

        [Fact]
        public void MemHide_NullKeyOrEmptySrcIsNull()
        {
            Assert.Null(parser.IncaMemHide(PLAIN, null, IV));
            Assert.Null(parser.IncaMemHide(new byte[0], KEY, IV));
        }

        [Fact]
        public void MemShow_GivesBackOriginal_WrongKeyGivesNull()
        {
            byte[] hidden = parser.IncaMemHide(PLAIN, KEY, IV);

            Assert.Equal(PLAIN, parser.IncaMemShow(hidden, KEY, IV));
            // A different key of the same length must give null rather than wrong bytes.
            Assert.Null(parser.IncaMemShow(hidden, new byte[16], IV));
        }

        [Fact]
        public void HideThenShow_GivesBackFile_MissingSrcGivesFalse()
        {
            string src = write("plain", PLAIN);
            string hidden = Path.Combine(dir, "plain.inca");
            string shown = Path.Combine(dir, "plain.out");

            Assert.True(parser.IncaHide(src, hidden, KEY, IV));
            // The hidden file must differ from the plaintext, so IncaHide did not just copy it.
            Assert.NotEqual(PLAIN, File.ReadAllBytes(hidden));
            Assert.True(parser.IncaShow(hidden, shown, KEY, IV));
            Assert.Equal(PLAIN, File.ReadAllBytes(shown));
            // A missing source file makes IncaHide return false instead of throwing.
            Assert.False(parser.IncaHide(Path.Combine(dir, "missing"), hidden, KEY, IV));
        }

        [Fact]
        public void ShowWithIvFile_GivesBackFile_OnlyWith16ByteIvAndKey()
        {
            string hidden = write("plain.inca", parser.IncaMemHide(PLAIN, KEY, IV));
            string shown = Path.Combine(dir, "plain.out");
            string ivfile = write("iv", IV);

            // This IncaShow overload reads the IV from a file path instead of taking an array.
            Assert.True(parser.IncaShow(hidden, shown, KEY, ivfile));
            Assert.Equal(PLAIN, File.ReadAllBytes(shown));
            // IV files of 15 or 17 bytes, and an empty key, each make IncaShow return false.
            Assert.False(parser.IncaShow(hidden, shown, KEY, write("short.iv", IV[..15])));
            Assert.False(parser.IncaShow(hidden, shown, KEY, write("long.iv", new byte[17])));
            Assert.False(parser.IncaShow(hidden, shown, new byte[0], ivfile));
        }
    }
}
