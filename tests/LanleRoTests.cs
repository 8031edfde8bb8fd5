using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LanleRo;
using Xunit;

namespace Tests
{
    public class LanleRoTests
    {
        [Fact]
        public void SecondLaunchHandsItsFilesToTheRunningInstance()
        {
            string first = Run.Video("first.avi"), second = Run.Video("second one.mp4"), third = Run.Video("third.flv");
            // LanleRo.exe.config's upload URL.
            using (HttpListener server = Run.Listen("http://127.0.0.1:5080/upload/"))
            {
                System.Diagnostics.Process running = Run.Mono("LanleRo.exe", "\"" + first + "\"");
                try
                {
                    List<string> titles = new List<string>();
                    titles.Add(Run.Field(Run.Post(server), "hdnTitle"));
                    Assert.True(Run.Mono("LanleRo.exe", "\"" + second.Replace(" ", "%20") + "*" + third + "\"").WaitForExit(30000));
                    Assert.True(Run.Mono("LanleRo.exe", "").WaitForExit(30000));
                    titles.Add(Run.Field(Run.Post(server), "hdnTitle"));
                    titles.Add(Run.Field(Run.Post(server), "hdnTitle"));
                    titles.Sort();
                    Assert.Equal(new[] { "first", "second one", "third" }, titles);
                    Assert.False(running.HasExited);
                }
                finally
                {
                    running.Kill();
                }
            }
        }

        [Fact]
        public void ListedVideosAreConvertedToFlvOneAfterAnother()
        {
            string[] files = { Run.Video("clip.avi"), Run.Video("clip.mp4"), Run.Video("copy.flv") };
            frmSettings settings = null;
            ManualResetEvent listed = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                frmMain main = new frmMain();
                settings = main.Settings;
                // Holds the uploads back, so that the converted files stay listed.
                settings.Manager.UploadHelper.isBusy = true;
                main.LoadArgs(files);
                listed.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(listed.WaitOne(60000));
            Func<bool> converted = () => { foreach (VideoInfo v in settings.VidList.Values) if (!v.convertedSTATE) return false; return true; };
            for (int i = 0; i < 600 && !(bool)settings.Invoke(converted); i++)
                Thread.Sleep(100);

            settings.Invoke(new MethodInvoker(() =>
            {
                foreach (string file in files)
                {
                    VideoInfo vd = (VideoInfo)settings.VidList[file];
                    ListViewItem itm = settings.listView1.Items[file];
                    Assert.Equal(Path.GetFileNameWithoutExtension(file) + ".flv", itm.Text);
                    Assert.Contains("Input #0, flv", Run.FFmpeg("-i \"" + vd.encFilePath.Replace('\\', '/') + "\""));
                    Assert.True(File.Exists(vd.ThumbnailPath.Replace('\\', '/')));
                }
                VideoInfo avi = (VideoInfo)settings.VidList[files[0]];
                Assert.Equal("00:00:01.00", avi.sDuration);
                Assert.True(settings.listView1.Items[files[0]].Font.Bold);
                Assert.Equal(100, settings.EncOverAllProgressBar.Position);
                Assert.False(settings.Manager.FFMpegEncoder.isbusy);
                Application.ExitThread();
            }));
        }

        [Fact]
        public void ConvertedVideoIsPostedWithItsThumbnailAndFields()
        {
            string video = Run.Video("posted.flv"), thumbnail = Path.ChangeExtension(video, ".jpg");
            File.WriteAllText(thumbnail, "jpeg");
            frmSettings settings = new frmSettings(null);
            // The test thread owns the form, as the UI thread does; a control touched from another
            // thread throws, as under .NET's debugger.
            settings.Show();
            settings.listView1.Items.Add(video, "posted.flv", 18).Tag = video;
            Control.CheckForIllegalCrossThreadCalls = true;
            settings.txtUserName.Text = "user@example.com";
            settings.txtPassword.Text = "secret";
            VideoInfo vd = new VideoInfo { FilePath = video, encFilePath = video, ThumbnailPath = thumbnail, title = "posted", sDuration = "00:00:01.00", convertedSTATE = true };
            using (HttpListener server = Run.Listen("http://127.0.0.1:5081/upload/"))
            {
                settings.Manager.StartUpload(vd);
                string body = Run.Post(server);
                Assert.Contains("filename=\"posted.flv\"", body);
                Assert.Contains("filename=\"posted.jpg\"\r\nContent-Type: application/octet-stream\r\n\r\njpeg\r\n", body);
                Assert.Equal("user@example.com|secret|posted|00:00:01.00|0", string.Join("|", Run.Field(body, "hdnUserEmail"), Run.Field(body, "txtPwd"), Run.Field(body, "hdnTitle"), Run.Field(body, "hdDuration"), Run.Field(body, "hdnType")));
            }
            for (int i = 0; i < 100 && settings.listView1.Items.Count > 0; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            Control.CheckForIllegalCrossThreadCalls = false;
            Assert.True(vd.uploadedSTATE);
            Assert.False(vd.isUploading);
            Assert.Empty(settings.listView1.Items);
            Assert.False(File.Exists(video) || File.Exists(thumbnail));
        }
    }
}
