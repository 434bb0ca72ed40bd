/*
 * Positions a UIView on screen for a geographic location. Draw converts the location into screen
 * coordinates for the given MapInfo and rotates that point about the screen centre by the map
 * rotation. It then subtracts the anchor point chosen by AnchorAlignment, adds OffsetX and
 * OffsetY, and sets Center. The last MapInfo passed to Draw is kept so that a change of Location
 * redraws with it; before the first successful Draw, a new Location is only stored.
 */
using System;
using CoreGraphics;
using NorvoTix.MapKit.Controls;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using UIKit;

namespace NorvoTix.MapKit.iOS
{
	public class Placement : UIView, IKey, IStorable
	{
	    private MapInfo mapInfo;
	    private GeoCoordinate location;
		
		public Placement()
			: this(null)
		{
		}

        public Placement(GeoCoordinate location)
        {
            Name = "Placement";
            Location = location;
        }

	    public string Name { get; set; }
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		public GeoAlignment AnchorAlignment { get; set; }

	    public GeoCoordinate Location
	    {
	        get { return location; }
	        set
	        {
	            if (location == value)
                    return;
                location = value;
                Draw(mapInfo);
            }
	    }

	    string IKey.GetKey()
		{
			return Name;
		}


        public void Draw(MapInfo mapInfo)
        {
            if (mapInfo == null || location == null)
                return;
            // MapInfo is cached only when both it and the location are present, so a call that
            // returns early keeps the earlier one.
            this.mapInfo = mapInfo;
            var screenCoordinate = GeoConversion.ConvertToScreenCoordinate(Location,
                mapInfo.CurrentBound, mapInfo.ScreenWidth, mapInfo.ScreenHeight);
            var screenGeoCoordinate = new GeoCoordinate(screenCoordinate.X, screenCoordinate.Y);
            screenGeoCoordinate.Rotate(mapInfo.Rotation, new GeoCoordinate(mapInfo.ScreenWidth / 2, mapInfo.ScreenHeight / 2));
            var p = GetAnchor(AnchorAlignment);
            // Example: a 20x30 view with a LowerCenter anchor of (10, 30), at screen point (100,
            // 200) and with no offset, gets Center (90, 170).
            var centerX = screenGeoCoordinate.X - p.X + OffsetX;
            var centerY = screenGeoCoordinate.Y - p.Y + OffsetY;
            Center = new CoreGraphics.CGPoint(centerX, centerY);
        }

        protected virtual CGSize Measure()
        {
            // Subclasses override this when the frame may not have a size yet. The anchor is
            // computed from whatever size this returns.
            return Frame.Size;
        }

	    protected virtual CGPoint GetAnchor(GeoAlignment anchorAlignment)
	    {
	        CGPoint p = new CGPoint();
	        var size = Measure();
	        double width = size.Width;
	        double height = size.Height;
	        switch (anchorAlignment)
	        {
	            case GeoAlignment.UpperCenter:
	                p = new CGPoint(width / 2, 0);
	                break;
                case GeoAlignment.LowerCenter:
	                p = new CGPoint(width / 2, height);
	                break;
                case GeoAlignment.UpperLeft:
	                p = new CGPoint(0.0f, 0.0f);
	                break;
                case GeoAlignment.CenterLeft:
	                p = new CGPoint(0, height / 2);
	                break;
                case GeoAlignment.LowerLeft:
	                p = new CGPoint(0, height);
	                break;
                case GeoAlignment.UpperRight:
	                p = new CGPoint(width, 0);
	                break;
                case GeoAlignment.CenterRight:
	                p = new CGPoint(width, height / 2);
	                break;
                case GeoAlignment.LowerRight:
	                p = new CGPoint(width, height);
	                break;
                // Center and any alignment not listed above anchor at the middle of the measured
                // size.
                default:
	                p = new CGPoint(width / 2, height / 2);
	                break;
	        }
	        return p;
	    }

	    public void LoadFromXml(System.Xml.Linq.XElement state)
	    {
	        // Both XML methods throw NotSupportedException, so a Placement cannot save or restore
	        // its own state.
	        throw new NotSupportedException();
	    }

	    public System.Xml.Linq.XElement SaveAsXml()
	    {
	        throw new NotSupportedException();
	    }

    }
}
