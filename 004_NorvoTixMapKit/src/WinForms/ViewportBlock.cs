/*
 * Shows a one-line text readout of the map's center, scale and bound whenever the connected map's
 * bound changes. The handler keeps a Proj4Projection whose target is WGS84 and whose source
 * follows the map's spatial reference or unit. When reprojection is possible it converts the
 * center and bound, then passes them to DrawView. DrawView joins the sections selected by
 * ViewportInfoTypes, each padded to a fixed width, and outside Mono clips the control's region to
 * the measured text on the aligned side.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.WinForms
{
    [ToolboxBitmap(typeof(ViewportBlock), "Resources.ViewportBlock.icon.bmp")]
    public class ViewportBlock : MapTool
    {
        /// <summary>
        /// Reused across events; its source is replaced only when it no longer matches the map.
        /// </summary>
        private Proj4Projection projection;

        private ViewportInfoTypes viewportInfoTypes;

        private Label messageLabel;

        #region Fields

        private static readonly char SeperatorChar = ' ';

        /// <summary>
        /// Points are padded with SeperatorChar to 30 characters and the scale number to 15, so
        /// sections keep their column positions; longer text is not cut.
        /// </summary>
        private static readonly int PointValueMaxLength = 30;
        private static readonly int ValueMaxLength = 15;

        #endregion Fields

        #region Contructor
        public ViewportBlock()
        {
            this.InitializeComponent();
            // All sections are shown until ViewportInfoTypes is changed.
            this.viewportInfoTypes = ViewportInfoTypes.All;
            this.projection = new Proj4Projection();
            this.projection.TargetSpatialReference = SpatialReferences.GetWgs84();
        }

        #endregion Contructor

        public override void ConnectTo(MapControl map)
        {
            base.ConnectTo(map);
            if (map != null)
            {
                map.CurrentBoundChanged -= this.Map_CurrentBoundChanged;
                map.CurrentBoundChanged += new EventHandler<Geometries.BoundChangedEventArgs>(this.Map_CurrentBoundChanged);
            }
        }

        #region Helper Method

        private void Map_CurrentBoundChanged(object sender, Geometries.BoundChangedEventArgs e)
        {
            // Works from the sender, so nothing is drawn for events raised by anything other than
            // a MapControl.
            MapControl mapControl = sender as MapControl;
            if (mapControl != null)
            {
                GeoPoint center = mapControl.Viewport.WorldCenter;
                GeoBound newBound = e.NewBound;
                // The source is rebuilt when it is unset, when the map unit has changed, or when
                // the map has a spatial reference with different Proj4 text. A map without a
                // spatial reference falls back to one derived from its unit.
                if (this.projection.SourceSpatialReference == null ||
                    this.projection.SourceSpatialReference.Unit != mapControl.MapUnit ||
                    (mapControl.SpatialReference != null &&
                    this.projection.SourceSpatialReference.Proj4 != mapControl.SpatialReference.Proj4))
                {
                    this.projection.SourceSpatialReference = mapControl.SpatialReference != null ?
                        mapControl.SpatialReference : ToSpatialReference(mapControl.MapUnit);
                }

                // When reprojection is not possible, the map's own coordinates are shown
                // unconverted.
                if (this.projection.CanReproject)
                {
                    center = this.projection.ConvertToTarget(center);
                    newBound = this.projection.ConvertToTarget(newBound);
                }

                this.DrawView(center, mapControl.Viewport.WorldScale,
                    new GeoPoint(newBound.UpperLeft), new GeoPoint(newBound.LowerRight));
            }
        }

        private void DrawView(GeoPoint cen, double scale, GeoPoint upLeft, GeoPoint lowRight)
        {
            string centerAsString = string.Empty;
            // Sections are appended in the order center, scale, bound; a cleared flag leaves its
            // section out, and with no flags set the label is emptied.
            if (this.viewportInfoTypes.HasFlag(ViewportInfoTypes.Center))
            {
                centerAsString = MessageOfCenter(cen);
            }
            if (this.viewportInfoTypes.HasFlag(ViewportInfoTypes.Scale))
            {
                centerAsString += MessageOfScale(scale);
            }
            if (this.viewportInfoTypes.HasFlag(ViewportInfoTypes.Bound))
            {
                centerAsString += MessageOfBound(upLeft, lowRight);
            }
            this.messageLabel.Text = centerAsString;
            // Measuring against a very large size gives the unwrapped text extent that the region
            // width is based on.
            SizeF textSize = (SizeF)this.messageLabel.GetPreferredSize(new Size(100000, 100000));
            if (PlatformHelper.IsMono())
                return;
            // The visible part is the text width plus 5 pixels at the aligned edge. For example,
            // Width 890 with 300-pixel text and MiddleRight gives x = 585 and width 305. Any other
            // alignment keeps the current region.
            if (this.TextAlign == ContentAlignment.MiddleLeft)
                this.Region = new Region(new Rectangle(0, 0, (int)(textSize.Width + 5), this.Height));
            else
            {
                if (this.TextAlign == ContentAlignment.MiddleRight)
                    this.Region = new Region(new Rectangle((int)(this.Width - textSize.Width - 5), 0, (int)(textSize.Width) + 5, this.Height));
            }
        }

        /// <summary>
        /// Degrees map to WGS84, meters to spherical Mercator and feet to SRID 32074; any other
        /// unit yields null.
        /// </summary>
        private static SpatialReference ToSpatialReference(Geometries.GeoUnit geoUnit)
        {
            SpatialReference spatialReference = null;
            switch (geoUnit)
            {
                case Geometries.GeoUnit.Degree:
                    spatialReference = SpatialReferences.GetWgs84();
                    break;

                case Geometries.GeoUnit.Meter:
                    spatialReference = SpatialReferences.GetSphericalMercator();
                    break;

                case Geometries.GeoUnit.Feet:
                    spatialReference = SpatialReference.ParseSrid(32074);
                    break;
            }
            return spatialReference;
        }

        #endregion Helper Method

        #region Windows Form Designer

        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // messageLabel
            //
            this.messageLabel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.Location = new System.Drawing.Point(0, 0);
            this.messageLabel.Name = "ViewportLabel";
            this.messageLabel.Size = new System.Drawing.Size(890, 19);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // ViewportBlock
            //
            this.Controls.Add(this.messageLabel);
            this.Name = "ViewportBlock";
            this.Size = new System.Drawing.Size(890, 18);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer

        #region Tool Display

        private static string MessageOfCenter(GeoPoint center)
        {
            string centerAsString = PointToString(center);
            // The prefix is added after padding, so padding covers only the coordinate text.
            centerAsString = string.Format("Center : {0}", centerAsString);
            return centerAsString;
        }

        private static string PointToString(GeoPoint point)
        {
            string pointAsString = string.Empty;
            if (point != null)
                pointAsString = point.ToString(DecimalDegreeFormat.DegreesMinutesSeconds, 0);
            while (pointAsString.Length < PointValueMaxLength)
                pointAsString += SeperatorChar.ToString();
            return pointAsString;
        }

        private static string MessageOfScale(double scale)
        {
            string scaleValueAsString = string.Empty;
            // A zero scale gives a blank field; otherwise N0 with invariant culture rounds and
            // groups thousands, so 12345.6 becomes "12,346".
            if (scale != 0)
                scaleValueAsString = scale.ToString(@"N0", CultureInfo.InvariantCulture);
            while (scaleValueAsString.Length < ValueMaxLength)
                scaleValueAsString += SeperatorChar.ToString();
            scaleValueAsString = string.Format("Scale : {0}", scaleValueAsString);
            return scaleValueAsString;
        }

        private static string MessageOfBound(GeoPoint upLeft, GeoPoint lowRight)
        {
            string boundAsString = string.Empty;
            // Upper-left comes first and lower-right second, each padded to 30 characters, so both
            // corners sit in fixed columns.
            boundAsString += PointToString(upLeft);
            boundAsString += PointToString(lowRight);
            boundAsString = string.Format("Bound : {0}", boundAsString);
            return boundAsString;
        }

        #endregion Tool Display

        #region Properties

        public ViewportInfoTypes ViewportInfoTypes
        {
            get
            {
                return this.viewportInfoTypes;
            }

            set
            {
                // Only stores the flags; the text changes at the next bound change, when DrawView
                // reads them.
                if (this.viewportInfoTypes != value)
                {
                    this.viewportInfoTypes = value;
                }
            }
        }

        /// <summary>
        /// Stored on the label, so the designer's MiddleLeft is the default, and DrawView reads it
        /// back to pick which side of the control stays visible.
        /// </summary>
        public ContentAlignment TextAlign
        {
            get { return this.messageLabel.TextAlign; }
            set
            {
                this.messageLabel.TextAlign = value;
            }
        }

        #endregion Properties
    }
}
