namespace NorvoTix.MapKit.Symbologies
{
	/// <summary>
	/// Provides the default colors.
	/// </summary>
	public class GeoColors
	{
		/// <summary>
		/// Represents transparent.
		/// </summary>
		public static GeoColor Transparent => new GeoColor(255, 255, 255, 0);

		/// <summary>
		/// Represents AliceBlue.
		/// </summary>
		public static GeoColor AliceBlue => new GeoColor(240, 248, 255);

		/// <summary>
		/// Represents AntiqueWhite.
		/// </summary>
		public static GeoColor AntiqueWhite => new GeoColor(250, 235, 215);

		/// <summary>
		/// Represents Aqua.
		/// </summary>
		public static GeoColor Aqua => new GeoColor(0, 255, 255);

		/// <summary>
		/// Represents Aquamarine.
		/// </summary>
		public static GeoColor Aquamarine => new GeoColor(127, 255, 212);

		/// <summary>
		/// Represents Azure.
		/// </summary>
		public static GeoColor Azure => new GeoColor(240, 255, 255);

		/// <summary>
		/// Represents Beige.
		/// </summary>
		public static GeoColor Beige => new GeoColor(245, 245, 220);

		/// <summary>
		/// Represents Bisque.
		/// </summary>
		public static GeoColor Bisque => new GeoColor(255, 228, 196);

		/// <summary>
		/// Represents Black.
		/// </summary>
		public static GeoColor Black => new GeoColor(0, 0, 0);

		/// <summary>
		/// Represents BlanchedAlmond.
		/// </summary>
		public static GeoColor BlanchedAlmond => new GeoColor(255, 235, 205);

		/// <summary>
		/// Represents Blue.
		/// </summary>
		public static GeoColor Blue => new GeoColor(0, 0, 255);

		/// <summary>
		/// Represents BlueViolet.
		/// </summary>
		public static GeoColor BlueViolet => new GeoColor(138, 43, 226);

		/// <summary>
		/// Represents Brown.
		/// </summary>
		public static GeoColor Brown => new GeoColor(165, 42, 42);

		/// <summary>
		/// Represents BurlyWood.
		/// </summary>
		public static GeoColor BurlyWood => new GeoColor(222, 184, 135);

		/// <summary>
		/// Represents CadetBlue.
		/// </summary>
		public static GeoColor CadetBlue => new GeoColor(95, 158, 160);

		/// <summary>
		/// Represents Chartreuse.
		/// </summary>
		public static GeoColor Chartreuse => new GeoColor(127, 255, 0);

		/// <summary>
		/// Represents Chocolate.
		/// </summary>
		public static GeoColor Chocolate => new GeoColor(210, 105, 30);

		/// <summary>
		/// Represents Coral.
		/// </summary>
		public static GeoColor Coral => new GeoColor(255, 127, 80);

		/// <summary>
		/// Represents CornflowerBlue.
		/// </summary>
		public static GeoColor CornflowerBlue => new GeoColor(100, 149, 237);

		/// <summary>
		/// Represents Cornsilk.
		/// </summary>
		public static GeoColor Cornsilk => new GeoColor(255, 248, 220);

		/// <summary>
		/// Represents Crimson.
		/// </summary>
		public static GeoColor Crimson => new GeoColor(220, 20, 60);

		/// <summary>
		/// Represents Cyan.
		/// </summary>
		public static GeoColor Cyan => new GeoColor(0, 255, 255);

		/// <summary>
		/// Represents DarkBlue.
		/// </summary>
		public static GeoColor DarkBlue => new GeoColor(0, 0, 139);

		/// <summary>
		/// Represents DarkCyan.
		/// </summary>
		public static GeoColor DarkCyan => new GeoColor(0, 139, 139);

		/// <summary>
		/// Represents DarkGoldenrod.
		/// </summary>
		public static GeoColor DarkGoldenrod => new GeoColor(184, 134, 11);

		/// <summary>
		/// Represents DarkGray.
		/// </summary>
		public static GeoColor DarkGray => new GeoColor(169, 169, 169);

		/// <summary>
		/// Represents DarkGreen.
		/// </summary>
		public static GeoColor DarkGreen => new GeoColor(0, 100, 0);

		/// <summary>
		/// Represents DarkKhaki.
		/// </summary>
		public static GeoColor DarkKhaki => new GeoColor(189, 183, 107);

