/*
 * Shows the map's center, zoom level and visible bound in three outlined text labels taken from
 * the control template. Connecting a map subscribes to its bound changes. Each change reprojects
 * the center and bound into WGS84 when the map's spatial reference allows it, then writes the
 * label texts. The ViewportInfoTypes flags decide which labels are visible, and the font, stroke
 * and text properties are copied onto each label whenever any property of the control changes.
 * Label texts appear only once the template has been applied and a bound change has occurred.
 */
namespace NorvoTix.MapKit.Wpf
{
    using Geometries;
    using Layers;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media;
    using Utilities;

    public class ViewportBlock : MapTool
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ViewportBlock), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ViewportBlock), new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ViewportBlock), new FrameworkPropertyMetadata(new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecoration", typeof(TextDecorationCollection), typeof(ViewportBlock), new FrameworkPropertyMetadata(new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(ViewportBlock), new FrameworkPropertyMetadata(new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ViewportBlock), new FrameworkPropertyMetadata(TextWrapping.NoWrap, new PropertyChangedCallback(ViewportBlock.PropertyChanged)));
        /// <summary>
        /// These are flags, so several labels can show at once; by default center and scale are
        /// visible and the bound label is collapsed.
        /// </summary>
        public static readonly DependencyProperty ViewportInfoTypesProperty = DependencyProperty.Register("ViewportInfoTypes", typeof(ViewportInfoTypes), typeof(ViewportBlock), new PropertyMetadata((ViewportInfoTypes.Center | ViewportInfoTypes.Scale), new PropertyChangedCallback(ViewportBlock.ViewportInfoTypesChangedCallback)));

        /// <summary>
        /// Its target is fixed to WGS84 in the constructor; its source is replaced in
        /// OnCurrentBoundChanged whenever it no longer matches the map.
        /// </summary>
        private Proj4Projection projection;
        /// <summary>
        /// Template parts that stay null until OnApplyTemplate runs; every method that touches them
        /// checks for null except the three text properties below.
        /// </summary>
        private OutlineTextBlock centerLabel;
        private OutlineTextBlock scaleLabel;
        private OutlineTextBlock boundLabel;

        public ViewportBlock()
        {
            base.DefaultStyleKey = typeof(ViewportBlock);
            this.projection = new Proj4Projection();
            this.projection.TargetSpatialReference = SpatialReferences.GetWgs84();
        }

        /// <summary>
        /// Runs for every dependency property change, including inherited ones such as FontSize
        /// that have no callback here, so font changes also reach the labels.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            ViewportBlock.PropertyChanged(this, e);
        }

        public ViewportInfoTypes ViewportInfoTypes
        {
            get
            {
                return (ViewportInfoTypes)base.GetValue(ViewportInfoTypesProperty);
            }
            set
            {
                base.SetValue(ViewportInfoTypesProperty, value);
            }
        }

        /// <summary>
        /// Reads and writes the template label directly, so it requires the template to be applied
        /// and to contain CenterLabel; the next bound change overwrites any value set here.
        /// </summary>
        public string CenterText
        {
            get
            {
                return this.centerLabel.Text;
            }
            set
            {
                this.centerLabel.Text = value;
            }
        }

        public string ScaleText
        {
            get
            {
                return this.scaleLabel.Text;
            }
            set
            {
                this.scaleLabel.Text = value;
            }
        }

        public string BoundText
        {
            get
            {
                return this.boundLabel.Text;
            }
            set
            {
                this.boundLabel.Text = value;
            }
        }

        public Brush Stroke
        {
            get
            {
                return (Brush)base.GetValue(StrokeProperty);
            }
            set
            {
                base.SetValue(StrokeProperty, value);
            }
        }

        public double StrokeThickness
        {
            get
            {
                return (double)base.GetValue(StrokeThicknessProperty);
            }
            set
            {
                base.SetValue(StrokeThicknessProperty, value);
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)base.GetValue(TextAlignmentProperty);
            }
            set
            {
                base.SetValue(TextAlignmentProperty, value);
            }
        }

        public TextDecorationCollection TextDecorations
        {
            get
            {
                return (TextDecorationCollection)base.GetValue(TextDecorationsProperty);
            }
            set
            {
                base.SetValue(TextDecorationsProperty, value);
            }
        }

        public TextTrimming TextTrimming
        {
            get
            {
                return (TextTrimming)base.GetValue(TextTrimmingProperty);
            }
            set
            {
                base.SetValue(TextTrimmingProperty, value);
            }
        }

        public TextWrapping TextWrapping
        {
            get
            {
                return (TextWrapping)base.GetValue(TextWrappingProperty);
            }
            set
            {
                base.SetValue(TextWrappingProperty, value);
            }
        }

        protected override void ConnectTo(MapControl map)
        {
            if (map != null)
            {
                map.CurrentBoundChanged -= new EventHandler<BoundChangedEventArgs>(this.OnCurrentBoundChanged);
            }
            if (map != null)
            {
                map.CurrentBoundChanged += new EventHandler<BoundChangedEventArgs>(this.OnCurrentBoundChanged);
            }
            base.ConnectTo(map);
        }

        /// <summary>
        /// GetTemplateChild gives null for a missing part, which the null checks elsewhere
        /// tolerate, but a part of another type makes the cast throw. Visibility and style are
        /// applied here because callbacks that ran earlier had no labels to update.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.centerLabel = (OutlineTextBlock)base.GetTemplateChild("CenterLabel");
            this.scaleLabel = (OutlineTextBlock)base.GetTemplateChild("ScaleLabel");
            this.boundLabel = (OutlineTextBlock)base.GetTemplateChild("BoundLabel");
            UpdateLabelVisibility(this, this.ViewportInfoTypes);
            // Empty event args are enough, because PropertyChanged ignores them and restyles all
            // three labels.
            PropertyChanged(this, new DependencyPropertyChangedEventArgs());
        }

        private static void ViewportInfoTypesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied the labels are null and nothing changes;
            // OnApplyTemplate applies the current flags later.
            UpdateLabelVisibility((ViewportBlock)d, (ViewportInfoTypes)e.NewValue);
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewportBlock view = d as ViewportBlock;
            if (view != null)
            {
                view.UpdateLabelStyle(view.centerLabel);
                view.UpdateLabelStyle(view.boundLabel);
                view.UpdateLabelStyle(view.scaleLabel);
            }
        }

        private static void UpdateLabelVisibility(ViewportBlock b, ViewportInfoTypes c)
        {
            if (b.boundLabel != null)
            {
                // Collapsed rather than Hidden, so a hidden label takes no layout space.
                b.boundLabel.Visibility = c.HasFlag(ViewportInfoTypes.Bound) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (b.scaleLabel != null)
            {
                b.scaleLabel.Visibility = c.HasFlag(ViewportInfoTypes.Scale) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (b.centerLabel != null)
            {
                b.centerLabel.Visibility = c.HasFlag(ViewportInfoTypes.Center) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Null labels are skipped, so a template may leave out any of the three parts.
        /// </summary>
        private void UpdateLabelStyle(OutlineTextBlock label)
        {
            if (label != null)
            {
                label.FontFamily = base.FontFamily;
                label.FontSize = base.FontSize;
                label.FontStretch = base.FontStretch;
                label.FontStyle = base.FontStyle;
                label.FontWeight = base.FontWeight;
                label.Stroke = this.Stroke;
                label.StrokeThickness = this.StrokeThickness;
                label.TextAlignment = this.TextAlignment;
                label.TextDecorations = this.TextDecorations;
                label.TextTrimming = this.TextTrimming;
                label.TextWrapping = this.TextWrapping;
            }
        }

        private void OnCurrentBoundChanged(object sender, BoundChangedEventArgs e)
        {
            MapControl map = sender as MapControl;
            if (map != null)
            {
                GeoPoint p = map.Viewport.WorldCenter;
                GeoBound b = e.NewBound;
                // The source is rebuilt when none is set, when its unit differs from the map unit,
                // or when the map has its own spatial reference whose Proj4 text differs.
                // Otherwise the reference already built is reused across bound changes.
                if ((this.projection.SourceSpatialReference == null) || ((this.projection.SourceSpatialReference.Unit != map.MapUnit) || ((map.SpatialReference != null) && (this.projection.SourceSpatialReference.Proj4 != map.SpatialReference.Proj4))))
                {
                    // The map's own reference takes priority. Without one, a reference is picked
                    // from the map unit; this can be null for an unlisted unit, and a null source
                    // is checked again on the next change.
                    this.projection.SourceSpatialReference = (map.SpatialReference != null) ? map.SpatialReference : GetSpatialReferenceByMapUnit(map.MapUnit);
                }
                // Without reprojection, the center and bound keep the map's own coordinates but
                // are still formatted as degrees, minutes and seconds.
                if (this.projection.CanReproject)
                {
                    p = this.projection.ConvertToTarget(p);
                    b = this.projection.ConvertToTarget(b);
                }
                // A label is skipped while it does not exist: before the template is applied or
                // when the template has no such part.
                if (this.centerLabel != null)
                {
                    this.centerLabel.Text = $"Center : {p.ToString(DecimalDegreeFormat.DegreesMinutesSeconds, 0)}";
                }
                if (this.scaleLabel != null)
                {
                    // The snapped index is zero-based, so index 4 shows "Zoom 05", padded to two
                    // digits by D2. The scale follows with N0 group separators in the current
                    // culture, for example "(18,056 : 1)" for 18055.9 in English cultures.
                    this.scaleLabel.Text = $"Zoom {(GeoCommonHelper.GetSnappedScaleIndex(map.Viewport.WorldScale, map.Scales.GetScales()) + 1):D2} ({map.Viewport.WorldScale:N0} : 1)";
                }
                if (this.boundLabel != null)
                {
                    // The upper-left corner comes first, then the lower-right, each in reprojected
                    // coordinates when reprojection ran.
                    this.boundLabel.Text = $"Bound : {new GeoPoint(b.UpperLeft).ToString(DecimalDegreeFormat.DegreesMinutesSeconds, 0)} {new GeoPoint(b.LowerRight).ToString(DecimalDegreeFormat.DegreesMinutesSeconds, 0)}";
                }
            }
        }

        /// <summary>
        /// Maps a unit to a default spatial reference: degrees to WGS84, metres to spherical
        /// Mercator and feet to SRID 32074; any other unit returns null.
        /// </summary>
        private static SpatialReference GetSpatialReferenceByMapUnit(GeoUnit unit)
        {
            SpatialReference reference = null;
            switch (unit)
            {
                case GeoUnit.Degree:
                    reference = SpatialReferences.GetWgs84();
                    break;

                case GeoUnit.Meter:
                    reference = SpatialReferences.GetSphericalMercator();
                    break;

                case GeoUnit.Feet:
                    reference = SpatialReference.ParseSrid(32074);
                    break;
            }
            return reference;
        }
    }
}
