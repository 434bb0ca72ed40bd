namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// Geographic coordinates (the "longlat" label): the same identity projection as Pj_Latlong, as
	/// a class of its own for DataInstance's label.
	/// </summary>
	class Pj_Longlat : Pj_Latlong
	{
		internal Pj_Longlat(string id, string desc)
			: base(id, desc)
		{
		}
	}
}
