/*
 * NetEndPoint builds an IPEndPoint from an address string. NetSession keeps the list of players,
 * logs each removal and tells every remaining player which ID left. Time comes from the Networking
 * singleton's clock, and that singleton is created on first use.
 */
using System.Collections.Generic;
using System.Net;

namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // NetEndPoint
    //////////////////////////////////////////////////////////////////////////

    public class NetEndPoint : IPEndPoint
    {
        public NetEndPoint(string ip, int port)
            : base(IPAddress.Parse(ip), port)
        {
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // NetSessionInfo
    //////////////////////////////////////////////////////////////////////////

    public class NetSessionInfo : NetSerializable
    {
    }

    //////////////////////////////////////////////////////////////////////////
    // NetSession
    //////////////////////////////////////////////////////////////////////////

    public class NetSession
    {
        protected List<NetPlayer> players = new List<NetPlayer>();

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's changes alter the session.
        /// </summary>
        public List<NetPlayer> GetPlayers() { return players; }

        public void AddPlayer(NetPlayer player)
        {
            players.Add(player);
        }

        public void RemovePlayer(NetPlayer player, SessionDestroyCause cause)
        {
            // A player that is not in the list is ignored: nothing is logged and no one is
            // notified.
            if (!players.Remove(player))
                return;
            Networking.InternalLog(DebugLevel.Notice, "NetSession.RemovePlayer: playerID=" + player.GetPlayerID() + " cause=" + cause);
            // The removed player is taken out of the list first, so it is not told about its own
            // removal.
            for (int i = 0; i < players.Count; ++i)
                players[i].OnRemovedPlayer(player.GetPlayerID());
        }

        public int GetCurrentThreadTimeInMs()
        {
            return Networking.Instance.GetCurrentTimeInMs();
        }
    }
}
