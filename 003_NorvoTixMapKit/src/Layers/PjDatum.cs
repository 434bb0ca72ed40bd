/*
 * Picks the datum record named by the "datum" argument out of a supplied lookup table and exposes
 * it through Datum. When there is no "datum" key, or its value is empty, Datum stays null.
 */
using System.Collections.Generic;
namespace NorvoTix.MapKit.Layers
{
	/// <summary>
	/// 输入datum参数,输出椭球体参数
	/// </summary>
	class PjDatum
	{
		/// <summary>
		/// 组织对象数据
		/// </summary>
		private ProjectionDatums datums;

		/// <summary>
		/// The pj Datums list.
		/// </summary>
		private Dictionary<string,ProjectionDatums> pj_Datums_List;

		internal PjDatum(Dictionary<string,string> args,Dictionary<string,ProjectionDatums> pj_Datums_List)
		{
			this.pj_Datums_List = pj_Datums_List;
			string datumID = GetDatumID (args);
			if (string.IsNullOrEmpty (datumID))
			{
				datums = null;
			}
			else
			{
				_InitDatum(datumID);
			}


		}

		private string GetDatumID(Dictionary<string,string> args)
		{
			string result = "";
			if (args.ContainsKey ("datum"))
			{
				result = args ["datum"];
			}
			return result;
		}

		#region 数据初始化

		/// <summary>
		/// 初始化a,b,es参数
		/// </summary>
		private void _InitDatum(string datumID)
		{
			// The dictionary indexer throws KeyNotFoundException when the id is absent from
			// pj_Datums_List, so an unknown datum name fails construction rather than yielding
			// null.
			datums = pj_Datums_List[datumID];
		}

		#endregion
		/// <summary>
		/// datums.
		/// </summary>
		/// <value>The datum.</value>
		internal ProjectionDatums Datum
		{
			get{return this.datums;}
		}
	}
}
