/*
 * Base for fixed-size overlays drawn on top of the map in screen pixels. Subclasses supply
 * OnPaintCore and may override Invalidate to rebuild cached artwork. The public OnPaint calls
 * Invalidate first whenever Width or Height has changed since the last paint, then draws. Measure
 * combines the Alignment corner or edge with OffsetX and OffsetY to get the rectangle the overlay
 * occupies on a screen of a given size. Name also serves as the IKey key.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Geometries;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.WinForms
{
    public abstract class Adornment : IKey
    {
        private int width;
        private int height;
        /// <summary>
        /// Set only when Width or Height actually changes, and cleared in OnPaint after Invalidate
        /// has run.
        /// </summary>
        private bool isDirty;
        private string name;
        private int offsetX;
        private int offsetY;
        private GeoAlignment alignment;

        protected Adornment()
        {
            // Each instance gets its own GUID text by default, so keys from IKey.GetKey differ
            // unless Name is reassigned.
            Name = Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Width
        {
            get { return width; }
            set
            {
                // Assigning the current width leaves isDirty untouched, so no rebuild is
                // triggered.
                if (width == value)
                {
                    return;
                }
                width = value;
                isDirty = true;
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                if (height == value)
                {
                    return;
                }
                height = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Added after alignment, in pixels. Screen Y grows downward (the upper alignments use 0),
        /// so a positive OffsetY moves the overlay down.
        /// </summary>
        public int OffsetX
        {
            get { return offsetX; }
            set { offsetX = value; }
        }

        public int OffsetY
        {
            get { return offsetY; }
            set { offsetY = value; }
        }

        public GeoAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        protected abstract void OnPaintCore(Graphics graphics, MapInfo mapInfo);

        public void OnPaint(Graphics graphics, MapInfo mapInfo)
        {
            // Invalidate runs before the flag is cleared, so a subclass rebuild sees the new size.
            // The flag is cleared even if the subclass skipped its rebuild, for example because it
            // had no data yet.
            if (isDirty)
            {
                Invalidate();
                isDirty = false;
            }
            OnPaintCore(graphics, mapInfo);
        }

        /// <summary>
        /// The default does nothing; subclasses that cache a bitmap rebuild it here.
        /// </summary>
        protected virtual void Invalidate()
        {
        }

        public RectangleF Measure(double screenwidth, double screenHeight)
        {
            // Width and Height are used unchanged, so the rectangle has the overlay's own size at
            // the aligned point.
            ScreenCoordinateF location = GetLocation(screenwidth, screenHeight, Alignment);
            return new RectangleF(location.X, location.Y, Width, Height);
        }

        /// <summary>
        /// Example: on an 800x600 screen, a 120x25 overlay with LowerRight gets (680, 575); with
        /// OffsetX -10 the result is (670, 575). The centered cases split the free space in half.
        /// </summary>
        protected virtual ScreenCoordinateF GetLocation(double screenwidth, double screenHeight, GeoAlignment aligment)
        {
            float screenW = (float)screenwidth;
            float screenH = (float)screenHeight;
            ScreenCoordinateF location = null;
            switch (aligment)
            {
                case GeoAlignment.UpperRight:
                    location = new ScreenCoordinateF(screenW - Width, 0f);
                    break;
                case GeoAlignment.CenterRight:
                    location = new ScreenCoordinateF(screenW - Width, (screenH - Height) * 0.5f);
                    break;
                case GeoAlignment.LowerRight:
                    location = new ScreenCoordinateF(screenW - Width, screenH - Height);
                    break;
                case GeoAlignment.UpperCenter:
                    location = new ScreenCoordinateF((screenW - Width) * 0.5f, 0f);
                    break;
                case GeoAlignment.Center:
                    location = new ScreenCoordinateF((screenW - Width) * 0.5f, (screenH - Height) * 0.5f);
                    break;
                case GeoAlignment.LowerCenter:
                    location = new ScreenCoordinateF((screenW - Width) * 0.5f, screenH - Height);
                    break;
                case GeoAlignment.UpperLeft:
                    location = new ScreenCoordinateF(0f, 0f);
                    break;
                case GeoAlignment.CenterLeft:
                    location = new ScreenCoordinateF(0f, (screenH - Height) * 0.5f);
                    break;
                // Any alignment not listed above, including an undefined value, lands at the
                // bottom-left corner.
                default:
                    location = new ScreenCoordinateF(0f, screenH - Height);
                    break;
            }
            location.X += OffsetX;
            location.Y += OffsetY;
            return location;
        }

        /// <summary>
        /// Explicit implementation, so the key can only be reached through an IKey reference.
        /// </summary>
        string IKey.GetKey()
        {
            return Name;
        }
    }
}
