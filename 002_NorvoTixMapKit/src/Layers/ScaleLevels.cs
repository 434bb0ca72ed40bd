using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// A collection of available scale levels. This is descended from Collection of ScaleLevel objects.
    /// </summary>
    public class ScaleLevels : Collection<ScaleLevel>
    {
        /// <summary>
        /// Initializes a new ScaleLevels collection.
        /// Default scalelevels of the GoogleMaps Platform are used by default.
        /// </summary>
        public ScaleLevels()
        {
            // Level 0 has this scale and each of the twenty levels halves the one before. Level 1
            // is 295829515.3384032 and level 19 is about 1128.5.
            const double googleScaleOne = 591659030.6768064;
            double nextScale = googleScaleOne;
            int i = 0;
            while (i < 20)
            {
                Add(new ScaleLevel(nextScale));
                nextScale /= 2;
                i++;
            }
        }

        /// <summary>
        /// Returns a list of scales.
        /// </summary>
        /// <returns>An enumeration of scales contained in levels of this collection.</returns>
        public IEnumerable<double> GetScales()
        {
            // Lazily evaluated, so it reflects the levels present when enumerated, not when
            // called.
            return this.Select(s => s.Scale);
        }
    }
}
