/*
 * ScaleLevel pairs a scale with a name and saves both to XML and loads them back. ScaleLevels is a
 * collection filled with 20 levels on construction, each at half the scale of the one before it.
 * GetRange looks up two levels by casting zoom-level enum values to list indices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
    public partial class ScaleLevel : IStorable
    {
        private string name;
        private double scale;

        /// <summary>
        /// The default level has scale 0 and an empty name.
        /// </summary>
        public ScaleLevel()
            : this(0)
        {
        }

        public ScaleLevel(double scale)
            : this(scale, string.Empty)
        {
        }

        public ScaleLevel(double scale, string name)
        {
            this.scale = scale;
            this.name = name;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double Scale
        {
            get { return scale; }
            set { scale = value; }            
        }

        public void LoadFromXml(XElement state)
        {
            Name = StorageHelper.ReadText(state, "Name");
            Scale = StorageHelper.ReadDouble(state, "Scale");
        }

        public XElement SaveAsXml()
        {
            // LoadFromXml reads back the same "Name" and "Scale" keys that are written here.
            XElement t = StorageHelper.CreateObjectRoot(this, "ScaleLevel");

            StorageHelper.AppendText(t,"Name",Name);
            StorageHelper.AppendDouble(t, "Scale",Scale);

            return t;
        }
    }

    public class ScaleLevels : Collection<ScaleLevel>
    {
        public ScaleLevels()
        {
            double factor = 5.916590306768064e+08;

            // Index i holds the starting factor divided by 2^i: index 1 is half of index 0, and
            // index 19 is index 0 divided by 524288.
            for (int i = 0; i < 20; i++)
            {
                Add(new ScaleLevel(factor));
                factor /= 2d;                
            }
        }

        public IEnumerable<double> GetScales()
        {
            // The query is lazy, so it reflects levels added or removed after it is called.
            return this.Select(s => s.Scale);
        }       

        /// <summary>
        /// The range from one zoom level's scale to another's; ScaleRange puts the smaller scale
        /// in MinScale whatever the order of the two levels.
        /// </summary>
        public ScaleRange GetRange(WorldwideZoomLevels fromLevel, WorldwideZoomLevels toLevel)
        {
            // An enum value whose integer is outside the current list bounds makes the indexer
            // throw ArgumentOutOfRangeException.
            return new ScaleRange(this[(int)toLevel].Scale, this[(int)fromLevel].Scale);
        }
    }
}
