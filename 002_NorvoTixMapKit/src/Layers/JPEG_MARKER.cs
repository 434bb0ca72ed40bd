namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Each value is the code byte that follows 0xFF in a JPEG marker.
    /// </summary>
    enum JPEG_MARKER
    {
        SOF0 = 0xc0, /* start of frame */
        SOF1 = 0xc1,
        SOF2 = 0xc2,
        SOF3 = 0xc3,

        /// <summary>
        /// 0xc4 is skipped here because it is DHT, declared below.
        /// </summary>
        SOF5 = 0xc5,
        SOF6 = 0xc6,
        SOF7 = 0xc7,

        JPG = 0xc8,
        SOF9 = 0xc9,
        SOF10 = 0xca,
        SOF11 = 0xcb,

        /// <summary>
        /// 0xcc is skipped because it is DAC, declared below.
        /// </summary>
        SOF13 = 0xcd,
        SOF14 = 0xce,
        SOF15 = 0xcf,

        DHT = 0xc4, /* Huffman table */

        DAC = 0xcc, /* arithmetic coding conditioning */

        /// <summary>
        /// RST0 to RST7 fill 0xd0 to 0xd7; restart markers cycle modulo 8.
        /// </summary>
        RST0 = 0xd0, /* restart interval termination */
        RST1 = 0xd1,
        RST2 = 0xd2,
        RST3 = 0xd3,
        RST4 = 0xd4,
        RST5 = 0xd5,
        RST6 = 0xd6,
        RST7 = 0xd7,

        SOI = 0xd8, /* start of image */
        EOI = 0xd9, /* end of image */
        SOS = 0xda, /* start of scan */
        DQT = 0xdb, /* quantization table */
        DNL = 0xdc, /* number of lines */
        DRI = 0xdd, /* restart interval */
        DHP = 0xde, /* hierarchical progression */
        EXP = 0xdf, /* expand reference component */

        APP0 = 0xe0, /* application marker, used for JFIF */
        APP1 = 0xe1,
        APP2 = 0xe2,
        APP3 = 0xe3,
        APP4 = 0xe4,
        APP5 = 0xe5,
        APP6 = 0xe6,
        APP7 = 0xe7,
        APP8 = 0xe8,
        APP9 = 0xe9,
        APP10 = 0xea,
        APP11 = 0xeb,
        APP12 = 0xec,
        APP13 = 0xed,
        APP14 = 0xee,
        APP15 = 0xef,

        /// <summary>
        /// Only JPG0 and JPG13 of the reserved 0xf0 to 0xfd range are named.
        /// </summary>
        JPG0 = 0xf0, /* reserved for JPEG extensions */
        JPG13 = 0xfd,
        COM = 0xfe, /* comment */

        /* Our own created markers,
         * These values are not permitted in JPEG spec
         */
        TEM = 0x01, /* temporary private use for arithmetic coding */
        /// <summary>
        /// 0x100 does not fit in a byte, so no file marker byte can equal it.
        /// </summary>
        ERROR = 0x100, /* dummy marker, internal use only */
    }
}
