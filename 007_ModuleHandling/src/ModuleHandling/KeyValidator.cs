/*
 * Turns one or more strings into a single lowercase hex SHA-256 digest, which license files are
 * compared against.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace ModuleHandling
{
    public class KeyValidator
    {
        /// <summary>
        /// Hashes each argument, joins the 64-character hex digests in order, then hashes the
        /// joined text. So ("1","2") and ("2","1") give different results, and with no arguments
        /// the result is the hash of the empty string.
        /// </summary>
        public static string EnCryptString(params string[] strings)
        {
            string compStr = string.Empty;
            foreach (var s in strings)
            {
                compStr += ComputeSha256Hash(s);
            }
            return ComputeSha256Hash(compStr);
        }

        static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" writes two lowercase hex digits per byte, turning the 32-byte hash into
                    // 64 characters.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
