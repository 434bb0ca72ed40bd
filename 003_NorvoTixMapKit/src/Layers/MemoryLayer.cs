/*
 * A feature layer whose features live in memory. A typed reference to its MemorySource is kept in
 * step with Source, so Columns, Features and IsEmpty read from that source. Both constructors set
 * the dimension type to hybrid.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
	public class MemoryLayer : FeatureLayer
	{
		private MemorySource memorySource;

		/// <summary>
		/// Create this instance.
		/// </summary>
		public MemoryLayer()
		{
			memorySource = new MemorySource();
			// Assigning goes through the Source override, which stores the reference again.
			Source = memorySource;
			DimensionType = DimensionType.Hybrid;
		}

		/// <summary>
		/// Create this instance.
		/// </summary>
		/// <param name="source">Source.</param>
		public MemoryLayer(MemorySource source)
		{
			Source = memorySource = source;
			DimensionType = DimensionType.Hybrid;
		}

		/// <summary>
		/// Gets the columns.
		/// </summary>
		/// <value>The columns.</value>
		public System.Collections.ObjectModel.Collection<FeatureColumn> Columns
		{
			get { return memorySource.Columns; }
		}

		public override FeatureSource Source
		{
			get
			{
				return base.Source;
			}
			set
			{
				// The base source is set before the cast, and a value that is not a MemorySource
				// makes the cast throw.
				base.Source = value;
				memorySource = (MemorySource)value;
			}
		}

		public override bool IsEmpty
		{
			// A null feature collection and an empty one both count as empty.
			get { return memorySource.Features == null || memorySource.Features.Count == 0; }
		}

		public KeyedCollection<Feature> Features
		{
			get { return memorySource.Features; }
		}
	}
}
