/*
 * A PictureBox used as a button: it holds one image for each BtnStatus, and SetStatus shows the
 * image for the chosen state. Mouse handlers wired in InitializeComponent change the state: Hover
 * on enter, Pressed on button down, Hover again on release, Normal on leave. None of them act
 * while the state is Disable, so only a SetStatus call from code leaves that state.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace UserComponent
{
    public enum BtnStatus
    {
        Normal,
        Hover,
        Pressed,
        Disable
    };

    public class ImgButton : PictureBox
    {
        private Image m_NormalImg;
        private Image m_HoverImg;
        private Image m_PressedImg;
        private Image m_DisableImg;
        /// <summary>
        /// The default enum value is Normal, but Image stays unset until SetStatus is first called.
        /// </summary>
        private BtnStatus m_BtnStatus = new BtnStatus();
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Forwards to Parent so the parent control can be set from the designer's Custom Data
        /// category.
        /// </summary>
        [Description("Component Parent"), Category("Custom Data")]
        public System.Windows.Forms.Control UIParent
        {
            get { return this.Parent; }
            set { this.Parent = value; }
        }
        /// <summary>
        /// The image setters only store the reference; the display changes on the next SetStatus
        /// call, even if the button is already in that state.
        /// </summary>
        [Description("Normal Image"), Category("Custom Data")]
        public Image NormalImg
        {
            get { return m_NormalImg; }
            set { m_NormalImg = value; }
        }
        [Description("Hover Image"), Category("Custom Data")]
        public Image HoverImg
        {
            get { return m_HoverImg; }
            set { m_HoverImg = value; }
        }
        [Description("Pressed Image"), Category("Custom Data")]
        public Image PressedImg
        {
            get { return m_PressedImg; }
            set { m_PressedImg = value; }
        }
        [Description("Disable Image"), Category("Custom Data")]
        public Image DisableImg
        {
            get { return m_DisableImg; }
            set { m_DisableImg = value; }
        }
        public ImgButton()
        {
            this.InitializeComponent();
            this.Cursor = System.Windows.Forms.Cursors.Hand;
        }
        #region ---------- Custom ----------
        /// <summary>
        /// Stores the state and shows the matching image; if that image was never set, the button
        /// shows nothing. It also sets Enabled, false only for Disable, so a disabled button
        /// receives no mouse input until re-enabled here.
        /// </summary>
        public void SetStatus(BtnStatus Status)
        {
            m_BtnStatus = Status;
            switch(m_BtnStatus)
            {
                case BtnStatus.Normal:
                    Image = NormalImg;
                    break;
                case BtnStatus.Hover:
                    Image = HoverImg;
                    break;
                case BtnStatus.Pressed:
                    Image = PressedImg;
                    break;
                case BtnStatus.Disable:
                    Image = DisableImg;
                    break;
            }
            Enabled = (m_BtnStatus == BtnStatus.Disable ? false : true);
        }
        public BtnStatus GetBtnStatus()
        {
            return m_BtnStatus;
        }
        #endregion

        private void ImgButton_MouseEnter(object Sender, EventArgs Args)
        {
            if(m_BtnStatus != BtnStatus.Disable)
            {
                SetStatus(BtnStatus.Hover);
            }
        }

        private void ImgButton_MouseLeave(object Sender, EventArgs Args)
        {
            if (m_BtnStatus != BtnStatus.Disable)
            {
                SetStatus(BtnStatus.Normal);
            }
        }

        /// <summary>
        /// Releasing the mouse returns to Hover, not Normal, because the pointer is still over the
        /// button; MouseLeave later restores Normal.
        /// </summary>
        private void ImgButton_MouseUp(object Sender, MouseEventArgs Args)
        {
            if(m_BtnStatus != BtnStatus.Disable)
            {
                SetStatus(BtnStatus.Hover);
            }
        }
        private void ImgButton_MouseDown(object Sender, MouseEventArgs Args)
        {
            if (m_BtnStatus != BtnStatus.Disable)
            {
                SetStatus(BtnStatus.Pressed);
            }
        }

        private void ImgButton_Click(object sender, EventArgs e)
        {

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
        /// Subscribes the four mouse handlers. It runs once from the constructor; calling it again
        /// would add each handler twice.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ImgButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.ImgButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.ImgButton_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ImgButton_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
