/*
 * Holds a mixed set of geometries and answers each spatial operation by asking every member and
 * combining the answers. The string and byte constructors, FromWkb and FromWkt give CopyDataFrom a
 * parsed GeometryCollection, and its members replace the private list. Contains, Disjoints and
 * Touches need every member to agree, while Intersects needs only one. Distance and
 * nearest-feature methods keep the best member result. GetIntersection, GetCrossing and
 * SimplifyCore build new results from member results, while Translate and ScaleByCore change the
 * members in place through the same list that Geometries exposes.
 */
#pragma warning disable 1591

#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using NorvoTix.MapKit.Topologies;
using System.Runtime.CompilerServices;
#endregion

namespace NorvoTix.MapKit.Geometries
{
	public partial class GeometryCollection : Geometry
	{
		#region Fields
        /************************************************************************************************************/

		private Collection<NorvoTix.MapKit.Geometries.Geometry> _geometries;

        /************************************************************************************************************/
        #endregion

		#region Constructors
        /************************************************************************************************************/

		[MethodImpl(MethodImplOptions.NoInlining)]public
		GeometryCollection() : this((IEnumerable<Geometry>)null)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]public
		GeometryCollection(string wkt)
		{
			// The list is created before the parse callback is passed on, because CopyDataFrom
			// calls Clear on it and would fail on a null list.
			this._geometries = new Collection<Geometry>();

			// CopyDataFrom is the callback that receives the parsed collection, so this instance
			// ends up holding that collection's member objects.
			Geometry.TransformFromWkt<GeometryCollection>(wkt, new Action<GeometryCollection>(this.CopyDataFrom));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]public
		GeometryCollection(byte[] wkb)
		{
            // Created first for the same reason as in the WKT constructor, since CopyDataFrom
            // clears this list.
            _geometries = new Collection<Geometry>();

			Geometry.TransformFromWkb<GeometryCollection>(wkb, new Action<GeometryCollection>(this.CopyDataFrom));
		}

        /************************************************************************************************************/
        #endregion

		#region Properties
        /************************************************************************************************************/

		public Collection<NorvoTix.MapKit.Geometries.Geometry> Geometries
		{
			// Returns the live list rather than a copy, so adding or removing through it changes
			// this collection directly; SimplifyCore fills its result this way.
			[MethodImpl(MethodImplOptions.NoInlining)]get { return this._geometries; }
		}

        /************************************************************************************************************/
        #endregion

