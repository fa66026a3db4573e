/*
 * Represents one participant of a NetSession: its identity (ID, name, account and clan data,
 * custom params), its role flags (local, server) and its connection state. Only identity, the
 * server flag and connectingAddress are serialized. After a Read, InitDeserialized must attach the
 * session and start the receive clock. Connecting runs in two steps: InitConnectingAddress derives
 * up to two candidate endpoints (public first, private second), then InitConnectedAddress fixes
 * the chosen endpoint and clears the candidates. Destroy detaches the endpoints and removes the
 * player from its session once. Most accessors call VerifyValid, which only logs when used after
 * destruction.
 */
using System;
using System.Collections.Generic;

namespace EvvoVo
{
    //////////////////////////////////////////////////////////////////////////
    // NetPlayer
    ////////////////////////////////////////////////////////////////////////// 

    public class NetPlayer : NetSerializable
    {
        protected NetSession session                    = null;
        protected bool       isDestroying               = false;
        protected bool       isDestroyed                = false;
        protected short      playerID                   = 0;
        protected bool       isLocal                    = false;
        protected bool       isServer                   = false;
        protected string     name                       = string.Empty;
        protected uint       playerAccountUID           = 0;
        protected uint       playerClanId               = 0;
        protected string     playerClanTag              = string.Empty;
        protected string[]   customParams               = new string[0];
        protected NetAddress localAddress               = null;
        /// <summary>
        /// Placeholder RTT in milliseconds, used until the first AddRTTProbe call replaces it with
        /// a sample average.
        /// </summary>
        protected int        currentRTT                 = 200;
        /// <summary>
        /// Sliding window of recent RTT samples, capped at NetConfig.playerRTTProbesCount entries.
        /// </summary>
        protected List<int>  rttProbes                  = new List<int>();
        /// <summary>
        /// Allocated up front so InitConnectingAddress and Copy can fill it in place. Serialize
        /// sends this address for the player.
        /// </summary>
        protected NetAddress connectingAddress          = new NetAddress();
        protected NetEndPoint             connectedEndPoint         = null;
        protected NetEndPoint             connectingEndPoint1       = null;
        protected NetEndPoint             connectingEndPoint2       = null;
        protected int        lastReceiveTimeMs          = 0;
        /// <summary>
        /// IDs of players this player has a direct link with. AddPlayerConnectedDirectly keeps them
        /// free of duplicates.
        /// </summary>
        protected List<short> playersConnectedDirectly  = new List<short>();
        protected bool       connectedDirectlyWithAll   = false;

        //////////////////////////////////////////////////////////////////////////

        public NetPlayer()
        {
        }

        public NetPlayer(NetSession _session, short id, bool local, bool server,
            string _name, uint _playerAccountUID, uint _playerClanId, string _playerClanTag, string[] _customParams)
        {
            session     = _session;
            playerID    = id;
            isLocal     = local;
            isServer    = server;
            SetParams(_name, _playerAccountUID, _playerClanId, _playerClanTag, _customParams);
            // Starts the receive clock at construction, so GetLastReceiveTimeMs counts from
            // creation until the first packet arrives.
            lastReceiveTimeMs = Networking.Instance.GetCurrentTimeInMs();
        }

        /// <summary>
        /// Deep-copies customParams and playersConnectedDirectly, and copies connectingAddress into
        /// this player's own instance. The session and the three endpoints are shared references.
        /// localAddress and rttProbes are not copied.
        /// </summary>
        public void Copy(NetPlayer player)
        {
            session = player.session;
            isDestroying = player.isDestroying;
            isDestroyed = player.isDestroyed;
            playerID = player.playerID;
            isLocal = player.isLocal;
            isServer = player.isServer;
            name = player.name;
            playerAccountUID = player.playerAccountUID;
            playerClanId = player.playerClanId;
            playerClanTag = player.playerClanTag;
            customParams = new string[player.customParams.Length];
            for (int i = 0; i < player.customParams.Length; ++i)
                customParams[i] = player.customParams[i];
            currentRTT = player.currentRTT;
            connectingAddress.Copy(player.connectingAddress);
            connectedEndPoint = player.connectedEndPoint;
            connectingEndPoint1 = player.connectingEndPoint1;
            connectingEndPoint2 = player.connectingEndPoint2;
            lastReceiveTimeMs = player.lastReceiveTimeMs;
            playersConnectedDirectly = new List<short>();
            for (int i = 0; i < player.playersConnectedDirectly.Count; ++i)
                playersConnectedDirectly.Add(player.playersConnectedDirectly[i]);
            connectedDirectlyWithAll = player.connectedDirectlyWithAll;
        }

        //////////////////////////////////////////////////////////////////////////
        // Serialization

