/*
 * Extension methods that answer drawing and spatial queries on a feature source. Each one first
 * narrows the candidates through the identifier index's records, then loads each candidate feature
 * by id with the requested columns. Drawing fills a collection eagerly and can stop early on
 * cancellation. Spatial queries choose a predicate by mode and yield results lazily, so index
 * lookups and feature loads run only as the caller enumerates. Every mode except containing and
 * disjointed shares one intersect-then-test routine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Runtime.CompilerServices;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
	internal static class FeatureLayerHelper
	{
		/// <summary>
		/// Gathers the features whose index records fall in the drawing bound and pass the drawing
		/// filter. Cancellation is checked once per record, before that record's feature is loaded,
		/// so a cancel returns the features gathered so far rather than throwing. A null token
		/// source turns the check off.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static Collection<Feature> GetFeaturesToDrawEx (this FeatureSource featureSource, IdentifierIndex index, GeoBound drawingBound, IEnumerable<string> columns, DrawingFilter drawingFilter, CancellationTokenSource cancellationTokenSource)
		{
			Collection<Feature> resultCollection = new Collection<Feature> ();

			foreach (IndexRecord record in index.GetRecordsToDraw (drawingBound))
			{
				if (null != cancellationTokenSource && cancellationTokenSource.IsCancellationRequested)
				{
					break;
				}

				// The filter sees only the record's bound, so a record it rejects is never loaded.
				if (DrawingFilterResult.Include == drawingFilter.Filter (record.Bound))
				{
					resultCollection.Add (featureSource.GetFeatureById (record.Id, columns, null));
				}
			}

			return resultCollection;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public static IEnumerable<Feature> SpatialQueryEx (this FeatureSource featureSource, IdentifierIndex index, Geometry geometry, SpatialQueryMode spatialQueryMode, IEnumerable<string> columns)
		{
			IEnumerable<Feature> features = null;
			// A mode not listed below leaves features null, and that null is what gets returned.
			switch (spatialQueryMode)
			{
				case SpatialQueryMode.Containing:
					features = GetFeaturesContaining (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Crossing:
					features = GetFeaturesCrossing (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Disjointed:
					features = GetFeaturesDisjointed (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Intersecting:
					features = GetFeaturesIntersecting (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Overlapping:
					features = GetFeaturesOverlapping (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Touching:
					features = GetFeaturesTouching (featureSource, index, geometry, columns);
					break;
				case SpatialQueryMode.Within:
					features = GetFeaturesWithin (featureSource, index, geometry, columns);
					break;
			}

			return features;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesContaining (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			// A GeoBound query serves as its own box; any other geometry is reduced to its
			// bounding box for the index lookup.
			GeoBound geometryBound = (geometry is GeoBound) ? (GeoBound)geometry : geometry.GetBound ();
			var records = index.GetRecordsIntersecting (geometryBound);
			foreach (var record in records)
			{
				// A feature can only contain the query if its bounding box contains the query's
				// box, so this check rejects candidates before paying to load them.
				if (!record.Bound.Contains (geometryBound))
				{
					continue;
				}

				Feature feature = featureSource.GetFeatureById (record.Id, columns, null);

				// Box containment does not imply shape containment, so the loaded geometry gets
				// the exact test against the original query geometry.
				if (!feature.Geometry.Contains (geometry))
				{
					continue;
				}

				yield return feature;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesCrossing (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			// Crossing, like overlapping, touching and within, requires the two shapes to
			// intersect, so the intersecting index lookup supplies all possible candidates and
			// only the predicate changes.
			return GetFeaturesIntersecting (featureSource, index, geometry, columns, (s, t) => s.Crosses (t));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesDisjointed (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			// Disjoint features cannot come from an intersecting lookup, so the index supplies its
			// own disjoint candidates, which are still tested exactly below.
			var records = index.GetRecordsDisjointed (geometry);
			foreach (var record in records)
			{
				Feature feature = featureSource.GetFeatureById (record.Id, columns, null);

				if (!feature.Geometry.Disjoints (geometry))
				{
					continue;
				}

				yield return feature;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesIntersecting (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			return GetFeaturesIntersecting (featureSource, index, geometry, columns, (s, t) => s.Intersects (t));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesOverlapping (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			return GetFeaturesIntersecting (featureSource, index, geometry, columns, (s, t) => s.Overlaps (t));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesTouching (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			return GetFeaturesIntersecting (featureSource, index, geometry, columns, (s, t) => s.Touches (t));
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesWithin (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns)
		{
			return GetFeaturesIntersecting (featureSource, index, geometry, columns, (s, t) => s.Within (t));
		}

		/// <summary>
		/// Shared body for the intersection-based modes; filterFunc decides which loaded candidates
		/// are kept.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private static IEnumerable<Feature> GetFeaturesIntersecting (FeatureSource featureSource, IdentifierIndex index, Geometry geometry, IEnumerable<string> columns, Func<Geometry, Geometry, bool> filterFunc)
		{
			// Every candidate returned here is loaded before the predicate runs, so a record that
			// fails the predicate still costs one feature load.
			var records = index.GetRecordsIntersecting (geometry);
			foreach (var record in records)
			{
				Feature feature = featureSource.GetFeatureById (record.Id, columns, null);

				// The feature geometry is passed first and the query second. For example,
				// s.Within(t) asks whether the feature lies within the query, not the reverse.
				if (!filterFunc (feature.Geometry, geometry))
				{
					continue;
				}

				yield return feature;
			}
		}
	}
}
