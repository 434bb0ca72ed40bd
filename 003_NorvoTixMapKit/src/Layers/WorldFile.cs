using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Represents a worldfile.
    /// </summary>
    public class WorldFile : IStorable
    {
        /// <summary>
        /// Initializes a new instance of the WorldFile class.
        /// </summary>
        public WorldFile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the WorldFile class.
        /// </summary>
        /// <param name="worldFilePath">The world file path.</param>
        public WorldFile(string worldFilePath)
        {
            // A missing file leaves every value at zero.
            if (File.Exists(worldFilePath))
            {
                this.Load(File.ReadAllText(worldFilePath));
            }
        }

        /// <summary>
        /// Initializes a new instance of the WorldFile class.
        /// </summary>
        /// <param name="worldFileContentLines">The world file content lines.</param>
        public WorldFile(string[] worldFileContentLines)
        {
            worldFileContentLines = worldFileContentLines.Where(l => !string.IsNullOrEmpty(l)).ToArray();
            this.Load(worldFileContentLines);
        }

        /// <summary>
        /// Resolution is ground units per pixel. For example, a bound 1000 wide over 500 pixels
        /// gives 2. ResolutionY stays positive here, which GetBound accepts through Abs.
        /// </summary>
        public WorldFile(GeoBound worldBound, float imageWidth, float imageHeight)
        {
	        ResolutionX = worldBound.Width/imageWidth;
	        ResolutionY = worldBound.Height / imageHeight;
	        Left = worldBound.MinX + ResolutionX * 0.5;
	        Top = worldBound.MaxY - ResolutionY * 0.5;
        }

        public WorldFile(double resolutionX, double resolutionY, double rotationX, double rotationY, double left, double top)
        {
	        this.ResolutionX = resolutionX;
	        this.ResolutionY = resolutionY;
	        this.RotationX = rotationX;
	        this.RotationY = rotationY;
	        this.Left = left;
	        this.Top = top;
        }

        /// <summary>
        /// Gets or sets the resolution x.
        /// </summary>
        /// <value>
        /// The resolution x.
        /// </value>
        public double ResolutionX { set; get; }

        public double ResolutionY { set; get; }

        public double RotationX { set; get; }

        public double RotationY { set; get; }

        public double Left { set; get; }

        public double Top { set; get; }

        /// <summary>
        /// Left and Top mark the centre of the top-left pixel, so the outer edge lies half a pixel
        /// further out. For example, Left=100 and ResolutionX=2 with a width of 10 give left=99 and
        /// right=119. Rotation terms are not used here.
        /// </summary>
        public GeoBound GetBound(double screenWidth, double screenHeight)
        {
            double beX = ResolutionX ;
            // ResolutionY is usually negative in world files. Abs keeps top above bottom whichever
            // sign is stored.
            double beY = Math.Abs(this.ResolutionY) ;

            double left = Left - beX * 0.5;
            double top = Top + beY * 0.5;
            double right = left + beX * screenWidth;
            double bottom = top - beY * screenHeight;
            return new GeoBound(left, bottom, right, top);
        }

        /// <summary>
        /// Loads the specified world file content.
        /// </summary>
        /// <param name="worldFileContent">Content of the world file.</param>
        private void Load(string worldFileContent)
        {
            // Only '\n' is split on. A trailing '\r' from CRLF files is trimmed in Load(string[]).
            var lines = worldFileContent.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            this.Load(lines);
        }

        /// <summary>
        /// Loads the specified world file content lines.
        /// </summary>
        /// <param name="worldFileContentLines">The world file content lines.</param>
        private void Load(string[] worldFileContentLines)
        {
            // Lines that fail to parse are dropped before indexing, so they shift the later values
            // up. The invariant format keeps '.' as the decimal separator whatever the device
            // locale is.
            var values = worldFileContentLines.Select(l => l.Trim(new[] { ' ', '\r' })).Select(
                v =>
                {
                    double value;
                    return !double.TryParse(v, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.InvariantInfo, out value) ? double.NaN : value;
                }).Where(v => !double.IsNaN(v)).ToArray();
            ValidationHelper.CheckIsValidWorldFileFormat(values);
            // The six values are taken in file line order, and SaveAsFile writes them back in this
            // same order.
            this.ResolutionX = values[0];
            this.RotationX = values[1];
            this.RotationY = values[2];
            this.ResolutionY = values[3];
            this.Left = values[4];
            this.Top = values[5];
        }

        /// <summary>
        /// Saves as file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void SaveAsFile(string filePath)
        {
            this.SaveAsFile(filePath, false);
        }

        /// <summary>
        /// Saves as file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        public void SaveAsFile(string filePath, bool overwrite)
        {
            // Without overwrite, an existing file is left as is and nothing is reported.
            if (!overwrite && File.Exists(filePath)) return;
            // Invariant culture keeps the output readable by Load on any locale.
            string[] content = new[] {
                ResolutionX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                RotationX.ToString(System.Globalization.CultureInfo.InvariantCulture),
                RotationY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ResolutionY.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Left.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Top.ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
            if (File.Exists(filePath)) File.Delete(filePath);
            File.WriteAllLines(filePath, content);
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        /// <param name="state">The state.</param>
        public void LoadFromXml(XElement state)
        {
            // These element names must match those written in SaveAsXml.
            ResolutionX = state.ReadDouble("ResolutionX");
            ResolutionY = state.ReadDouble("ResolutionY");
            RotationX = state.ReadDouble("RotationX");
            RotationY = state.ReadDouble("RotationY");
            Left = state.ReadDouble("Left");
            Top = state.ReadDouble("Top");
        }

        /// <summary>
        /// Saves as xml.
        /// </summary>
        /// <returns></returns>
        public XElement SaveAsXml()
        {
            XElement state = new XElement("WorldFile");
            // The full type name is stored alongside the values for restore.
            state.SetAttributeValue("Type", this.GetType().FullName);
            state.AppendDouble("ResolutionX", ResolutionX);
            state.AppendDouble("ResolutionY", ResolutionY);
            state.AppendDouble("RotationX", RotationX);
            state.AppendDouble("RotationY", RotationY);
            state.AppendDouble("Left", Left);
            state.AppendDouble("Top", Top);
            return state;
        }
    }
}
