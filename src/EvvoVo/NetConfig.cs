/*
 * Holds the enums and process-wide settings of the EvvoVo networking code as plain mutable static
 * fields; Example.Chat writes chatHost before it makes its room task.
 */
namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // Enums
    //////////////////////////////////////////////////////////////////////////

    public enum NatType
    {
        Open
    }

    public enum PacketClass
    {
        Session
    }

    public enum DebugLevel
    {
        None,
        Error,
        Notice,
        AllInternal
    }

    public enum SessionDestroyCause
    {
        Unknown,
        Disconnected
    }

    //////////////////////////////////////////////////////////////////////////
    // NetConfig
    //////////////////////////////////////////////////////////////////////////

    public static class NetConfig
    {
        public static DebugLevel debugLevel = DebugLevel.Error;

        /// <summary>
        /// The default ports form one block: 27015 for the game session, and 27016 to 27019 for the
        /// two LAN broadcast channels, each with a local and a remote port.
        /// </summary>
        public static int defaultSessionGamePort = 27015;
        public static bool defaultSessionOpenUPnP = true;
        public static bool defaultSessionGetPublicAddress = true;
        public static bool defaultSessionRegisterOnMasterServer = true;
        public static bool defaultSessionBroadcastSessionOnLAN = true;
        public static int defaultSessionLanBroadcastLocalPort1 = 27016;
        public static int defaultSessionLanBroadcastPort1 = 27017;
        public static int defaultSessionLanBroadcastLocalPort2 = 27018;
        public static int defaultSessionLanBroadcastPort2 = 27019;
        public static string defaultSessionLanBroadcastMulticastGroup2 = "239.255.27.19";
        public static int defaultSessionLanBroadcastSendIntervalMs = 1000;
        public static int defaultLanDiscoveryTimeoutMs = 3000;

        public static int playerRTTProbesCount = 10;

        /// <summary>
        /// Defaults to this machine, where the chat server stub listens on loopback only.
        /// </summary>
        public static string chatHost = "localhost";
    }
}
