// Stand-in for the maker's pipe library (NamePipe): not the real library.
// A named-pipe client over System.IO.Pipes; each Write and Read carries one length-prefixed UTF-8 message.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace NamePipe
{
    public interface IInterProcessConnection : IDisposable
    {
        void Connect();
        void Close();
        string Read();
        void Write(string text);
    }

    public class ClientPipeConnection : IInterProcessConnection
    {
        private readonly string _pipeName;
        private readonly string _serverName;
        private NamedPipeClientStream _stream;

        public ClientPipeConnection(string pipeName, string serverName)
        {
            _pipeName = pipeName;
            _serverName = serverName;
        }

        public void Connect()
        {
            Close();
            _stream = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut);
            _stream.Connect(10000);
        }

        public void Write(string text)
        {
            WriteMessage(_stream, text);
        }

        public string Read()
        {
            return ReadMessage(_stream);
        }

        public void Close()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public static void WriteMessage(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? "");
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        public static string ReadMessage(Stream stream)
        {
            byte[] length = new byte[4];
            stream.ReadExactly(length, 0, 4);
            byte[] data = new byte[BitConverter.ToInt32(length, 0)];
            stream.ReadExactly(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }
    }
}
