// Starts the cloud REST service's stand-in on 127.0.0.1:
//   dotnet run --project stubs/Cloud -- [port] [seed.json]
// or with GALSAREL_CLOUD_PORT and GALSAREL_CLOUD_SEED; the seed is a CloudState in JSON.
using System;
using System.IO;
using System.Threading;

namespace Galsarel.Stubs.Cloud
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GALSAREL_CLOUD_PORT") ?? "5080";
            string seed = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GALSAREL_CLOUD_SEED");
            CloudServer server = new CloudServer();
            if (!string.IsNullOrEmpty(seed))
                server.Load(File.ReadAllText(seed));
            Console.WriteLine("Cloud stand-in on http://127.0.0.1:" + server.Start(int.Parse(port)));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
