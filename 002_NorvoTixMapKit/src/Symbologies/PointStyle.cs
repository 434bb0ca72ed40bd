/*
 * Draws point features and stores a rotation angle for them. DrawCore walks the features, keeps
 * those whose geometry reports Point or MultiPoint, and passes each single point, or each member
 * of a multipoint, to the subclass's DrawAt. Style.Draw reaches DrawCore only for a visible,
 * non-empty style within its scale range. The rotation travels through XML by extending the base
 * save and load.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    ///     Represents a style for drawing a point.
    /// </summary>
    public abstract class PointStyle : Style
    {
        private float _rotation;

        /// <summary>
        ///     Initializes a new instance of the PointStyle class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PointStyle()
        {
            _rotation = 0f;
        }

        /// <summary>
        ///     Gets the overall dimension type of all styles.
        /// </summary>
        public override DimensionType DimensionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return DimensionType.Point; }
        }

        /// <summary>
        ///     Gets or sets the rotation angle (in degrees).
        /// </summary>
        public float Rotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _rotation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _rotation = value; }
        }

        /// <summary>
        /// Subclasses render one point here; a multipoint with three members produces three calls.
        /// </summary>
        protected abstract void DrawAt(GeoPoint position, Renderer renderer);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer)
        {
            foreach (var feature in features)
            {
                // Lines and polygons are skipped silently. The casts below then pick the concrete
                // shape, so a geometry reporting Point that is neither a GeoPoint nor a
                // GeoMultiPoint draws nothing.
                if ((feature.Geometry.WellKnownType == WellKnownType.Point) ||
                    (feature.Geometry.WellKnownType == WellKnownType.MultiPoint))
                {
                    var geoPoint = feature.Geometry as GeoPoint;
                    if (geoPoint != null)
                        DrawAt(geoPoint, renderer);

                    var multiPoint = feature.Geometry as GeoMultiPoint;
                    if (multiPoint != null)
                    {
                        foreach (var point in multiPoint.Points)
                            DrawAt(point, renderer);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadFromXml(XElement state)
        {
            base.LoadFromXml(state);
            Rotation = StorageHelper.Restore_Float(state, "Rotation");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement SaveAsXml()
        {
            // The base call builds the element holding the shared style fields, and Rotation is
            // added under the key LoadFromXml reads back.
            var result = base.SaveAsXml();
            StorageHelper.Store(result, "Rotation", Rotation);
            return result;
        }
    }
}
