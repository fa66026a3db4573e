/*
 * Holds the option sets for hosting a session and for discovering sessions on a LAN, with every
 * field seeded from NetConfig defaults. NetCreateSessionParams gathers the game port, UPnP,
 * public-address and master-server switches, and two LAN broadcast channels, the second with a
 * multicast group. It also carries the local player's identity, the base session info and two
 * callbacks. NetLANDiscoveryParams carries the listening side of the same two channels plus a
 * discovery timeout, and can copy itself from another instance.
 */
using System;

namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // NetCreateSessionParams
    //////////////////////////////////////////////////////////////////////////

    public class NetCreateSessionParams
    {
        public int          gamePort = NetConfig.defaultSessionGamePort;

        public bool         openUPnP = NetConfig.defaultSessionOpenUPnP;
        public bool         getPublicAddress = NetConfig.defaultSessionGetPublicAddress;

        public bool         registerOnMasterServer = NetConfig.defaultSessionRegisterOnMasterServer;
        public bool         broadcastSessionOnLAN = NetConfig.defaultSessionBroadcastSessionOnLAN;

        /// <summary>
        /// Each broadcast channel pairs a local port with a destination port. NetLANDiscoveryParams
        /// takes its ports and multicast group from the same NetConfig defaults, so a host and a
        /// discoverer left at defaults use matching ports.
        /// </summary>
        public int          lanBroadcastLocalPort1 = NetConfig.defaultSessionLanBroadcastLocalPort1;
        public int          lanBroadcastPort1 = NetConfig.defaultSessionLanBroadcastPort1;
        public int          lanBroadcastLocalPort2 = NetConfig.defaultSessionLanBroadcastLocalPort2;
        public int          lanBroadcastPort2 = NetConfig.defaultSessionLanBroadcastPort2;
        public string       lanBroadcastMulticastGroup2 = NetConfig.defaultSessionLanBroadcastMulticastGroup2;
        /// <summary>
        /// Interval between LAN broadcasts, in milliseconds.
        /// </summary>
        public int          lanBroadcastSendIntervalMs = NetConfig.defaultSessionLanBroadcastSendIntervalMs;

        public string       localPlayerName = string.Empty;
        public string       localPlayerClanTag = string.Empty;
        public uint         localPlayerAccountUID = 0;
        public uint         localPlayerClanId = 0;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public string[]     localPlayerCustomParams = new string[0];

        public NetSessionInfo sessionInfo = new NetSessionInfo();   // base session params like game type, etc.

        public Func<NetSessionInfo, uint, uint, int> checkCustomRefuseJoiningPlayerCallback;

        public Func<NetSessionInfo, NetSessionInfo> getSessionInfoForMasterServerCallback;
    }

    //////////////////////////////////////////////////////////////////////////
    // NetLANDiscoveryParams
    //////////////////////////////////////////////////////////////////////////

    public class NetLANDiscoveryParams
    {
        public int          lanBroadcastPort1 = NetConfig.defaultSessionLanBroadcastPort1;
        public int          lanBroadcastPort2 = NetConfig.defaultSessionLanBroadcastPort2;
        public string       lanBroadcastMulticastGroup2 = NetConfig.defaultSessionLanBroadcastMulticastGroup2;
        /// <summary>
        /// Timeout in milliseconds for a discovery run.
        /// </summary>
        public int          discoveryTimeoutMs = NetConfig.defaultLanDiscoveryTimeoutMs;

        public void Copy(NetLANDiscoveryParams val)
        {
            lanBroadcastPort1 = val.lanBroadcastPort1;
            lanBroadcastPort2 = val.lanBroadcastPort2;
            lanBroadcastMulticastGroup2 = val.lanBroadcastMulticastGroup2;
            discoveryTimeoutMs = val.discoveryTimeoutMs;
        }
    }
}
