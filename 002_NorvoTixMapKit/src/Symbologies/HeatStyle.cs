/*
 * Renders point features as a heat map. DrawCore reads a value for each point from DataColumn,
 * after GottenFieldValue handlers have had the chance to replace it, and scales it between
 * MinIntensity and MaxIntensity. Each point is then painted onto an offscreen bitmap as a black
 * radial gradient whose centre alpha grows with that intensity, so overlapping points build up
 * alpha. Unless the palette is Gray, each pixel's resulting alpha selects a colour from a lookup
 * table, the picture is faded by Alpha, and the bitmap is drawn through the renderer. GetThumbnail
 * uses the same drawing path on three sample points, and SaveAsXml and LoadFromXml persist the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Geometries;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies {
  public class HeatStyle : Style, IColumnRequirable {

    /// <summary>
    /// Each palette holds packed ARGB values for Color.FromArgb(int). GetPaletteColor indexes the
    /// palettes directly with a pixel alpha from 0 to 255, so every palette must cover those
    /// indices.
    /// </summary>
    private static readonly int[] ThermalPalette = {
      0, 167772262, 336396403, 504430711, 672727155, 857605496, 1025311865, 1193542778, 1361445755, 1529480062, 1714226559, 1882326399, 2050229378, -2076703099, -1908734586, -1723923065, -1555954295, -1387985268, -1219885428, -1051916913, -867170927, -699201901, -531233132, -363199083, -195230313, -10352742, -10221927, -10090855, -9959783, -9828711, -9632359, -9501287, -9370215, -9239143, -9042791, -8911719, -8780647, -8649575, -8453223, -8322151, -8191079, -8060007, -7863655, -7732583, -7601511, -7470439, -7274087, -7143015, -7011943, -6880871, -6684263, -6618728, -6553193, -6421865, -6356330, -6225003, -6159467, -6028396, -5962605, -5831533, -5765742, -5634671, -5569135, -5437808, -5372272, -5240945, -5175410, -5044338, -4978547, -4847476, -4781684, -4650613, -4585078, -4453750, -4388215, -4256887, -4191098, -4125309, -4059519, -3993474, -3927684, -3861895, -3795849, -3730060, -3664270, -3598225, -3532435, -3466646, -3400600, -3334811, -3269021, -3202976, -3137186, -3071397, -3005351, -2939562, -2873772, -2807727, -2741937, -2676148, -2544566, -2544313, -2478267, -2478014, -2411968, -2346178, -2345669, -2279879, -2213834, -2213324, -2147534, -2081489, -2081235, -2015190, -2014936, -1948890, -1883101, -1882591, -1816546, -1750756, -1750246, -1684457, -1618411, -1618158, -1552112, -1486066, -1485811, -1485300, -1419508, -1418997, -1353205, -1352694, -1352438, -1286391, -1285880, -1220088, -1219577, -1219321, -1153274, -1153018, -1086971, -1086715, -1086204, -1020157, -1019901, -953854, -953598, -953087, -887295, -886784, -820736, -820480, -819968, -753920, -753664, -753152, -687104, -686592, -686336, -620288, -619776, -619520, -553472, -552960, -486912, -486656, -486144, -420096, -419840, -419328, -353280, -352768, -352512, -286464, -285952, -219904, -219648, -219392, -218880, -218624, -218112, -217856, -217344, -217088, -216832, -216320, -216064, -215552, -215296, -214784, -214528, -214016, -213760, -213504, -212992, -212736, -212224, -211968, -211456, -211200, -210688, -210427, -210166, -209905, -209644, -209383, -209122, -208861, -208600, -208339, -208077, -207816, -207555, -207038, -206777, -206516, -206255, -140458, -140197, -139936, -139674, -139413, -139152, -138891, -138630, -138113, -137852, -137591, -137330, -137069, -136807, -136546, -136285, -136024, -70227, -69966, -69705, -69444, -68927, -68666, -68404, -68143, -67882, -67621, -67360, -67099, -66838, -66577, -66316, -66055, -1, -1, -1, -1, -1, -1
    };

    private static readonly int[] RainbowPalette = {
      0, 167772415, 335544575, 503316726, 671088889, 855638261, 1023410423, 1191182584, 1358954741, 1526726902, 1711276277, 1879048438, 2046820599, -2080374539, -1912602378, -1728053003, -1560280843, -1392508682, -1224736523, -1056964362, -872414987, -704642827, -536870666, -369098508, -201326347, -16776970, -16775434, -16773898, -16772106, -16770570, -16768778, -16767242, -16765706, -16763914, -16762378, -16760586, -16759050, -16757514, -16755722, -16754186, -16752394, -16750858, -16749322, -16747530, -16745994, -16744202, -16742666, -16741130, -16739338, -16737802, -16670474, -16735243, -16734475, -16733708, -16732940, -16732172, -16731405, -16730637, -16729870, -16729102, -16728334, -16727567, -16726799, -16726032, -16725264, -16724496, -16723729, -16722961, -16722194, -16721426, -16720658, -16719891, -16719123, -16718356, -16717588, -16716564, -16716574, -16716327, -16716081, -16715834, -16715844, -16715597, -16715351, -16715104, -16715113, -16714867, -16714620, -16714374, -16714383, -16714137, -16713890, -16713644, -16713653, -16713406, -16713160, -16712913, -16712923, -16712676, -16712430, -16712183, -16711936, -16056576, -15401216, -14745856, -14090496, -13369600, -12714240, -12058880, -11403520, -10748160, -10027264, -9371904, -8716544, -8061184, -7405824, -6684928, -6029568, -5374208, -4718848, -4063488, -3342592, -2687232, -2031872, -1376512, -721152, -256, -66560, -132864, -198912, -265216, -331264, -397568, -463616, -529920, -595968, -662272, -728320, -794624, -860672, -926976, -993024, -1059328, -1125376, -1191680, -1257728, -1324032, -1390080, -1456384, -1522432, -1588736, -1589248, -1589760, -1524736, -1459712, -1394688, -1329664, -1264640, -1199616, -1134592, -1069568, -1004544, -939520, -874496, -809216, -744192, -679168, -614144, -549120, -484096, -419072, -354048, -289024, -224000, -158976, -93952, -28672, -30208, -31744, -33280, -34816, -36096, -37632, -39168, -40704, -41984, -43520, -45056, -46592, -47872, -49408, -50944, -52480, -53760, -55296, -56832, -58368, -59648, -61184, -62720, -64256, -65536, -64251, -62966, -61681, -60396, -59111, -57826, -56541, -55256, -53971, -52429, -51144, -49859, -48574, -47289, -46004, -44719, -43434, -42149, -40864, -39322, -38037, -36752, -35467, -34182, -32897, -31612, -30327, -29042, -27757, -26215, -24930, -23645, -22360, -21075, -19790, -18505, -17220, -15935, -14650, -13108, -11823, -10538, -9253, -7968, -6683, -5398, -4113, -2828, -1543, -1, -1, -1, -1, -1, -1
    };

    private static readonly int[] RedWhiteBluePalette = {
      0, 50331903, 100663551, 167772415, 218104063, 285212927, 335544575, 385876223, 452985077, 503316726, 570425591, 620757240, 671088889, 738197753, 788529401, 855638266, 905969914, 956301562, 1023410427, 1073742071, 1140850935, 1191182584, 1241514232, 1308623096, 1358954744, 1426063609, 1476395257, 1526726905, 1593835770, 1644167418, 1711276282, 1761607930, 1811939578, 1879048440, 1929380090, 1996488954, 2046820603, 2097152251, -2130706183, -2080374535, -2013265671, -1962934023, -1912602373, -1845493509, -1795161860, -1728052998, -1677721350, -1627389702, -1560280838, -1509949190, -1442840324, -1392508676, -1342177029, -1275068164, -1224736516, -1157627652, -1107296004, -1056964357, -989855493, -939523844, -872414980, -822083332, -771751684, -704642819, -654311172, -587202308, -536870660, -486539011, -419430147, -369098499, -301989634, -251657987, -201326339, -134217474, -83885826, -16776961, -16580357, -16383752, -16121612, -15925007, -15662866, -15466262, -15269657, -15007517, -14810912, -14548771, -14352167, -14155562, -13893422, -13696817, -13434676, -13238072, -13041467, -12779327, -12582722, -12320581, -12123977, -11927372, -11665232, -11468627, -11206486, -11009882, -10813277, -10551137, -10354532, -10092391, -9895787, -9699182, -9437042, -9240437, -8978296, -8781692, -8585087, -8322947, -8126342, -7864201, -7667597, -7470992, -7208852, -7012247, -6750106, -6553502, -6356897, -6094757, -5898152, -5636011, -5439407, -5242802, -4980662, -4784057, -4521916, -4325312, -4128707, -3866567, -3669962, -3407821, -3211217, -3014612, -2752472, -2555867, -2293726, -2097122, -1900517, -1638377, -1441772, -1179631, -983027, -786422, -524282, -327677, -65536, -64765, -63994, -62966, -62195, -61167, -60396, -59625, -58597, -57826, -56798, -56027, -55256, -54228, -53457, -52429, -51658, -50887, -49859, -49088, -48060, -47289, -46518, -45490, -44719, -43691, -42920, -42149, -41121, -40350, -39322, -38551, -37780, -36752, -35981, -34953, -34182, -33411, -32383, -31612, -30584, -29813, -29042, -28014, -27243, -26215, -25444, -24673, -23645, -22874, -21846, -21075, -20304, -19276, -18505, -17477, -16706, -15935, -14907, -14136, -13108, -12337, -11566, -10538, -9767, -8739, -7968, -7197, -6169, -5398, -4370, -3599, -2828, -1800, -1029, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1
    };

    /// <summary>
    /// Radius in screen pixels of each point's gradient disc. It is assigned through the Radius
    /// property so that Margin stays in step.
    /// </summary>
    private double radius;
    private string dataColumn;
    private ColorPaletteType colorPaletteType;
    private GeoColor[] customColorPalette;
    /// <summary>
    /// These two values define the linear mapping to intensity: a data value v becomes (v - min) /
    /// (max - min), so min maps to 0 and max maps to 1.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double minIntensity;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double maxIntensity;
    /// <summary>
    /// Overall opacity applied after palette mapping. A value of 255 leaves colours as they are,
    /// and the Gray palette bypasses it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private byte alpha;

    /// <summary>
    /// Raised once for each point feature in DrawCore, before parsing. The text that gets parsed is
    /// whatever RequestingFieldValue holds after the handlers return, so a handler can supply or
    /// override the intensity.
    /// </summary>
    public event EventHandler<GottenFieldValueEventArgs> GottenFieldValue;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public HeatStyle() {
      // Default maps to the rainbow table in GetPaletteColor, and Alpha starts fully opaque.
      this.colorPaletteType = ColorPaletteType.Default;
      this.Alpha = 255;
    }

    /// <summary>
    /// Marks the style as point-only, which matches DrawCore skipping every non-point geometry.
    /// </summary>
    public override DimensionType DimensionType {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return DimensionType.Point;
      }
    }

    public ColorPaletteType ColorPaletteType {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.colorPaletteType;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.colorPaletteType = value;
      }
    }

    public double MinIntensity {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => this.minIntensity;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.minIntensity = value;
    }

    public double MaxIntensity {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => this.maxIntensity;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.maxIntensity = value;
    }

    public string DataColumn {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.dataColumn;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.dataColumn = value;
      }
    }

    public byte Alpha {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => this.alpha;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set => this.alpha = value;
    }

    public double Radius {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.radius;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.radius = value;

        // Margin follows the truncated radius plus one; for example, a radius of 10.7 gives a
        // margin of 11.
        this.Margin = (int) value + 1;
      }
    }

    /// <summary>
    /// Read only when ColorPaletteType is Custom, where GetPaletteColor indexes it by pixel alpha.
    /// </summary>
    public GeoColor[] CustomColorPalette {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.customColorPalette;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.customColorPalette = value;
      }
    }

    /// <summary>
    /// Returns only DataColumn, or an empty collection when DataColumn is null or empty.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Collection<string> GetRequiredColumns() {
      var columns = new Collection<string>();

      if (!string.IsNullOrEmpty(this.dataColumn)) {
        columns.Add(this.dataColumn);
      }

      return columns;
    }

    /// <summary>
    /// Temporarily sets a 0 to 1 intensity range, a data column named Test and a radius of one
    /// third of the thumbnail width. It then draws three sample points through Draw and puts the
    /// caller's range, column and radius back.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override GeoImage GetThumbnail(GeoSize size) {
      // The current range and column are kept here so they can be restored after the sample
      // drawing.
      var intensity = MaxIntensity;
      var minIntensity = MinIntensity;
      var dataColumn = DataColumn;

      MinIntensity = 0;
      MaxIntensity = 1;
      DataColumn = "Test";

      // The bound is a 20 by 20 degree box centred on the origin, so the sample points at (0,0),
      // (3,5) and (-2,4) all fall inside it.
      var bound = new GeoBound(-10, -10, 10, 10);
      var image = new GeoImage(size.Width, size.Height);
      var renderer = Renderer.Open(image, bound, GeoUnit.Degree);
      renderer.DrawingQuality = DrawingQuality.HighQuality;

      var feature = new Feature(new GeoPoint(0, 0));
      // The data column field already holds Test here, because the DataColumn setter was called
      // above.
      feature.FieldValues[this.dataColumn] = MaxIntensity.ToString(CultureInfo.InvariantCulture);
      var feature2 = new Feature(new GeoPoint(3, 5));
      // With the 0 to 1 range, (MaxIntensity - MinIntensity) / 2 is 0.5, so the first point
      // renders at full intensity and the other two at half.
      feature2.FieldValues[this.dataColumn] = ((MaxIntensity - MinIntensity) / 2).ToString(CultureInfo.InvariantCulture);
      var feature3 = new Feature(new GeoPoint(-2, 4));
      feature3.FieldValues[this.dataColumn] = ((MaxIntensity - MinIntensity) / 2).ToString(CultureInfo.InvariantCulture);


      var radius = Radius;
      // For a thumbnail 90 pixels wide the radius becomes 30, which also sets Margin to 31.
      Radius = size.Width / 3d;

      this.Draw(new[] { feature, feature2, feature3 }, renderer);

      Radius = radius;

      renderer.Close();

      MinIntensity = minIntensity;
      MaxIntensity = intensity;
      DataColumn = dataColumn;
      return image;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void DrawCore(IEnumerable<Feature> features, Renderer renderer) {
      var heatPoints = new List<HeatPoint>();

      foreach (var feature in features) {
        // Only point geometries contribute; features with any other geometry are skipped.
        var point = feature.Geometry as GeoPoint;
        if (point != null) {
          // A null data column, or a feature without that field, yields an empty string, which
          // fails to parse unless a handler replaces it.
          var fieldValue = this.dataColumn != null && feature.FieldValues.ContainsKey(this.dataColumn) ? feature.FieldValues[this.dataColumn] : string.Empty;
          var args = new GottenFieldValueEventArgs(fieldValue, feature);
          OnGottenFieldValue(args);
          var intensity = 0d;
          // Parsing uses the invariant culture with NumberStyles.Number, so text like 1,234.5 is
          // accepted; text that does not parse leaves the feature out without any error.
          if (
            double.TryParse(args.RequestingFieldValue, NumberStyles.Number, NumberFormatInfo.InvariantInfo,
              out intensity)) {
            // With MinIntensity 0 and MaxIntensity 200, a value of 50 gives 0.25. Values outside
            // the range fall below 0 or above 1, and CreateColorBlend limits them. When min equals
            // max the result is infinity or NaN, which CreateColorBlend turns into full alpha or
            // zero.
            intensity = (intensity - MinIntensity) / (MaxIntensity - MinIntensity);

            var screenCoordinate = GeoConversion.ConvertToScreenCoordinate(point.X, point.Y, renderer.RenderBound, renderer.ResolutionX,
              renderer.ResolutionY);
            heatPoints.Add(new HeatPoint(screenCoordinate, intensity));
          }
        }
      }
      // This bitmap is the intensity layer. Every gradient is black, so only the alpha channel
      // carries information, and discs drawn over each other raise the alpha where they overlap.
      var grayBitmap = new Bitmap((int) renderer.Width, (int) renderer.Height,
        System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      using (var graphics = Graphics.FromImage(grayBitmap)) {
        foreach (var hp in heatPoints) {
          // The cast applies to Radius before doubling. With a radius of 10.7 and a point at x
          // 100, the square starts at 89 and is 20 pixels wide.
          var ellipsrect = new Rectangle((int) (hp.ScreenCoordinate.X - Radius),
            (int) (hp.ScreenCoordinate.Y - Radius),
            (int) Radius * 2,
            (int) Radius * 2);
          var pgb = new GraphicsPath();
          pgb.AddEllipse(ellipsrect);
          // PathGradientBrush gives position 0 to the path boundary and position 1 to the centre,
          // so each disc fades from transparent at the rim to the intensity alpha at the point.
          var pgbrush = new PathGradientBrush(pgb);
          var cb = CreateColorBlend((float) hp.Intensity);
          pgbrush.InterpolationColors = cb;
          graphics.FillEllipse(pgbrush, ellipsrect);
        }
      }

      Bitmap colorBitmap;

      // The Gray palette skips both palette mapping and opacity, and the black intensity layer is
      // drawn as it is.
      if (this.colorPaletteType != ColorPaletteType.Gray) {
        colorBitmap = new Bitmap((int) renderer.Width, (int) renderer.Height,
          System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

        // Every pixel is remapped, including pixels no disc touched; those have alpha 0 and take
        // palette entry 0.
        for (var x = 0; x < colorBitmap.Width; x++) {
          for (var y = 0; y < colorBitmap.Height; y++) {
            var col1 = grayBitmap.GetPixel(x, y);
            var col2 = this.GetPaletteColor(col1.A, this.colorPaletteType);
            colorBitmap.SetPixel(x, y, col2);
          }
        }
        var paletteBitmap = colorBitmap;
        // ApplyOpacity returns a new bitmap, so the palette bitmap and the intensity layer can be
        // disposed here. An Alpha of 128, for example, multiplies each pixel's alpha by about
        // 0.502.
        colorBitmap = ApplyOpacity(paletteBitmap, this.Alpha / 255f);
        paletteBitmap.Dispose();
        grayBitmap.Dispose();
      }
      else {
        colorBitmap = grayBitmap;
      }
      // The image is drawn at the screen origin at the renderer's full size, with the style's
      // OffsetX, OffsetY and Level passed through, and the bitmap is disposed afterwards.
      renderer.DrawImage(new GeoImage(colorBitmap), new ScreenCoordinateF(0, 0), new GeoSize(colorBitmap.Width, colorBitmap.Height), 0, null, OffsetX, OffsetY, Level);

      colorBitmap.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnGottenFieldValue(GottenFieldValueEventArgs e) {
      this.GottenFieldValue?.Invoke(this, e);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override XElement SaveAsXml() {
      var element = base.SaveAsXml();
      element.AppendDouble("Radius", Radius);
      element.AppendEnum("ColorPaletteType", ColorPaletteType);
      element.AppendText("DataColumn", DataColumn);
      element.AppendDouble("MinIntensity", MinIntensity);
      element.AppendDouble("MaxIntensity", MaxIntensity);

      var customColorPaletteElement = new XElement("CustomColorPalette");
      if (this.customColorPalette != null) {
        foreach (var color in this.customColorPalette) {
          customColorPaletteElement.AppendGeoColor("GeoColor", color);
        }
      }
      element.Add(customColorPaletteElement);
      return element;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void LoadFromXml(XElement state) {
      base.LoadFromXml(state);

      Radius = state.ReadDouble("Radius");
      ColorPaletteType = state.ReadEnum<ColorPaletteType>("ColorPaletteType");
      DataColumn = state.ReadText("DataColumn");
      MinIntensity = state.ReadDouble("MinIntensity");
      MaxIntensity = state.ReadDouble("MaxIntensity");

      // When the state has no CustomColorPalette element, Element returns null and this call
      // throws.
      var colorStrs = state.Element("CustomColorPalette").Elements("GeoColor").ToList();
      // An empty palette element produces an empty array rather than null.
      this.customColorPalette = new GeoColor[colorStrs.Count];
      for (var i = 0; i < this.customColorPalette.Length; i++) {
        this.customColorPalette[i] = GeoColor.FromHex(colorStrs[i].Value);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Bitmap ApplyOpacity(Bitmap bitmap, float value) {
      var result = new Bitmap(bitmap.Width, bitmap.Height,
        System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      var graphics = Graphics.FromImage(result);

      var attributes = new System.Drawing.Imaging.ImageAttributes();
      var arrayColorMatrix = new[]
      {
        new float[] {1, 0, 0, 0, 0},
        new float[] {0, 1, 0, 0, 0},
        new float[] {0, 0, 1, 0, 0},
        new float[] {0, 0, 0, value, 0},
        new float[] {0, 0, 0, 0, 1}
      };

      var colorMatrix = new System.Drawing.Imaging.ColorMatrix(arrayColorMatrix);
      attributes.SetColorMatrix(colorMatrix,
        System.Drawing.Imaging.ColorMatrixFlag.Default,
        System.Drawing.Imaging.ColorAdjustType.Bitmap);
      graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height,
        GraphicsUnit.Pixel, attributes);
      graphics.Dispose();
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ColorBlend CreateColorBlend(float intensity, int alpha = 200) {
      var colblend = new ColorBlend();
      colblend.Positions = new[] { 0.0f, 1.0f };
      // The centre alpha is 255 times the intensity, capped at the alpha argument of 200. This
      // leaves headroom so overlaps can still raise the sum. For example, an intensity of 0.5
      // gives 127 and 1.0 gives 200. Negative or undefined intensities give an alpha of 0.
      var calpha = intensity > 0 ? (int) (255 * Math.Min(intensity, 1f)) : 0;
      colblend.Colors = new Color[] {
        Color.FromArgb(0, Color.Black),
        (calpha > alpha) ? Color.FromArgb(alpha, Color.Black) : Color.FromArgb(calpha, Color.Black),
      };
      return colblend;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Color GetPaletteColor(int v, ColorPaletteType type) {
      switch (type) {
        case ColorPaletteType.Default:
        case ColorPaletteType.Rainbow:
          return Color.FromArgb(RainbowPalette[v]);
        case ColorPaletteType.RedWhiteBlue:
          return Color.FromArgb(RedWhiteBluePalette[v]);
        case ColorPaletteType.Thermal:
          return Color.FromArgb(ThermalPalette[v]);
        case ColorPaletteType.Custom:
          var color = this.customColorPalette[v];
          return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
        default:
          return Color.White;
      }
    }
  }
}
