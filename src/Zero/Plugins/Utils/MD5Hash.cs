/*
 * MD5 helpers for version-list checks. Get returns lowercase hex, and Verify hashes the stream
 * from its current position and compares the result ignoring case.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Zero.Plugins.Utils
{
    public static class MD5Hash
    {
        /// <summary>
        /// 小写十六进制，与版本列表中的写法一致
        /// </summary>
        public static string Get(byte[] content)
        {
            return Convert.ToHexStringLower(MD5.HashData(content));
        }

        public static bool Verify(Stream content, string md5)
        {
            return string.Equals(Convert.ToHexStringLower(MD5.HashData(content)), md5, StringComparison.OrdinalIgnoreCase);
        }
    }
}
