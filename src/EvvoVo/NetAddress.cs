/*
 * Describes a peer's network address and a packet type tag. PacketType pairs a PacketClass with a
 * 16-bit type code. NetAddress holds a private endpoint, a public endpoint, a UPnP flag and a NAT
 * type. It goes over the wire through NetSerializable, with ports sent as 16-bit unsigned values
 * and the flag and NAT type as single bytes. Public-address setters take either an IP and a port
 * or an "ip:port" string, which GetIPPortFromString parses. ToString renders "private/public" and
 * drops whichever half has an empty IP.
 */
using System;

namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // PacketType
    //////////////////////////////////////////////////////////////////////////

    public struct PacketType
    {
        public PacketClass  packetClass;
        public Int16        packetType;

        public PacketType(PacketClass _packetClass, Int16 _packetType)
        {
            packetClass = _packetClass;
            packetType = _packetType;
        }

        public PacketClass GetPacketClass() { return packetClass; }
        public Int16 GetPacketType() { return packetType; }
    }

    //////////////////////////////////////////////////////////////////////////
    // NetAddress
    //////////////////////////////////////////////////////////////////////////

    public class NetAddress : NetSerializable
    {
        public string   privateIP = string.Empty;
        public int      privatePort = 0;
        public string   publicIP = string.Empty;
        public int      publicPort = 0;
        public bool     publicIPfromUPnP = false;
        public NatType  publicNatType = NatType.Open;

        //////////////////////////////////////////////////////////////////////////

        public NetAddress()
        {
        }

        /// <summary>
        /// Leaves publicIPfromUPnP false and publicNatType Open, the same values the field
        /// initializers give.
        /// </summary>
        public NetAddress(string _privateIP, int _privatePort, string _publicIP, int _publicPort)
        {
            privateIP = _privateIP;
            privatePort = _privatePort;
            publicIP = _publicIP;
            publicPort = _publicPort;
            publicIPfromUPnP = false;
            publicNatType = NatType.Open;
        }

        public NetAddress(string _privateIP, int _privatePort, string _publicIP, int _publicPort,
            bool _publicIPfromUPnP, NatType _publicNatType)
        {
            privateIP = _privateIP;
            privatePort = _privatePort;
            publicIP = _publicIP;
            publicPort = _publicPort;
            publicIPfromUPnP = _publicIPfromUPnP;
            publicNatType = _publicNatType;
        }

        //////////////////////////////////////////////////////////////////////////

        public void Copy(NetAddress address)
        {
            privateIP = address.privateIP;
            privatePort = address.privatePort;
            publicIP = address.publicIP;
            publicPort = address.publicPort;
            publicIPfromUPnP = address.publicIPfromUPnP;
            publicNatType = address.publicNatType;
        }

        public void SetPublicAddress(string ip, int port)
        {
            SetPublicAddress(ip, port, false, NatType.Open);
        }

        /// <summary>
        /// All three shorter overloads end here, so the private-half clearing below applies to
        /// every way of setting the public address.
        /// </summary>
        public void SetPublicAddress(string ip, int port, bool fromUPnP, NatType natType)
        {
            publicIP = ip;
            publicPort = port;
            publicIPfromUPnP = fromUPnP;
            publicNatType = natType;
            if (publicIP == privateIP && publicPort == privatePort)
            {
                privateIP = string.Empty;
                privatePort = 0;
            }
        }

        public void SetPublicAddress(string ipport)
        {
            SetPublicAddress(ipport, false, NatType.Open);
        }

        public void SetPublicAddress(string ipport, bool fromUPnP, NatType natType)
        {
            string ip;
            int port;
            // A string without a colon leaves every field unchanged, and the failure is not
            // reported to the caller.
            if (!GetIPPortFromString(ipport, out ip, out port))
                return;
            SetPublicAddress(ip, port, fromUPnP, natType);
        }

        //////////////////////////////////////////////////////////////////////////

        protected override void Serialize()
        {
            // Ports are narrowed to ushort, so under default unchecked conversion a value outside
            // 0..65535 wraps. For example, 70000 is sent as 4464.
            ushort privatePortShort = (ushort)privatePort;
            ushort publicPortShort = (ushort)publicPort;
            byte publicIPfromUPnPByte = (byte)(publicIPfromUPnP ? 1 : 0);
            byte publicNatTypeByte = (byte)publicNatType;

            // The order of these six calls is the wire layout. Reader and writer both run this
            // method, so any reordering changes both sides at once.
            Serialized(ref privateIP);
            Serialized(ref privatePortShort);
            Serialized(ref publicIP);
            Serialized(ref publicPortShort);
            Serialized(ref publicIPfromUPnPByte);
            Serialized(ref publicNatTypeByte);

            // On write these assignments restore the values already held. On read they move the
            // decoded values into the fields.
            privatePort = privatePortShort;
            publicPort = publicPortShort;
            publicIPfromUPnP = publicIPfromUPnPByte != 0;
            publicNatType = (NatType)publicNatTypeByte;
        }

        /// <summary>
        /// Compares only the two IPs and two ports. The UPnP flag and NAT type play no part in
        /// equality.
        /// </summary>
        public bool IsEqual(NetAddress addr)
        {
            if (privateIP == addr.privateIP && privatePort == addr.privatePort &&
                publicIP == addr.publicIP && publicPort == addr.publicPort)
                return true;
            return false;
        }

        public static bool GetIPPortFromString(string ipport, out string ip, out int port)
        {
            // Splits on every colon and uses only the first two pieces, so anything after the port
            // is ignored. int.Parse throws FormatException on a non-numeric port instead of this
            // method returning false.
            string[] s = ipport.Split(new char[] { ':' });
            if (s.Length < 2)
            {
                ip = string.Empty;
                port = 0;
                return false;
            }
            ip = s[0];
            port = int.Parse(s[1]);
            return true;
        }

        public override string ToString()
        {
            string ret = string.Empty;
            if (privateIP.Length > 0)
                ret += privateIP + ":" + privatePort;
            if (publicIP.Length > 0)
            {
                if (ret.Length > 0)
                    ret += "/";
                ret += publicIP + ":" + publicPort;
            }
            return ret;
        }
    }
}
