/*
 * PNG header compression method, where 0 (deflate) is the only defined value.
 */
namespace BigGustave;

public enum CompressionMethod : byte
{
    DeflateWithSlidingWindow = 0
}
