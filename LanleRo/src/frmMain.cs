using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LanleRo
{
    /// <summary>
    /// The main window and its tray icon, whose text is the upload status; it owns frmSettings,
    /// which lists the files and runs their queue.
    /// </summary>
    public class frmMain : Form
    {
        public NotifyIcon notifyIcon1 = new NotifyIcon();
        public frmSettings Settings;
        private Label lblStatus = new Label();

        public frmMain()
        {
            Text = "LanleRo";
            Size = new Size(320, 120);
            // Blank placeholder art.
            Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.TextAlign = ContentAlignment.MiddleCenter;
            lblStatus.Text = "Ready";
            Controls.Add(lblStatus);
            notifyIcon1.Icon = Icon;
            notifyIcon1.Text = Text;
            notifyIcon1.Visible = true;
            notifyIcon1.DoubleClick += delegate { AnimateForm(); };
            FormClosed += delegate { notifyIcon1.Visible = false; };
            Settings = new frmSettings(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first launch's files come in the same form as those a later launch hands on.
            string[] arguments = Environment.GetCommandLineArgs();
            if (arguments.Length > 1)
                LoadArgs(arguments[1].Replace("%20", " ").Split('*'));
        }

        /// <summary>
        /// Brings the window up with the tray's status; callable from any thread.
        /// </summary>
        public void AnimateForm()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(AnimateForm));
                return;
            }
            lblStatus.Text = notifyIcon1.Text;
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Lists each file not listed yet, with a thumbnail in the temp folder, and starts the queue.
        /// </summary>
        public void LoadArgs(string[] files)
        {
            foreach (string file in files)
            {
                if (file.Length == 0 || Settings.VidList.ContainsKey(file))
                    continue;
                VideoInfo vd = new VideoInfo();
                vd.FilePath = file;
                vd.title = Path.GetFileNameWithoutExtension(Util.GetNameFromPath(file));
                vd.ThumbnailPath = Util.createTempFolder() + "\\" + vd.title + ".jpg";
                Settings.Manager.FFMpegEncoder.MakeThumbnail(file, vd.ThumbnailPath);
                ListViewItem itm = Settings.listView1.Items.Add(file, Util.GetNameFromPath(file), Util.GetMediaExtnImgIndx(file));
                itm.Tag = file;
                itm.SubItems.Add(Util.ConvertFileLenToKBmb(new FileInfo(file).Length));
                Settings.VidList.Add(file, vd);
            }
            Settings.Show();
            Settings.Manager.ProcessFiles();
        }
    }
}
