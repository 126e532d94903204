/*
 * Draws a tab-style button with an optional left-hand icon, a caption beside it and
 * state-dependent borders and highlights, and raises SelectedChanged when its selection flips.
 * Clicking the button, or pressing Return, Enter or Space while it has focus, selects it and gives
 * it focus. Hover, focus, selection and caption changes each trigger a repaint, and OnPaint picks
 * its fill, lines and focus frame from these flags. Icons are resized to the DPI scale through
 * DpiHelper when they are assigned, and the button disposes the scaled copies it made.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace taldario.Controls.TabControl
{
    [Serializable]
    [TypeConverter(typeof (TabButtonConverter))]
    [ToolboxItem(false)]
    public class TabButton : Control
    {
        /// <summary>
        /// Handler signature for SelectedChanged.
        /// </summary>
        public delegate void SelectedChangedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Raised from the Selected setter only when the value actually changes.
        /// </summary>
        public event SelectedChangedDelegate SelectedChanged;

        public Color BorderColor { get; set; }
        public Color InactiveColor { get; set; }
        /// <summary>
        /// Backing store for the Font override; OnPaint draws the caption with this font, not with
        /// the base control's font.
        /// </summary>
        private Font _font = DefaultFont;


        private Image _image;

        /// <summary>
        ///     Das anzuzeigende Icon
        /// </summary>
        public Image Image
        {
            get { return _image; }
            set
            {
                // Null is stored as is. Otherwise the image is scaled once here, so OnPaint draws
                // the stored copy at its own size. A scaled copy made by an earlier set is released.
                Image oldImage = _image;
                _image = (value == null) ? value : ScaleImage(value);
                if ((oldImage != null) && (oldImage != value) && (DpiHelper.ScaleFactorX != 1)) oldImage.Dispose();
                Invalidate(false);
            }
        }

        /// <summary>
        /// Caption that OnPaint draws; setting it repaints the whole control.
        /// </summary>
        public string Text2
        {
            get { return _text; }

            set
            {
                _text = value;
                Invalidate();
            }
        }

        private string _text;

        /// <summary>
        /// Only stores the font; the new font shows at the next repaint.
        /// </summary>
        public override Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        /// <summary>
        ///     Property, ob der Tab ausgewählt ist
        /// </summary>
        public bool Selected
        {
            get { return isSelected; }
            // Always repaints, but raises SelectedChanged only on a real change, so setting true
            // on an already selected tab just redraws it.
            set
            {
                bool wasSelected = isSelected;
                isSelected = value;
                Invalidate();
                if ((wasSelected != value) && (SelectedChanged != null))
                {
                    SelectedChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Repaint on focus changes so the dashed focus frame in OnPaint appears or disappears.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Keyboard activation goes through OnClick, so the Click handler selects and focuses
            // the button just as a mouse click does.
            if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Space))
            {
                OnClick(new EventArgs());
            }
        }

        /// <summary>
        /// InitializeComponent sets Name to "TabButton", so the initial caption copied from Name is
        /// "TabButton".
        /// </summary>
        public TabButton()
        {
            InitializeComponent();
            BorderColor = Color.FromArgb(199, 199, 199);
            InactiveColor = Color.FromArgb(224, 224, 224);
            Text2 = Name;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Selected tabs fill with BackColor, all others with InactiveColor.
            Color backgroundcolour = BackColor;
            if (!isSelected)
            {
                backgroundcolour = InactiveColor;
            }

            using (SolidBrush backgroundBrush = new SolidBrush(backgroundcolour))
                e.Graphics.FillRectangle(backgroundBrush,
                                         0, 0,
                                         Width, Height);

            if (_image != null)
            {
                // The icon is centred inside a square of side Height at the left edge; e.g. Height
                // 40 and a 16x16 icon give the rectangle (12, 12, 16, 16).
                Rectangle r = new Rectangle(Height/2 - _image.Width/2,
                                            Height/2 - _image.Height/2,
                                            _image.Width,
                                            _image.Height);
                e.Graphics.DrawImage(_image, r);
            }
            using (StringFormat sf = new StringFormat())
            {
                sf.LineAlignment = StringAlignment.Center;
                // The caption fills the rest of the width to the right of that square and is
                // centred vertically; at the default 270x103 size the text box is (103, 0, 167,
                // 103).
                e.Graphics.DrawString(Text2, _font, Brushes.Black, new Rectangle(Height, 0, (Width - Height), Height), sf);
            }

            // Column 0 is painted in the parent's back colour, and the visible border starts at
            // column 1.
            if (Parent != null)
                using (Pen parentPen = new Pen(Parent.BackColor))
                    e.Graphics.DrawLine(parentPen, 0, 0, 0, Height);

            using (Pen myPen = new Pen(BorderColor))
            {
                e.Graphics.DrawLine(myPen, 1, 0, 1, Height); //Vertical line
                e.Graphics.DrawLine(myPen, 1, Height - 1, Width, Height - 1); //Horizontal line
                // Only unselected tabs get a right edge line, so a selected tab has no border on
                // its right side.
                if (!isSelected)
                {
                    e.Graphics.DrawLine(myPen, Width - 1, 0, Width - 1, Height - 1); //Vertical Line 2
                }
            }

            // Semi-transparent red lines over columns 0 and 1 mark a hovered or selected tab.
            if (isHovered || isSelected)
            {
                using (Pen myPenRed = new Pen(Color.FromArgb(160, 208, 0, 0)))
                {
                    e.Graphics.DrawLine(myPenRed, 0, 1, 0, Height - 2); //Side line on the left
                    e.Graphics.DrawLine(myPenRed, 1, 0, 1, Height - 1); //Side line on the left (2)
                }
            }

            if (this.Focused)
            {
                // Drawn in the colour of the other state, so it stands out from the fill.
                using (Pen myFokusPen = new Pen(isSelected ? InactiveColor : BackColor))
                {
                    myFokusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    // Dashed frame inset 5 pixels on every side.
                    e.Graphics.DrawRectangle(myFokusPen, new Rectangle(5, 5, Width - 10, Height - 10));
                }
            }
        }

        private void doHover(bool hover)
        {
            // Skips repainting when the hover state has not changed.
            if (isHovered == hover)
            {
                return;
            }

            isHovered = hover;
            Invalidate();
        }


        private void TabButton_MouseEnter(object sender, EventArgs e)
        {
            doHover(true);
        }

        private void TabButton_MouseLeave(object sender, EventArgs e)
        {
            doHover(false);
        }

        /// <summary>
        /// Wired to Click in InitializeComponent; Focus follows the selection, and the focus change
        /// repaints once more through OnGotFocus.
        /// </summary>
        private void TabButton_Click(object sender, EventArgs e)
        {
            Selected = true;
            this.Focus();
        }

        private void TabButton_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hover flag, set from MouseEnter and MouseLeave through doHover.
        /// </summary>
        private bool isHovered;
        /// <summary>
        /// Backing field of Selected, read directly by OnPaint.
        /// </summary>
        private bool isSelected;

        #region Image Skalierung

        /// <summary>
        /// Returns the image itself when ScaleFactorX is 1, otherwise a new bitmap at the size
        /// DpiHelper.Scale gives; this split matches the disposal checks in the Image setter and
        /// Dispose.
        /// </summary>
        private static Image ScaleImage(Image img)
        {
            if (img == null)
            {
                return img;
            }
            if (DpiHelper.ScaleFactorX == 1)
            {
                return img;
            }
            return ResizeImage(img, DpiHelper.Scale(img.Size));
        }

        private static Image ResizeImage(Image imgToResize, Size size)
        {
            // The new Bitmap is an independent resized copy owned by the caller; the source image
            // stays as it was.
            return new Bitmap(imgToResize, size);
        }

        #endregion

        #region "Vom Designer generierter Code"

        /// <summary>
        ///     Bereinigen der verwendeten Ressourcen
        /// </summary>
        /// <param name="disposing">
        ///     True, wenn verwaltete Ressourcen gelöscht werden sollen, ansonsten False.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The scaled copy of Image belongs to the button.
            if (disposing && (_image != null) && (DpiHelper.ScaleFactorX != 1))
            {
                _image.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Erforderliche Methode für die Designerunterstützung.
        ///     Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TabButton
            // 
            this.Name = "TabButton";
            this.Size = new System.Drawing.Size(270, 103);
            this.Click += new System.EventHandler(this.TabButton_Click);
            this.MouseEnter += new System.EventHandler(this.TabButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.TabButton_MouseLeave);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
