/*
 * Flags that combine into a PNG color type, for example 2|4 = 6 for RGB with alpha.
 */
using System;

namespace BigGustave;

[Flags]
public enum ColorType : byte
{
    None = 0,
    PaletteUsed = 1,
    ColorUsed = 2,
    AlphaChannelUsed = 4
}
