/*
 * Internal set of six named colours; Red is the default value.
 */
namespace Alrinor.Scanning
{
    internal enum Color
    {
        Red,
        Green,
        Blue,
        White,
        Grey,
        Yellow,
    }
}
