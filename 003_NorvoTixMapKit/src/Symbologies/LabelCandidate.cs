using System.Collections.ObjectModel;
using System.Collections.Generic;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
	/// <summary>
	/// Label candidates
	/// </summary>
	public class LabelCandidate
	{
		private string text;
		/// <summary>
		/// This is a screen-space area stored as a polygon, not map coordinates.
		/// </summary>
		private GeoPolygon screenArea;
		private GeoPoint screenCenter;
		private Collection<LabelInfo> labelInfos;

		/// <summary>
		/// Initializes a new instance of the NorvoTix.MapKit.Symbologies.LabelCandidate class.
		/// </summary>
		/// <param name="text">Text of the label</param>
		/// <param name="screenArea">Area of the screen occupied by the label</param>
		/// <param name="screenCenter">Center position of the label candidate on the screen</param>
		/// <param name="labelInfos">Text and position of all related labels </param>
		public LabelCandidate(string text, GeoPolygon screenArea, GeoPoint screenCenter, IEnumerable<LabelInfo> labelInfos)
		{
			this.text = text;
			this.screenArea = screenArea;
			this.screenCenter = screenCenter;
			// The candidate keeps its own collection, so changes to the source sequence later do
			// not affect it.
			this.labelInfos = new Collection<LabelInfo>();

			// labelInfos must not be null. Items are copied in order, and duplicates are kept.
			labelInfos.ForEach(labelInfo => this.labelInfos.Add(labelInfo));
		}

		/// <summary>
		/// Gets the labels within the candidates
		/// </summary>
		public Collection<LabelInfo> LabelInfos
		{
			// There is no setter, but the returned collection can still be changed in place.
			get { return labelInfos; }
		}

		/// <summary>
		/// Gets or sets the text of the label.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		/// <summary>
		/// Gets or sets the area of the screen occupied by the label.
		/// </summary>
		public GeoPolygon ScreenArea
		{
			get { return screenArea; }
			set { screenArea = value; }
		}

		/// <summary>
		/// Gets or sets the position of the label candidate on the screen.
		/// </summary>
		public GeoPoint ScreenCenter
		{
			get { return screenCenter; }
			set { screenCenter = value; }
		}
	}
}
