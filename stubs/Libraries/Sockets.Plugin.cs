// Stand-in for the rda.SocketsForPCL package (Sockets.Plugin, not served): the TCP client the local
// protocol uses, handing on to System.Net.Sockets.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Sockets.Plugin
{
    public class TcpSocketClient : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();

        public Stream ReadStream => _client.GetStream();

        public Stream WriteStream => _client.GetStream();

        public Task ConnectAsync(string address, int port)
        {
            return _client.ConnectAsync(address, port);
        }

        public Task DisconnectAsync()
        {
            // Shutdown wakes a read blocked on another thread before the socket is closed.
            if (_client.Connected)
            {
                _client.Client.Shutdown(SocketShutdown.Both);
            }
            _client.Close();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
