/*
 * Accepts phone numbers only as bare digit strings and masks them for display.
 */
using System;

namespace mirazo.Core
{
    internal static class PhoneNormalizer
    {
        /// <summary>Yalnızca rakamlardan oluşan 10-13 haneli numarayı döndürür; değilse null.</summary>
        public static string Normalize(string phone)
        {
            if (phone == null)
            {
                return null;
            }
            string trimmed = phone.Trim();
            // Only outer whitespace is removed. A number with inner spaces, dashes or a leading
            // plus fails the digit check below and yields null.
            if (trimmed.Length < 10 || trimmed.Length > 13)
            {
                return null;
            }
            foreach (char c in trimmed)
            {
                if (c < '0' || c > '9')
                {
                    return null;
                }
            }
            return trimmed;
        }

        /// <summary>Log ve geçmiş listesi için ortasını gizler: 0532*****67.</summary>
        public static string Mask(string phone)
        {
            if (String.IsNullOrEmpty(phone))
            {
                return String.Empty;
            }
            if (phone.Length <= 6)
            {
                return new string('*', phone.Length);
            }
            // Keeps the first four and the last two characters, so the 10-digit 0532123467 becomes
            // 0532****67. Any length of 7 or more leaves at least one star.
            return phone.Substring(0, 4) + new string('*', phone.Length - 6) + phone.Substring(phone.Length - 2);
        }
    }
}
