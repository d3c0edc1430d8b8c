/*
 * Tests Ping2, whose replies are text made of a configured message followed by the host in
 * parentheses, and whose PingHostEx also sets a result code. NewPing sets those message strings
 * before each use. The remaining tests call Ping2's static helpers directly (the checksum, packet
 * serialization and endpoint selection) and check that SocksProxy resolves its host name.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EVVETIA.GEN.Tools.Tests
{
    public class PingTests
    {
        static Ping2 NewPing()
        {
            Ping2 ping = new Ping2();
            ping.msgHostReplied = "Reply from";
            ping.msgUnknownHost = "Unknown host";
            ping.msgUnableToFindHost = "Unable to find";
            return ping;
        }

        [Fact]
        public void LoopbackReplies()
        {
            // Starting from -2 shows that the 0 afterwards was really written by the call.
            int result = -2;
            Assert.Equal("Reply from (127.0.0.1)", NewPing().PingHostEx("127.0.0.1", 32, 1, 1000, ref result));
            Assert.Equal(0, result);
            Assert.Equal("Reply from (localhost)", NewPing().PingHost("localhost", 32, 1, 1000));

            // An odd number of data bytes is padded for the checksum, which the host checks.
            Assert.Equal("Reply from (127.0.0.1)", NewPing().PingHostEx("127.0.0.1", 31, 1, 1000, ref result));
            Assert.Equal("Reply from (localhost)", NewPing().PingHost("localhost", 31, 1, 1000));
        }

        [Fact]
        public void AnIPv6OnlyTargetIsReportedNotSent()
        {
            int result = 0;
            // An IPv6-only target yields -1 and a fixed message, without sending anything.
            Assert.Equal("No target network protocol found", NewPing().PingHostEx("::1", 32, 1, 1000, ref result));
            Assert.Equal(-1, result);
        }

        [Fact]
        public void UnknownHostIsReportedBeforeAnyPing()
        {
            int result = 0;
            Assert.Equal("Unknown host (no-such-host.invalid)", NewPing().PingHostEx("no-such-host.invalid", 32, 1, 1000, ref result));
            Assert.Equal(-1, result);
            Assert.Equal("Unknown host (no-such-host.invalid)", NewPing().PingHost("no-such-host.invalid", 32, 1, 1000));
        }

        [Fact]
        public void CheckSumFoldsTheCarryAndInverts()
        {
            // 0xFFFF + 0x0002 = 0x10001; the carry folds back as 0x0001 + 0x0001 = 0x0002, and
            // inverting it gives 0xFFFD.
            Assert.Equal((ushort)0xFFFD, Ping2.CheckSum(new ushort[] { 0xFFFF, 0x0002 }));
        }

        [Fact]
        public void SerializeLaysOutTheHeaderThenTheData()
        {
            Ping2.IcmpPacket packet = new Ping2.IcmpPacket();
            packet.Type = 8;
            packet.CheckSum = 0x0102;
            packet.Identifier = 45;
            packet.SequenceNumber = 7;
            packet.Data = new byte[] { 0x23, 0x23 };
            byte[] buffer = new byte[10];
            Assert.Equal(10, Ping2.Serialize(packet, buffer, 10, 2));
            // Type 8 and code 0 come first, then the checksum 0x0102 stored low byte first as 2,1,
            // the identifier 45,0 and the sequence 7,0; the data follows, 8 + 2 = 10 bytes, which
            // is also the count returned.
            Assert.Equal(new byte[] { 8, 0, 2, 1, 45, 0, 7, 0, 0x23, 0x23 }, buffer);
            // Here a size of 12 does not match the 8-byte header plus 2 data bytes, and the result
            // is -1.
            Assert.Equal(-1, Ping2.Serialize(packet, new byte[12], 12, 2));
        }

        [Fact]
        public void GetIPEndPointPicksTheFamilyAsked()
        {
            IPEndPoint local = null;
            Assert.True(Ping2.GetIPEndPoint(ref local));
            Assert.Equal(AddressFamily.InterNetwork, local.AddressFamily);
            // Without a family argument, IPv4 is chosen.
            Assert.True(Ping2.GetIPEndPoint(ref local, AddressFamily.InterNetwork));

            IPHostEntry both = new IPHostEntry();
            both.AddressList = new[] { IPAddress.IPv6Loopback, IPAddress.Loopback };
            IPEndPoint found = null;
            // The IPv4 address is taken even though the IPv6 one comes first in the list.
            Assert.True(Ping2.GetIPEndPoint(both, ref found));
            Assert.Equal(IPAddress.Loopback, found.Address);
            Assert.True(Ping2.GetIPEndPoint(both, ref found, AddressFamily.InterNetworkV6));
            Assert.Equal(IPAddress.IPv6Loopback, found.Address);

            IPHostEntry v6Only = new IPHostEntry();
            v6Only.AddressList = new[] { IPAddress.IPv6Loopback };
            // False when no address has the family asked for; found still holds the IPv6 loopback
            // afterwards.
            Assert.False(Ping2.GetIPEndPoint(v6Only, ref found));
            Assert.Equal(IPAddress.IPv6Loopback, found.Address);
        }

        [Fact]
        public void SocksProxyResolvesTheHost()
        {
            SocksProxy proxy = new SocksProxy("localhost", 1080, "user", "secret");
            // The host field holds the resolved address, and IsLoopback accepts either the IPv4 or
            // the IPv6 loopback.
            Assert.True(IPAddress.IsLoopback(proxy.host));
            Assert.Equal(1080, proxy.port);
        }
    }
}
