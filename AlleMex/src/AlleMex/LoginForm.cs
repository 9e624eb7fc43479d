/*
 * Presents a login chooser whose buttons each record a login type with ControlMgr.Instance, and
 * most of them also pass a credential string to WriteLoginInfo. The FbBtn path and the web code
 * path switch to an embedded browser view. For FbBtn, DocumentCompleted sets m_WebDocCompleted,
 * and the 33 ms UITick then reads a token element from the page. The MoloBtn path either starts an
 * app found in a registry entry or runs OpenMoloWeb on a worker thread, which fetches a code,
 * shows a page through Invoke and posts the code to get a login string. m_FromCloseBtn, set before
 * Close, decides in FormClosed whether Program.m_AlleMex is shown again or closed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using UserComponent;
using AlleMex.Properties;

namespace AlleMex
{
    public class LoginForm : Form
    {
        private Button CloseBtn;
        private ImgButton FbBtn;
        private ImgButton MoloBtn;
        private ImgButton GuestBtn;
        private PictureBox LoginTypeForm;
        private WebBrowser ClientBrowser;
        /// <summary>
        /// Holds the worker running OpenMoloWeb. Each non-Beta MoloBtn click starts a new thread
        /// and overwrites this reference.
        /// </summary>
        private Thread m_Thread;
        private ImgButton CloseWebBtn;
        private ComboBox SrvTypeCB;
        private Label AccountLb;
        private Label PswLb;
        private TextBox AccountInput;
        private TextBox PswInput;
        private Button OALoginBtn;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer UITick;
        /// <summary>
        /// Set only by the CloseBtn branch, just before Close, and read once in
        /// LoginType_FormClosed.
        /// </summary>
        private bool m_FromCloseBtn;
        /// <summary>
        /// Set by DocumentCompleted and cleared only by CloseWebBtn. It gates the page reading in
        /// UITick_Tick and stays true across later navigations until that button is clicked.
        /// </summary>
        bool m_WebDocCompleted;

        public LoginForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every click handler is attached here, so the buttons do nothing before Load runs.
        /// OALoginBtn gets its handler only outside Beta, where its fields can be shown.
        /// </summary>
        private void LoginType_Load(object Sender, EventArgs Argu) {
            this.FbBtn.Click += new EventHandler(this.OnBtnClick);
            this.MoloBtn.Click += new EventHandler(this.OnBtnClick);
            this.GuestBtn.Click += new EventHandler(this.OnBtnClick);
            this.CloseWebBtn.Click += new EventHandler(this.OnBtnClick);
            this.CloseBtn.Click += new EventHandler(this.OnBtnClick);
            this.ClientBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.ClientBrowser_DocumentCompleted);
            // Release builds hide the server choice and the account/password login. Other builds
            // list the test server first (index 0) and the formal server second (index 1).
            if (ControlMgr.Instance.GetStartType() == StartType.Beta)
            {
                this.SrvTypeCB.Visible = false;
                this.OldAccountLoginVisible(false);
            }
            else
            {
                string[] items = new string[] {
                    "測試SERVER",
                    "正式SERVER"
                };
                this.SrvTypeCB.Items.AddRange(items);
                // The handler is attached before SelectedIndex is set to 0, so it fires once at
                // load. That selects TW_TEST and shows the account fields. Reversing these two
                // lines would leave both unset.
                this.SrvTypeCB.SelectedIndexChanged += new EventHandler(this.OnSrvTypeSelectIndexChanged);
                this.SrvTypeCB.SelectedIndex = 0;
                this.OALoginBtn.Click += new EventHandler(this.OnBtnClick);
            }
        }

        private void LoginType_FormClosed(object Sender, FormClosedEventArgs Argu) {
            // Only the close button returns to the launcher, placed at this form's position. Any
            // other way of closing this form closes the launcher too.
            if (m_FromCloseBtn == true)
            {
                Program.m_AlleMex.Location = new System.Drawing.Point(Left, Top);
                Program.m_AlleMex.Show();
            }
            else
            {
                Program.m_AlleMex.Close();
            }
        }

        /// <summary>
        /// Compares Sender with each control in turn, and the first match decides the action. A
        /// sender that matches none of the six controls does nothing.
        /// </summary>
        private void OnBtnClick(object Sender, EventArgs Argu)
        {
            if (Sender.Equals(this.FbBtn))
            {
                ControlMgr.Instance.SetLoginType(LoginType.FB);
                // The browser view is shown before navigating. UITick reads the token only after
                // DocumentCompleted and only while the login type stays FB.
                this.SwitchLoginTypeFormVisible(false);
                this.ClientBrowser.Navigate("https://www.game-portal.example/FBlogin.html");
            }
            else
            {
                if (Sender.Equals(this.MoloBtn))
                {
                    if (ControlMgr.Instance.GetStartType() == StartType.Beta)
                    {
                        this.OpenMolo();
                    }
                    else
                    {
                        // Non-release builds use the web code flow on a background worker thread,
                        // so the network waits neither block the form nor keep the process alive.
                        this.m_Thread = new Thread(new ThreadStart(this.OpenMoloWeb));
                        this.m_Thread.IsBackground = true;
                        this.m_Thread.Start();
                    }
                }
                else
                {
                    if (Sender.Equals(this.GuestBtn))
                    {
                        // Guest login writes the fixed text "Guest" and leaves the form open and
                        // the views unchanged.
                        ControlMgr.Instance.SetLoginType(LoginType.Guest);
                        ControlMgr.Instance.WriteLoginInfo("Guest");
                    }
                    else
                    {
                        if (Sender.Equals(this.CloseWebBtn))
                        {
                            // Resetting the login type to None also stops UITick_Tick, whose check
                            // requires FB.
                            ControlMgr.Instance.SetLoginType(LoginType.None);
                            // Clearing the flag stops the timer from reading the page that was
                            // just left.
                            m_WebDocCompleted = false;
                            this.SwitchLoginTypeFormVisible(true);
                        }
                        else
                        {
                            if (Sender.Equals(this.CloseBtn))
                            {
                                ControlMgr.Instance.SetLoginType(LoginType.None);
                                // The flag must be set before Close, because FormClosed runs
                                // inside that call and reads it.
                                this.m_FromCloseBtn = true;
                                base.Close();
                            }
                            else
                            {
                                if (Sender.Equals(this.OALoginBtn))
                                {
                                    // The checks stop at the first empty field, so if both are
                                    // empty only the account message appears. Whitespace-only text
                                    // passes, because only null or empty text is rejected.
                                    if( string.IsNullOrEmpty(this.AccountInput.Text))
                                    {
                                        System.Windows.Forms.MessageBox.Show("請輸入帳號");
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(this.PswInput.Text))
                                    {
                                        System.Windows.Forms.MessageBox.Show("請輸入密碼");
                                        return;
                                    }
                                    ControlMgr.Instance.SetLoginType(LoginType.OldAccount);
                                    // The account and password are joined by one space. For
                                    // example, "abc" and "pw" become "abc pw". The fields allow at
                                    // most 12 and 20 characters.
                                    ControlMgr.Instance.WriteLoginInfo(this.AccountInput.Text + " " + this.PswInput.Text);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// true shows the login chooser and hides the browser with its close button; false does the
        /// reverse. The two sets are always shown opposite to each other.
        /// </summary>
        private void SwitchLoginTypeFormVisible(bool bVisible)
        {
            this.LoginTypeForm.Visible = bVisible;
            this.FbBtn.Visible = bVisible;
            this.MoloBtn.Visible = bVisible;
            this.GuestBtn.Visible = bVisible;
            this.CloseBtn.Visible = bVisible;
            this.ClientBrowser.Visible = !bVisible;
            this.CloseWebBtn.Visible = !bVisible;
        }

        /// <summary>
        /// Shows or hides the five account/password controls as a group. Load calls it in Beta, and
        /// the server selection handler calls it otherwise.
        /// </summary>
        private void OldAccountLoginVisible(bool bVisible)
        {
            this.AccountLb.Visible = bVisible;
            this.PswLb.Visible = bVisible;
            this.AccountInput.Visible = bVisible;
            this.PswInput.Visible = bVisible;
            this.OALoginBtn.Visible = bVisible;
        }

        /// <summary>
        /// The test server enables account/password login; the formal server hides it.
        /// </summary>
        private void OnSrvTypeSelectIndexChanged(object Sender, EventArgs Args)
        {
            var combox = (ComboBox)Sender;
            // Any other index, such as -1 when nothing is selected, leaves both the server type
            // and the field visibility unchanged.
            if (combox.SelectedIndex == 0)
            {
                ControlMgr.Instance.SetSrvType(SrvType.TW_TEST);
                OldAccountLoginVisible(true);
            }
            else if (combox.SelectedIndex == 1)
            {
                ControlMgr.Instance.SetSrvType(SrvType.TW_SERVER);
                OldAccountLoginVisible(false);
            }
        }

        /// <summary>
        /// Looks up the companion app's install entry in the registry. If both the folder and the
        /// exe name are found, it starts the app and exits this application. Otherwise it asks the
        /// player to download the app.
        /// </summary>
        private void OpenMolo()
        {
            // OnBtnClick calls this only in Beta, and this check repeats that condition, so in any
            // other start type the method does nothing at all.
            if (ControlMgr.Instance.GetStartType() == StartType.Beta)
            {
                ControlMgr.Instance.SetLoginType(LoginType.Molo);

                var RSPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\moLo領航員";

                Microsoft.Win32.RegistryKey rs= Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RSPath);
                // If the key is missing, or either value is empty, control falls through to the
                // download prompt. For example, an InstallLocation of "C:\App" and a DisplayExe of
                // "x.exe" start "C:\App\x.exe".
                if( null != rs)
                {
                    rs.GetSubKeyNames();
                    rs.Close();
                    rs = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RSPath);
                    if (null != rs)
                    {
                        var InstallLocation = Convert.ToString(rs.GetValue("InstallLocation"));
                        var DisplayExe = Convert.ToString(rs.GetValue("DisplayExe"));
                        rs.Close();
                        if (!string.IsNullOrEmpty(InstallLocation) && !string.IsNullOrEmpty(DisplayExe))
                        {
                            System.Diagnostics.Process.Start(InstallLocation + @"\" + DisplayExe);
                            // This application exits right after starting the other program, and
                            // the return skips the prompt.
                            Application.Exit();
                            return;
                        }
                    }
                }

                // The download page opens only when the dialog returns OK.
                if (MessageBox.Show("您必須安裝\"moLo領航員\"才能登入星城,按下確定前往下載!", "提示", MessageBoxButtons.OK) == DialogResult.OK)
                {
                    Process.Start("https://www.molo.gs/DownLoadmoLo");
                }
            }
        }

        private void OpenMoloWeb() {
           // Error is checked first. When it is non-empty its text is shown, and Success is not
           // read.
           WebResult Result = ControlMgr.Instance.m_WebMgr.Get("https://m1.molo.gs/Getmolocode?Language=TW&Category=Login&Region=886&ServiceName=星城Online", 30000);
           if (!string.IsNullOrEmpty(Result.Error))
           {
               MessageBox.Show(Result.Error);
           }
           else
           {
               // A reply is accepted only as exactly two tab-separated fields with "1" first. For
               // example, "1\tXYZ" splits into ["1", "XYZ"] and XYZ is used as the code. Any other
               // shape, or a reply after this form was closed, is dropped without a message.
               string[] RData = Result.Success.Split(new char[]
				{
					'\t'
				});
               if (RData.Length == 2 && RData[0] == "1" && !base.IsDisposed)
               {
                   Result.Clear();
                   ControlMgr.Instance.SetLoginType(LoginType.MoloWeb);
                   // Controls must be used on the UI thread because this method runs on a worker
                   // thread, so the switch to the browser view and its page are marshalled with Invoke.
                   base.Invoke(new MethodInvoker(() =>
                {
                    this.SwitchLoginTypeFormVisible(false);
                    this.ClientBrowser.Navigate("https://m1.molo.gs/login.html?MoLoCode=" + RData[1]);
                }));
                   // Result is reassigned to the Post result, which passes 120000. The first reply
                   // was cleared just before, while its code was kept in RData[1].
                   Result = ControlMgr.Instance.m_WebMgr.Post("https://m1.molo.gs/moloconn", "MoLoCode=" + RData[1], 120000, "");
                   // Waits by polling every 10 ms until the Post result reports IsDone, which
                   // keeps this worker thread busy for the whole wait.
                   while (!Result.IsDone)
                   {
                       Thread.Sleep(10);
                   }
                   if (!string.IsNullOrEmpty(Result.Error))
                   {
                       MessageBox.Show(Result.Error);
                   }
                   else
                   {
                       string[] RData2 = Result.Success.Split(new char[]
						{
							'\t'
						});
                       // Applies the same two-field rule as the first reply. On a match only the
                       // second field, not the whole reply, goes to WriteLoginInfo. Any other
                       // reply is dropped without a message.
                       if (RData2.Length == 2 && RData2[0] == "1")
                       {
                           ControlMgr.Instance.WriteLoginInfo(RData2[1]);
                       }
                   }
               }
           }
        }

        /// <summary>
        /// Only records that a load finished. All reading of the page waits for UITick on the UI
        /// thread.
        /// </summary>
        private void ClientBrowser_DocumentCompleted(object Sender, WebBrowserDocumentCompletedEventArgs Args) {
            m_WebDocCompleted = true;
        }

        private void UITick_Tick(object Sender, EventArgs Args)
        {
            // Runs every 33 ms. It reads the page's "Token" element only after a document has
            // finished loading and only for FB login. The login info is written on every tick
            // while the token is non-empty.
            if (m_WebDocCompleted == true && ControlMgr.Instance.GetLoginType() == LoginType.FB)
            {
                string HtmlToken = string.Empty;
                try
                {
                    // Any exception while reading the page is written to the console and ends this
                    // tick, and the next tick tries again.
                    HtmlElement TokenElement = this.ClientBrowser.Document.GetElementById("Token");
                    if (TokenElement != null)
                    {
                        HtmlToken = TokenElement.InnerText;
                        if (!string.IsNullOrEmpty(HtmlToken) && HtmlToken.Length > 0)
                        {
                            ControlMgr.Instance.WriteLoginInfo(HtmlToken);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// components owns UITick, which was created with it, so disposing the container also
        /// disposes the timer before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ClientBrowser and CloseWebBtn start hidden, so the chooser is shown first. UITick is
        /// enabled here with a 33 ms interval, so it ticks from construction on. Controls added
        /// earlier sit in front. This puts CloseWebBtn over the top-right corner of ClientBrowser,
        /// and the buttons over the LoginTypeForm picture.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
            this.LoginTypeForm = new PictureBox();
            this.CloseBtn = new Button();
            this.ClientBrowser = new WebBrowser();
            this.SrvTypeCB = new ComboBox();
            this.AccountLb = new Label();
            this.PswLb = new Label();
            this.AccountInput = new TextBox();
            this.PswInput = new TextBox();
            this.OALoginBtn = new Button();
            this.UITick = new System.Windows.Forms.Timer(components);
            this.CloseWebBtn = new ImgButton();
            this.GuestBtn = new ImgButton();
            this.MoloBtn = new ImgButton();
            this.FbBtn = new ImgButton();
            ((ISupportInitialize)LoginTypeForm).BeginInit();
            ((ISupportInitialize)CloseWebBtn).BeginInit();
            ((ISupportInitialize)GuestBtn).BeginInit();
            ((ISupportInitialize)MoloBtn).BeginInit();
            ((ISupportInitialize)FbBtn).BeginInit();
            this.SuspendLayout();
            this.LoginTypeForm.Location = new System.Drawing.Point(110, 194);
            this.LoginTypeForm.Name = "LoginTypeForm";
            this.LoginTypeForm.Size = new System.Drawing.Size(580, 214);
            this.LoginTypeForm.TabIndex = 0;
            this.LoginTypeForm.TabStop = false;
            this.CloseBtn.Image = global::AlleMex.Properties.Resources.close_1;
            this.CloseBtn.Location = new System.Drawing.Point(642, 220);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(28, 28);
            this.CloseBtn.TabIndex = 1;
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.ClientBrowser.Location = new System.Drawing.Point(140, 105);
            this.ClientBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.ClientBrowser.Name = "ClientBrowser";
            this.ClientBrowser.Size = new System.Drawing.Size(520, 392);
            this.ClientBrowser.TabIndex = 8;
            this.ClientBrowser.Visible = false;
            this.SrvTypeCB.DropDownStyle = ComboBoxStyle.DropDownList;
            this.SrvTypeCB.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.SrvTypeCB.FormattingEnabled = true;
            this.SrvTypeCB.ItemHeight = 16;
            this.SrvTypeCB.Location = new System.Drawing.Point(12, 12);
            this.SrvTypeCB.Name = "SrvTypeCB";
            this.SrvTypeCB.Size = new System.Drawing.Size(120, 24);
            this.SrvTypeCB.TabIndex = 10;
            this.AccountLb.BackColor = System.Drawing.Color.Transparent;
            this.AccountLb.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.AccountLb.ForeColor = System.Drawing.Color.White;
            this.AccountLb.Location = new System.Drawing.Point(260, 16);
            this.AccountLb.Name = "AccountLb";
            this.AccountLb.Size = new System.Drawing.Size(42, 24);
            this.AccountLb.TabIndex = 11;
            this.AccountLb.Text = "帳號";
            this.PswLb.BackColor = System.Drawing.Color.Transparent;
            this.PswLb.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.PswLb.ForeColor = System.Drawing.Color.White;
            this.PswLb.Location = new System.Drawing.Point(260, 56);
            this.PswLb.Name = "PswLb";
            this.PswLb.Size = new System.Drawing.Size(42, 24);
            this.PswLb.TabIndex = 12;
            this.PswLb.Text = "密碼";
            this.AccountInput.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.AccountInput.Location = new System.Drawing.Point(310, 12);
            this.AccountInput.MaxLength = 12;
            this.AccountInput.Name = "AccountInput";
            this.AccountInput.Size = new System.Drawing.Size(140, 27);
            this.AccountInput.TabIndex = 13;
            this.AccountInput.WordWrap = false;
            this.PswInput.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.PswInput.Location = new System.Drawing.Point(310, 52);
            this.PswInput.MaxLength = 20;
            this.PswInput.Name = "PswInput";
            this.PswInput.Size = new System.Drawing.Size(140, 27);
            this.PswInput.TabIndex = 14;
            this.PswInput.UseSystemPasswordChar = true;
            this.PswInput.WordWrap = false;
            this.OALoginBtn.BackColor = System.Drawing.Color.SkyBlue;
            this.OALoginBtn.Font = new System.Drawing.Font("新細明體", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 136);
            this.OALoginBtn.ForeColor = System.Drawing.Color.Navy;
            this.OALoginBtn.Location = new System.Drawing.Point(470, 52);
            this.OALoginBtn.Name = "OALoginBtn";
            this.OALoginBtn.Size = new System.Drawing.Size(64, 28);
            this.OALoginBtn.TabIndex = 15;
            this.OALoginBtn.Text = "登入";
            this.OALoginBtn.UseVisualStyleBackColor = false;
            this.UITick.Enabled = true;
            this.UITick.Interval = 33;
            this.UITick.Tick += new EventHandler(this.UITick_Tick);
            this.CloseWebBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.CloseWebBtn.Cursor = Cursors.Hand;
            this.CloseWebBtn.DisableImg = null;
            this.CloseWebBtn.HoverImg = null;
            this.CloseWebBtn.Image = global::AlleMex.Properties.Resources.close_1;
            this.CloseWebBtn.Location = new System.Drawing.Point(636, 105);
            this.CloseWebBtn.Name = "CloseWebBtn";
            this.CloseWebBtn.NormalImg = null;
            this.CloseWebBtn.PressedImg = null;
            this.CloseWebBtn.Size = new System.Drawing.Size(24, 24);
            this.CloseWebBtn.TabIndex = 9;
            this.CloseWebBtn.TabStop = false;
            this.CloseWebBtn.UIParent = this;
            this.CloseWebBtn.Visible = false;
            this.GuestBtn.Cursor = Cursors.Hand;
            this.GuestBtn.DisableImg = null;
            this.GuestBtn.HoverImg = null;
            this.GuestBtn.Location = new System.Drawing.Point(512, 250);
            this.GuestBtn.Name = "GuestBtn";
            this.GuestBtn.NormalImg = null;
            this.GuestBtn.PressedImg = null;
            this.GuestBtn.Size = new System.Drawing.Size(114, 108);
            this.GuestBtn.TabIndex = 7;
            this.GuestBtn.TabStop = false;
            this.GuestBtn.UIParent = this;
            this.MoloBtn.Cursor = Cursors.Hand;
            this.MoloBtn.DisableImg = null;
            this.MoloBtn.HoverImg = null;
            this.MoloBtn.Location = new System.Drawing.Point(350, 250);
            this.MoloBtn.Name = "MoloBtn";
            this.MoloBtn.NormalImg = null;
            this.MoloBtn.PressedImg = null;
            this.MoloBtn.Size = new System.Drawing.Size(114, 108);
            this.MoloBtn.TabIndex = 6;
            this.MoloBtn.TabStop = false;
            this.MoloBtn.UIParent = this;
            this.FbBtn.Cursor = Cursors.Hand;
            this.FbBtn.DisableImg = null;
            this.FbBtn.HoverImg = null;
            this.FbBtn.Location = new System.Drawing.Point(184, 250);
            this.FbBtn.Name = "FbBtn";
            this.FbBtn.NormalImg = null;
            this.FbBtn.PressedImg = null;
            this.FbBtn.Size = new System.Drawing.Size(114, 108);
            this.FbBtn.TabIndex = 5;
            this.FbBtn.TabStop = false;
            this.FbBtn.UIParent = this;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            base.ClientSize = new System.Drawing.Size(790, 588);
            base.Controls.Add(this.OALoginBtn);
            base.Controls.Add(this.PswInput);
            base.Controls.Add(this.AccountInput);
            base.Controls.Add(this.PswLb);
            base.Controls.Add(this.AccountLb);
            base.Controls.Add(this.SrvTypeCB);
            base.Controls.Add(this.CloseWebBtn);
            base.Controls.Add(this.GuestBtn);
            base.Controls.Add(this.MoloBtn);
            base.Controls.Add(this.FbBtn);
            base.Controls.Add(this.CloseBtn);
            base.Controls.Add(this.LoginTypeForm);
            base.Controls.Add(this.ClientBrowser);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "LoginForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "星城Online";
            base.FormClosed += new FormClosedEventHandler(this.LoginType_FormClosed);
            base.Load += new EventHandler(this.LoginType_Load);
            ((ISupportInitialize)LoginTypeForm).EndInit();
            ((ISupportInitialize)CloseWebBtn).EndInit();
            ((ISupportInitialize)GuestBtn).EndInit();
            ((ISupportInitialize)MoloBtn).EndInit();
            ((ISupportInitialize)FbBtn).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
