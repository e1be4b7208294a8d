// Stand-in for the TakeIo.NetworkAddress package: an IPv4 network from an address and its mask, and
// its address range (network address to broadcast address).
using System;
using System.Buffers.Binary;
using System.Net;

namespace TakeIo.NetworkAddress
{
    public sealed class IPAddressRange
    {
        internal IPAddressRange(IPAddress minAddress, IPAddress maxAddress)
        {
            MinAddress = minAddress;
            MaxAddress = maxAddress;
        }

        public IPAddress MinAddress { get; }

        public IPAddress MaxAddress { get; }
    }

    public sealed class IPNetworkAddress
    {
        readonly uint address;
        readonly uint mask;

        public IPNetworkAddress(IPAddress address, IPAddress mask)
        {
            this.address = BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes());
            this.mask = BinaryPrimitives.ReadUInt32BigEndian(mask.GetAddressBytes());
        }

        static IPAddress ToAddress(uint value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            return new IPAddress(bytes);
        }

        public IPAddressRange ToAddressRange() => new IPAddressRange(ToAddress(address & mask), ToAddress(address & mask | ~mask));
    }
}