		/// <summary>
		/// Represents DarkMagenta.
		/// </summary>
		public static GeoColor DarkMagenta => new GeoColor(139, 0, 139);

		/// <summary>
		/// Represents DarkOliveGreen.
		/// </summary>
		public static GeoColor DarkOliveGreen => new GeoColor(85, 107, 47);

		/// <summary>
		/// Represents DarkOrange.
		/// </summary>
		public static GeoColor DarkOrange => new GeoColor(255, 140, 0);

		/// <summary>
		/// Represents DarkOrchid.
		/// </summary>
		public static GeoColor DarkOrchid => new GeoColor(153, 50, 204);

		/// <summary>
		/// Represents DarkRed.
		/// </summary>
		public static GeoColor DarkRed => new GeoColor(139, 0, 0);

		/// <summary>
		/// Represents DarkSalmon.
		/// </summary>
		public static GeoColor DarkSalmon => new GeoColor(233, 150, 122);

		/// <summary>
		/// Represents DarkSeaGreen.
		/// </summary>
		public static GeoColor DarkSeaGreen => new GeoColor(143, 188, 139);

		/// <summary>
		/// Represents DarkSlateBlue.
		/// </summary>
		public static GeoColor DarkSlateBlue => new GeoColor(72, 61, 139);

		/// <summary>
		/// Represents DarkSlateGray.
		/// </summary>
		public static GeoColor DarkSlateGray => new GeoColor(47, 79, 79);

		/// <summary>
		/// Represents DarkTurquoise.
		/// </summary>
		public static GeoColor DarkTurquoise => new GeoColor(0, 206, 209);

		/// <summary>
		/// Represents DarkViolet.
		/// </summary>
		public static GeoColor DarkViolet => new GeoColor(148, 0, 211);

		/// <summary>
		/// Represents DeepPink.
		/// </summary>
		public static GeoColor DeepPink => new GeoColor(255, 20, 147);

		/// <summary>
		/// Represents DeepSkyBlue.
		/// </summary>
		public static GeoColor DeepSkyBlue => new GeoColor(0, 191, 255);

		/// <summary>
		/// Represents DimGray.
		/// </summary>
		public static GeoColor DimGray => new GeoColor(105, 105, 105);

		/// <summary>
		/// Represents DodgerBlue.
		/// </summary>
		public static GeoColor DodgerBlue => new GeoColor(30, 144, 255);

		/// <summary>
		/// Represents Firebrick.
		/// </summary>
		public static GeoColor Firebrick => new GeoColor(178, 34, 34);

		/// <summary>
		/// Represents FloralWhite.
		/// </summary>
		public static GeoColor FloralWhite => new GeoColor(255, 250, 240);

		/// <summary>
		/// Represents ForestGreen.
		/// </summary>
		public static GeoColor ForestGreen => new GeoColor(34, 139, 34);

		/// <summary>
		/// Represents Fuchsia.
		/// </summary>
		public static GeoColor Fuchsia => new GeoColor(255, 0, 255);

		/// <summary>
		/// Represents Gainsboro.
		/// </summary>
		public static GeoColor Gainsboro => new GeoColor(220, 220, 220);

		/// <summary>
		/// Represents GhostWhite.
		/// </summary>
		public static GeoColor GhostWhite => new GeoColor(248, 248, 255);

		/// <summary>
		/// Represents Gold.
		/// </summary>
		public static GeoColor Gold => new GeoColor(255, 215, 0);

		/// <summary>
		/// Represents Goldenrod.
		/// </summary>
		public static GeoColor Goldenrod => new GeoColor(218, 165, 32);

		/// <summary>
		/// Represents Gray.
		/// </summary>
		public static GeoColor Gray => new GeoColor(128, 128, 128);

		/// <summary>
		/// Represents Green.
		/// </summary>
		public static GeoColor Green => new GeoColor(0, 128, 0);

		/// <summary>
		/// Represents GreenYellow.
		/// </summary>
		public static GeoColor GreenYellow => new GeoColor(173, 255, 47);

		/// <summary>
		/// Represents Honeydew.
		/// </summary>
		public static GeoColor Honeydew => new GeoColor(240, 255, 240);

