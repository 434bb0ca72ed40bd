/*
 * Keeps an image overlay plus a list of features that is refilled from a feature source each time
 * the map invalidates the overlay. Invalidate sizes the image to the screen, empties the list and,
 * when the current scale is inside the MinScale–MaxScale window, loads the features intersecting
 * the current bound with the columns that GetRequiredFieldColumns names. Subclasses read the
 * result through DrawingFeatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Wpf
{
    public abstract class DynamicOverlay : Overlay, IDelayRefreshable
    {
        List<Feature> drawingFeatures;
       
        protected DynamicOverlay(FeatureSource dynamicSource)
        {
            // The default window accepts every scale of 1 or more.
            this.MaxScale = Double.MaxValue;
            this.MinScale = 1;

            this.DynamicImage = new Image();
            this.DynamicSource = dynamicSource;
            this.Container.Children.Add(this.DynamicImage);

            this.drawingFeatures = new List<Feature>();
        }

        public Image DynamicImage { get; set; }
        public FeatureSource DynamicSource { get; set; }

        protected List<Feature> DrawingFeatures { get { return this.drawingFeatures; } }

        public double MaxScale { get; set; }
        public double MinScale { get; set; }

        bool IDelayRefreshable.RequireRefresh { get { return true; } }
        /// <summary>
        /// Subclasses override this to ask the source for attribute columns; the base asks for
        /// none.
        /// </summary>
        protected virtual IEnumerable<string> GetRequiredFieldColumns()
        {
            return new string[0];
        }

        protected internal override void Invalidate(MapInfo mapInfo)
        {
            if (mapInfo == null)
                return;
            if (DynamicSource == null)
                return;

            this.DynamicImage.Width = mapInfo.ScreenWidth;
            this.DynamicImage.Height = mapInfo.ScreenHeight;

            // Clearing before the scale check leaves the list empty outside the window, so
            // features from an earlier view are not kept; with MinScale 1 and a current scale of
            // 0.5, no features remain.
            this.DrawingFeatures.Clear();

            if (mapInfo.CurrentScale <= MaxScale && mapInfo.CurrentScale >= MinScale)
            {
                List<Feature> features = this.DynamicSource.GetFeaturesIntersectsBound(
                    mapInfo.CurrentBound, this.GetRequiredFieldColumns()).ToList();

                this.DrawingFeatures.AddRange(features);
            }
        }
    }
}
