/*
 * Checks PhoneNormalizer's digit rule and masking, and that Logger writes to the daily file and
 * deletes old files.
 */
using System;
using System.IO;
using mirazo.Core;
using Xunit;

namespace mirazo.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Outer spaces are trimmed. Inner spaces, a plus sign, 9 or 14 digits and null all give
        /// null: only 10 to 13 plain digits pass.
        /// </summary>
        [Theory]
        [InlineData("0532123456", "0532123456")]
        [InlineData(" 9053212345678 ", "9053212345678")]
        [InlineData("053212345", null)]
        [InlineData("90532123456789", null)]
        [InlineData("0532 123 45 6", null)]
        [InlineData("+905321234567", null)]
        [InlineData(null, null)]
        public void Normalize_keeps_only_10_to_13_digits(string input, string expected)
        {
            Assert.Equal(expected, PhoneNormalizer.Normalize(input));
        }

        /// <summary>
        /// An 11-digit number keeps its first four and last two digits with five stars between
        /// them; a 6-digit input becomes all stars, and null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("05321234567", "0532*****67")]
        [InlineData("123456", "******")]
        [InlineData(null, "")]
        public void Mask_hides_the_middle(string input, string expected)
        {
            Assert.Equal(expected, PhoneNormalizer.Mask(input));
        }

        [Fact]
        public void Log_goes_to_the_daily_file_and_old_files_are_deleted()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Welronex", "CallerID", "Logs");
            // The newline in the exception message is expected as " | " in the log line, so one
            // entry stays on one line.
            Logger.Error("Deneme hatası", new InvalidOperationException("iç\nayrıntı"));
            string today = Path.Combine(directory, "callerid-" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(File.ReadAllLines(today), l => l.Contains("[ERROR] Deneme hatası: System.InvalidOperationException: iç | ayrıntı"));

            string old = Path.Combine(directory, "callerid-20200101.log");
            File.WriteAllText(old, "eski");
            // A last-write time 31 days back makes the file old enough for CleanupOldLogs, while
            // today's file must survive.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-31));
            Logger.CleanupOldLogs();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(today));
        }
    }
}
