using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace LanleRo
{
    public delegate void EncodeProgressEventHandler(object sender, EncodeProgressEventArgs e);
    public delegate void EncodeFinishedEventHandler(object sender, EncodeFinishedEventArgs e);

    public class EncodeProgressEventArgs : EventArgs
    {
        public int Percentage;
        public int nQueueIndx;
    }

    public class EncodeFinishedEventArgs : EventArgs
    {
        public int nQueueIndx;
        public EncodedVideoInfo EncodedVideoInfo;
    }

    public class EncodedVideoInfo
    {
        public string SourceVideoPath;
        public string EncodedVideoPath;
        /// <summary>
        /// The input's duration as FFmpeg reports it, hh:mm:ss.ff.
        /// </summary>
        public string sDuration = string.Empty;
    }

    public class VideoFile
    {
        public string Path;

        public VideoFile(string path)
        {
            Path = path;
        }
    }

    public static class QuickVideoEncodingCommands
    {
        public const string FLVHighQualityKeepOriginalSize = "-f flv -c:v flv -q:v 2 -c:a libmp3lame -b:a 128k -ar 44100";
    }

    /// <summary>
    /// Runs FFmpeg, one encode at a time; its events are raised on the thread that reads FFmpeg's output.
    /// </summary>
    public class Encoder
    {
        public string FFmpegPath;
        public bool isbusy;
        public int nQueueIndex;
        public event EncodeProgressEventHandler OnEncodeProgress;
        public event EncodeFinishedEventHandler OnEncodeFinished;
        private Process proc;

        public void EncodeVideoAsync(VideoFile input, string command, string outputPath, int threads)
        {
            isbusy = true;
            string output = Native(outputPath);
            Process p = Run("-i \"" + Native(input.Path) + "\" " + command + " -threads " + threads + " \"" + output + "\"");
            proc = p;
            int indx = nQueueIndex;
            Thread reader = new Thread(() => ReadOutput(p, input.Path, output, indx));
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Kills the running FFmpeg, if any; its encode then raises no finish event.
        /// </summary>
        public void CancelProc()
        {
            Process p = proc;
            proc = null;
            isbusy = false;
            if (p != null)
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

        /// <summary>
        /// Writes the video's first frame as a JPEG, and waits for it.
        /// </summary>
        public void MakeThumbnail(string videoPath, string jpgPath)
        {
            Process p = Run("-i \"" + Native(videoPath) + "\" -vframes 1 \"" + Native(jpgPath) + "\"");
            p.StandardError.ReadToEnd();
            p.WaitForExit();
        }

        private Process Run(string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Native(FFmpegPath), "-nostdin -y " + arguments);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardError = true;
            return Process.Start(psi);
        }

        private void ReadOutput(Process p, string sourcePath, string outputPath, int indx)
        {
            EncodedVideoInfo info = new EncodedVideoInfo();
            info.SourceVideoPath = sourcePath;
            info.EncodedVideoPath = outputPath;
            double total = 0;
            string line;
            while ((line = p.StandardError.ReadLine()) != null)
            {
                Match m = Regex.Match(line, @"Duration: (\d+:\d+:\d+(\.\d+)?)");
                if (m.Success && total == 0)
                {
                    info.sDuration = m.Groups[1].Value;
                    total = Seconds(info.sDuration);
                }
                m = Regex.Match(line, @"time=(\d+:\d+:\d+(\.\d+)?)");
                if (m.Success && total > 0 && OnEncodeProgress != null)
                {
                    EncodeProgressEventArgs e = new EncodeProgressEventArgs();
                    e.Percentage = Math.Min(100, (int)(Seconds(m.Groups[1].Value) * 100 / total));
                    e.nQueueIndx = indx;
                    OnEncodeProgress(this, e);
                }
            }
            p.WaitForExit();
            if (proc != p)
                return;
            proc = null;
            isbusy = false;
            if (OnEncodeFinished != null)
            {
                EncodeFinishedEventArgs e = new EncodeFinishedEventArgs();
                e.nQueueIndx = indx;
                e.EncodedVideoInfo = info;
                OnEncodeFinished(this, e);
            }
        }

        private static double Seconds(string time)
        {
            return TimeSpan.Parse(time, CultureInfo.InvariantCulture).TotalSeconds;
        }

        /// <summary>
        /// FFmpeg's command line gets the platform's separator.
        /// </summary>
        private static string Native(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
