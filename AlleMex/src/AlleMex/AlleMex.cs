/*
 * Main launcher window. The constructor turns command-line arguments into settings on the shared
 * ControlMgr, and Load starts the country lookup and the update. A 33 ms UI timer then polls what
 * the update worker writes: MessageMgr's queue and ControlMgr's flags. The worker ends the
 * launcher only through CloseUpdate, which moves onto the UI thread. The start button stays
 * disabled until the timer sees the update finished; a click then launches with the login data it
 * was given, or opens LoginForm.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using UserComponent;

namespace AlleMex
{
    public class AlleMex : Form
    {
        private ImgButton StartBtn;
        private ImgButton CloseBtn;
        private PictureBox GameView;
        private PictureBox WaitingIcon;
        private Label MsgLb;
        private Label FilesProgressLb;
        private ProgressBar UnitProgress;
        private ProgressBar TotalProgress;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer UITick;

        /// <summary>
        /// An argument that names a StartType or a VerType sets it; any other argument is the
        /// login data that the companion sign-in app hands over.
        /// </summary>
        public AlleMex(string[] Argus)
        {
            // Set before the argument loop so that a "Classic" argument can still override the HD
            // default.
            ControlMgr.Instance.SetVerType(VerType.HD);
            ControlMgr.Instance.m_GameExeFileName = "MELREMEX.exe";
            foreach (string Argu in Argus)
            {
                if (Enum.IsDefined(typeof(StartType), Argu))
                {
                    ControlMgr.Instance.SetStartType((StartType)Enum.Parse(typeof(StartType), Argu));
                }
                else if (Enum.IsDefined(typeof(VerType), Argu))
                {
                    ControlMgr.Instance.SetVerType((VerType)Enum.Parse(typeof(VerType), Argu));
                }
                else
                {
                    // Any argument that is not an enum name is kept whole; with several such
                    // arguments the last one wins.
                    ControlMgr.Instance.m_MoloData = Argu;
                }
            }
            this.InitializeComponent();
        }

        /// <summary>
        /// Ends the launcher, on the UI thread since the update calls it from its worker thread; a
        /// failure shows its message first.
        /// </summary>
        public void CloseUpdate(UpdateResult Result, string Msg)
        {
            if (this.InvokeRequired)
            {
                // Invoke is synchronous, so the calling worker thread waits here until the window
                // has closed on the UI thread.
                this.Invoke(new MethodInvoker(() => this.CloseUpdate(Result, Msg)));
                return;
            }
            if (Result == UpdateResult.Fail)
            {
                MessageBox.Show(Msg);
            }
            this.Close();
        }

        private void AlleMex_Load(object Sender, EventArgs Argu)
        {
            // Both calls run on the UI thread during Load, so a web country lookup of up to 5
            // seconds delays the start of the update.
            ControlMgr.Instance.SetIPCountry();
            ControlMgr.Instance.RunUpdate();
        }

        private void AlleMex_FormClosed(object Sender, FormClosedEventArgs Argu)
        {
            ControlMgr.Instance.Destroy();
        }

        private void OnBtnClick(object Sender, EventArgs Argu)
        {
            if (Sender.Equals(this.StartBtn))
            {
                if (!string.IsNullOrEmpty(ControlMgr.Instance.m_MoloData))
                {
                    // Login data from the arguments skips the login form and starts the game as a
                    // Molo login.
                    ControlMgr.Instance.LoginByMolo();
                }
                else
                {
                    LoginForm Login = new LoginForm();
                    // This window is only hidden, not closed, so FormClosed and Destroy do not run
                    // yet.
                    Login.Location = this.Location;
                    this.Hide();
                    Login.Show();
                }
            }
            else if (Sender.Equals(this.CloseBtn))
            {
                this.Close();
            }
        }

        private void UITick_Tick(object Sender, EventArgs Args)
        {
            string Msg;
            // Drains every queued message each tick, so only the newest one stays on the label.
            while (MessageMgr.Instance.DequeueMsg(out Msg))
            {
                this.MsgLb.Text = Msg;
            }
            if (ControlMgr.Instance.m_FileDownloading)
            {
                FileDlMgr DlMgr = ControlMgr.Instance.m_FileDLMgr;
                this.UnitProgress.Value = DlMgr.GetUnitProgress();
                this.TotalProgress.Value = DlMgr.GetTotalProgress();
                this.FilesProgressLb.Text = DlMgr.GetFilesProgressStr();
            }
            // The Disable check makes this a one-time switch: once the button is Normal, this
            // branch no longer runs.
            if (ControlMgr.Instance.m_UpdateFilesFinished && this.StartBtn.GetBtnStatus() == BtnStatus.Disable)
            {
                this.WaitingIcon.Visible = false;
                this.StartBtn.SetStatus(BtnStatus.Normal);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The start button begins Disabled, and the UI timer starts enabled
        /// at 33 ms, about 30 ticks a second; the Load and FormClosed handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.GameView = new PictureBox();
            this.WaitingIcon = new PictureBox();
            this.MsgLb = new Label();
            this.FilesProgressLb = new Label();
            this.UnitProgress = new ProgressBar();
            this.TotalProgress = new ProgressBar();
            this.UITick = new System.Windows.Forms.Timer(components);
            this.StartBtn = new ImgButton();
            this.CloseBtn = new ImgButton();
            ((ISupportInitialize)GameView).BeginInit();
            ((ISupportInitialize)WaitingIcon).BeginInit();
            ((ISupportInitialize)StartBtn).BeginInit();
            ((ISupportInitialize)CloseBtn).BeginInit();
            this.SuspendLayout();
            this.GameView.Image = global::AlleMex.Properties.Resources.gameView1;
            this.GameView.Location = new System.Drawing.Point(40, 60);
            this.GameView.Name = "GameView";
            this.GameView.Size = new System.Drawing.Size(710, 360);
            this.GameView.SizeMode = PictureBoxSizeMode.StretchImage;
            this.GameView.TabStop = false;
            this.WaitingIcon.BackColor = System.Drawing.Color.Transparent;
            this.WaitingIcon.Image = global::AlleMex.Properties.Resources.waiting_icon;
            this.WaitingIcon.Location = new System.Drawing.Point(40, 440);
            this.WaitingIcon.Name = "WaitingIcon";
            this.WaitingIcon.Size = new System.Drawing.Size(24, 24);
            this.WaitingIcon.TabStop = false;
            this.MsgLb.BackColor = System.Drawing.Color.Transparent;
            this.MsgLb.ForeColor = System.Drawing.Color.White;
            this.MsgLb.Location = new System.Drawing.Point(72, 444);
            this.MsgLb.Name = "MsgLb";
            this.MsgLb.Size = new System.Drawing.Size(500, 20);
            this.UnitProgress.Location = new System.Drawing.Point(40, 480);
            this.UnitProgress.Name = "UnitProgress";
            this.UnitProgress.Size = new System.Drawing.Size(532, 16);
            this.TotalProgress.Location = new System.Drawing.Point(40, 510);
            this.TotalProgress.Name = "TotalProgress";
            this.TotalProgress.Size = new System.Drawing.Size(532, 16);
            this.FilesProgressLb.BackColor = System.Drawing.Color.Transparent;
            this.FilesProgressLb.ForeColor = System.Drawing.Color.White;
            this.FilesProgressLb.Location = new System.Drawing.Point(40, 536);
            this.FilesProgressLb.Name = "FilesProgressLb";
            this.FilesProgressLb.Size = new System.Drawing.Size(200, 20);
            this.UITick.Enabled = true;
            this.UITick.Interval = 33;
            this.UITick.Tick += new EventHandler(this.UITick_Tick);
            this.StartBtn.NormalImg = global::AlleMex.Properties.Resources.btn03_1;
            this.StartBtn.HoverImg = global::AlleMex.Properties.Resources.btn03_2;
            this.StartBtn.PressedImg = global::AlleMex.Properties.Resources.btn03_3;
            this.StartBtn.DisableImg = global::AlleMex.Properties.Resources.btn03_4;
            this.StartBtn.Location = new System.Drawing.Point(600, 470);
            this.StartBtn.Name = "StartBtn";
            this.StartBtn.Size = new System.Drawing.Size(150, 60);
            this.StartBtn.SizeMode = PictureBoxSizeMode.StretchImage;
            this.StartBtn.TabStop = false;
            this.StartBtn.UIParent = this;
            this.StartBtn.SetStatus(BtnStatus.Disable);
            this.StartBtn.Click += new EventHandler(this.OnBtnClick);
            this.CloseBtn.NormalImg = global::AlleMex.Properties.Resources.close_1;
            this.CloseBtn.HoverImg = global::AlleMex.Properties.Resources.close_2;
            this.CloseBtn.PressedImg = global::AlleMex.Properties.Resources.close_3;
            this.CloseBtn.Location = new System.Drawing.Point(752, 10);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(28, 28);
            this.CloseBtn.SizeMode = PictureBoxSizeMode.StretchImage;
            this.CloseBtn.TabStop = false;
            this.CloseBtn.UIParent = this;
            this.CloseBtn.SetStatus(BtnStatus.Normal);
            this.CloseBtn.Click += new EventHandler(this.OnBtnClick);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = global::AlleMex.Properties.Resources.bgV;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            base.ClientSize = new System.Drawing.Size(790, 588);
            base.Controls.Add(this.CloseBtn);
            base.Controls.Add(this.StartBtn);
            base.Controls.Add(this.FilesProgressLb);
            base.Controls.Add(this.TotalProgress);
            base.Controls.Add(this.UnitProgress);
            base.Controls.Add(this.MsgLb);
            base.Controls.Add(this.WaitingIcon);
            base.Controls.Add(this.GameView);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "AlleMex";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BelveDor";
            base.FormClosed += new FormClosedEventHandler(this.AlleMex_FormClosed);
            base.Load += new EventHandler(this.AlleMex_Load);
            ((ISupportInitialize)GameView).EndInit();
            ((ISupportInitialize)WaitingIcon).EndInit();
            ((ISupportInitialize)StartBtn).EndInit();
            ((ISupportInitialize)CloseBtn).EndInit();
            this.ResumeLayout(false);
        }
    }
}
