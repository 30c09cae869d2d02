/*
 * Bundles a web request, a read stream, a memory stream and a byte buffer as public fields.
 */
using System.IO;
using System.Net;

namespace PhoneBrowseUI.Controls
{
    public class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }
}
