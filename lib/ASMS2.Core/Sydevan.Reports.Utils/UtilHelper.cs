/*
 * Encrypts and decrypts print request data with AES-CBC, and writes lists of row numbers as runs
 * for messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sydevan.Reports.Utils
{
    public static class UtilHelper
    {
        /// <summary>
        /// SHA-256 of a fixed string gives 32 bytes, so Encrypt and Decrypt share one 256-bit key.
        /// </summary>
        private static readonly byte[] mKey = SHA256.HashData(Encoding.UTF8.GetBytes("Sydevan.Reports.PrintRequest"));

        /// <summary>AES with the application's key: base64 of a random IV followed by the cipher text.</summary>
        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = mKey;
                // Aes.Create supplies a random IV, which is prepended in clear so that Decrypt can
                // recover it.
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = mKey;
                // The first block, 16 bytes for AES, is the IV; the rest is the cipher text.
                int ivLength = aes.BlockSize / 8;
                byte[] plain = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>Row numbers as runs, e.g. "1-3, 7"; "none" for no rows.</summary>
        public static string ToFriendlyString(IEnumerable<int> rows)
        {
            List<int> sorted = (rows ?? Enumerable.Empty<int>()).Distinct().OrderBy(x => x).ToList();
            if (sorted.Count == 0)
            {
                return "none";
            }
            var runs = new List<string>();
            int start = 0;
            for (int i = 1; i <= sorted.Count; i++)
            {
                // A run closes where a number is not one more than the one before: 7, 1, 3, 2, 2
                // sorts to 1, 2, 3, 7, giving "1-3" at 7 and "7" at the end.
                if (i == sorted.Count || sorted[i] != sorted[i - 1] + 1)
                {
                    runs.Add(i - 1 == start ? sorted[start].ToString() : sorted[start] + "-" + sorted[i - 1]);
                    start = i;
                }
            }
            return string.Join(", ", runs);
        }
    }
}
