using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace LanleRo
{
    public static class Util
    {
        /// <summary>
        /// Image index of each extension is its place here: .flv, which needs no conversion, is 18.
        /// </summary>
        private static readonly string[] MediaExtns = { ".avi", ".mp4", ".wmv", ".mov", ".mpg", ".mpeg", ".3gp", ".mkv", ".m4v", ".asf", ".vob", ".rm", ".rmvb", ".divx", ".ogv", ".webm", ".dv", ".m2ts", ".flv" };

        public static string ApplicationStartupPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        public static string GetNameFromPath(string path)
        {
            return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }

        public static string ConvertFileLenToKBmb(long len)
        {
            if (len >= 1024 * 1024)
                return (len / (1024.0 * 1024.0)).ToString("0.##") + " MB";
            return (len / 1024.0).ToString("0.##") + " KB";
        }

        /// <summary>
        /// -1, no image, for an extension that is not a known video type.
        /// </summary>
        public static int GetMediaExtnImgIndx(string path)
        {
            return Array.IndexOf(MediaExtns, Path.GetExtension(GetNameFromPath(path)).ToLower());
        }

        public static string createTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LanleRo");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void FindAndKillFFMpeg()
        {
            foreach (Process p in Process.GetProcessesByName("ffmpeg"))
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                }
            }
        }

        public static string UploadURL()
        {
            return ConfigurationManager.AppSettings["UploadURL"];
        }
    }
}
