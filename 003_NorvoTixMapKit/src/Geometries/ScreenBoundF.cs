using System;
using System.Linq;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>  
    /// Represents the ScreenBound with a width, height, and location.   
    /// </summary>
    public class ScreenBoundF : Shared.IStorable
    {
        /// <summary>
        /// Max x-value of the rectangle.
        /// </summary>
        float maxX;

        /// <summary>
        /// Max y-value of the rectangle.
        /// </summary>
        float maxY;

        /// <summary>
        /// Min x-value of the rectangle.
        /// </summary>
        float minX;

        /// <summary>
        /// Min y-value of the rectangle.
        /// </summary>
        float minY;

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Geometries.ScreenBoundF class.
        /// </summary>
        public ScreenBoundF()
            : this(0.0f, 0.0f, 0.0f, 0.0f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the NorvoTix.MapKit.Geometries.ScreenBoundF class.
        /// </summary>
        /// <param name="minX">Min x-value of the screen ScreenBound.</param>
        /// <param name="minY">Min y-value of the screen ScreenBound.</param>
        /// <param name="maxX">Max x-value of the screen ScreenBound.</param>
        /// <param name="maxY">Max y-value of the screen ScreenBound.</param>
        public ScreenBoundF(float minX, float minY, float maxX, float maxY)
        {
            // Arguments may come in either order; each axis is normalized so that min is never
            // greater than max after construction. For example, (10, 5, 2, 8) gives MinX 2, MinY
            // 5, MaxX 10, MaxY 8.
            this.minX = Math.Min(minX, maxX);
            this.minY = Math.Min(minY, maxY);
            this.maxX = Math.Max(minX, maxX);
            this.maxY = Math.Max(minY, maxY);
        }

        #region Public properties

        /// <summary>
        /// Gets the lower left coordinate of the screen ScreenBound.
        /// </summary>
        public ScreenCoordinateF LowerLeft
        {
            get
            {
                // Screen y grows downward here, so the lower edge is at maxY and the upper edge at
                // minY.
                return new ScreenCoordinateF(minX, maxY);
            }
        }

        /// <summary>
        /// Gets the lower right coordinate of the screen ScreenBound.
        /// </summary>
        public ScreenCoordinateF LowerRight
        {
            get
            {
                return new ScreenCoordinateF(maxX, maxY);
            }
        }

        /// <summary>
        /// Gets the upper left coordinate of the screen ScreenBound.
        /// </summary>
        public ScreenCoordinateF UpperLeft
        {
            get
            {
                // The upper left corner is the smallest x and the smallest y, which is the
                // rectangle's origin in screen space.
                return new ScreenCoordinateF(minX, minY);
            }
        }

        /// <summary>
        /// Gets the upper right coordinate of the screen ScreenBound.
        /// </summary>
        public ScreenCoordinateF UpperRight
        {
            get
            {
                return new ScreenCoordinateF(maxX, minY);
            }
        }

        /// <summary>
        /// Gets or sets the max x-value of the screen ScreenBound.
        /// </summary>
        public float MaxX
        {
            get
            {
                return maxX;
            }
            set
            {
                // The setters assign the value directly and do not reorder, so after a setter
                // runs, min may end up greater than max.
                maxX = value;
            }
        }

        /// <summary>
        /// Gets or sets the max y-value of the screen ScreenBound.
        /// </summary>
        public float MaxY
        {
            get
            {
                return maxY;
            }
            set
            {
                maxY = value;
            }
        }

        /// <summary>
        /// Gets or sets the min x-value of the screen ScreenBound.
        /// </summary>
        public float MinX
        {
            get
            {
                return minX;
            }
            set
            {
                minX = value;
            }
        }

        /// <summary>
        /// Gets or sets the min y-value of the screen ScreenBound.
        /// </summary>
        public float MinY
        {
            get
            {
                return minY;
            }
            set
            {
                minY = value;
            }
        }

        /// <summary>
        /// Gets the width of the screen ScreenBound.
        /// </summary>
        public float Width
        {
            get
            {
                // Abs keeps Width non-negative even when a setter has made minX greater than maxX.
                return Math.Abs(maxX - minX);
            }
        }

        /// <summary>
        /// Gets the height of the screen ScreenBound.
        /// </summary>
        public float Height
        {
            get
            {
                return Math.Abs(maxY - minY);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new instance of ScreenBound by using the coordinates of an existing ScreenBound.
        /// </summary>
        /// <returns>a new instance of ScreenBound.</returns>
        public ScreenBoundF Clone()
        {
            return new ScreenBoundF(this.minX, this.minY, this.maxX, this.maxY);
        }

        /// <summary>
        /// Converts any object to a <see cref="System.String"></see>.
        /// </summary>
        /// <returns>A String that represents the ScreenBound.</returns>
        public override string ToString()
        {
            // Rounding to four places here only affects display; the stored values keep full float
            // precision.
            return string.Format("ScreenBound({0}, {1}, {2}, {3})",
                Math.Round(this.minX, 4),
                Math.Round(this.minY, 4),
                Math.Round(this.maxX, 4),
                Math.Round(this.maxY, 4));
        }

        #endregion

        #region IStorable Members

        public void LoadFromXml(XElement state)
        {
            // Each value is parsed with the invariant culture so that text written by SaveAsXml
            // reads back the same on any device locale. A missing element fails at .Value before
            // any parse happens.
            this.MinX = float.Parse(state.Element("MinX").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            // Values are assigned through the setters, so a loaded min/max pair is not normalized
            // the way the constructor normalizes it.
            this.MaxX = float.Parse(state.Element("MaxX").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            this.MinY = float.Parse(state.Element("MinY").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
            this.MaxY = float.Parse(state.Element("MaxY").Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }

        public XElement SaveAsXml()
        {
            XElement screenBound = new XElement("ScreenBoundF");
            // The Type attribute records the runtime type's full name alongside the data.
            screenBound.SetAttributeValue("Type", this.GetType().FullName);
            // Values are written with the invariant culture, so the decimal separator is always
            // '.' and LoadFromXml can read the text back.
            screenBound.Add(new XElement("MinX")
            {
                Value = this.minX.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
            screenBound.Add(new XElement("MaxX")
            {
                Value = this.maxX.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
            screenBound.Add(new XElement("MinY")
            {
                Value = this.minY.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
            screenBound.Add(new XElement("MaxY")
            {
                Value = this.maxY.ToString(System.Globalization.CultureInfo.InvariantCulture)
            });
            return screenBound;
        }

        #endregion
    }
}
