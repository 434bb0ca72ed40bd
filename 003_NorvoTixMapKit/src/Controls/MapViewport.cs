using System;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Controls
{
    /// <summary>
    /// This struct defines the current view aera of a map control.                 
    /// </summary>
    public struct MapViewport : IStorable, ICloneable
    {
        /// <summary>
        /// Because this is a struct, assigning or passing a viewport copies these three fields, and
        /// later changes to the copy do not affect the source.
        /// </summary>
        private double worldScale;
        private Geometries.GeoPoint worldCenter;
        private double rotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapViewport"/> struct.          
        /// </summary>
        /// <param name="worldCenter">The visible center of the map in world units.</param>          
        /// <param name="worldScale">Scale of the map in world units.</param>          
        /// <param name="rotation">Map rotation.</param>          
        public MapViewport(Geometries.GeoPoint worldCenter, double worldScale, double rotation)
        {
            // All three fields are stored as given, with no range checks on scale or rotation.
            this.worldCenter = worldCenter;
            this.worldScale = worldScale;
            this.rotation = rotation;
        }

        /// <summary>
        /// Gets or sets the visible center of the map in world units.
        /// </summary>
        /// <value>The world center.</value>
        public Geometries.GeoPoint WorldCenter
        {
            get { return worldCenter; }
            set { worldCenter = value; }
        }

        /// <summary>
        /// Gets or sets map rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        /// <summary>
        /// Gets or sets scale of the map in world units.
        /// </summary>
        /// <value>The scale.</value>
        public double WorldScale
        {
            get { return worldScale; }
            set { worldScale = value; }
        }

        /// <summary>
        /// Converts the viewport to string.
        ///  It can be useful when you output the map information to the console.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string ToString()
        {
            // Center and scale print with four decimals and rotation rounds to a whole number,
            // using the current culture; e.g. center (12.5, 3), scale 1000, rotation 45.6 gives
            // "(12.5000,3.0000),1,000.0000,46" under en-US.
            return String.Format("({0:N4},{1:N4}),{2:N4},{3:N0}",
                this.worldCenter.X, this.worldCenter.Y, this.worldScale, this.rotation);
        }

        /// <summary>
        /// Determines whether [the specified viewport] [has the same world center, world scale and rotation as this viewport].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [the specified obj] [has the same world center, world scale and rotation as this viewport]; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // A boxed viewport is the only type that can match; any other object or null returns
            // false.
            if (!(obj is MapViewport))
            {
                return false;
            }

            var viewport = (MapViewport)obj;

            return (this.worldCenter == null && viewport.WorldCenter == null)
                || (this.worldCenter != null && viewport.WorldCenter != null && this.worldCenter.X == viewport.WorldCenter.X && this.worldCenter.Y == viewport.WorldCenter.Y
                    && this.worldScale.Equals(viewport.WorldScale) && this.rotation.Equals(viewport.Rotation));
        }

        /// <summary>
        /// Returns the hash code of the viewport object.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return (worldCenter?.GetHashCode() ?? 0) ^ worldScale.GetHashCode() ^ rotation.GetHashCode();
        }

        /// <summary>
        /// Determines whether [the specified viewport1] [is the same as the second viewport].
        /// </summary>
        /// <param name="viewport1">The first viewport.</param>
        /// <param name="viewport2">The second viewport.</param>
        /// <returns><c>true</c> if same, otherwise, <c>false</c>.</returns>
        public static bool operator ==(MapViewport viewport1, MapViewport viewport2)
        {
            return (viewport1.Rotation == viewport2.Rotation && viewport1.WorldScale == viewport2.WorldScale)
                && (viewport1.WorldCenter?.X == viewport2.WorldCenter?.X && viewport1.WorldCenter?.Y == viewport2.WorldCenter?.Y && viewport1.WorldCenter?.Z == viewport2.WorldCenter?.Z);
        }

        /// <summary>
        /// Determines whether [the specified viewport1] [is not the same as the second viewport].
        /// </summary>
        /// <param name="viewport1">The first viewport.</param>
        /// <param name="viewport2">The second viewport.</param>
        /// <returns><c>true</c> if different, otherwise, <c>false</c>.</returns>
        public static bool operator !=(MapViewport viewport1, MapViewport viewport2)
        {
            return !(viewport1 == viewport2);
        }

        /// <summary>
        /// Loads the object from the xml.
        /// </summary>
        /// <param name="state">The state.</param> 
        public void LoadFromXml(XElement state)
        {
            // The element names read here must stay the same as those written in SaveAsXml, or
            // saved views will not reload.
            this.Rotation = StorageHelper.ReadDouble(state, "Rotation");
            this.WorldScale = StorageHelper.ReadDouble(state, "WorldScale");
            // When the WorldCenter element is absent, the center falls back to the default passed
            // here, null.
            this.WorldCenter = StorageHelper.ReadStorable<Geometries.GeoPoint>(state, "WorldCenter", null);
        }

        /// <summary>
        /// Saves the object as xml.
        /// </summary>
        /// <returns>The object as xml.</returns>
        public XElement SaveAsXml()
        {
            // The root is tagged "MapViewport"; the three values are stored as child elements
            // under it.
            var xElement = StorageHelper.CreateObjectRoot(this, "MapViewport");
            StorageHelper.AppendDouble(xElement, "Rotation", this.Rotation);
            StorageHelper.AppendDouble(xElement, "WorldScale", this.WorldScale);
            StorageHelper.AppendStorable(xElement, "WorldCenter", this.WorldCenter);
            return xElement;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>System.Object.</returns>
        public object Clone()
        {
            // The result is boxed as object to satisfy ICloneable, so callers must unbox it back
            // to MapViewport.
            return new MapViewport(this.WorldCenter, this.WorldScale, this.Rotation);
        }
    }
}
