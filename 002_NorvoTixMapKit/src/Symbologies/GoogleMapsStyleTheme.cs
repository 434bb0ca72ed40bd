/*
 * Provides an alternative palette under the same style names the base StyleTheme accessors look
 * up, so either theme can feed the same calls. Styles are added straight to a keyed collection,
 * which the inherited Styles property still copies entry by entry into its own. Roads here are
 * single white lines rather than groups, so LocalRoad with proper scales yields a group of four
 * plain lines.
 */
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using System.Collections.ObjectModel;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Symbologies
{
    public class GoogleMapsStyleTheme : StyleTheme
    {
        protected override IEnumerable<Style> GetStyles()
        {
            // Returned only as an enumerable; the base class builds its own keyed collection from
            // it.
            KeyedCollection<Style> styles = new KeyedCollection<Style>();
            #region BaseLand
            styles.Add(new FillStyle() { Name = "BaseLand", FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#E4E4DF")) });
            #endregion

            #region Building
            // Stadium, below, reuses this fill and outline, so both kinds of area look alike.
            styles.Add(new AltitudeFillStyle()
            {
                Name = "Building",
                FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#F6ECDA")),
                OutlinePen = new GeoPen(GeoColor.FromHtml("#C0B4A9")),
                Altitude = 30f,
                AltitudeUnit = LengthUnit.Meter,
                AltitudeDirection = 90
            });
            #endregion

            #region Country
            styles.Add(new FillStyle
            {
                Name = "Country",
                FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#E9E8D6")),
                OutlinePen = new GeoPen(GeoColor.FromHtml("#829454"))
            });
            #endregion

            #region Grassland
            // The name must stay "GrassLand" with a capital L, as the GrassLand accessor looks it
            // up by that exact key.
            styles.Add(new FillStyle() { Name = "GrassLand", FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#CBE6A3")) });
            #endregion

            #region Stadium
            styles.Add(new FillStyle()
            {
                Name = "Stadium",
                FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#F6ECDA")),
                OutlinePen = new GeoPen(GeoColor.FromHtml("#C0B4A9"))
            });
            #endregion

            #region Water
            styles.Add(new FillStyle()
            {
                Name = "Water",
                FillBrush = new GeoSolidBrush(GeoColor.FromHtml("#A3CCFF"))
            });
            #endregion

            #region RoadLabel
            var roadSegmentTextLayerStyle = new LabelStyle();
            roadSegmentTextLayerStyle.Name = "LocalRoadLabel";
            roadSegmentTextLayerStyle.Font.FontStyles = GeoFontStyles.Bold;
            // Horizontal text, no duplicate labels and forced splining apply to every road label;
            // the text column is supplied later by LocalRoadLabel.
            roadSegmentTextLayerStyle.ForceHorizontal = true;
            roadSegmentTextLayerStyle.DuplicationRule = LabelDuplicationRule.NoDuplication;
            roadSegmentTextLayerStyle.Brush = new GeoSolidBrush(GeoColor.FromHtml("#7d7d7d"));
            roadSegmentTextLayerStyle.SplineType = LabelSplineType.ForceSplining;
            styles.Add(roadSegmentTextLayerStyle);
            #endregion

            #region PlacementLabel
            var placementLayerStyle = new LabelStyle();
            placementLayerStyle.Name = "PlacementLabel";
            placementLayerStyle.Font.FontStyles = GeoFontStyles.Bold;
            placementLayerStyle.Brush = new GeoSolidBrush(GeoColor.FromHtml("#45403c"));
            // Margin, partial suppression and offset match the default theme; only the bold font
            // and brush differ.
            placementLayerStyle.Margin = 64;
            placementLayerStyle.SuppressPartial = true;
            placementLayerStyle.OffsetX = 10;
            styles.Add(placementLayerStyle);
            #endregion

            #region College
            // The stream is read from the embedded resource
            // NorvoTix.MapKit.Resources.Images.GoogleMaps-College.png.
            styles.Add(StyleTheme.CreateIconStyle("College", "GoogleMaps-College.png"));
            #endregion

            #region Gate
            styles.Add(StyleTheme.CreateIconStyle("Gate", "GoogleMaps-Gate.png"));
            #endregion

            #region Hospital
            styles.Add(StyleTheme.CreateIconStyle("Hospital", "GoogleMaps-Hospital.png"));
            #endregion

            #region Library
            styles.Add(StyleTheme.CreateIconStyle("Library", "GoogleMaps-Library.png"));
            #endregion

            #region Museum
            styles.Add(StyleTheme.CreateIconStyle("Museum", "GoogleMaps-Museum.png"));
            #endregion

            #region Parking
            styles.Add(StyleTheme.CreateIconStyle("Parking", "GoogleMaps-Parking.png"));
            #endregion

            #region Post
            styles.Add(StyleTheme.CreateIconStyle("Post", "GoogleMaps-Post.png"));
            #endregion

            #region Sport
            styles.Add(StyleTheme.CreateIconStyle("Sport", "GoogleMaps-Sport.png"));
            #endregion

            // Order of adding does not matter because accessors fetch by name; widths 2, 3, 5 and
            // 8 grow from LocalRoad3 to LocalRoad, matching the deeper levels each is given by the
            // LocalRoad accessor.
            styles.Add(new LineStyle(GeoColors.White, 2, GeoLineCapMode.Round, GeoLineCapMode.Round) { Name = "LocalRoad3" });
            styles.Add(new LineStyle(GeoColors.White, 3, GeoLineCapMode.Round, GeoLineCapMode.Round) { Name = "LocalRoad2" });
            styles.Add(new LineStyle(GeoColors.White, 5, GeoLineCapMode.Round, GeoLineCapMode.Round) { Name = "LocalRoad1" });
            styles.Add(new LineStyle(GeoColors.White, 8, GeoLineCapMode.Round, GeoLineCapMode.Round) { Name = "LocalRoad" });

            return styles;
        }
    }
}
