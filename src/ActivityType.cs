/*
 * Internal marker for none, a block start or a block end.
 */
namespace Alrinor.Scanning
{
    internal enum ActivityType
    {
        None,
        StartBlock,
        EndBlock,
    }
}