        protected override void Serialize()
        {
            // This order is the wire layout. Session, local flag, endpoints, RTT and timing are
            // not sent, which is why InitDeserialized exists. On read, connectingAddress is
            // replaced by a fresh object, so it must be non-null beforehand: NetSerializable calls
            // GetType on it.
            Serialized(ref playerID);
            Serialized(ref isServer);
            Serialized(ref name);
            Serialized(ref playerAccountUID);
            Serialized(ref playerClanId);
            Serialized(ref playerClanTag);
            Serialized(ref customParams);
            Serialized(ref connectingAddress);
        }

        public void InitDeserialized(NetSession _session)
        {
            // init only those values that are not serialized
            session = _session;
            // Uses the session's thread clock, whereas the full constructor uses
            // Networking.Instance's clock.
            lastReceiveTimeMs = _session.GetCurrentThreadTimeInMs();
        }

        //////////////////////////////////////////////////////////////////////////
        // Basics

        public bool IsDestroying()
        {
            return isDestroying;
        }

        public bool IsDestroyed()
        {
            return isDestroyed;
        }

        public void Destroy(SessionDestroyCause cause)
        {
            // isDestroying is set before RemovePlayer runs, so a second call returns at once,
            // including one made while RemovePlayer is still running.
            if (isDestroying)
                return;
            isDestroying = true;

            Networking.InternalLog(DebugLevel.Notice, "NetPlayer.Destroy: playerID=" + GetPlayerID() + " cause=" + cause);

            connectedEndPoint = null;
            connectingEndPoint1 = null;
            connectingEndPoint2 = null;

            // remove from session
            session.RemovePlayer(this, cause);

            // isDestroyed turns true only after removal, so VerifyValid stays quiet while the
            // session is removing the player.
            isDestroyed = true;
        }

        //////////////////////////////////////////////////////////////////////////
        // Params

        public string GetName() { return name; }
        public uint GetPlayerAccountUID() { return playerAccountUID; }
        public uint GetPlayerClanId() { return playerClanId; }
        public string GetPlayerClanTag() { return playerClanTag; }
        public string[] GetCustomParams() { return customParams; }

        public void SetParams(string _name, uint _playerAccountUID, uint _playerClanId, string _playerClanTag, string[] _customParams)
        {
            name = _name;
            playerAccountUID = _playerAccountUID;
            playerClanId = _playerClanId;
            playerClanTag = _playerClanTag;
            // A null array becomes an empty one. The array is copied, so the caller's later
            // changes to its own array don't reach this player.
            customParams = new string[_customParams != null ? _customParams.Length : 0];
            for (int i = 0; i < customParams.Length; i++)
                customParams[i] = _customParams[i];
        }

        //////////////////////////////////////////////////////////////////////////
        // Connecting

        public void InitLocalAddress(NetAddress _address)
        {
            localAddress = _address;
        }

        public void InitConnectingAddress(NetAddress _address)
        {
            VerifyValid();
            Networking.InternalLog(DebugLevel.Notice, "NetPlayer.InitConnectingAddress: id=" + GetPlayerID() + " address=" + _address);

            // Skips the copy when callers pass this player's own connectingAddress, as returned by
            // GetConnectingAddress.
            if (_address != connectingAddress)
                connectingAddress.Copy(_address);

            if (connectingAddress.publicIP.Length > 0)
            {
                // public address is available
                connectingEndPoint1 = new NetEndPoint(connectingAddress.publicIP, connectingAddress.publicPort);

                if (connectingAddress.privateIP.Length > 0 &&
                    (connectingAddress.privateIP != connectingAddress.publicIP ||
                     connectingAddress.privatePort != connectingAddress.publicPort))
                {
                    // both private and public addresses are available
                    connectingEndPoint2 = new NetEndPoint(connectingAddress.privateIP, connectingAddress.privatePort);
                }
                else
                {
                    // only public address is available
                    connectingEndPoint2 = null;
                }
            }
            else if (connectingAddress.privateIP.Length > 0)
            {
                // only private address is available
                connectingEndPoint1 = new NetEndPoint(connectingAddress.privateIP, connectingAddress.privatePort);
                connectingEndPoint2 = null;
            }
            else
            {
                // no address is available (broken)
                connectingEndPoint1 = null;
                connectingEndPoint2 = null;
            }
        }

        public void InitConnectingAddress(NetEndPoint endPoint)
        {
            VerifyValid();
            Networking.InternalLog(DebugLevel.Notice, "NetPlayer.InitConnectingAddress: id=" + GetPlayerID() + " endPoint=" + endPoint);

            // Replaces the first candidate only while one exists. After InitConnectedAddress, or
            // when no address was available, the call changes nothing.
            if (connectingEndPoint1 != null)
                connectingEndPoint1 = endPoint;
        }

