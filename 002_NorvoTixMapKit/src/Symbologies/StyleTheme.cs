using System;
using System.Collections.Generic;
using NorvoTix.MapKit.Shared;
using System.Xml.Linq;
using System.IO;
using NorvoTix.MapKit.Utilities;
using NorvoTix.MapKit.Layers;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a theme of maps
    /// </summary>
    public abstract class StyleTheme : IStorable
    {
        private ScaleLevels levels = new ScaleLevels();
        private KeyedCollection<Style> styles;

        /// <summary>
        /// when inherited by a derived class, expect to return a collection of styles.
        /// </summary>
        /// <returns>A collection of the styles.</returns>
        protected abstract IEnumerable<Style> GetStyles();

        /// <summary>
        /// Gets the styles.
        /// </summary>
        /// <value>The styles.</value>
        public KeyedCollection<Style> Styles
        {
            get
            {
                // The collection is built on first access from GetStyles and cached, so later
                // changes to Styles persist for this instance and GetStyles is not called again.
                if (styles == null)
                {
                    styles = new KeyedCollection<Style>();
                    this.GetStyles().ForEach(s => styles.Add(s));
                }
                return styles;
            }
        }

        /// <summary>
        /// Gets the Country style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style Country(bool useProperScale = false)
        {
            var style = this.Styles["Country"];
            if (!useProperScale)
            {
                // Every accessor returns a clone, so callers may change the result without
                // altering the shared style kept in Styles.
                return (Style)style.Clone();
            }
            // The range is taken between the country and world levels, and both bounds are set
            // from it, unlike the other accessors, which set only MaxScale.
            ScaleRange scaleRange = levels.GetRange(WorldwideZoomLevels.Level04_Country, WorldwideZoomLevels.Level01_World);
            Style countryStyle = (Style)style.Clone();
            countryStyle.MinScale = scaleRange.MinScale;
            countryStyle.MaxScale = scaleRange.MaxScale;
            return countryStyle;
        }

        /// <summary>
        /// Gets the Water style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style Water(bool useProperScale = false)
        {
            var style = Styles["Water"];
            if (!useProperScale)
            {
                return (Style)style.Clone();
            }
            Style waterStyle = (Style)style.Clone();
            // Only MaxScale is set, so the style stays visible from that level all the way in; the
            // index must exist in levels.
            waterStyle.MaxScale = levels[13].Scale;
            return waterStyle;
        }

        /// <summary>
        /// Gets the Building style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style Building(bool useProperScale = false)
        {
            var style = Styles["Building"];
            if (!useProperScale)
            {
                return (Style)style.Clone();
            }
            Style buildingStyle = (Style)style.Clone();
            buildingStyle.MaxScale = levels[14].Scale;
            return buildingStyle;
        }

        /// <summary>
        /// Gets the GrassLand style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style GrassLand(bool useProperScale = false)
        {
            var style = Styles["GrassLand"];
            if (!useProperScale)
            {
                return (Style)style.Clone();
            }
            Style grassLandStyle = (Style)style.Clone();
            grassLandStyle.MaxScale = levels[13].Scale;
            return grassLandStyle;
        }

        /// <summary>
        /// Gets the Stadium style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style Stadium(bool useProperScale = false)
        {
            var style = Styles["Stadium"];
            if (!useProperScale)
            {
                return (Style)style.Clone();
            }
            var stadiumStyle = (Style)style.Clone();
            stadiumStyle.MaxScale = levels[14].Scale;
            return stadiumStyle;
        }

        /// <summary>
        /// Gets the BaseLand style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style BaseLand(bool useProperScale = false)
        {
            // The flag is ignored; the base land style keeps its own scales at every zoom.
            return (Style)Styles["BaseLand"].Clone();
        }

        /// <summary>
        /// Gets the LocalRoad style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style LocalRoad(bool useProperScale = false)
        {
            // The result is always a new group named LocalRoad; without proper scales it holds
            // only the base road style.
            string name = "LocalRoad";
            var localRoad = new StyleGroup() { Name = name };
            localRoad.Styles.Add((Style)Styles[name].Clone());
            if (useProperScale)
            {
                // With proper scales the base style is capped at level 17, and the numbered
                // variants cover consecutive bands: 3 for 12 to 14, 2 for 14 to 16, and 1 for 16
                // to 17.
                localRoad.Styles[0].MaxScale = levels[17].Scale;

                // Themes must define LocalRoad1, LocalRoad2 and LocalRoad3 as well as LocalRoad,
                // or this lookup fails when proper scales are requested.
                var localRoad3 = (Style)Styles[name + "3"].Clone();
                localRoad3.MaxScale = levels[12].Scale;
                localRoad3.MinScale = levels[14].Scale;
                localRoad.Styles.Add(localRoad3);

                var localRoad2 = (Style)Styles[name + "2"].Clone();
                localRoad2.MaxScale = levels[14].Scale;
                localRoad2.MinScale = levels[16].Scale;
                localRoad.Styles.Add(localRoad2);

                var localRoad1 = (Style)Styles[name + "1"].Clone();
                localRoad1.MaxScale = levels[16].Scale;
                localRoad1.MinScale = levels[17].Scale;
                localRoad.Styles.Add(localRoad1);
            }
            return localRoad;
        }

        /// <summary>
        /// Gets the LocalRoadLabel style.
        /// </summary>
        /// <param name="useProperScale">A value indicating whether use the proper scales, the default is <true>false</true>.</param>
        /// <returns></returns>
        public Style LocalRoadLabel(string labelColumn, bool useProperScale = false)
        {
            var style = (Style)Styles["LocalRoadLabel"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            // The label column is applied after scaling and reaches nested label styles within
            // groups.
            SetLabelColumn(style, labelColumn);
            return style;
        }

        public Style PlacementLabel(string labelColumn, bool useProperScale = false)
        {
            var placement = (Style)Styles["PlacementLabel"].Clone();
            if (useProperScale)
            {
                placement.MaxScale = levels[14].Scale;
            }
            SetLabelColumn(placement, labelColumn);
            return placement;
        }

        public Style College(bool useProperScale = false)
        {
            var style = (Style)Styles["College"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Gate(bool useProperScale = false)
        {
            var style = (Style)Styles["Gate"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Hospital(bool useProperScale = false)
        {
            var style = (Style)Styles["Hospital"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Library(bool useProperScale = false)
        {
            var style = (Style)Styles["Library"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Museum(bool useProperScale = false)
        {
            var style = (Style)Styles["Museum"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Parking(bool useProperScale = false)
        {
            var style = (Style)Styles["Parking"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Post(bool useProperScale = false)
        {
            var style = (Style)Styles["Post"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }

        public Style Sport(bool useProperScale = false)
        {
            var style = (Style)Styles["Sport"].Clone();
            if (useProperScale)
            {
                style.MaxScale = levels[14].Scale;
            }
            return style;
        }
        internal static IconStyle CreateIconStyle(string name, string imageName)
        {
            // The image must be embedded under this resource prefix; the name is case-sensitive
            // and must match the file name exactly.
            string resourceName = string.Format("NorvoTix.MapKit.Resources.Images.{0}", imageName);
            Stream stream = PlatformSharedHelper.GetManifestResourceStream(resourceName);
            IconStyle iconStyle = new IconStyle(new GeoImage(stream));
            iconStyle.Name = name;
            return iconStyle;
        }

        /// <summary>
        /// Label styles receive the column directly; groups are walked recursively, and any other
        /// style type is left unchanged.
        /// </summary>
        private static void SetLabelColumn(Style style, string labelColumn)
        {
            Action<Style> action = tempLabelStyle =>
            {
                SetLabelColumn(tempLabelStyle, labelColumn);
            };

            LabelStyle label = style as LabelStyle;
            if (label != null)
            {
                label.DataColumn = labelColumn;
            }
            else
            {
                StyleGroup group = style as StyleGroup;
                if (group != null)
                {
                    group.Styles.ForEach(action);
                }
            }
        }

        /// <summary>
        /// Save styles list to the target file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        public void SaveTo(string filePath)
        {
            // The concrete theme type name is written with the styles to identify the theme.
            GeoCommonHelper.SaveStylesTo(Styles, filePath, this.GetType().Name);
        }

        /// <summary>
        /// Save styles list to the target stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void SaveStylesTo(Stream stream)
        {
            GeoCommonHelper.SaveStylesTo(Styles, stream, this.GetType().Name);
        }

        public virtual void LoadFromXml(XElement state)
        {
            // Existing styles are cleared first, so the loaded XML fully replaces the theme's
            // styles rather than merging with them.
            Styles.Clear();
            StorageHelper.ReadCollection(state, "Styles", Styles, StorageHelper.LoadStorable<Style>);
        }

        public virtual XElement SaveAsXml()
        {
            // The root element uses a fixed name, whatever the concrete theme type is.
            XElement xml = StorageHelper.CreateObjectRoot(this, "StyleTheme");
            StorageHelper.AppendEnumerable(xml, "Styles", Styles, StorageHelper.SaveStorable);
            return xml;
        }
    }
}
