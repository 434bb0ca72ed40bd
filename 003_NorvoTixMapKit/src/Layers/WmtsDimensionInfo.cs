/*
 * Holds one WMTS dimension: its identifier, its default value and its allowed values, a list that
 * starts empty.
 */
using System.Collections.Generic;

namespace NorvoTix.MapKit.Layers
{
    public class WmtsDimensionInfo
    {
        public WmtsDimensionInfo()
        {
            Values = new List<string>();
        }

        public string Id { get; set; }

        public string Default { get; set; }

        public List<string> Values { get; private set; }
    }
}
