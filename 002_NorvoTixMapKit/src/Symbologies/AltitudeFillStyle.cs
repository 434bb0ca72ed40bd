/*
 * Draws area features as raised blocks by stacking outline copies along a direction and then
 * filling the top face at a shifted offset. DrawCore makes two passes over the features. The first
 * works out each area's height in pixels and draws the side outlines. The second draws every
 * filled top face, so tops cover all sides. Each feature's altitude comes from a field column or
 * from a fixed value. GottenFieldValue handlers see it before parsing, and it is converted to
 * meters and then to screen steps. SaveAsXml and LoadFromXml persist the four altitude settings
 * under matching keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Symbologies
{
    public class AltitudeFillStyle : FillStyle, IColumnRequirable
    {
        // Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float altitude;    // Altitude
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NorvoTix.MapKit.Geometries.LengthUnit altitudeUnit; // AltitudeUnit
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string altitudeColumn;      // AltitudeColumn
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float altitudeDirection;    // AltitudeDirection

        public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen) : this(fillBrush, outlinePen, 0f, NorvoTix.MapKit.Geometries.LengthUnit.Meter, 90f)
        {
        }

        /// <summary>
        /// Leaves Altitude at 0, so features missing the column fall back to a zero, flat altitude.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen, string altitudeColumn, NorvoTix.MapKit.Geometries.LengthUnit altitudeUnit, float altitudeDirectionInDegree) : base(fillBrush, outlinePen)
        {
            AltitudeUnit = altitudeUnit;
            AltitudeColumn = altitudeColumn;
            AltitudeDirection = altitudeDirectionInDegree;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AltitudeFillStyle(GeoBrush fillBrush, GeoPen outlinePen, float altitude, NorvoTix.MapKit.Geometries.LengthUnit altitudeUnit, float altitudeDirectionInDegree) : base(fillBrush, outlinePen)
        {
            Altitude = altitude;
            AltitudeUnit = altitudeUnit;
            AltitudeDirection = altitudeDirectionInDegree;
        }

        public float Altitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return altitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                altitude = value;
            }
        }

        public NorvoTix.MapKit.Geometries.LengthUnit AltitudeUnit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return altitudeUnit;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                altitudeUnit = value;
            }
        }

        public string AltitudeColumn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return altitudeColumn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                altitudeColumn = value;
            }
        }

        public float AltitudeDirection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return altitudeDirection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                altitudeDirection = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawCore(IEnumerable<NorvoTix.MapKit.Geometries.Feature> features, Renderer renderer)
        {
            Dictionary<string, NorvoTix.MapKit.Geometries.ScreenCoordinateF> featureOffsets =
                new Dictionary<string, NorvoTix.MapKit.Geometries.ScreenCoordinateF>();
            GeoPen transientPen = null;
            // Unit step per extrusion layer; at 90 degrees cos is about 0 and sin is 1, so layers
            // shift only along Y.
            float num = (float)Math.Cos(NorvoTix.MapKit.Utilities.GeoConversion.DegreeToRadian(AltitudeDirection));
            float num2 = (float)Math.Sin(NorvoTix.MapKit.Utilities.GeoConversion.DegreeToRadian(AltitudeDirection));
            foreach (NorvoTix.MapKit.Geometries.Feature feature in features)
            {
                double altitude = 0.0;
                // Non-area geometries are skipped here and again in the second pass, so this style
                // never draws them.
                if (!(feature.Geometry is NorvoTix.MapKit.Geometries.GeoAreaBase))
                {
                    continue;
                }
                // Fixed altitudes are formatted with the invariant culture so the invariant parse
                // below reads them back.
                string baseFieldValue = ((string.IsNullOrEmpty(AltitudeColumn) || !feature.FieldValues.ContainsKey(AltitudeColumn)) ? Altitude.ToString(CultureInfo.InvariantCulture) : feature.FieldValues[AltitudeColumn]);
                GottenFieldValueEventArgs fieldValueGottenEventArgs = new GottenFieldValueEventArgs(baseFieldValue, feature);
                // Handlers may change the event args; the value parsed is the args'
                // RequestingFieldValue after they run.
                OnGottenFieldValue(fieldValueGottenEventArgs);
                // An unparseable value skips the feature here; it gets no offset entry and is
                // drawn flat in the second pass.
                if (!double.TryParse(fieldValueGottenEventArgs.RequestingFieldValue, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out altitude))
                {
                    continue;
                }
                altitude = NorvoTix.MapKit.Utilities.GeoConversion.ConvertLength(altitude, AltitudeUnit, NorvoTix.MapKit.Geometries.LengthUnit.Meter);
                // Meters go to inches, then to pixels via DotsPerInch / RenderScale, truncated,
                // then divided by 3. For example, if GetInchesPerUnit returns 39.37, then 10 m at
                // 96 DPI and scale 1000 gives 37.8, which truncates to 37; integer division by 3
                // gives 12 steps.
                int num3 = (int)(NorvoTix.MapKit.Utilities.GeoCommonHelper.GetInchesPerUnit(NorvoTix.MapKit.Geometries.GeoUnit.Meter) * altitude * renderer.DotsPerInch / renderer.RenderScale) / 3;
                // Zero or negative step counts, from small or negative altitudes, leave the
                // feature unextruded.
                if (num3 > 0)
                {
                    // The top face sits num3 steps back along the direction. Layer i below lands
                    // at that point plus i steps, so the last layer (i = num3) lands on the base
                    // OffsetX/OffsetY.
                    NorvoTix.MapKit.Geometries.ScreenCoordinateF screenCoordinateF = new NorvoTix.MapKit.Geometries.ScreenCoordinateF(OffsetX - num * num3, OffsetY - num2 * num3);
                    // Keyed by feature Id; features sharing an Id share the last offset stored,
                    // and the second pass uses it for all of them.
                    featureOffsets[feature.Id] = screenCoordinateF;
                    // Created on the first extruded feature and reused for all later ones.
                    transientPen = ((transientPen != null) ? transientPen : OutlinePen.Clone());
                    transientPen.Thickness = 2;
                    for (int i = 1; i <= num3; i++)
                    {
                        // A null brush draws only outlines for the side layers; the fill is left
                        // to the top face.
                        renderer.DrawArea(feature.Geometry, transientPen, null, screenCoordinateF.X + num * i, screenCoordinateF.Y + num2 * i, Level);
                    }
                }
            }
            // Runs after all side stacks are drawn so every filled top lies above them; the
            // features sequence must therefore be enumerable twice.
            foreach (NorvoTix.MapKit.Geometries.Feature feature2 in features)
            {
                if (!(feature2.Geometry is NorvoTix.MapKit.Geometries.GeoAreaBase))
                {
                    continue;
                }
                if (featureOffsets.ContainsKey(feature2.Id))
                {
                    renderer.DrawArea(feature2.Geometry, OutlinePen, FillBrush, featureOffsets[feature2.Id].X, featureOffsets[feature2.Id].Y, Level);
                }
                else
                {
                    renderer.DrawArea(feature2.Geometry, OutlinePen, FillBrush, OffsetX, OffsetY, Level);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e)
        {
            // The null check lets drawing proceed with no subscribers, using the unchanged value.
            if (GottenFieldValue != null)
            {
                GottenFieldValue(this, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            // Base state loads first, then the keys written by SaveAsXml.
            base.LoadFromXml(state);
            AltitudeColumn = NorvoTix.MapKit.Utilities.StorageHelper.LoadString(state, "AltitudeColumn");
            Altitude = NorvoTix.MapKit.Utilities.StorageHelper.LoadFloat(state, "Altitude");
            AltitudeUnit = NorvoTix.MapKit.Utilities.StorageHelper.LoadEnum<NorvoTix.MapKit.Geometries.LengthUnit>(state, "AltitudeUnit");
            AltitudeDirection = NorvoTix.MapKit.Utilities.StorageHelper.LoadFloat(state, "AltitudeDirection");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            XElement xElement = base.SaveAsXml();
            NorvoTix.MapKit.Utilities.StorageHelper.SaveString(xElement, "AltitudeColumn", AltitudeColumn);
            NorvoTix.MapKit.Utilities.StorageHelper.SaveFloat(xElement, "Altitude", Altitude);
            NorvoTix.MapKit.Utilities.StorageHelper.SaveEnum(xElement, "AltitudeUnit", (Enum)AltitudeUnit);
            NorvoTix.MapKit.Utilities.StorageHelper.SaveFloat(xElement, "AltitudeDirection", AltitudeDirection);
            return xElement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<string> GetRequiredColumns()
        {
            Collection<string> requiredColumns = new Collection<string>();
            if (!string.IsNullOrEmpty(AltitudeColumn))
            {
                requiredColumns.Add(AltitudeColumn);
            }
            return requiredColumns;
        }
    }
}
