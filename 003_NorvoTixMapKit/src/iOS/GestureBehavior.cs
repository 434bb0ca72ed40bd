/*
 * Base class for map gesture handlers that own a UIView container holding one centered tile, drawn
 * against the latest map state. Draw stores the MapInfo and repositions the tile. Refresh with
 * Redraw also updates the tile and then calls RefreshCore for subclass drawing. The On* handlers
 * all return a default result and are overridden per gesture. Name doubles as the IKey key and is
 * the only value saved to and loaded from XML.
 */
using System;
using System.Xml.Linq;

using CoreGraphics;

using UIKit;

using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.iOS
{
   public abstract class GestureBehavior : IKey, IStorable
   {
      private MapInfo mapInfo;

      private UIView container;
      
      private SingleTileContainer manipulationTile;

      private string name;
         
      /// <summary>
      /// A new GUID gives each instance a distinct key until a subclass or LoadFromXml replaces
      /// Name.
      /// </summary>
      protected GestureBehavior()
      {
         Name = Guid.NewGuid().ToString();

         container = new UIView();
         manipulationTile = new SingleTileContainer();
         container.AddSubview(manipulationTile);
      }

      public virtual UIView Container
      {
         get
         {
            return container;
         }
      }

      protected SingleTileContainer ManipulationTile
      {
         get
         {
            return manipulationTile;
         }
      }

      protected MapInfo MapInfo
      {
         get { return mapInfo; }
      }

      public string Name
      {
         get { return name; }
         set { name = value; }
      }

      public virtual GestureBehaviorResult OnTouchDown(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public virtual GestureBehaviorResult OnDoubleTap(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public virtual GestureBehaviorResult OnTap(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public virtual GestureBehaviorResult OnTouchMove(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public virtual GestureBehaviorResult OnTouchUp(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public virtual GestureBehaviorResult OnLongPress(GestureArguments e)
      {
         return new GestureBehaviorResult();
      }

      public void Refresh()
      {
         Refresh(RefreshType.Redraw);
      }
      /// <summary>
      /// Does nothing until Draw has supplied a MapInfo. The tile keeps its size and is centered in
      /// the container; for example, a container width of 300 and a tile width of 256 give x = 22.
      /// Redraw then updates the tile content, while any other type only repositions it.
      /// </summary>
      public virtual void Refresh(RefreshType refreshType)
      {
         if (mapInfo == null)
            return;

         double x = (container.Frame.Width - manipulationTile.Frame.Width) / 2;
         double y = (container.Frame.Height - manipulationTile.Frame.Height) / 2;
         manipulationTile.Frame = new CGRect(
            x,
            y,
            manipulationTile.Frame.Width,
            manipulationTile.Frame.Height);

         if (refreshType == RefreshType.Redraw)
         {
            manipulationTile.Update(mapInfo);
            RefreshCore();
         }
         else
            manipulationTile.Reposition(mapInfo);
      }

      /// <summary>
      /// Repositions rather than redraws, so tile content changes only through Refresh() or
      /// Refresh(RefreshType.Redraw).
      /// </summary>
      public void Draw(MapInfo mapInfo)
      {
         this.mapInfo = mapInfo;
         this.Refresh(RefreshType.Reposition);
      }

      protected virtual void RefreshCore()
      {
      }

      public virtual void LoadFromXml(XElement state)
      {
         Name = StorageHelper.ReadText(state, "Name");
      }

      public virtual XElement SaveAsXml()
      {
         var state = StorageHelper.CreateObjectRoot(this, "GestureBehavior");
         StorageHelper.AppendText(state, "Name", Name);
         return state;
      }

      string IKey.GetKey() { return Name; }
   }
}
