/*
 * Carries a streamed WCF upload: file name and length travel as headers the receiver must
 * understand, and the bytes travel as the body stream.
 */
using System.IO;
using System.ServiceModel;

namespace Alrinor.Scanning.Control
{
    [MessageContract]
    public class UploadFirmwareObject
      : System.IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string FileName;
        [MessageHeader(MustUnderstand = true)]
        public long Length;

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        public void Dispose()
        {
            if (null != FileByteStream)
            {
                FileByteStream.Close();
                // Clearing the reference makes a second Dispose call do nothing.
                FileByteStream = null;
            }
        }
    }
}
