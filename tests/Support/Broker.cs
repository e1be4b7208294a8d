using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Galsarel.Tests
{
    // The cloud's MQTT broker for a test class: the stand-in's broker.sh (mosquitto, TLS on 127.0.0.1, a
    // CA made now), started once with the accounts of the tests: the user's e-mail and the gateway id,
    // each with the gateway's password; and the cloud seed's (user@example.com, its gateway 3, password 12345).
    public class Broker : IDisposable
    {
        public const string User = "anna@example.com", Password = "24680";
        public const int Gateway = 7;
        readonly string dir = Directory.CreateTempSubdirectory("galsarel-broker-").FullName;
        readonly Process process;
        public readonly string Url, Ca;

        public Broker()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("bash") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "broker.sh"), dir, port.ToString(), User + ":" + Password, Gateway + ":" + Password, "user@example.com:12345", "3:12345" } });
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    break;
                }
                catch (SocketException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
            Url = "tcp://127.0.0.1:" + port;
            Ca = Path.Combine(dir, "ca.crt");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