		/// <summary>
		/// Represents HotPink.
		/// </summary>
		public static GeoColor HotPink => new GeoColor(255, 105, 180);

		/// <summary>
		/// Represents IndianRed.
		/// </summary>
		public static GeoColor IndianRed => new GeoColor(205, 92, 92);

		/// <summary>
		/// Represents Indigo.
		/// </summary>
		public static GeoColor Indigo => new GeoColor(75, 0, 130);

		/// <summary>
		/// Represents Ivory.
		/// </summary>
		public static GeoColor Ivory => new GeoColor(255, 255, 240);

		/// <summary>
		/// Represents Khaki.
		/// </summary>
		public static GeoColor Khaki => new GeoColor(240, 230, 140);

		/// <summary>
		/// Represents Lavender.
		/// </summary>
		public static GeoColor Lavender => new GeoColor(230, 230, 250);

		/// <summary>
		/// Represents LavenderBlush.
		/// </summary>
		public static GeoColor LavenderBlush => new GeoColor(255, 240, 245);

		/// <summary>
		/// Represents LawnGreen.
		/// </summary>
		public static GeoColor LawnGreen => new GeoColor(124, 252, 0);

		/// <summary>
		/// Represents LemonChiffon.
		/// </summary>
		public static GeoColor LemonChiffon => new GeoColor(255, 250, 205);

		/// <summary>
		/// Represents LightBlue.
		/// </summary>
		public static GeoColor LightBlue => new GeoColor(173, 216, 230);

		/// <summary>
		/// Represents LightCoral.
		/// </summary>
		public static GeoColor LightCoral => new GeoColor(240, 128, 128);

		/// <summary>
		/// Represents LightCyan.
		/// </summary>
		public static GeoColor LightCyan => new GeoColor(224, 255, 255);

		/// <summary>
		/// Represents LightGoldenrodYellow.
		/// </summary>
		public static GeoColor LightGoldenrodYellow => new GeoColor(250, 250, 210);

		/// <summary>
		/// Represents LightGreen.
		/// </summary>
		public static GeoColor LightGreen => new GeoColor(144, 238, 144);

		/// <summary>
		/// Represents LightGray.
		/// </summary>
		public static GeoColor LightGray => new GeoColor(211, 211, 211);

		/// <summary>
		/// Represents LightPink.
		/// </summary>
		public static GeoColor LightPink => new GeoColor(255, 182, 193);

		/// <summary>
		/// Represents LightSalmon.
		/// </summary>
		public static GeoColor LightSalmon => new GeoColor(255, 160, 122);

		/// <summary>
		/// Represents LightSeaGreen.
		/// </summary>
		public static GeoColor LightSeaGreen => new GeoColor(32, 178, 170);

		/// <summary>
		/// Represents LightSkyBlue.
		/// </summary>
		public static GeoColor LightSkyBlue => new GeoColor(135, 206, 250);

		/// <summary>
		/// Represents LightSlateGray.
		/// </summary>
		public static GeoColor LightSlateGray => new GeoColor(119, 136, 153);

		/// <summary>
		/// Represents LightSteelBlue.
		/// </summary>
		public static GeoColor LightSteelBlue => new GeoColor(176, 196, 222);

		/// <summary>
		/// Represents LightYellow.
		/// </summary>
		public static GeoColor LightYellow => new GeoColor(255, 255, 224);

		/// <summary>
		/// Represents Lime.
		/// </summary>
		public static GeoColor Lime => new GeoColor(0, 255, 0);

		/// <summary>
		/// Represents LimeGreen.
		/// </summary>
		public static GeoColor LimeGreen => new GeoColor(50, 205, 50);

		/// <summary>
		/// Represents Linen.
		/// </summary>
		public static GeoColor Linen => new GeoColor(250, 240, 230);

		/// <summary>
		/// Represents Magenta.
		/// </summary>
		public static GeoColor Magenta => new GeoColor(255, 0, 255);

		/// <summary>
		/// Represents Maroon.
		/// </summary>
		public static GeoColor Maroon => new GeoColor(128, 0, 0);

		/// <summary>
		/// Represents MediumAquamarine.
		/// </summary>
		public static GeoColor MediumAquamarine => new GeoColor(102, 205, 170);

		/// <summary>
		/// Represents MediumBlue.
		/// </summary>
		public static GeoColor MediumBlue => new GeoColor(0, 0, 205);

