using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    /// <summary>
    /// Default (0) is not one of the named palettes. Custom (5) is the only member that uses a
    /// caller-supplied color array.
    /// </summary>
    public enum ColorPaletteType : int {

        Default = 0x0,

        /// <summary>
        /// Provide color | | orange ¨ white ¨ blue.
        /// </summary>
        Thermal = 0x1,

        /// <summary>
        /// Provide color | | blue ¨ green ¨ red.
        /// </summary>
        Rainbow = 0x2,

        /// <summary>
        /// Provide color | | red ¨ white ¨ blue.
        /// </summary>
        RedWhiteBlue = 0x3,

        /// <summary>
        /// Provide color | | black ¨ white.
        /// </summary>
        Gray = 0x4,

        /// <summary>
        /// Provide custom ColorArray.
        /// </summary>
        Custom = 0x5
    }
}
