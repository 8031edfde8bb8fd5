/*
 * Test helpers that start programs from the build folder and receive multipart posts over HTTP. A
 * test starts the listener with Listen before it launches the program, takes each expected request
 * with Post, and reads form values from the body with Field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the programs and FFmpeg from the build folder, and takes the posts of a listener.
    /// </summary>
    static class Run
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static Process Mono(string exe, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + arguments);
            psi.UseShellExecute = false;
            // MONO_IOMAP=all makes Mono match file paths without regard to case and accept
            // backslash separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        public static string FFmpeg(string arguments)
        {
            // -nostdin stops FFmpeg from reading console input, and -y lets it overwrite an
            // existing output file.
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(Bin, "ffmpeg.exe"), "-nostdin -y " + arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            Process p = Process.Start(psi);
            // Reads all of standard error before waiting for exit; if the pipe filled while
            // nothing read it, FFmpeg would block and never exit.
            string output = p.StandardError.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>
        /// A one-second test video of its own in a fresh folder.
        /// </summary>
        public static string Video(string name)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own empty
            // folder and tests never share a file.
            string path = Path.Combine(Path.GetTempPath(), "lanlero-tests", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // testsrc makes 10 frames at 96x64 (one second at 10 fps), and the file extension of
            // name picks the container.
            FFmpeg("-f lavfi -i testsrc=duration=1:size=96x64:rate=10 \"" + path + "\"");
            return path;
        }

        public static HttpListener Listen(string prefix)
        {
            HttpListener server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            return server;
        }

        /// <summary>
        /// The next post's body, answered with 200.
        /// </summary>
        public static string Post(HttpListener server)
        {
            IAsyncResult next = server.BeginGetContext(null, null);
            // Waits at most 60000 ms, which is 60 seconds, and fails the test if no request
            // arrives in that time.
            Assert.True(next.AsyncWaitHandle.WaitOne(60000), "no post arrived");
            HttpListenerContext context = server.EndGetContext(next);
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            // Closing without setting a status sends the default 200 with an empty body.
            context.Response.Close();
            return body;
        }

        public static string Field(string body, string name)
        {
            // Matches the first multipart part with this name and takes its value up to the first
            // CRLF; a missing field gives an empty string.
            return Regex.Match(body, "name=\"" + name + "\"\r\n\r\n(.*?)\r\n").Groups[1].Value;
        }
    }
}
