/*
 * Internal token kinds: word, number, end of line, end of file, whitespace and symbol.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Layers {
    internal enum TokenType : int {
        Word = 0x0,
        Number = 0x1,
        Eol = 0x2,
        Eof = 0x3,
        Whitespace = 0x4,
        Symbol = 0x5
    }
}
