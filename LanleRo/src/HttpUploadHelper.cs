using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LanleRo
{
    public class UploadFile
    {
        public string Path;
        public string FileName;

        public UploadFile(string path)
        {
            Path = path;
            FileName = Util.GetNameFromPath(path);
        }
    }

    /// <summary>
    /// Posts one video's files and form fields as multipart/form-data on a worker thread; its events
    /// are raised on that thread.
    /// </summary>
    public class HttpUploadHelper
    {
        public HttpWebRequest req;
        public UploadFile[] files;
        public NameValueCollection form;
        public VideoInfo video;
        public bool isBusy;
        public event Action<int> Event_UpProgress;
        /// <summary>
        /// Raised with the video when the post succeeded, with null when it failed.
        /// </summary>
        public event Action<VideoInfo> Event_UpCompleted;

        public void UploadAsync()
        {
            isBusy = true;
            video.isUploading = true;
            Thread worker = new Thread(Upload);
            worker.IsBackground = true;
            worker.Start();
        }

        private void Upload()
        {
            VideoInfo done = null;
            try
            {
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                StringBuilder fields = new StringBuilder();
                foreach (string key in form.Keys)
                    fields.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + form[key] + "\r\n");
                byte[] head = Encoding.UTF8.GetBytes(fields.ToString());
                byte[] tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                byte[][] fileHeads = new byte[files.Length][];
                long total = head.Length + tail.Length;
                for (int i = 0; i < files.Length; i++)
                {
                    fileHeads[i] = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file" + i + "\"; filename=\"" + files[i].FileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    total += fileHeads[i].Length + new FileInfo(files[i].Path).Length + 2;
                }
                req.Method = "POST";
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.ContentLength = total;
                req.AllowWriteStreamBuffering = false;
                using (Stream body = req.GetRequestStream())
                {
                    body.Write(head, 0, head.Length);
                    long sent = head.Length;
                    byte[] buffer = new byte[64 * 1024];
                    for (int i = 0; i < files.Length; i++)
                    {
                        body.Write(fileHeads[i], 0, fileHeads[i].Length);
                        using (FileStream file = File.OpenRead(files[i].Path))
                        {
                            int n;
                            while ((n = file.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                body.Write(buffer, 0, n);
                                sent += n;
                                if (Event_UpProgress != null)
                                    Event_UpProgress((int)(sent * 100 / total));
                            }
                        }
                        body.Write(new byte[] { 13, 10 }, 0, 2);
                    }
                    body.Write(tail, 0, tail.Length);
                }
                // An error status throws here, as a WebException.
                req.GetResponse().Close();
                video.uploadedSTATE = true;
                video.isUploading = false;
                done = video;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            isBusy = false;
            if (Event_UpCompleted != null)
                Event_UpCompleted(done);
        }
    }
}
