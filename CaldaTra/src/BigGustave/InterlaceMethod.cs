/*
 * PNG interlace values: none, or Adam7 with its seven passes.
 */
namespace BigGustave;

public enum InterlaceMethod : byte
{
    None = 0,
    Adam7 = 1
}
