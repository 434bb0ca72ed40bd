/*
 * Supplies the default palette for the base theme. GetStyles builds one fill, icon, line or label
 * style per name, and the inherited Styles property copies them into a keyed collection the first
 * time it is read. Each accessor finds its entry by Name and clones it, so names such as
 * "GrassLand" and the "LocalRoad" series must match StyleTheme's lookups exactly. Scale limits are
 * never set here.
 */
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using System.Collections.ObjectModel;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a default theme of maps.
    /// </summary>
    public class DefaultStyleTheme : StyleTheme
    {
        protected override IEnumerable<Style> GetStyles()
        {
            // A plain collection is enough because the base Styles property re-adds every entry to
            // its own keyed collection.
            Collection<Style> styles = new Collection<Style>();

            #region BaseLand
            FillStyle baseLand = new FillStyle();
            baseLand.Name = "BaseLand";
            // BaseLand's accessor ignores useProperScale, so this fill never gets scale limits.
            baseLand.FillBrush = new GeoSolidBrush(new GeoColor(250, 247, 243));
            styles.Add(baseLand);
            #endregion

            #region Building
            AltitudeFillStyle building = new AltitudeFillStyle();
            building.FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#F5F2EE"));
            building.OutlinePen = new GeoPen(GeoColor.FromHtml("#CCCCCC"));
            building.Altitude = 30f;
            building.AltitudeUnit = LengthUnit.Meter;
            building.AltitudeDirection = 90;
            building.Name = "Building";
            styles.Add(building);
            #endregion

            #region Country
            FillStyle country = new FillStyle();
            // Alpha 255 makes the fill opaque; 233, 232, 214 is the colour the other theme writes
            // as #E9E8D6.
            country.FillBrush = new GeoSolidBrush(GeoColor.FromRgba(233, 232, 214, 255));
            country.OutlinePen = new GeoPen(GeoColor.FromRgba(118, 138, 69, 255));
            country.Name = "Country";
            styles.Add(country);
            #endregion

            #region Grassland
            FillStyle grassLand = new FillStyle();
            grassLand.Name = "GrassLand";
            grassLand.FillBrush = new GeoSolidBrush(new GeoColor(214, 225, 198));
            styles.Add(grassLand);
            #endregion

            #region Stadium
            FillStyle stadium = new FillStyle();
            stadium.Name = "Stadium";
            stadium.FillBrush = new GeoSolidBrush(new GeoColor(55, 206, 155));
            stadium.OutlinePen = new GeoPen(new GeoColor(158, 225, 200));
            styles.Add(stadium);
            #endregion

            #region Water
            FillStyle waterStyle = new FillStyle();
            waterStyle.Name = "Water";
            waterStyle.FillBrush = new GeoSolidBrush(new GeoColor(160, 207, 235));
            styles.Add(waterStyle);
            #endregion

            #region College
            // CreateIconStyle prefixes the file name, so this image must be embedded as
            // NorvoTix.MapKit.Resources.Images.Generic-College.png.
            styles.Add(StyleTheme.CreateIconStyle("College", "Generic-College.png"));
            #endregion

            #region Gate
            styles.Add(StyleTheme.CreateIconStyle("Gate", "Generic-Gate.png"));
            #endregion

            #region Hospital
            styles.Add(StyleTheme.CreateIconStyle("Hospital", "Generic-Hospital.png"));
            #endregion

            #region Library
            styles.Add(StyleTheme.CreateIconStyle("Library", "Generic-Library.png"));
            #endregion

            #region Museum
            styles.Add(StyleTheme.CreateIconStyle("Museum", "Generic-Museum.png"));
            #endregion

            #region Parking
            styles.Add(StyleTheme.CreateIconStyle("Parking", "Generic-Parking.png"));
            #endregion

            #region Post
            styles.Add(StyleTheme.CreateIconStyle("Post", "Generic-Post.png"));
            #endregion

            #region Sport
            styles.Add(StyleTheme.CreateIconStyle("Sport", "Generic-Sport.png"));
            #endregion

            #region RoadSegment
            // The 12-wide dark gray line is 3 wider than the 9-wide white one, leaving a 1.5-wide
            // gray edge on each side along the same path.
            var localRoad = new StyleGroup() { Name = "LocalRoad" };
            localRoad.Styles.Add(new LineStyle(GeoColors.DarkGray, 12, GeoLineCapMode.Round, GeoLineCapMode.Round));
            localRoad.Styles.Add(new LineStyle(GeoColors.White, 9, GeoLineCapMode.Round, GeoLineCapMode.Round));
            styles.Add(localRoad);

            var localRoad1 = new StyleGroup() { Name = "LocalRoad1" };
            localRoad1.Styles.Add(new LineStyle(GeoColors.DarkGray, 10, GeoLineCapMode.Round, GeoLineCapMode.Round));
            localRoad1.Styles.Add(new LineStyle(GeoColors.White, 8, GeoLineCapMode.Round, GeoLineCapMode.Round));
            styles.Add(localRoad1);

            // Widths shrink toward LocalRoad3 because, with proper scales, the accessor shows
            // LocalRoad1 between levels[16] and [17], LocalRoad2 between [14] and [16] and
            // LocalRoad3 between [12] and [14].
            var localRoad2 = new StyleGroup() { Name = "LocalRoad2" };
            localRoad2.Styles.Add(new LineStyle(GeoColors.DarkGray, 5, GeoLineCapMode.Round, GeoLineCapMode.Round));
            localRoad2.Styles.Add(new LineStyle(GeoColors.White, 3, GeoLineCapMode.Round, GeoLineCapMode.Round));
            styles.Add(localRoad2);

            // Only a colour is given, so this line keeps LineStyle's default width.
            var localRoad3 = new LineStyle(GeoColors.DarkGray);
            localRoad3.Name = "LocalRoad3";
            styles.Add(localRoad3);
            #endregion

            #region RoadLabel
            // No DataColumn is set here; the label accessors set it from their labelColumn
            // argument, recursing into style groups.
            var roadLabel = new LabelStyle();
            roadLabel.Name = "LocalRoadLabel";
            roadLabel.Brush = GeoBrushes.DarkSlateGray;
            roadLabel.Font.FontSize = 8;
            styles.Add(roadLabel);
            #endregion

            #region PlacementLabel
            var placementLabel = new LabelStyle();
            placementLabel.Name = "PlacementLabel";
            placementLabel.Brush = GeoBrushes.DarkSlateGray;
            placementLabel.Font.FontSize = 10;
            placementLabel.Margin = 64;
            placementLabel.SuppressPartial = true;
            placementLabel.OffsetX = 10;
            styles.Add(placementLabel);
            #endregion
            return styles;
        }
    }
}
