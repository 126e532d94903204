/*
 * Shows a caption label with a one-pixel black line under it and, below that, a base panel whose
 * docked content panel holds the user's controls. Text and TitleFont store their values and pass
 * them straight to the label. Because the label auto-sizes, any change in caption or font resizes
 * it and restacks the line and base panel underneath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using taldario.Controls.TabControl;

namespace taldario.Controls.TitlePanel
{
    /// <summary>
    /// Das TitlePanel ist ein normales Panel wie z.B. die GroupBox, mit dem Unterschied, dass immer eine TitelLine anstatt des Rahmens links oben
    /// gezeichnet wird. Der Font des Titels lässt sich einstellen.
    /// </summary>
    [Designer(typeof (TitlePanelDesigner))]
    public class TitlePanel : UserControl
    {
        private string _text = "Title";
        private Font _font = new Font("Arial", 13, FontStyle.Bold);

        public TitlePanel()
        {
            InitializeComponent();
            // Applies the default bold Arial 13 title font after the designer code built the
            // label.
            lblTitle.Font = _font;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Updates the label right away as well, so the caption changes while the panel is
                // displayed.
                lblTitle.Text = _text;
            }
        }

        public Font TitleFont
        {
            get { return _font; }
            set
            {
                _font = value;
                lblTitle.Font = _font;
            }
        }

        /// <summary>
        /// Content serialization lets the designer save the controls placed inside the content
        /// panel.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel ContentPanel
        {
            get { return contentPanel; }
        }

        private void TitlePanel_Load(object sender, EventArgs e)
        {
            // Replaces the designer text "label1" with the stored caption on load.
            lblTitle.Text = _text;
        }

        private void lblTitle_SizeChanged(object sender, EventArgs e)
        {
            // Restacks beneath the label: e.g. label Top 7 and Height 21 give line Top 28, base
            // panel Top 31 and, on a 233-pixel control, base panel Height 202.
            borderPanel.Top = lblTitle.Top + lblTitle.Height;
            basePanel.Top = borderPanel.Top + 3;
            basePanel.Height = Height - basePanel.Top;
        }


        #region "Designer-generierte Methoden"

        /// <summary>
        /// Die erforderliche Designervariable.
        /// </summary>
        private IContainer components;
        private Label lblTitle;
        private Panel borderPanel;
        private taldario.Controls.TabControl.ContentPanel contentPanel;
        private Panel basePanel;


        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.borderPanel = new System.Windows.Forms.Panel();
            this.basePanel = new System.Windows.Forms.Panel();
            this.contentPanel = new taldario.Controls.TabControl.ContentPanel();
            this.basePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Location = new System.Drawing.Point(3, 7);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "label1";
            this.lblTitle.SizeChanged += new System.EventHandler(this.lblTitle_SizeChanged);
            // 
            // borderPanel
            // 
            this.borderPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.borderPanel.BackColor = System.Drawing.Color.Black;
            this.borderPanel.Location = new System.Drawing.Point(5, 23);
            this.borderPanel.Name = "borderPanel";
            this.borderPanel.Size = new System.Drawing.Size(298, 1);
            this.borderPanel.TabIndex = 1;
            // 
            // basePanel
            // 
            this.basePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.basePanel.Controls.Add(this.contentPanel);
            this.basePanel.Location = new System.Drawing.Point(0, 30);
            this.basePanel.Name = "basePanel";
            this.basePanel.Size = new System.Drawing.Size(308, 203);
            this.basePanel.TabIndex = 0;
            // 
            // contentPanel
            // 
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(308, 203);
            this.contentPanel.TabIndex = 2;
            // 
            // TitlePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.basePanel);
            this.Controls.Add(this.borderPanel);
            this.Controls.Add(this.lblTitle);
            this.Name = "TitlePanel";
            this.Size = new System.Drawing.Size(308, 233);
            this.Load += new System.EventHandler(this.TitlePanel_Load);
            this.basePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
