/*
 * Makes a set of child layers act as one layer. Its bound covers the bounds of all children.
 * Opening or closing the group passes on to each child that is not yet in that state, locking the
 * child while it does so. Drawing goes through DrawLayers, which draws the children in order and
 * can be cancelled between children or during one. The children are saved and loaded as a nested
 * "Layers" element after the base layer state.
 */
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Layers
{
	public class LayerGroup : Layer
	{
		private KeyedCollection<Layer> layers;

		/// <summary>
		/// An empty group; a group that holds this one creates it this way before loading its state.
		/// </summary>
		public LayerGroup()
			: this(new Layer[0])
		{
		}

		/// <summary>
		/// Enumerates the given sequence once and adds each item in order to a new KeyedCollection,
		/// so the group does not keep the caller's sequence. The helper rejects a null sequence.
		/// </summary>
		public LayerGroup(IEnumerable<Layer> layers)
		{
			ValidationHelper.CheckParamIsNotNull(layers, "layers");
			this.layers = new KeyedCollection<Layer>();
			foreach (Layer l in layers)
				this.layers.Add(l);
		}

		/// <summary>
		/// Reports true. Open and close take a lock on each child object, and drawing goes through
		/// each child's Lock.
		/// </summary>
		public override bool IsThreadSafe
		{
			get
			{
				return true;
			}
		}

		public KeyedCollection<Layer> Layers
		{
			get
			{
				return layers;
			}
		}

		public override GeoBound GetBound()
		{
			// The group bound is built from every child's bound. A child's own GetBound decides
			// what it adds to the result.
			return GeoBound.CreateToInclude(layers.Select(l => l.GetBound()));
		}

		protected override void OpenCore()
		{
			// Skips children that are already open, so a shared child is not opened twice. The
			// lock on the child keeps this open from running at the same time as other code that
			// locks the same object.
			foreach (Layer layer in layers)
			{
				if (layer.IsOpened)
					continue;

				lock (layer)
				{
					layer.Open();
				}
			}
		}

		protected override void CloseCore()
		{
			// Mirrors OpenCore: only children that are open are closed, each one under a lock on
			// the child.
			foreach (Layer layer in layers)
			{
				if (!layer.IsOpened)
					continue;

				lock (layer)
				{
					layer.Close();
				}
			}
		}

		protected override void DrawCore(Renderer renderer, CancellationTokenSource cancellationTokenSource)
		{
			ValidationHelper.CheckParamIsNotNull(renderer, "renderer");
			// Asks for cancellation through each child's progress events, so a long child draw can
			// stop partway through. A null token source never cancels. The handler is attached
			// just before each child draws and removed afterwards.
			EventHandler<DrawingProgressChangedEventArgs> drawingProgressChangedEventHandler = (s, e) => e.Cancel = cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested;

			DrawLayers(
				renderer,
				layers,
				cancellationTokenSource,
				Projection.TargetSpatialReference,
				layer => layer.DrawingProgressChanged += drawingProgressChangedEventHandler,
				layer => layer.DrawingProgressChanged -= drawingProgressChangedEventHandler);
		}

		/// <summary>
		/// ToList takes a snapshot, so changes to the sequence during drawing do not affect this
		/// loop. Cancellation is checked before each child; once it is requested, the remaining
		/// children are skipped.
		/// </summary>
		public static void DrawLayers(Renderer renderer, IEnumerable<Layer> layers, CancellationTokenSource cancellationTokenSource, SpatialReference targetSpatialReference, Action<Layer> drawingLayerAction = null, Action<Layer> drawnLayerAction = null)
		{
			List<Layer> layerList = layers.ToList();
			foreach (var layer in layerList)
			{
				if (cancellationTokenSource != null && cancellationTokenSource.IsCancellationRequested)
					break;

				layer.Lock(() =>
				{
					bool isChanged = false;
					// Lends the target reference only to a child that has a projection but no
					// target. isChanged records this so the finally block can reset the target to
					// null. For example, with group target X, a child with no target draws in X
					// and then goes back to no target, while a child whose target is Y keeps Y.
					if (layer.Projection != null && layer.Projection.TargetSpatialReference == null)
					{
						isChanged = true;
                        layer.Projection.TargetSpatialReference = targetSpatialReference;
					}

					layer.Open();

					try
					{
						drawingLayerAction?.Invoke(layer);
						layer.Draw(renderer, cancellationTokenSource);
					}
					finally
					{
						// Because this is in finally, the borrowed target is reset and the
						// after-draw action runs even when Draw throws.
						if (isChanged && layer.Projection != null)
							layer.Projection.TargetSpatialReference = null;

						drawnLayerAction?.Invoke(layer);
					}
				});
			}
		}

		public override void LoadFromXml(XElement state)
		{
			base.LoadFromXml(state);
			// Base state is read first, then each element under "Layers" is loaded as a Layer into
			// the collection.
			StorageHelper.ReadCollection(state, "Layers", Layers, e => StorageHelper.LoadStorable<Layer>(e));
		}

		public override XElement SaveAsXml()
		{
			var xElement = base.SaveAsXml();
			StorageHelper.AppendEnumerable(xElement, "Layers", Layers, StorageHelper.SaveStorable);
			return xElement;
		}
	}
}
