/*
 * Internal states of the CSS parser, with DataBlock at zero. The values run without gaps from 0x0
 * to 0x20, which makes 33 states, so a table indexed by state needs 33 slots. They cover
 * selectors, declarations and values, and at-rules such as import, charset, namespace, font-face,
 * keyframes, page and document functions.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies
{
    internal enum CssParsingContext : int {
        DataBlock = 0x0,
        InSelector = 0x1,
        InDeclaration = 0x2,
        AfterProperty = 0x3,
        BeforeValue = 0x4,
        InValuePool = 0x5,
        InValueList = 0x6,
        InSingleValue = 0x7,
        InMediaList = 0x8,
        InMediaValue = 0x9,
        BeforeImport = 0xA,
        BeforeCharset = 0xB,
        BeforeNamespacePrefix = 0xC,
        AfterNamespacePrefix = 0xD,
        BeforeFontFace = 0xE,
        FontfaceData = 0xF,
        FontfaceProperty = 0x10,
        AfterInstruction = 0x11,
        InCondition = 0x12,
        BeforeKeyframesName = 0x13,
        BeforeKeyframesData = 0x14,
        KeyframesData = 0x15,
        InKeyframeText = 0x16,
        BeforePageSelector = 0x17,
        BeforeDocumentFunction = 0x18,
        InDocumentFunction = 0x19,
        AfterDocumentFunction = 0x1A,
        BetweenDocumentFunctions = 0x1B,
        InUnknown = 0x1C,
        ValueImportant = 0x1D,
        AfterValue = 0x1E,
        InHexValue = 0x1F,
        InFunction = 0x20
    }
}