		/// <summary>
		/// Represents MediumOrchid.
		/// </summary>
		public static GeoColor MediumOrchid => new GeoColor(186, 85, 211);

		/// <summary>
		/// Represents MediumPurple.
		/// </summary>
		public static GeoColor MediumPurple => new GeoColor(147, 112, 219);

		/// <summary>
		/// Represents MediumSeaGreen.
		/// </summary>
		public static GeoColor MediumSeaGreen => new GeoColor(60, 179, 113);

		/// <summary>
		/// Represents MediumSlateBlue.
		/// </summary>
		public static GeoColor MediumSlateBlue => new GeoColor(123, 104, 238);

		/// <summary>
		/// Represents MediumSpringGreen.
		/// </summary>
		public static GeoColor MediumSpringGreen => new GeoColor(0, 250, 154);

		/// <summary>
		/// Represents MediumTurquoise.
		/// </summary>
		public static GeoColor MediumTurquoise => new GeoColor(72, 209, 204);

		/// <summary>
		/// Represents MediumVioletRed.
		/// </summary>
		public static GeoColor MediumVioletRed => new GeoColor(199, 21, 133);

		/// <summary>
		/// Represents MidnightBlue.
		/// </summary>
		public static GeoColor MidnightBlue => new GeoColor(25, 25, 112);

		/// <summary>
		/// Represents MintCream.
		/// </summary>
		public static GeoColor MintCream => new GeoColor(245, 255, 250);

		/// <summary>
		/// Represents MistyRose.
		/// </summary>
		public static GeoColor MistyRose => new GeoColor(255, 228, 225);

		/// <summary>
		/// Represents Moccasin.
		/// </summary>
		public static GeoColor Moccasin => new GeoColor(255, 228, 181);

		/// <summary>
		/// Represents NavajoWhite.
		/// </summary>
		public static GeoColor NavajoWhite => new GeoColor(255, 222, 173);

		/// <summary>
		/// Represents Navy.
		/// </summary>
		public static GeoColor Navy => new GeoColor(0, 0, 128);

		/// <summary>
		/// Represents OldLace.
		/// </summary>
		public static GeoColor OldLace => new GeoColor(253, 245, 230);

		/// <summary>
		/// Represents Olive.
		/// </summary>
		public static GeoColor Olive => new GeoColor(128, 128, 0);

		/// <summary>
		/// Represents OliveDrab.
		/// </summary>
		public static GeoColor OliveDrab => new GeoColor(107, 142, 35);

		/// <summary>
		/// Represents Orange.
		/// </summary>
		public static GeoColor Orange => new GeoColor(255, 165, 0);

		/// <summary>
		/// Represents OrangeRed.
		/// </summary>
		public static GeoColor OrangeRed => new GeoColor(255, 69, 0);

		/// <summary>
		/// Represents Orchid.
		/// </summary>
		public static GeoColor Orchid => new GeoColor(218, 112, 214);

		/// <summary>
		/// Represents PaleGoldenrod.
		/// </summary>
		public static GeoColor PaleGoldenrod => new GeoColor(238, 232, 170);

		/// <summary>
		/// Represents PaleGreen.
		/// </summary>
		public static GeoColor PaleGreen => new GeoColor(152, 251, 152);

		/// <summary>
		/// Represents PaleTurquoise.
		/// </summary>
		public static GeoColor PaleTurquoise => new GeoColor(175, 238, 238);

		/// <summary>
		/// Represents PaleVioletRed.
		/// </summary>
		public static GeoColor PaleVioletRed => new GeoColor(219, 112, 147);

		/// <summary>
		/// Represents PapayaWhip.
		/// </summary>
		public static GeoColor PapayaWhip => new GeoColor(255, 239, 213);

		/// <summary>
		/// Represents PeachPuff.
		/// </summary>
		public static GeoColor PeachPuff => new GeoColor(255, 218, 185);

		/// <summary>
		/// Represents Peru.
		/// </summary>
		public static GeoColor Peru => new GeoColor(205, 133, 63);

		/// <summary>
		/// Represents Pink.
		/// </summary>
		public static GeoColor Pink => new GeoColor(255, 192, 203);

		/// <summary>
		/// Represents Plum.
		/// </summary>
		public static GeoColor Plum => new GeoColor(221, 160, 221);

