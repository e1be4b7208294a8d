using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BrutalForceDriver;

namespace Galsarel.Tests
{
    // The Android head's cBrutalForceDriver while 019 is not in the build: its MD5 (the MQTT client id), nothing else.
    public class Md5Driver : cBrutalForceDriver
    {
        public override string MakeMD5(string input) => Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(input)));
        public override ConcurrentQueue<string> CalculateRange() => throw new NotSupportedException();
        public override bool CleanUpLib() => throw new NotSupportedException();
        public override string GetPhAddress(string address) => throw new NotSupportedException();
        public override bool TryConnect(string address, int timeout = 2000) => throw new NotSupportedException();
        public override int GetNumberOfCores() => throw new NotSupportedException();
        public override bool Ping(string address, int pingTimeout = 800) => throw new NotSupportedException();
        public override Dictionary<string, string> GetMDNS() => throw new NotSupportedException();
        public override Task<Dictionary<string, string>> FindMDNSAsync() => throw new NotSupportedException();
    }
}
