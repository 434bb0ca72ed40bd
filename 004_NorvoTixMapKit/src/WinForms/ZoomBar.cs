/*
 * A two-button zoom control whose buttons call ZoomIn or ZoomOut on the connected map and do
 * nothing while no map is set. On load the control's region is cut down to the two button
 * rectangles, so the space around them is no longer part of the control; on Mono the region is
 * left unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    [ToolboxBitmap(typeof(ZoomBar), "Resources.ZoomBar.icon.bmp")]
    public class ZoomBar : MapTool
    {
        private Button zoomOutButton;
        private Button zoomInButton;

        public ZoomBar()
            : base()
        {
            // Handlers are attached after InitializeComponent because the buttons are created
            // there.
            this.InitializeComponent();
            this.zoomOutButton.Click += this.ZoomOutButton_Click;
            this.zoomInButton.Click += this.ZoomInButton_Click;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            GraphicsPath maskPath = new GraphicsPath();
            // Each rectangle is inset one pixel per side. For example, the zoom-in button at (3,3)
            // sized 40x40 gives (4,4,38,38), and zoom-out at (3,46) gives (4,47,38,38).
            maskPath.AddRectangle(new Rectangle(
                zoomInButton.Location.X + 1,
                zoomInButton.Location.Y + 1,
                zoomInButton.Size.Width - 2,
                zoomInButton.Size.Height - 2)
                );

            maskPath.AddRectangle(new Rectangle(
                zoomOutButton.Location.X + 1,
                zoomOutButton.Location.Y + 1,
                zoomOutButton.Size.Width - 2,
                zoomOutButton.Size.Height - 2));

            if (PlatformHelper.IsMono())
                return;
            this.Region = new Region(maskPath);
        }

        private void ZoomInButton_Click(object sender, EventArgs e)
        {
            if (Map != null)
                Map.ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, EventArgs e)
        {
            if (Map != null)
                Map.ZoomOut();
        }

        #region Windows Form Designer

        private void InitializeComponent()
        {
            this.zoomOutButton = new System.Windows.Forms.Button();
            this.zoomInButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // zoomOutButton
            //
            this.zoomOutButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.zoomOutButton.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.zoomOutButton.Location = new System.Drawing.Point(3, 46);
            this.zoomOutButton.Name = "ZoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size(40, 40);
            this.zoomOutButton.TabIndex = 1;
            this.zoomOutButton.Text = "-";
            this.zoomOutButton.UseVisualStyleBackColor = true;
            //
            // zoomInButton
            //
            this.zoomInButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.zoomInButton.ForeColor = System.Drawing.SystemColors.WindowFrame;
            this.zoomInButton.Location = new System.Drawing.Point(3, 3);
            this.zoomInButton.Name = "ZoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size(40, 40);
            this.zoomInButton.TabIndex = 2;
            this.zoomInButton.Text = "+";
            this.zoomInButton.UseVisualStyleBackColor = true;
            //
            // ZoomBar
            //
            this.Controls.Add(this.zoomInButton);
            this.Controls.Add(this.zoomOutButton);
            this.Name = "ZoomBar";
            this.Size = new System.Drawing.Size(46, 89);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer
    }
}
