using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.ObjectModel;


namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// Map information
    /// </summary>
    public class MapInfo
    {
        #region Fields

        /// <summary>
        /// Set by Rotation and ScreenWidth/ScreenHeight, so the next DrawingSize read rebuilds the
        /// cached size instead of returning a stale one.
        /// </summary>
        private bool needUpdateDrawingSize = false;
        /// <summary>
        /// Set by Rotation and CurrentBound, so the next DrawingBound read rebuilds the cached
        /// bound.
        /// </summary>
        private bool needUpdateDrawingBound = false;
        private double rotation = 0;
        private double screenWidth;
        private double screenHeight;
        private GeoSize drawingSize;
        private GeoBound drawingBound;
        private GeoBound currentBound;
        private Collection<double> scales;
        private SpatialReference spatialReferecnce;
        private double currentScale;
        private GeoPoint currentCenter;
        private GeoUnit mapUnit;
        private GeoBound maxBound;
        private int scaleLevelIndex;
        private bool inAnimation;

        #endregion

        #region Constructors
        
        /// <summary>
        /// Creates an instance of this type.
        /// </summary>
        public MapInfo()
        {
            this.scales = new Collection<double>();
        }
 
        #endregion

        #region Properties

        /// <summary>
        /// Gets the drawing size
        /// </summary>
        public GeoSize DrawingSize
        {
            get
            {
                // The size is cached and rebuilt only on first use or after a screen size or
                // rotation change.
                if (drawingSize == null || needUpdateDrawingSize)
                {
                    drawingSize = new GeoSize(ScreenWidth, ScreenHeight);
                    
                    // When rotated, the area must be a square whose side is the screen diagonal,
                    // so the rotated screen fits in any direction. For a 300 x 400 screen the side
                    // is 500.
                    if (Rotation != 0) 
                    {
                        // The cast to int truncates, so a 100 x 100 screen gives 141 rather than
                        // 141.42.
                        var rotatedSize = (int)(Math.Sqrt(ScreenWidth * ScreenWidth + ScreenHeight * ScreenHeight));
                        drawingSize.Width = rotatedSize;
                        drawingSize.Height = rotatedSize;
                    }

                    // The flag is cleared only after the new size is stored, so a throw leaves it
                    // set for a retry.
                    needUpdateDrawingSize = false;
                }
                
                return drawingSize;
            }
        }

        /// <summary>
        /// Gets the bound of mapview's drawing area. 
        /// Note: When the rotation is not 0, the bound is enlarged to include the rotated current bound
        /// </summary>
        public GeoBound DrawingBound
        {
            get
            {
                // CurrentBound must be set before the first read, or building the bound from it
                // fails on null.
                if (drawingBound == null || needUpdateDrawingBound)
                {
                    // Built from a new GeoBound holding CurrentBound's corners, so later changes
                    // here are kept apart from the object given to CurrentBound.
                    drawingBound = new GeoBound(CurrentBound.MinX, CurrentBound.MinY, CurrentBound.MaxX, CurrentBound.MaxY);
                    drawingBound = drawingBound.GetRotationToInclude(Rotation);
                    needUpdateDrawingBound = false;
                }

                return drawingBound;
            }
        }

        /// <summary>
        /// Gets or sets the reference of map and graphics.
        /// </summary>
        public SpatialReference SpatialReference
        {
            get
            {
                return spatialReferecnce;
            }
            set
            {
                this.spatialReferecnce = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the current map scale.
        /// </summary>
        public double CurrentScale
        {
            get
            {
                return currentScale;
            }
            set
            {
                currentScale = value;
            }
        }

        /// <summary>
        /// Gets the current map resolution.
        /// </summary>
        public double CurrentResolution
        {
            get
            {
                // Derived on every read from CurrentScale and MapUnit, so it always follows
                // whichever was set last.
                return GeoConversion.ConvertToResolution(CurrentScale, MapUnit);
            }
        }
        
        /// <summary>
        /// Gets or sets the current center of map.
        /// </summary>
        public GeoPoint CurrentCenter
        {
            get
            {
                return currentCenter;
            }
            set
            {
                currentCenter = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        public double Rotation
        {
            get
            {
                return rotation;
            }
            set
            {                
                rotation = value;
                // Both caches depend on rotation, so both are marked for rebuild.
                needUpdateDrawingSize = true;
                needUpdateDrawingBound = true;
            }
        }

        /// <summary>
        /// Gets or sets the unit of map.
        /// </summary>
        public GeoUnit MapUnit
        {
            get
            {
                return mapUnit;
            }
            set
            {
                mapUnit = value;
            }
        }

        /// <summary>
        /// Gets or sets the width of screen.
        /// </summary>
        public double ScreenWidth
        {
            get
            {
                return screenWidth;
            }
            set
            {                
                screenWidth = value;
                needUpdateDrawingSize = true;
            }
        }

        /// <summary>
        /// Gets or sets the height of screen.
        /// </summary>
        public double ScreenHeight
        {
            get
            {
                return screenHeight;
            }
            set
            {                
                screenHeight = value;
                needUpdateDrawingSize = true;
            }
        }

        /// <summary>
        /// Gets or sets the max bound of map.
        /// </summary>
        public GeoBound MaxBound
        {
            get
            {
                return maxBound;
            }
            set
            {
                maxBound = value;
            }
        }

        /// <summary>
        /// Gets all of the scales.
        /// </summary>
        public Collection<double> Scales
        {
            get { return scales; }
        }

        /// <summary>
        /// Gets or sets the current bound.
        /// </summary>
        public GeoBound CurrentBound
        {
            get
            {
                return currentBound;
            }
            set
            {                
                currentBound = value;             
                // Only the drawing bound depends on the current bound, so the cached drawing size
                // stays valid.
                needUpdateDrawingBound = true;
            }
        }

        /// <summary>
        /// Gets or sets the scale level index.
        /// </summary>
        public int ScaleLevelIndex
        {
            get
            {
                return scaleLevelIndex;
            }
            set
            {
                scaleLevelIndex = value;
            }
        }

        /// <summary>
        /// Gets the real value of scale level. 
        /// </summary>
        public double ScaleLevelValue
        {
            get
            {
                // ScaleLevelIndex is not range-checked when set. A value outside 0..Scales.Count-1
                // throws here on read.
                return scales[ScaleLevelIndex];
            }
        }

        /// <summary>
        /// Gets or sets a value whether in zooming animation. 
        /// </summary>
        public bool InAnimation
        {
            get
            {
                return inAnimation;
            }
            set
            {
                inAnimation = value;
            }
        }

        #endregion        
    }
}
