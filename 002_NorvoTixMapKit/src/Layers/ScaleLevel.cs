using System.Linq;
using System.Xml.Linq;

using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Describes a scale level available to the layers with optional names.
    /// </summary>
    public partial class ScaleLevel : IStorable
    {
        private string name;
        private double scale;

        /// <summary>
        /// Initializes a new ScaleLevel object. Scale is 0 and name is unspecified.
        /// </summary>
        public ScaleLevel()
            : this(0)
        {
        }

        /// <summary>
        /// Initializes a new ScaleLevel object with a name.
        /// </summary>
        /// <param name="scale">The scale that this levels represents.</param>
        /// <param name="name">The name of this level.</param>
        public ScaleLevel(double scale, string name)
        {
            // Nothing is checked here: a zero or negative scale and a null name are stored as
            // given.
            this.scale = scale;
            this.name = name;
        }

        /// <summary>
        /// The name associated with this scale level.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The scale of this level.
        /// </summary>
        public double Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }

        /// <summary>
        /// Loads the settings from the provided xml element.
        /// </summary>
        /// <param name="state">The xml element to load settings from.</param>
        public void LoadFromXml(XElement state)
        {
            // These setting names must match those written by SaveAsXml.
            Name = state.ReadNamedString("Name");
            Scale = state.ReadNamedDouble("Scale");
        }

        /// <summary>
        /// Returns settings formatted in an Xml element.
        /// </summary>
        /// <returns>An Xml element containing the settings for this object.</returns>
        public XElement SaveAsXml()
        {
            // LoadFromXml reads "Name" and "Scale" back by these names, so rename them in both
            // places together.
            var result = this.StorageHeader("ScaleLevel");
            result.SaveNamedSetting("Name", Name);
            result.SaveNamedSetting("Scale", Scale);
            return result;
        }
    }
}