        #region Override methods
        /************************************************************************************************************/

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<GeoCoordinate> GetVertices()
        {
            // SelectMany is deferred, so vertices are read from whatever members the list holds
            // when the result is enumerated, not when this method is called.
            return this._geometries.SelectMany(g => g.GetVertices());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Geometry Clone()
        {
            // Each member is cloned, so the new collection does not share member objects with this
            // one.
            return new GeometryCollection(this._geometries.Select(g => g.Clone()));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FromWkb(byte[] wkb)
        {
            Geometry.TransformFromWkb<GeometryCollection>(wkb, new Action<GeometryCollection>(this.CopyDataFrom));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void FromWkt(string wkt)
        {
            // The cast throws InvalidCastException when the text parses to any other geometry
            // type, and the current members are then left untouched.
            var geom = (GeometryCollection)GeometryConversion.GetGeometryFromWkt(wkt);
            this.CopyDataFrom(geom);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Members are joined with ", ", so two members printing as A and B give
            // "GeometryCollection(A, B)", and an empty list gives "GeometryCollection()".
            return string.Format("GeometryCollection({0})", string.Join(", ", this._geometries.Select(g => g.ToString())));
        }

        /************************************************************************************************************/
        #endregion

        #region Private methods
        /************************************************************************************************************/

        [MethodImpl(MethodImplOptions.NoInlining)]private
		void CopyDataFrom(GeometryCollection geom)
		{
			// Clearing first makes this a replacement rather than an append; the source's member
			// references are added as they are, not cloned.
			this._geometries.Clear();
			foreach (var gmt in geom.Geometries)
			{
				this._geometries.Add(gmt);
			}
		}
        #endregion 

        #region Operator functions
        /************************************************************************************************************/

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Contains(Geometry target)
        {
            // Starts true, so an empty collection reports true; the first member that returns
            // false ends the loop.
            var result = true;
            foreach (var gmt in this._geometries)
            {
                result = gmt.Contains(target);
                if (!result) break;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Geometry SimplifyCore(double tolerance, SimplificationType simplificationType)
        {
            // Returns a new collection of simplified members and leaves this one's list unchanged.
            var geom = new GeometryCollection();

            foreach (var gmt in this._geometries)
            {
                geom.Geometries.Add(gmt.Simplify(tolerance, simplificationType));
            }
            return geom;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Disjoints(Geometry target)
        {
            // Every member must be disjoint from the target; an empty collection counts as
            // disjoint.
            var result = true;
            foreach (var gmt in this._geometries)
            {
                result = gmt.Disjoints(target);
                if (!result) break;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Touches(Geometry target)
        {
            // True only when every member touches the target, and true for an empty collection as
            // well.
            var result = true;
            foreach (var gmt in this._geometries)
            {
                result = gmt.Touches(target);
                if (!result) break;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Intersects(Geometry target)
        {
            // Starts false, so an empty collection never intersects, and the first member that
            // intersects ends the loop.
            var result = false;
            foreach (var gmt in this._geometries)
            {
                result = gmt.Intersects(target);
                if (result) break;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Geometry GetIntersection(Geometry target)
        {
            var geom = new GeometryCollection();

            foreach (var gmt in this._geometries)
            {
                var g = gmt.GetIntersection(target);
                // Members with no intersection return null and are skipped, so the result is an
                // empty collection rather than null when nothing overlaps.
                if (g != null)
                {
                    geom._geometries.Add(g);
                }
            }

            return geom;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override double GetDistanceToCore(Geometry target, GeoUnit sourceUnit, LengthUnit targetUnit)
        {
            // Keeps the smallest member distance, so member distances 5, 2 and 7 give 2, and an
            // empty collection returns double.MaxValue.
            var minDistance = double.MaxValue;
            foreach (var gmt in this._geometries)
            {
                var distance = gmt.GetDistanceTo(target, sourceUnit, targetUnit);
                if (minDistance > distance) minDistance = distance;
            }
            return minDistance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoPoint GetClosestPointTo(Geometry target, GeoUnit sourceUnit)
        {
            GeoPoint geoPoint = null;

            var minDistance = double.MaxValue;
            foreach (var gmt in this._geometries)
            {
                // Distances are measured with sourceUnit and compared in meters, so members of
                // mixed size rank on one scale.
                var distance = gmt.GetDistanceTo(target, sourceUnit, LengthUnit.Meter);
                // The member's closest point is looked up only when its distance sets a new
                // minimum, and ties keep the earlier member. An empty list, or distances that
                // never drop below double.MaxValue, returns null.
                if (minDistance > distance)
                {
                    minDistance = distance;
                    geoPoint = gmt.GetClosestPointTo(target, sourceUnit);
                }
            }
            return geoPoint;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GeoMultiLine GetShortestLineTo(Geometry target, GeoUnit sourceUnit)
        {
            // Members that produce no line are left out, so an empty or all-null result gives
            // null.
            Collection<GeoMultiLine> temp = new Collection<GeoMultiLine>();
            foreach (var gmt in this._geometries)
            {
                var line = gmt.GetShortestLineTo(target, sourceUnit);
                if (line != null)
                {
                    temp.Add(line);
                }
            }

            GeoMultiLine result = null;
            if (temp.Count > 0)
            {
                result = temp[0];
                // Lengths are measured in meters whatever sourceUnit is, so candidate lines
                // compare on one scale.
                double length1 = result.GetLength(GeoUnit.Meter, LengthUnit.Meter);

                for (int i = 1; i < temp.Count; i++)
                {
                    double length2 = temp[i].GetLength(GeoUnit.Meter, LengthUnit.Meter);
                    // The comparison is strict, so ties keep the earlier line; lengths 30, 12 and
                    // 12 select the line at index 1.
                    if (length1 > length2)
                    {
                        result = temp[i];
                        length1 = length2;
                    }
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Collection<GeoPoint> GetCrossing(Geometry target)
        {
            var crossing = new Collection<GeoPoint>();

            foreach (var gmt in this._geometries)
            {
                // Points are appended member by member, so a point where two members cross the
                // target appears once for each member.
                foreach (var point in gmt.GetCrossing(target))
                {
                    crossing.Add(point);
                }
            }

            return crossing;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Translate(double distance, LengthUnit distanceUnit, double angle, GeoUnit sourceUnit)
        {
            // Each member is moved in place, so other holders of these member objects see the
            // shift too.
            foreach (var gmt in this._geometries)
            {
                gmt.Translate(distance, distanceUnit, angle, sourceUnit);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Translate(double offsetX, double offsetY, LengthUnit offsetUnit, GeoUnit sourceUnit)
        {
            foreach (var gmt in this._geometries)
            {
                gmt.Translate(offsetX, offsetY, offsetUnit, sourceUnit);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ScaleByCore(double multiplicator, GeoPoint anchor)
        {
            // Every member is scaled about the same anchor, so the spacing between members scales
            // along with each member.
            foreach (var gmt in this._geometries)
            {
                gmt.ScaleBy(multiplicator, anchor);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EndCapStyle ConvertEndCap(BufferCapMode capMode)
        {
            // Flat is the starting value and also the default branch, so any cap mode not listed
            // below maps to Flat.
            EndCapStyle style = EndCapStyle.Flat;
            switch (capMode)
            {
                case BufferCapMode.Round:
                    style = EndCapStyle.Round;
                    break;
                case BufferCapMode.Square:
                    style = EndCapStyle.Square;
                    break;
                case BufferCapMode.Flat:
                default:
                    style = EndCapStyle.Flat;
                    break;
            }

            return style;
        }

        #endregion

        #region WKT interpreter methods
        /************************************************************************************************************/

        public override WellKnownType WellKnownType
        {
            // Reported as GeometryCollection whatever the member types are.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return WellKnownType.GeometryCollection; }
        }

        /************************************************************************************************************/
        #endregion

    }
}