        public void InitConnectedAddress(NetEndPoint endPoint)
        {
            VerifyValid();
            Networking.InternalLog(DebugLevel.Notice, "NetPlayer.InitConnectedAddress: id=" + GetPlayerID() + " endPoint=" + endPoint);

            // The candidates are cleared once connected, so later
            // InitConnectingAddress(NetEndPoint) calls are ignored.
            connectedEndPoint = endPoint;
            connectingEndPoint1 = null;
            connectingEndPoint2 = null;
        }

        public void InitConnectedPlayerID(short _playerID)
        {
            VerifyValid();
            Networking.InternalLog(DebugLevel.Notice, "NetPlayer.InitConnectedPlayerID: id=" + _playerID);
            playerID = _playerID;
        }

        public void AddPlayerConnectedDirectly(short playerID)
        {
            VerifyValid();
            if (!IsPlayerConnectedDirectly(playerID))
            {
                playersConnectedDirectly.Add(playerID);
                Networking.InternalLog(DebugLevel.Notice, "NetPlayer.AddPlayerConnectedDirectly: id=" + playerID);
            }
        }

        public bool IsPlayerConnectedDirectly(short playerID)
        {
            VerifyValid();
            for (int i = 0; i < playersConnectedDirectly.Count; ++i)
                if (playersConnectedDirectly[i] == playerID)
                    return true;
            return false;
        }

        public void SetIsConnectedDirectlyWithAll(bool set)
        {
            connectedDirectlyWithAll = set;
        }

        public bool IsConnectedDirectlyWithAll()
        {
            return connectedDirectlyWithAll;
        }

        /// <summary>
        /// Removes only the first match, which is enough because entries are kept unique. There is
        /// no VerifyValid here, so it also runs silently on destroyed players.
        /// </summary>
        public void OnRemovedPlayer(short playerID)
        {
            for (int i = 0; i < playersConnectedDirectly.Count; ++i)
                if (playersConnectedDirectly[i] == playerID)
                {
                    playersConnectedDirectly.RemoveAt(i);
                    break;
                }
        }

        public void OnHostMigrated(short newHostID)
        {
            // Each player instance sets its own role from the same host ID, so only a player whose
            // ID matches becomes server.
            if (playerID == newHostID)
                isServer = true;
            else
                isServer = false;
        }

        //////////////////////////////////////////////////////////////////////////
        // Misc

        protected void VerifyValid()
        {
            // Only logs. Callers still go on to return their field values after destruction.
            if (IsDestroyed())
                Networking.InternalLogError("NetPlayer.VerifyValid: not valid");
        }

        //////////////////////////////////////////////////////////////////////////
        // Packets

        public int GetLastReceiveTimeMs()
        {
            VerifyValid();
            return lastReceiveTimeMs;
        }

        public void OnReceivedPacket()
        {
            VerifyValid();
            lastReceiveTimeMs = session.GetCurrentThreadTimeInMs();
        }

        //////////////////////////////////////////////////////////////////////////
        // Player info

        public Int16 GetPlayerID() { return playerID; }

        public bool IsServer()
        {
            VerifyValid();
            return isServer;
        }

        public bool IsClient()
        {
            VerifyValid();
            // Goes through IsServer, so VerifyValid runs twice per call. IsRemote does the same
            // through IsLocal.
            return !IsServer();
        }

        public bool IsLocal()
        {
            VerifyValid();
            return isLocal;
        }

        public bool IsRemote()
        {
            VerifyValid();
            return !IsLocal();
        }

        public int GetRTT()
        {
            VerifyValid();
            return currentRTT;
        }

        public void AddRTTProbe(int rtt)
        {
            VerifyValid();
            rttProbes.Add(rtt);
            // Moving average over the last playerRTTProbesCount samples, computed with integer
            // division. With a cap of 3 and probes 100, 120, 140 and 160, the 100 is dropped and
            // currentRTT becomes (120+140+160)/3 = 140.
            if (rttProbes.Count > NetConfig.playerRTTProbesCount)
                rttProbes.RemoveAt(0);
            int avg = 0;
            for (int i = 0; i < rttProbes.Count; ++i)
                avg += rttProbes[i];
            currentRTT = avg / rttProbes.Count;
            Networking.InternalLog(DebugLevel.AllInternal, "NetPlayer RTT=" + currentRTT);
        }

        public NetAddress GetLocalAddress()
        {
            return localAddress;
        }

        public NetAddress GetConnectingAddress()
        {
            return connectingAddress;
        }

        public NetEndPoint GetConnectedEndPoint()
        {
            VerifyValid();
            return connectedEndPoint;
        }

        public NetEndPoint GetConnectingEndPoint1()
        {
            VerifyValid();
            return connectingEndPoint1;
        }

        public NetEndPoint GetConnectingEndPoint2()
        {
            VerifyValid();
            return connectingEndPoint2;
        }
    }
}
