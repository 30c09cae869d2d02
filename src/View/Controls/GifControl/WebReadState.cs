/*
 * Bundles a web request, a read stream, a buffer and a memory stream; every field starts null.
 */
using System.IO;
using System.Net;

namespace PhoneBrowseUI.View.Controls.GifControl
{
    public class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

}
