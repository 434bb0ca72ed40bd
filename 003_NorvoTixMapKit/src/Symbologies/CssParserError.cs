/*
 * Internal CSS parser error kinds, from EndOfFile at zero to UnexpectedCommentToken.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {
    internal enum CssParserError : int {
        EndOfFile = 0x0,
        UnexpectedLineBreak = 0x1,
        InvalidCharacter = 0x2,
        UnexpectedCommentToken = 0x3
    }
}
