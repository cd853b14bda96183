/*
 * Per-row PNG filter codes, stored as the first byte of each scanline.
 */
namespace BigGustave;

internal enum FilterType
{
    None = 0, 
    Sub = 1, 
    Up = 2, 
    Average = 3, 
    Paeth = 4, 
}
