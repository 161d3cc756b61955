/*
 * Checks TokenStore against the raw key file under the application-data folder. Saving encrypts
 * the key, Load and the prefix read it back, and Delete removes it. Unreadable content loads as
 * null, and the key format is validated.
 */
using System;
using System.IO;
using System.Text;
using mirazo.Security;
using Xunit;

namespace mirazo.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// This must match the path TokenStore writes to, so the test can read and overwrite the
        /// raw bytes.
        /// </summary>
        private static readonly string KeyFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welronex", "CallerID", "apikey.dat");

        [Fact]
        public void Key_is_saved_encrypted_read_back_and_deleted()
        {
            TokenStore.Delete();
            // Deleting twice shows that Delete does not fail when no key exists.
            TokenStore.Delete();
            Assert.Null(TokenStore.GetStoredPrefix());

            TokenStore.Save(TestSupport.SampleKey);
            // Part of the key must not appear as plain text in the saved bytes.
            Assert.DoesNotContain("B2r6Kpak", Encoding.UTF8.GetString(File.ReadAllBytes(KeyFile)));
            Assert.True(TokenStore.Exists());
            Assert.Equal(TestSupport.SampleKey, TokenStore.Load());
            // The prefix is the first eight characters: ixk_ plus four.
            Assert.Equal("ixk_B2r6", TokenStore.GetStoredPrefix());

            TokenStore.Delete();
            Assert.False(TokenStore.Exists());
            Assert.Null(TokenStore.Load());
        }

        [Fact]
        public void Key_that_cannot_be_read_back_loads_as_none()
        {
            TokenStore.Save(TestSupport.SampleKey);
            // Three arbitrary bytes cannot be decrypted, and Load gives null instead of throwing.
            File.WriteAllBytes(KeyFile, new byte[] { 1, 2, 3 });
            Assert.Null(TokenStore.Load());
            TokenStore.Delete();
        }

        /// <summary>
        /// The failing cases are one character short, one too many, an uppercase prefix, a hyphen,
        /// a non-ASCII letter and null.
        /// </summary>
        [Theory]
        [InlineData(TestSupport.SampleKey, true)]
        [InlineData("ixk_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NO", false)]
        [InlineData("ixk_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NOjx", false)]
        [InlineData("IXK_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NOj", false)]
        [InlineData("ixk_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NO-", false)]
        [InlineData("ixk_B2r6Kpak8AVY2IqgsgnQnw2EZbG5Fy5mZbbe5NOMlfDk3NOş", false)]
        [InlineData(null, false)]
        public void Format_is_ixk_and_48_letters_or_digits(string key, bool valid)
        {
            Assert.Equal(valid, TokenStore.IsValidFormat(key));
        }
    }
}
