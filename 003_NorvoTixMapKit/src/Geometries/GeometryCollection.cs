/*
 * Holds an ordered list of member geometries and answers every spatial query by delegating to each
 * member and combining the answers. The list can be filled from an enumerable, or from WKT or WKB
 * text that is parsed into a temporary collection whose members are then copied in by UpdateWith.
 * Predicates combine members with all-or-any rules, measurements keep the smallest member result,
 * and set results are gathered into new collections. Transforms change the members in place, so
 * every holder of a shared member sees the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorvoTix.MapKit.Topologies;

namespace NorvoTix.MapKit.Geometries
{
	/// <summary>
	/// The objects that can hold instance of all geometry types
	/// </summary>
	public partial class GeometryCollection : Geometry
	{
		#region Fields

		/// <summary>
		/// Created by every constructor before anything else runs, so members and queries never see
		/// a null list.
		/// </summary>
		private Collection<Geometry> geometries;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs the GeometryCollection instance
		/// </summary>
		public GeometryCollection() : this((IEnumerable<Geometry>)null)
		{
        }

        /// <summary>
        /// Constructs the GeometryCollection instance
        /// </summary>
        /// <param name="geometries">The member geometries; null gives an empty collection.</param>
        public GeometryCollection(IEnumerable<Geometry> geometries)
        {
            this.geometries = new Collection<Geometry>();
            if (geometries != null)
            {
                // Members are added by reference in source order, and null items are kept as they
                // are.
                foreach (var geo in geometries)
                {
                    this.geometries.Add(geo);
                }
            }
        }

        /// <summary>
        /// Constructs the GeometryCollection instance
        /// </summary>
        /// <param name="wkt">WKT representation</param>
        public GeometryCollection(string wkt)
        {
            this.geometries = new Collection<Geometry>();
            // The parser builds a separate collection and the callback copies its members into
            // this list.
            LoadWellKnownDataInternal<GeometryCollection>(wkt, (p) => UpdateWith(p));
        }

        /// <summary>
        /// Constructs the GeometryCollection instance
        /// </summary>
        /// <param name="wkb">WKB representation</param>
        public GeometryCollection(byte[] wkb)
        {
            this.geometries = new Collection<Geometry>();
            LoadWellKnownDataInternal<GeometryCollection>(wkb, (p) => UpdateWith(p));
        }

		#endregion

		#region Properties

		/// <summary>
		/// Gets the collection of geometries
		/// </summary>
		public Collection<Geometry> Geometries
		{
			get
			{
				// Returns the live list, so adding or removing through it changes this geometry
				// directly.
				return this.geometries;
			}
		}


		#endregion

		#region Methods

		public override IEnumerable<GeoCoordinate> GetVertices()
		{
			// Concatenates each member's vertices in member order; an empty collection yields an
			// empty sequence.
			return this.geometries.SelectMany(g => g.GetVertices());
		}

		#endregion

        #region Geometry Overrides

        public override WellKnownType WellKnownType
        {
            get { return WellKnownType.GeometryCollection; }
        }

        public override Geometry Clone()
        {
            // Unlike UpdateWith, each member is cloned, so the copy shares no member objects with
            // this one.
            return new GeometryCollection(this.geometries.Select(g => g.Clone()));
        }

        public override void FromWkb(byte[] wkb)
        {
            LoadWellKnownDataInternal<GeometryCollection>(wkb, (p) => UpdateWith(p));
        }

        public override void FromWkt(string wkt)
        {
            // The cast throws InvalidCastException if the WKT parses to a geometry other than a
            // GeometryCollection.
            GeometryCollection geometry = (GeometryCollection)GeometryConversion.ConvertFromWkt(wkt);
            UpdateWith(geometry);
        }

        public override string ToString()
        {
            // Members are joined with ", ", so two points give "GeometryCollection(p1, p2)" using
            // each member's own ToString.
            return string.Format("GeometryCollection({0})", string.Join(", ", geometries.Select(g => g.ToString())));
        }

        private void UpdateWith(GeometryCollection target)
        {
            // Clearing first replaces the members rather than appending, so reloading from WKT or
            // WKB leaves no earlier members behind.
            this.geometries.Clear();
            foreach (var geo in target.Geometries)
            {
                // The target's member objects are shared by reference, not cloned.
                this.geometries.Add(geo);
            }
        }

        public override bool Contains(Geometry target)
        {
            // Starting at true means an empty collection reports that it contains any target.
            bool result = true;
            foreach (var geometry in this.geometries)
            {
                // Every member must contain the target; with members A and B where only A does,
                // the loop stops at B and returns false.
                result = geometry.Contains(target);
                if (result == false)
                    break;
            }
            return result;
        }

        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            // Builds a new collection, so the simplified result never changes this one.
            GeometryCollection geoColl = new GeometryCollection();
            foreach (var geometry in this.geometries)
            {
                geoColl.Geometries.Add(geometry.Simplify(tolerance, simplificationType));
            }
            return geoColl;
        }

        public override bool Disjoints(Geometry target)
        {
            // True only when every member is disjoint from the target, and true for an empty
            // collection; the first non-disjoint member ends the loop.
            bool result = true;
            foreach (var geometry in this.geometries)
            {
                result = geometry.Disjoints(target);
                if (result == false)
                    break;
            }
            return result;
        }

        public override bool Touches(Geometry target)
        {
            // Every member must touch the target for a true result; an empty collection returns
            // true.
            bool result = true;
            foreach (var geometry in this.geometries)
            {
                result = geometry.Touches(target);
                if (result == false)
                    break;
            }
            return result;
        }

        public override bool Intersects(Geometry target)
        {
            // Starting at false means an empty collection intersects nothing; the first member
            // that intersects ends the loop with true.
            bool result = false;
            foreach (var geometry in this.geometries)
            {
                result = geometry.Intersects(target);
                if (result == true)
                    break;
            }
            return result;
        }

        public override Geometry GetIntersection(Geometry target)
        {
            GeometryCollection intersectionResult = new GeometryCollection();
            foreach (var geometry in this.geometries)
            {
                Geometry result = geometry.GetIntersection(target);
                // Members whose intersection is null are left out, so the result may be an empty
                // collection but is never null.
                if (result != null)
                {
                    intersectionResult.geometries.Add(result);
                }
            }
            return intersectionResult;
        }

        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // An empty collection returns double.MaxValue; otherwise the smallest member distance
            // wins, so member distances 5, 3 and 7 give 3.
            double distance = double.MaxValue;
            foreach (var geometry in geometries)
            {
                double geoDist = geometry.GetDistanceTo(target, sourceUnit, targetUnit);
                if (distance > geoDist)
                {
                    distance = geoDist;
                }
            }
            return distance;
        }

        /// <summary>
        /// Members are ranked by distance measured with sourceUnit in meters, and only the nearest
        /// member's closest point is computed. Ties keep the earlier member, and an empty
        /// collection returns null.
        /// </summary>
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            GeoPoint point = null;
            double distance = double.MaxValue;
            foreach (var geometry in geometries)
            {
                double geoDist = geometry.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                if (distance > geoDist)
                {
                    distance = geoDist;
                    // Only the nearest member's closest point is computed, because this runs only
                    // when a strictly smaller distance is found.
                    point = geometry.GetClosestPointTo(target, sourceUnit);
                }
            }
            return point;
        }

        public override GeoMultiLine GetShortestLineTo(Geometry target, GeoUnit sourceUnit)
        {
            Collection<GeoMultiLine> lines = new Collection<GeoMultiLine>();
            foreach (var geometry in this.geometries)
            {
                // Null shortest lines are skipped, so members with no line do not count; the
                // result is null if none remain.
                GeoMultiLine line = geometry.GetShortestLineTo(target, sourceUnit);
                if (line != null)
                {
                    lines.Add(line);
                }
            }
            GeoMultiLine result = null;
            if (lines.Count > 0)
            {
                result = lines[0];
                // Candidates are compared by length in meters, and only a strictly shorter line
                // replaces the current best, so lengths 4, 2 and 2 keep the first 2.
                double length = result.GetLength(GeoUnit.Meter, LengthUnit.Meter);
                for (int i = 1 ; i < lines.Count ; i++)
                {
                    double currLength = lines[i].GetLength(GeoUnit.Meter, LengthUnit.Meter);
                    if (length > currLength)
                    {
                        result = lines[i];
                        length = currLength;
                    }
                }
            }
            return result;
        }

        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            Collection<GeoPoint> result = new Collection<GeoPoint>();
            foreach (var geometry in this.geometries)
            {
                // Crossing points are gathered in member order, and a point shared by two members
                // appears twice.
                foreach (var point in geometry.GetCrossing(target))
                {
                    result.Add(point);
                }
            }
            return result;
        }

        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            foreach (var geometry in this.geometries)
            {
                // Each member is moved in place by the same distance and angle, so the collection
                // itself needs no rebuilding.
                geometry.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var geometry in this.geometries)
            {
                geometry.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            foreach (var geometry in this.geometries)
            {
                // Every member scales about the same anchor, so their relative positions scale
                // together.
                geometry.ScaleBy(multiplicator, anchor);
            }
        }

        private static EndCapStyle ConvertToEndCapStyle(BufferCapMode bufferCapMode)
        {
            // Round and Square map to the matching end cap; Flat and any other value map to Flat.
            EndCapStyle result = EndCapStyle.Flat;
            switch (bufferCapMode)
            {
                case BufferCapMode.Round:
                    result = EndCapStyle.Round;
                    break;
                case BufferCapMode.Square:
                    result = EndCapStyle.Square;
                    break;
                case BufferCapMode.Flat:
                    result = EndCapStyle.Flat;
                    break;
                default:
                    result = EndCapStyle.Flat;
                    break;
            }
            return result;
        }

        #endregion
    }
}
