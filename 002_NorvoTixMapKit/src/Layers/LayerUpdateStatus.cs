using System;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Worldwide zoom level.
    /// </summary>
    public enum WorldwideZoomLevels
    {
        /// <summary>
        /// Level01_World.
        /// </summary>
        Level01_World = 0,

        /// <summary>
        /// Level02_Continent.
        /// </summary>
        Level02_Continent = 1,

        /// <summary>
        /// Level03_Countries.
        /// </summary>
        Level03_Countries = 2,

        /// <summary>
        /// Level04_Country.
        /// </summary>
        Level04_Country = 3,

        /// <summary>
        /// Level05_States.
        /// </summary>
        Level05_States = 4,

        /// <summary>
        /// Level06_State.
        /// </summary>
        Level06_State = 5,

        /// <summary>
        /// Level07_Counties.
        /// </summary>
        Level07_Counties = 6,

        /// <summary>
        /// Level08_County.
        /// </summary>
        Level08_County = 7,

        /// <summary>
        /// Level09_MetropolitanArea.
        /// </summary>
        Level09_MetropolitanArea = 8,

        /// <summary>
        /// Level10_Cities.
        /// </summary>
        Level10_Cities = 9,

        /// <summary>
        /// Level11_City.
        /// </summary>
        Level11_City = 10,

        /// <summary>
        /// Level12_Town.
        /// </summary>
        Level12_Town = 11,

        /// <summary>
        /// Level13_Neighborhood.
        /// </summary>
        Level13_Neighborhood = 12,

        /// <summary>
        /// Level14_Streets.
        /// </summary>
        Level14_Streets = 13
    }

    /// <summary>
    /// Zoom levels.
    /// </summary>
    public enum ZoomLevels
    {
        /// <summary>
        /// Level01.
        /// </summary>
        Level01 = 0,

        /// <summary>
        /// Level02.
        /// </summary>
        Level02 = 1,

        /// <summary>
        /// Level03.
        /// </summary>
        Level03 = 2,

        /// <summary>
        /// Level04.
        /// </summary>
        Level04 = 3,

        /// <summary>
        /// Level05.
        /// </summary>
        Level05 = 4,

        /// <summary>
        /// Level06.
        /// </summary>
        Level06 = 5,

        /// <summary>
        /// Level07.
        /// </summary>
        Level07 = 6,

        /// <summary>
        /// Level08.
        /// </summary>
        Level08 = 7,

        /// <summary>
        /// Level09.
        /// </summary>
        Level09 = 8,

        /// <summary>
        /// Level10.
        /// </summary>
        Level10 = 9,

        /// <summary>
        /// Level11.
        /// </summary>
        Level11 = 10,

        /// <summary>
        /// Level12.
        /// </summary>
        Level12 = 11,

        /// <summary>
        /// Level13.
        /// </summary>
        Level13 = 12,

        /// <summary>
        /// Level14.
        /// </summary>
        Level14 = 13,

        /// <summary>
        /// Level15.
        /// </summary>
        Level15 = 14,

        /// <summary>
        /// Level16.
        /// </summary>
        Level16 = 15,

        /// <summary>
        /// Level17.
        /// </summary>
        Level17 = 16,

        /// <summary>
        /// Level18.
        /// </summary>
        Level18 = 17,

        /// <summary>
        /// Level19.
        /// </summary>
        Level19 = 18,

        /// <summary>
        /// Level20.
        /// </summary>
        Level20 = 19,

        /// <summary>
        /// Level21.
        /// </summary>
        Level21 = 20,

        /// <summary>
        /// Level22.
        /// </summary>
        Level22 = 21,

        /// <summary>
        /// Level23.
        /// </summary>
        Level23 = 22,

        /// <summary>
        /// Level24.
        /// </summary>
        Level24 = 23,

        /// <summary>
        /// Level25.
        /// </summary>
        Level25 = 24
    }

    /// <summary>
    /// Represents an interface to build index for the implemented type.
    /// </summary>
    public interface IIndexBuildable
    {
        #region Events

        /// <summary>
        /// Occurs when building index process is progressing.
        /// </summary>
        event EventHandler<BuildingIndexProgressChangedEventArgs> BuildingIndexProgressChanged;

        #endregion

        #region Methods


        /// <summary>
        /// Build records index for a feature source.
        /// </summary>
        void BuildIndex();

        /// <summary>
        /// Build records index for a feature source.
        /// </summary>
        /// <param name="overwrite">
        /// <b>true</b> if you wants to rebuild the index, <b>false</b> if you wants to create the index if not exists.
        /// </param>
        void BuildIndex(bool overwrite);

        #endregion
    }
}
