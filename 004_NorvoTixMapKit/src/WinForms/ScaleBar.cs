/*
 * Shows a scale bar as a label whose width and text follow the map's scale. The constructor
 * precomputes a descending list of round distances, and ConnectTo subscribes to the map's bound
 * changes. On each change the largest distance that fits the control width is chosen, the label is
 * sized to it and labelled in m or km, and outside Mono the control's region is clipped to the
 * label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    [ToolboxBitmap(typeof(ScaleBar), "Resources.ScaleBar.icon.bmp")]
    public class ScaleBar : MapTool
    {
        private Label scaleLabel;

        /// <summary>
        /// Candidate distances in meters, stored largest first; SetScaleBarWidthAndText relies on
        /// this order.
        /// </summary>
        private Collection<double> scales;

        public ScaleBar()
            : base()
        {
            InitializeComponent();
            this.scales = new Collection<double>();
            double scale = 10000000;
            this.scales.Add(scale);
            while (scale > 10)
            {
                // The first two digits choose the divisor: an even pair such as "10" or "50"
                // halves the value and the odd "25" divides by 2.5. This gives 10,000,000,
                // 5,000,000, 2,500,000, 1,000,000, 500,000 and so on down to 25 and 10, and the
                // loop ends once 10 has been added.
                if (double.Parse(scale.ToString(CultureInfo.InvariantCulture)
                    .Substring(0, 2), CultureInfo.InvariantCulture) % 2 == 0)
                {
                    scale = scale / 2;
                }
                else
                {
                    scale = scale / 2.5;
                }
                this.scales.Add(scale);
            }
        }

        public override void ConnectTo(MapControl map)
        {
            base.ConnectTo(map);
            if (map != null)
            {
                // Removing before adding keeps a single subscription when ConnectTo runs again
                // with the same map.
                map.CurrentBoundChanged -= this.Map_CurrentBoundChanged;
                map.CurrentBoundChanged += new EventHandler<Geometries.BoundChangedEventArgs>(this.Map_CurrentBoundChanged);
            }
        }

        #region Helper Method

        private void Map_CurrentBoundChanged(object sender, Geometries.BoundChangedEventArgs e)
        {
            this.SetScaleBarWidthAndText(this.Map.Viewport.WorldScale);
            // On Mono the label is still resized, but the region is left unset.
            if (PlatformHelper.IsMono())
                return;
            // Clipping to the label's current bounds removes the area right of a shortened label
            // from the control.
            this.Region = new Region(new Rectangle(

                   this.scaleLabel.Location,
                   this.scaleLabel.Size));
        }

        private void SetScaleBarWidthAndText(double scale)
        {
            if (Map == null)
                return;

            double resolution = GeoConversion.ConvertToResolution(scale, Geometries.GeoUnit.Meter);
            // The first value narrower than the control wins. For example, with a resolution of
            // 100 and Width 120, 25,000 gives 250 and is skipped, while 10,000 gives 100, so the
            // label becomes 100 pixels wide and reads "10 km.". If no value fits, the label keeps
            // its previous width and text.
            foreach (double value in this.scales)
            {
                double width = value / resolution;
                if (width < Width)
                {
                    scaleLabel.Width = (int)width;
                    scaleLabel.Text = this.ConvertToStringWithUnit(value);
                    break;
                }
            }
        }

        /// <summary>
        /// Another example: 2500 gives "2.5 km." and 10 gives "10 m.".
        /// </summary>
        private string ConvertToStringWithUnit(double scale)
        {
            string valueAsString = scale.ToString(CultureInfo.InvariantCulture);
            // Values over three digits are shown in km by dividing by 1000, for
            // example 5000 becomes "5 km." and 500 becomes "500 m.".
            if (valueAsString.Length > 3)
            {
                valueAsString = (scale / 1000).ToString(CultureInfo.InvariantCulture);
                valueAsString += " km.";
            }
            else
            {
                valueAsString += " m.";
            }

            return valueAsString;
        }

        #endregion Helper Method

        #region Windows Form Designer

        /// <summary>
        /// The designer width of 120 pixels is the initial limit against which label widths are
        /// compared.
        /// </summary>
        private void InitializeComponent()
        {
            this.scaleLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // ScaleBarLabel
            //
            this.scaleLabel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.scaleLabel.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.scaleLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scaleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.scaleLabel.ForeColor = System.Drawing.Color.White;
            this.scaleLabel.Location = new System.Drawing.Point(0, 0);
            this.scaleLabel.Name = "ScaleBarLabel";
            this.scaleLabel.Padding = new System.Windows.Forms.Padding(2);
            this.scaleLabel.Size = new System.Drawing.Size(62, 18);
            this.scaleLabel.TabIndex = 0;
            this.scaleLabel.Text = "label1";
            //
            // ScaleBar
            //
            this.Controls.Add(this.scaleLabel);
            this.Name = "ScaleBar";
            this.Size = new System.Drawing.Size(120, 18);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer
    }
}
