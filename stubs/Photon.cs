// Stand-in for Photon (PUN), a game's server: no network is used. One room lives in this process.
// Connecting and joining succeed at once for the local player; other players join, leave, set
// their properties and drop our connection through PhotonServer, the host's side of the room. An
// RPC aimed at the local player runs on the local object; one aimed at another player is kept in
// PhotonServer.Sent. Callbacks reach the MonoBehaviours as messages.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }
}

public enum PeerState { Disconnected, ConnectedToMaster, Joined }

public enum DisconnectCause { None, MaxCcuReached, DisconnectByServer, DisconnectByServerLogic }

public class PunRPC : Attribute { }

public class PhotonPlayer
{
    internal static readonly Dictionary<int, PhotonPlayer> known = new Dictionary<int, PhotonPlayer>();
    public int ID { get; internal set; }
    public string name { get; set; }
    public bool isLocal { get { return this == PhotonNetwork.player; } }
    public Hashtable customProperties { get; private set; }

    internal PhotonPlayer(int id, string name)
    {
        ID = id;
        this.name = name;
        customProperties = new Hashtable();
    }

    public static PhotonPlayer Find(int id) { PhotonPlayer p; return known.TryGetValue(id, out p) ? p : null; }

    public void SetCustomProperties(Hashtable properties)
    {
        foreach (var kv in properties) customProperties[kv.Key] = kv.Value;
    }

}

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    public Hashtable customProperties { get; private set; }
    internal Room() { customProperties = new Hashtable(); }

    public void SetCustomProperties(Hashtable properties)
    {
        foreach (var kv in properties) customProperties[kv.Key] = kv.Value;
    }
}

public static class PhotonNetwork
{
    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer(-1, string.Empty);
    public static PeerState connectionStateDetailed { get; internal set; }
    public static Room room { get { return inRoom ? PhotonServer.room : null; } }
    public static bool inRoom { get { return connectionStateDetailed == PeerState.Joined; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }
    /// <summary>The server's clock in seconds; here the host's real time.</summary>
    public static double time { get { return Time.realtimeSinceStartup; } }

    public static PhotonPlayer[] playerList
    {
        get { return inRoom ? PhotonServer.room.players.ToArray() : new PhotonPlayer[0]; }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (PhotonServer.RefuseConnections != DisconnectCause.None)
        {
            PhotonServer.Broadcast("OnFailedToConnectToPhoton", PhotonServer.RefuseConnections);
            return true;
        }
        connectionStateDetailed = PeerState.ConnectedToMaster;
        PhotonServer.Broadcast("OnConnectedToMaster", null);
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (connectionStateDetailed != PeerState.ConnectedToMaster) return false;
        Room r = PhotonServer.OpenRoom();
        player.ID = PhotonServer.NextId();
        PhotonPlayer.known[player.ID] = player;
        r.players.Add(player);
        connectionStateDetailed = PeerState.Joined;
        PhotonServer.Broadcast("OnJoinedRoom", null);
        return true;
    }

    public static bool LeaveRoom()
    {
        if (!inRoom) return false;
        PhotonServer.room.players.Remove(player);
        connectionStateDetailed = PeerState.ConnectedToMaster;
        PhotonServer.Broadcast("OnLeftRoom", null);
        return true;
    }
}

public class PhotonView : MonoBehaviour
{
    /// <summary>0 for an object of this client; else the ID of the player whose object it is.</summary>
    public int ownerId;
    public PhotonPlayer owner { get { return ownerId == 0 ? PhotonNetwork.player : PhotonPlayer.Find(ownerId); } }
    public bool isMine { get { return owner == PhotonNetwork.player; } }

    public void RPC(string methodName, PhotonPlayer target, params object[] parameters)
    {
        if (target != PhotonNetwork.player)
        {
            PhotonServer.Sent.Add(new PhotonServer.SentRpc { target = target, view = this, method = methodName, parameters = parameters });
            return;
        }
        foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
        {
            var m = script.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (m != null && m.IsDefined(typeof(PunRPC), false)) m.Invoke(script, parameters);
        }
    }
}

/// <summary>The host's side of the room: it plays the server and the other players.</summary>
public static class PhotonServer
{
    public class SentRpc
    {
        public PhotonPlayer target;
        public PhotonView view;
        public string method;
        public object[] parameters;
    }

    internal static Room room;
    static int lastId;
    /// <summary>RPCs sent to other players, oldest first.</summary>
    public static readonly List<SentRpc> Sent = new List<SentRpc>();
    /// <summary>When not None, connecting fails with this cause.</summary>
    public static DisconnectCause RefuseConnections;

    internal static int NextId() { return ++lastId; }
    internal static Room OpenRoom() { return room ?? (room = new Room()); }

    internal static void Broadcast(string message, object arg)
    {
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }

    public static PhotonPlayer Join(string name)
    {
        Room r = OpenRoom();
        var p = new PhotonPlayer(NextId(), name);
        PhotonPlayer.known[p.ID] = p;
        r.players.Add(p);
        if (PhotonNetwork.inRoom) Broadcast("OnPhotonPlayerConnected", p);
        return p;
    }

    public static PhotonPlayer FindPlayer(string name)
    {
        return room == null ? null : room.players.FirstOrDefault(p => p.name == name && !p.isLocal);
    }

    /// <summary>The player leaves; as the server does, its objects are destroyed after the callback.</summary>
    public static void Leave(PhotonPlayer p)
    {
        room.players.Remove(p);
        if (!PhotonNetwork.inRoom) return;
        Broadcast("OnPhotonPlayerDisconnected", p);
        foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
            if (view.ownerId == p.ID) UnityEngine.Object.Destroy(view.gameObject);
    }

    /// <summary>The server drops our connection for the given cause.</summary>
    public static void DropConnection(DisconnectCause cause)
    {
        if (room != null) room.players.Remove(PhotonNetwork.player);
        PhotonNetwork.connectionStateDetailed = PeerState.Disconnected;
        Broadcast("OnConnectionFail", cause);
        Broadcast("OnDisconnectedFromPhoton", null);
    }

    public static void Reset()
    {
        if (PhotonNetwork.inRoom) room.players.Remove(PhotonNetwork.player);
        room = null;
        lastId = 0;
        Sent.Clear();
        RefuseConnections = DisconnectCause.None;
        PhotonPlayer.known.Clear();
        PhotonNetwork.connectionStateDetailed = PeerState.Disconnected;
        PhotonNetwork.player = new PhotonPlayer(-1, PhotonNetwork.playerName);
    }
}
