// STAND-IN for the DHCP server library that RALRIRIO's MainWindow uses (region "DHCP Mode"),
// which no package registry here serves. It has only the members MainWindow calls. Start binds a
// UDP socket to EndPoint and Stop closes it; it hands out no addresses.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CodePlex.JPMikkers.DHCP
{
    public class DHCPServer
    {
        private UdpClient socket;

        /// <param name="clientInfoPath">Folder where the real server keeps its leases; unused here.</param>
        public DHCPServer(string clientInfoPath)
        {
        }

        public IPEndPoint EndPoint { get; set; }
        public IPAddress SubnetMask { get; set; }
        public IPAddress PoolStart { get; set; }
        public IPAddress PoolEnd { get; set; }
        public TimeSpan LeaseTime { get; set; }
        public TimeSpan OfferExpirationTime { get; set; }
        public int MinimumPacketSize { get; set; }
        public List<OptionItem> Options { get; set; }
        public List<ReservationItem> Reservations { get; set; }
        public bool Active { get; private set; }

        public void Start()
        {
            socket = new UdpClient(EndPoint);
            Active = true;
        }

        public void Stop()
        {
            socket?.Close();
            socket = null;
            Active = false;
        }
    }

    public class OptionItem
    {
    }

    public class ReservationItem
    {
    }

    public static class Utils
    {
        public static readonly TimeSpan InfiniteTimeSpan = System.Threading.Timeout.InfiniteTimeSpan;
    }
}
