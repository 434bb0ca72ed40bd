namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geographic coordinates (the "latlon" label): the same identity projection as Pj_Latlong, as
	/// a class of its own for DataInstance's label.
	/// </summary>
	class Pj_Latlon : Pj_Latlong
	{
		internal Pj_Latlon(string id, string desc)
			: base(id, desc)
		{
		}
	}
}
