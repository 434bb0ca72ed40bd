/*
 * Base for map styles: Draw checks that drawing applies, then hands the features to the subclass's
 * DrawCore inside the renderer's drawing-quality helper. State persists to XML through SaveAsXml
 * and LoadFromXml, which subclasses extend by calling the base first. Clone round-trips through
 * that XML into a new instance of the concrete type, so it copies only what SaveAsXml writes.
 * Margin and DrawingQuality are not written, and a clone keeps their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
   public abstract class Style : IStorable, IKey, ICloneable
   {
      private bool isVisible;
      private double minScale;
      private string name;
      private float offsetX;
      private float offsetY;
      private double maxScale;
      private DrawingQuality drawingQuality;
      private RenderingLevel renderingLevel;
      private int margin;

      /// <summary>
      /// Defaults draw at any scale above 0, and the name is the concrete type's name, for example
      /// "PointStyle" subclasses report their own class name.
      /// </summary>
      protected Style()
      {
         isVisible = true;
         name = GetType().Name;
         minScale = 0;
         maxScale = double.MaxValue;
      }

      public int Margin
      {
         get { return margin; }
         set { margin = value; }
      }

      public abstract DimensionType DimensionType { get; }

      public virtual bool IsEmpty => false;

      public bool IsVisible
      {
         get { return isVisible; }
         set { isVisible = value; }
      }

      public double MinScale
      {
         get { return minScale; }
         set { minScale = value; }
      }

      public double MaxScale
      {
         get { return maxScale; }
         set { maxScale = value; }
      }

      public string Name
      {
         get { return name; }
         set { name = value; }
      }

      public float OffsetX
      {
         get { return offsetX; }
         set { offsetX = value; }
      }

      public float OffsetY
      {
         get { return offsetY; }
         set { offsetY = value; }
      }

      public RenderingLevel Level
      {
         get { return renderingLevel; }
         set { renderingLevel = value; }
      }

      public DrawingQuality DrawingQuality
      {
         get { return drawingQuality; }
         set { drawingQuality = value; }
      }

      protected abstract void DrawCore(IEnumerable<Feature> features, Renderer renderer);

      /// <summary>
      /// Virtual so subclasses can report a larger margin than the stored Margin.
      /// </summary>
      public virtual int GetMarginForDrawing()
      {
         return Margin;
      }

      public void Draw(IEnumerable<Feature> features, Renderer renderer)
      {
         // Null or empty feature sets, a null renderer, empty or hidden styles are skipped. The
         // scale range excludes MinScale and includes MaxScale: with 1000 and 5000, scale 1000 is
         // skipped and 5000 is drawn. Any() starts an enumeration, and DrawCore enumerates the
         // features again.
         if (features != null && features.Any() &&
             renderer != null && !IsEmpty && IsVisible &&
             minScale < renderer.RenderScale && renderer.RenderScale <= maxScale)
         {
            RenderingHelper.UseDynamicDrawingQuality(renderer, DrawingQuality, () => DrawCore(features, renderer));
         }
      }

      /// <summary>
      /// The key is Name, so two styles of the same type that keep the default name share a key.
      /// </summary>
      string IKey.GetKey()
      {
         return Name;
      }

      /// <summary>
      /// Gets a thumbnail for the style.
      /// The default implementation returns an empty pixel container.
      /// </summary>
      public virtual GeoImage GetThumbnail(GeoSize size)
      {
         return new GeoImage(size.Width, size.Height);
      }

      public virtual void LoadFromXml(XElement state)
      {
         // Reads the same element names SaveAsXml writes; a missing element is handled by the Read
         // helpers.
         Name = state.ReadText("Name");
         IsVisible = state.ReadBoolean("IsVisible");
         MinScale = state.ReadDouble("MinScale");
         MaxScale = state.ReadDouble("MaxScale");
         OffsetX = state.ReadFloat("OffsetX");
         OffsetY = state.ReadFloat("OffsetY");
         Level = state.ReadEnum<RenderingLevel>("Level");
      }

      public virtual XElement SaveAsXml()
      {
         var state = StorageHelper.CreateObjectRoot(this, "Style");

         state.AppendText("Name", Name);
         state.AppendBoolean("IsVisible", IsVisible);
         state.AppendDouble("MinScale", MinScale);
         state.AppendDouble("MaxScale", MaxScale);
         state.AppendFloat("OffsetX", OffsetX);
         state.AppendFloat("OffsetY", OffsetY);
         state.AppendEnum("Level", Level);

         return state;
      }

      public object Clone()
      {
         var state = SaveAsXml();
         // Activator needs a public parameterless constructor on the concrete subclass, or this
         // throws.
         var clone = (Style)Activator.CreateInstance(GetType());
         clone.LoadFromXml(state);
         return clone;
      }
   }
}
