/*
 * Internal steps for reading a selector, with Data at zero. The attribute parts run from Attribute
 * to AttributeEnd (1 to 4), and the pseudo-class parts from 6 to 8.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    internal enum CssSelectorOperation : int {
        Data = 0x0,
        Attribute = 0x1,
        AttributeOperator = 0x2,
        AttributeValue = 0x3,
        AttributeEnd = 0x4,
        Class = 0x5,
        PseudoClass = 0x6,
        PseudoClassFunction = 0x7,
        PseudoClassFunctionEnd = 0x8,
        PseudoElement = 0x9
    }
}
