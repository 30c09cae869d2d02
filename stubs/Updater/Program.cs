// Stand-in for the maker's updater program (calriVioUpdate.exe): not the real program.
// Serves the named pipe "DownLoadFile": answers "ready" to "ready"; to a request
// <plist><FilePath>..</FilePath><URI>..</URI></plist> it downloads URI to FilePath and answers
// Success, Failed, NoNetwork, NetworkNotAllowAccess, ServerRespondError or BadRequest; "quit" ends it.
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using NamePipe;

namespace Updater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            NamedPipeServerStream pipe = NewPipe();
            while (true)
            {
                pipe.WaitForConnection();
                // The next instance listens before this one answers, so the program's next
                // connect, made as soon as it has the answer, is served.
                NamedPipeServerStream next = NewPipe();
                using (pipe)
                {
                    string message = ClientPipeConnection.ReadMessage(pipe);
                    if (message == "quit")
                    {
                        next.Dispose();
                        return 0;
                    }
                    ClientPipeConnection.WriteMessage(pipe, message == "ready" ? "ready" : Download(message));
                    // The pipe is closed only after the program has read the answer and closed its end.
                    pipe.ReadByte();
                }
                pipe = next;
            }
        }

        private static NamedPipeServerStream NewPipe()
        {
            return new NamedPipeServerStream("DownLoadFile", PipeDirection.InOut, 2);
        }

        /// <summary>Downloads the request's URI to its FilePath; the status word for the program.</summary>
        public static string Download(string request)
        {
            string filePath;
            Uri uri;
            try
            {
                XElement root = XDocument.Parse(request).Root;
                filePath = root.Element("FilePath").Value;
                uri = new Uri(root.Element("URI").Value);
            }
            catch (Exception)
            {
                return "BadRequest";
            }
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
                using (HttpResponseMessage response = client.GetAsync(uri).GetAwaiter().GetResult())
                {
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized
                        || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        return "NetworkNotAllowAccess";
                    if ((int)response.StatusCode >= 500)
                        return "ServerRespondError";
                    if (!response.IsSuccessStatusCode)
                        return "BadRequest";
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.WriteAllBytes(filePath, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                    return "Success";
                }
            }
            catch (HttpRequestException)
            {
                return "NoNetwork";
            }
            catch (Exception)
            {
                return "Failed";
            }
        }
    }
}
