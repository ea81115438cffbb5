/*
 * Numeric identifiers for a binary RPC service and its two slice-fetch methods.
 */
namespace Alrinor.Scanning.Data
{
    public static class ScanStoreBinaryRpc
    {
        public const ushort ServiceIdentifier = 1;

        public enum MethodType : short
        {
            GetBlobSlice = 0,
            GetFileSlice = 1,
        }
    }
}
