namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geographic coordinates (the "lonlat" label): the same identity projection as Pj_Latlong, as
	/// a class of its own for DataInstance's label.
	/// </summary>
	class Pj_Lonlat : Pj_Latlong
	{
		internal Pj_Lonlat(string id, string desc)
			: base(id, desc)
		{
		}
	}
}
