/*
 * Computes MD5 digests as lowercase hex strings, either of a file's raw bytes or of a string's
 * UTF-8 bytes; each 16-byte digest becomes 32 characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NationalInstruments.VeriStand.Internal
{
    public class MD5Utilities
    {
        public static string getMD5ForFile(string filepath)
        {
            FileInfo file = new FileInfo(filepath);
            // A missing file gives an empty string instead of an exception, so callers can't tell
            // it apart from a hash by throwing alone.
            if (!file.Exists)
                return String.Empty;

            StringBuilder buffer = new StringBuilder();
            using (var stream = file.OpenRead())
            using (MD5 md5Hasher = MD5.Create())
            {
                byte[] data = md5Hasher.ComputeHash(stream);
                stream.Close();
                stream.Dispose();

                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" writes two lowercase digits per byte, so a byte of 10 becomes "0a" and
                    // leading zeros are kept.
                    buffer.Append(data[i].ToString("x2"));
                }
            }

            return buffer.ToString();
        }

        public static string getMD5ForString(string buffer)
        {
            // The UTF-8 encoding fixes the bytes hashed, so equal strings always give equal
            // digests.
            byte[] data = UTF8Encoding.UTF8.GetBytes(buffer);
            StringBuilder sb = new StringBuilder();

            using (MD5 md5Hasher = MD5.Create())
            {
                byte[] dataMd5 = md5Hasher.ComputeHash(data);
                md5Hasher.Clear();

                for (int i = 0; i < dataMd5.Length; i++)
                {
                    sb.Append(dataMd5[i].ToString("x2"));
                }
            }

            return sb.ToString();
        }
    }
}
