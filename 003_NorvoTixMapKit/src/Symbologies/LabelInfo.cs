using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Symbologies
{
	/// <summary>
	/// Label infomations
	/// </summary>
	public class LabelInfo
	{
		private double angle;
		/// <summary>
		/// The position is in screen pixels, not map units.
		/// </summary>
		private ScreenCoordinateF screenPosition;
		private string text;

		/// <summary>
		/// Initializes a new instance of the NorvoTix.MapKit.Symbologies.LabelInfo class.
		/// </summary>
		/// <param name="screenPosition">Label position</param>
		/// <param name="text">Label text</param>
		/// <param name="angle">Label rotation</param>
		public LabelInfo(ScreenCoordinateF screenPosition,string text,double angle)
		{
			this.screenPosition = screenPosition;
			this.text = text;
			// The angle is stored as given, without normalizing. AngleInDegree shows it is
			// measured in degrees.
			this.angle = angle;
		}

		/// <summary>
		/// Gets or sets the rotated angle.
		/// </summary>
		public double AngleInDegree
		{
			get { return angle; }
			set { angle = value; }
		}

		/// <summary>
		/// Gets or sets the position of the label.
		/// </summary>
		public ScreenCoordinateF ScreenPosition
		{
			get { return screenPosition; }
			set { screenPosition = value; }
		}

		/// <summary>
		/// Gets or sets the text content of the label.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

	}
}
