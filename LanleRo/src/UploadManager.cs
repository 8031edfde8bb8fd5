/*
 * Moves the videos in the settings form's VidList through two stages: encoding into a temp folder,
 * then an HTTP upload of the result together with its thumbnail. ProcessFiles drives the queue.
 * ProcessEncode starts an unconverted item when the encoder is not busy, and ProcessUpload starts
 * a converted, unuploaded item when the upload helper is not busy. Each completion path
 * (UpdateFinish, the copy path in StartEncode and UploadProgComplete) updates the list view and
 * calls ProcessFiles again. Encoder events are marshalled onto the form's thread with
 * fPrnt.Invoke. The overall bars add each finished item's share to the current item's percentage
 * divided by the item count.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Drawing;
using System.Collections.Specialized;



namespace LanleRo
{
    public class UploadManager
    {
        
        /// <summary>
        /// Number of items counted as converted in the latest ProcessEncode pass. It gives the
        /// finished part of the overall encode bar.
        /// </summary>
        private int nCurrentFileProgressIndx = -1;
        /// <summary>
        /// Number of items counted as uploaded in the latest ProcessUpload pass. It gives the
        /// finished part of the overall upload bar.
        /// </summary>
        private int nCurrentUploadProgressIndx = -1;
        private frmSettings fPrnt;
        public Encoder FFMpegEncoder;
        public HttpUploadHelper UploadHelper;
        /// <summary>
        /// Must be assigned before an upload starts, because StartUpload reads Username and
        /// Password from it.
        /// </summary>
        public Userinfo usr;

        public UploadManager(frmSettings frmParent)
        {
            
            FFMpegEncoder = new Encoder();
            // ffmpeg.exe is expected in the application's startup folder.
            FFMpegEncoder.FFmpegPath = Util.ApplicationStartupPath() + "\\ffmpeg.exe";            
            fPrnt = frmParent;

            FFMpegEncoder.OnEncodeProgress += new EncodeProgressEventHandler(enc_OnEncodeProgress);
            FFMpegEncoder.OnEncodeFinished += new EncodeFinishedEventHandler(enc_OnEncodeFinished);
            UploadHelper = new HttpUploadHelper();                   
        }

        void enc_OnEncodeFinished(object sender, EncodeFinishedEventArgs e)
        {
            // The finish data is passed to UpdateFinish as strings, and UpdateFinish runs on the
            // form's thread. This handler only acts when InvokeRequired is true.
            if (fPrnt.InvokeRequired)
            {
                SetUpdateFinish d = new SetUpdateFinish(this.UpdateFinish);
                fPrnt.Invoke(d, new object[] { e.nQueueIndx.ToString(), e.EncodedVideoInfo.SourceVideoPath, e.EncodedVideoInfo.EncodedVideoPath, e.EncodedVideoInfo.sDuration});
            }
        }

        void enc_OnEncodeProgress(object sender, EncodeProgressEventArgs e)
        {
            if (fPrnt.InvokeRequired)
            {
                SetUpdateProgress d = new SetUpdateProgress(this.UpdateProgress);
                fPrnt.Invoke(d, new object[] { e.Percentage.ToString(),e.nQueueIndx.ToString()});
            }
        }

        private delegate void SetUpdateProgress(string percent,string EncIndx);
        private delegate void SetUpdateFinish(string EncIndx,string sourcepath,string encFilePath,string sDuration);
        /// <summary>
        /// Example: with 4 items, nCurrentFileProgressIndx at 1 and the current item at 50%, the
        /// overall bar is 100/4 + 50/4 = 25 + 12 = 37, because integer division drops the
        /// remainder.
        /// </summary>
        private void UpdateProgress(string percent,string EncIndx)
        {            
            int prgInt = Convert.ToInt32(percent);
            fPrnt.EncProgressBar.Position = prgInt;
            fPrnt.EncOverAllProgressBar.Position = (nCurrentFileProgressIndx * 100) / fPrnt.VidList.Count + (prgInt / fPrnt.VidList.Count); 
            fPrnt.EncOverAllProgressBar.Text = Convert.ToString(fPrnt.EncOverAllProgressBar.Position) + "%";
            fPrnt.EncOverAllProgressBar.Update();
            fPrnt.EncProgressBar.Update();                   
        }

        /// <summary>
        /// VidList is keyed by source path and the list view by vd.FilePath. The item is marked
        /// converted, its row shows the encoded file's name and size, and the queue is pumped
        /// again.
        /// </summary>
        private void UpdateFinish(string EncIndx,string sourcepath,string encFilePath,string sDuration)
        {
            VideoInfo vd = (VideoInfo)fPrnt.VidList[sourcepath];
            vd.convertedSTATE = true;
            vd.isConverting = false;
            vd.encFilePath = encFilePath;
            vd.sDuration = sDuration;
            fPrnt.EncProgressBar.Position = 0;
            fPrnt.EncOverAllProgressBar.Position = 0;
            fPrnt.EncOverAllProgressBar.Text = "";
            Stop();
            ListViewItem itm = fPrnt.listView1.Items[vd.FilePath];
            itm.Font = new Font(itm.Font, FontStyle.Bold);
            itm.SubItems[0].Text = Util.GetNameFromPath(vd.encFilePath);
            long fLen = new FileInfo(vd.encFilePath).Length;
            itm.SubItems[1].Text = Util.ConvertFileLenToKBmb(fLen);
            itm.ImageIndex = Util.GetMediaExtnImgIndx(itm.SubItems[0].Text);                    
            // Now that this item is converted, the next pass can start its upload as well as the
            // next encode.
            ProcessFiles();
        }

        /// <summary>
        /// An exception from either stage makes CleanUp stop ffmpeg and drop the current request
        /// before the message is shown.
        /// </summary>
        public void ProcessFiles()
        {
            try
            {
                ProcessEncode();
                ProcessUpload();
            }
            catch (Exception ex)
            {
                CleanUp();
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Whether Abort succeeds or throws (for example when no request was ever set), a fresh
        /// HttpUploadHelper replaces the old one. The old helper's event subscriptions go with it,
        /// and StartUpload attaches them again.
        /// </summary>
        public void CleanUp()
        {
            Util.FindAndKillFFMpeg();
            try
            {
                UploadHelper.req.Abort();
                UploadHelper = new HttpUploadHelper();
            }
            catch
            {
                UploadHelper = new HttpUploadHelper();
            }
        }

        public void ProcessEncode()
        {
            // Recounted on every pass, so the count matches the items already converted whatever
            // order they finished in.
            nCurrentFileProgressIndx = 0;
            foreach (object k in fPrnt.VidList.Keys)
            {
                VideoInfo vd = (VideoInfo)fPrnt.VidList[k];


                if (vd.convertedSTATE)
                {
                    nCurrentFileProgressIndx++;                    
                    if (!fPrnt.InvokeRequired)
                    {
                        // Example: 2 of 5 items converted gives 200/5 = 40%.
                        int prg = (nCurrentFileProgressIndx * 100) / fPrnt.VidList.Count;  
                        fPrnt.EncOverAllProgressBar.Position = prg;
                        fPrnt.EncOverAllProgressBar.Text = Convert.ToString(prg) + "%";
                    }
                }
                
                // isbusy is checked for each item, so an item is only started while the encoder is
                // not busy.
                if (!vd.convertedSTATE && !vd.isConverting && !FFMpegEncoder.isbusy)
                {
                    StartEncode(vd);                
                    ListViewItem itm = fPrnt.listView1.Items[vd.FilePath];
                    itm.Font = new Font(itm.Font, FontStyle.Italic);
                    itm.ForeColor = Color.Black;
                    itm.ImageIndex = 22;
                }                
            }                
        }

        public void ProcessUpload()
        {
            
             nCurrentUploadProgressIndx = 0;
             foreach (object k in fPrnt.VidList.Keys)
             {                        
                 VideoInfo vd = (VideoInfo)fPrnt.VidList[k];
                 if (vd.uploadedSTATE)
                 {
                     nCurrentUploadProgressIndx++;
                     if (!fPrnt.InvokeRequired)
                     {
                         int prg = (nCurrentUploadProgressIndx * 100) / fPrnt.VidList.Count;
                         fPrnt.UPOverAllProgressBar.Position = prg;
                         fPrnt.UPOverAllProgressBar.Text = Convert.ToString(prg) + "%";
                     }
                 }


                 // Requiring convertedSTATE means an item is never uploaded before its encoded
                 // file exists.
                 if (!vd.uploadedSTATE && !vd.isUploading && vd.convertedSTATE && !UploadHelper.isBusy)
                 {
                     StartUpload(vd);
                     ListViewItem itm = fPrnt.listView1.Items[vd.FilePath];
                     itm.Font = new Font(itm.Font, FontStyle.Bold);
                     itm.ForeColor = Color.Black;
                     itm.ImageIndex = 23;
                 }
             }
        }

        public void Stop()
        {
            FFMpegEncoder.CancelProc();
        }

        public void StartEncode(VideoInfo vd)
        {            
            
            string Filename=Util.GetNameFromPath(vd.FilePath);
            // Files whose extension maps to image index 18 are copied to the temp folder
            // unconverted. A failed copy leaves the item unconverted, and ProcessFiles shows its
            // error.
            if (Util.GetMediaExtnImgIndx(vd.FilePath)==18)
            {
                //No need to convert
                vd.convertedSTATE = true;
                vd.isConverting = false;
                // The copy goes to the temp folder under the same file name, overwriting any
                // existing file there.
                vd.encFilePath = Util.createTempFolder() + "\\" + Filename;
                try
                {
                    System.IO.File.Copy(vd.FilePath, vd.encFilePath, true);                
                }
                catch
                {
                    vd.convertedSTATE = false;
                    // Rethrown so that the caller's ProcessFiles catch runs CleanUp and shows the
                    // error.
                    throw;
                }
                
                fPrnt.EncProgressBar.Position = 100;
                Stop();
                ListViewItem itm = fPrnt.listView1.Items[vd.FilePath];
                itm.Font = new Font(itm.Font, FontStyle.Bold);
                itm.SubItems[0].Text = Util.GetNameFromPath(vd.encFilePath);
                long fLen = new FileInfo(vd.encFilePath).Length;
                itm.SubItems[1].Text = Util.ConvertFileLenToKBmb(fLen); 
                itm.ImageIndex = Util.GetMediaExtnImgIndx(itm.SubItems[0].Text);                            
                // Same row update as UpdateFinish. The queue is then pumped again directly,
                // because no encoder event will arrive for this item.
                ProcessFiles();
                return;
            }

            VideoFile inputFile = new VideoFile(vd.FilePath);
            // The text after the last dot is replaced. For example, "clip.final.avi" becomes
            // "clip.final.flv". A name with no dot makes Substring throw, and ProcessFiles reports
            // that.
            Filename= Filename.Substring(0, Filename.LastIndexOf('.'));
            Filename = Filename + ".flv";
            string outFilePath = Util.createTempFolder() + "\\" + Filename;

            FFMpegEncoder.nQueueIndex = -1;
            vd.isConverting = true;
            fPrnt.EncProgressBar.Position = 0;
            // The call returns at once. Progress and completion come back later through
            // enc_OnEncodeProgress and enc_OnEncodeFinished.
            FFMpegEncoder.EncodeVideoAsync(inputFile, QuickVideoEncodingCommands.FLVHighQualityKeepOriginalSize, outFilePath,1);
        }

        public void StartUpload(VideoInfo vd)
        {            
            // Two files are posted: the encoded video and its thumbnail.
            UploadFile[] up_files = {new UploadFile(vd.encFilePath),new UploadFile(vd.ThumbnailPath)};            
            NameValueCollection nvc = new NameValueCollection();
            nvc["hdnUserEmail"] = usr.Username;
            nvc["txtPwd"] = usr.Password;
            nvc["hdnTitle"] = vd.title;
            nvc["hdnDescription"] = vd.Description;
            nvc["hdDuration"] = vd.sDuration;
            nvc["hdnCategory"] = vd.Category;
            nvc["hdnType"] = vd.type.ToString();
            nvc["HdnPrivacy"] = "0";
            Uri uri = new Uri(Util.UploadURL());
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(uri);

            this.UploadHelper.video = vd;           
            // Removing each handler before adding it keeps one subscription per handler when the
            // same helper uploads several items.
            UploadHelper.Event_UpProgress -= UploadProgChanged;
            UploadHelper.Event_UpProgress += UploadProgChanged;
            UploadHelper.Event_UpCompleted -= UploadProgComplete;
            UploadHelper.Event_UpCompleted += UploadProgComplete;            
            // A new HttpWebRequest is created for every upload, since a request object can only be
            // sent once.
            UploadHelper.req = webReq;
            UploadHelper.files = up_files;
            UploadHelper.form = nvc;
            UploadHelper.UploadAsync();
        }


        private void UploadProgChanged(int percent)
        {
            try
            {
                fPrnt.UPProgressBar.Position = percent;
                // Same formula as UpdateProgress, using the upload counter. Any exception while
                // updating the bars is ignored.
                fPrnt.UPOverAllProgressBar.Position = (nCurrentUploadProgressIndx * 100) / fPrnt.VidList.Count + percent/fPrnt.VidList.Count;
                fPrnt.UPOverAllProgressBar.Text = Convert.ToString(fPrnt.UPOverAllProgressBar.Position) + "%";
                fPrnt.UPOverAllProgressBar.Update();                              
                fPrnt.UPProgressBar.Update();      
            }
            catch
            {                   
            }
        }

        private void UploadProgComplete(VideoInfo _vd)
        {
            // Raised on the upload worker thread; the list, the bars and the queue are run on the
            // UI thread.
            if (fPrnt.InvokeRequired)
            {
                // The method re-enters on the form's thread and returns, so the body below runs
                // only once, on that thread.
                fPrnt.Invoke(new Action<VideoInfo>(UploadProgComplete), _vd);
                return;
            }
            if (_vd != null)
            {
                if (!fPrnt.listView1.InvokeRequired)
                {
                    ListViewItem itm = fPrnt.listView1.Items[_vd.FilePath];
                    if (itm != null)
                    {
                        // The row is removed using the key stored in its Tag. Failures while
                        // deleting the temp encoded file and the thumbnail are ignored, so removal
                        // always goes ahead.
                        fPrnt.listView1.Items.RemoveByKey(itm.Tag.ToString());
                        try
                        {
                            if (System.IO.File.Exists(_vd.encFilePath))
                            {
                                System.IO.File.Delete(_vd.encFilePath);
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            if (System.IO.File.Exists(_vd.ThumbnailPath))
                            {
                                System.IO.File.Delete(_vd.ThumbnailPath);
                            }
                        }
                        catch
                        {

                        }
                    }
                    fPrnt.UPProgressBar.Position = 0;                    

                    // The overall upload bar is reset only once the list is empty.
                    if (fPrnt.listView1.Items.Count==0)
                    {
                        fPrnt.UPOverAllProgressBar.Position = 0;
                    }                    
                    fPrnt.UPProgressBar.Update();
                    fPrnt.listView1.Update();
                    if (fPrnt.listView1.Items.Count > 0)
                    {
                        // The tray icon's text shows how many upload rows and download rows
                        // remain.
                        fPrnt.frmParent.notifyIcon1.Text = "Files : Up(" + fPrnt.listView1.Items.Count + "), Down(" + fPrnt.DownloadListView.Items.Count + ")";
                        fPrnt.frmParent.AnimateForm();
                    }
                }
            }
                        
            // Runs even when _vd is null, so the queue keeps moving.
            ProcessFiles();
        }
        
    }
}
