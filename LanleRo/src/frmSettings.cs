using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LanleRo
{
    /// <summary>
    /// Lists the files to upload with the encoding and upload progress, and runs their queue.
    /// </summary>
    public class frmSettings : Form
    {
        public frmMain frmParent;
        /// <summary>
        /// Source path to VideoInfo; listView1's items have the same keys.
        /// </summary>
        public Hashtable VidList = new Hashtable();
        public ListView listView1 = new ListView();
        public ListView DownloadListView = new ListView();
        public TextProgressBar EncProgressBar = new TextProgressBar();
        public TextProgressBar EncOverAllProgressBar = new TextProgressBar();
        public TextProgressBar UPProgressBar = new TextProgressBar();
        public TextProgressBar UPOverAllProgressBar = new TextProgressBar();
        public TextBox txtUserName = new TextBox();
        public TextBox txtPassword = new TextBox();
        public UploadManager Manager;

        public frmSettings(frmMain parent)
        {
            frmParent = parent;
            Text = "LanleRo - Uploads";
            Size = new Size(480, 420);
            listView1.View = View.Details;
            listView1.Dock = DockStyle.Fill;
            listView1.Columns.Add("Name", 300);
            listView1.Columns.Add("Size", 100);
            // Blank placeholder images, so that the indexes the queue sets (18, 22, 23) exist.
            listView1.SmallImageList = new ImageList();
            for (int i = 0; i < 24; i++)
                listView1.SmallImageList.Images.Add(new Bitmap(16, 16));
            txtPassword.UseSystemPasswordChar = true;

            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Bottom;
            panel.AutoSize = true;
            panel.ColumnCount = 2;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(panel, "User name", txtUserName);
            AddRow(panel, "Password", txtPassword);
            AddRow(panel, "Encoding", EncProgressBar);
            AddRow(panel, "All encoding", EncOverAllProgressBar);
            AddRow(panel, "Upload", UPProgressBar);
            AddRow(panel, "All uploads", UPOverAllProgressBar);
            Controls.Add(listView1);
            Controls.Add(panel);

            Manager = new UploadManager(this);
            Manager.usr = new Userinfo();
            txtUserName.TextChanged += delegate { Manager.usr.Username = txtUserName.Text; };
            txtPassword.TextChanged += delegate { Manager.usr.Password = txtPassword.Text; };
            // Closing only hides the list, so that later files join the same queue.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        private static void AddRow(TableLayoutPanel panel, string text, Control control)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            control.Dock = DockStyle.Fill;
            panel.Controls.Add(label);
            panel.Controls.Add(control);
        }
    }
}
