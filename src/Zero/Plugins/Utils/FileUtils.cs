/*
 * Thin file helpers over System.IO. The write and delete helpers log failures through ZLogger
 * instead of throwing, while the read helper throws as File does.
 */
using System.IO;
using UnityEngine;

namespace Zero.Plugins.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// 可写的资源根目录
        /// </summary>
        public static string resRoot { get; set; } = Application.persistentDataPath + "/res";

        public static bool IsFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static string ReadTxtFromFile(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public static bool CreateTxtFile(string filePath, string content)
        {
            // Encoding.UTF8.GetBytes adds no byte order mark.
            return CreateBinFile(filePath, System.Text.Encoding.UTF8.GetBytes(content));
        }

        public static bool CreateBinFile(string filePath, byte[] content)
        {
            try
            {
                // Parent folders are created first, and File.WriteAllBytes then replaces any
                // existing file.
                MakeSureDirExists(GetFileDir(filePath));
                File.WriteAllBytes(filePath, content);
                return true;
            }
            catch (System.Exception e)
            {
                ZLogger.Error("[FileUtils] CreateBinFile error({0})({1})", e.Message, filePath);
                // Any exception, such as a denied access, ends up here and makes the method return
                // false.
                return false;
            }
        }

        public static void MakeSureDirExists(string dirPath)
        {
            // GetDirectoryName gives an empty string for a bare file name, and that case is
            // skipped. CreateDirectory does nothing when the folder already exists.
            if (!string.IsNullOrEmpty(dirPath)) Directory.CreateDirectory(dirPath);
        }

        public static string GetFileDir(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public static void DeleteFile(string filePath)
        {
            try
            {
                // A file that does not exist is not treated as an error.
                if (File.Exists(filePath)) File.Delete(filePath);
            }
            catch (System.Exception e)
            {
                ZLogger.Error("[FileUtils] DeleteFile error({0})({1})", e.Message, filePath);
            }
        }
    }
}