		/// <summary>
		/// Represents PowderBlue.
		/// </summary>
		public static GeoColor PowderBlue => new GeoColor(176, 224, 230);

		/// <summary>
		/// Represents Purple.
		/// </summary>
		public static GeoColor Purple => new GeoColor(128, 0, 128);

		/// <summary>
		/// Represents Red.
		/// </summary>
		public static GeoColor Red => new GeoColor(255, 0, 0);

		/// <summary>
		/// Represents RosyBrown.
		/// </summary>
		public static GeoColor RosyBrown => new GeoColor(188, 143, 143);

		/// <summary>
		/// Represents RoyalBlue.
		/// </summary>
		public static GeoColor RoyalBlue => new GeoColor(65, 105, 225);

		/// <summary>
		/// Represents SaddleBrown.
		/// </summary>
		public static GeoColor SaddleBrown => new GeoColor(139, 69, 19);

		/// <summary>
		/// Represents Salmon.
		/// </summary>
		public static GeoColor Salmon => new GeoColor(250, 128, 114);

		/// <summary>
		/// Represents SandyBrown.
		/// </summary>
		public static GeoColor SandyBrown => new GeoColor(244, 164, 96);

		/// <summary>
		/// Represents SeaGreen.
		/// </summary>
		public static GeoColor SeaGreen => new GeoColor(46, 139, 87);

		/// <summary>
		/// Represents SeaShell.
		/// </summary>
		public static GeoColor SeaShell => new GeoColor(255, 245, 238);

		/// <summary>
		/// Represents Sienna.
		/// </summary>
		public static GeoColor Sienna => new GeoColor(160, 82, 45);

		/// <summary>
		/// Represents Silver.
		/// </summary>
		public static GeoColor Silver => new GeoColor(192, 192, 192);

		/// <summary>
		/// Represents SkyBlue.
		/// </summary>
		public static GeoColor SkyBlue => new GeoColor(135, 206, 235);

		/// <summary>
		/// Represents SlateBlue.
		/// </summary>
		public static GeoColor SlateBlue => new GeoColor(106, 90, 205);

		/// <summary>
		/// Represents SlateGray.
		/// </summary>
		public static GeoColor SlateGray => new GeoColor(112, 128, 144);

		/// <summary>
		/// Represents Snow.
		/// </summary>
		public static GeoColor Snow => new GeoColor(255, 250, 250);

		/// <summary>
		/// Represents SpringGreen.
		/// </summary>
		public static GeoColor SpringGreen => new GeoColor(0, 255, 127);

		/// <summary>
		/// Represents SteelBlue.
		/// </summary>
		public static GeoColor SteelBlue => new GeoColor(70, 130, 180);

		/// <summary>
		/// Represents Tan.
		/// </summary>
		public static GeoColor Tan => new GeoColor(210, 180, 140);

		/// <summary>
		/// Represents Teal.
		/// </summary>
		public static GeoColor Teal => new GeoColor(0, 128, 128);

		/// <summary>
		/// Represents Thistle.
		/// </summary>
		public static GeoColor Thistle => new GeoColor(216, 191, 216);

		/// <summary>
		/// Represents Tomato.
		/// </summary>
		public static GeoColor Tomato => new GeoColor(255, 99, 71);

		/// <summary>
		/// Represents Turquoise.
		/// </summary>
		public static GeoColor Turquoise => new GeoColor(64, 224, 208);

		/// <summary>
		/// Represents Violet.
		/// </summary>
		public static GeoColor Violet => new GeoColor(238, 130, 238);

		/// <summary>
		/// Represents Wheat.
		/// </summary>
		public static GeoColor Wheat => new GeoColor(245, 222, 179);

		/// <summary>
		/// Represents White.
		/// </summary>
		public static GeoColor White => new GeoColor(255, 255, 255);

		/// <summary>
		/// Represents WhiteSmoke.
		/// </summary>
		public static GeoColor WhiteSmoke => new GeoColor(245, 245, 245);

		/// <summary>
		/// Represents Yellow.
		/// </summary>
		public static GeoColor Yellow => new GeoColor(255, 255, 0);

		/// <summary>
		/// Represents YellowGreen.
		/// </summary>
		public static GeoColor YellowGreen => new GeoColor(154, 205, 50);
	}
}
