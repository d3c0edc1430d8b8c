/*
 * Value type bundling a proxy address, port and credentials, filled by one constructor.
 */
using System.Net.Sockets;
using System.Net;

namespace EVVETIA.GEN.Tools
{
    public struct SocksProxy
    {
        public IPAddress host;
        public ushort port;
        public string username;
        public string password;
        public SocksProxy(string hostname, ushort port, string username, string password)
        {
            this.port = port;
            // Blocks on a DNS lookup and keeps only the first address returned, which may be IPv4
            // or IPv6.
            this.host = Dns.GetHostEntry(hostname).AddressList[0];
            this.username = username;
            this.password = password;
        }
    }
}
