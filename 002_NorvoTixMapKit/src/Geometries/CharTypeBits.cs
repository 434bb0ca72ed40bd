/*
 * Single-bit byte flags that classify a character during text parsing, so one character can
 * combine several types.
 */
using System;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// 表示文本解析时字符的类型
    /// </summary>
    [Flags]
    internal enum CharTypeBits : byte
    {
        Word = 0x01,
        Comment = 0x02,
        Whitespace = 0x04,
        Quote = 0x08,
        Digit = 0x10,
        HexDigit = 0x20,
        Eof = 0x40,
    }
}
