using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// The online session: connects and joins a room when the race scene starts, and keeps the session
/// clock, whose start time the room shares so that every player sees the same clock.
/// </summary>
public class MultiplayerArena : MonoBehaviour
{
    public delegate void PlayerLeftHandler(PhotonPlayer otherPlayer);

    public const float SESSION_DURATION = 180.0f;
    public const float SESSION_BREAK = 30.0f;
    private const string SessionStartKey = "sessionStart";

    public static DisconnectCause loginError = DisconnectCause.None;
    public static bool kicked = false;

    private static MultiplayerArena instance;
    private static bool connectionLost = false;
    private static double? sessionStart;
    private PlayerLeftHandler playerLeftHandler;

    public static MultiplayerArena get()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        loginError = DisconnectCause.None;
        kicked = false;
        connectionLost = false;
        sessionStart = null;
        PhotonNetwork.ConnectUsingSettings("1.0");
    }

    void OnConnectedToMaster()
    {
        PhotonNetwork.JoinRandomRoom();
    }

    void OnJoinedRoom()
    {
        // The first player in the room starts the session clock.
        if (null == PhotonNetwork.room.customProperties[SessionStartKey])
        {
            Hashtable properties = new Hashtable();
            properties[SessionStartKey] = PhotonNetwork.time;
            PhotonNetwork.room.SetCustomProperties(properties);
        }
    }

    void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        loginError = cause;
    }

    void OnConnectionFail(DisconnectCause cause)
    {
        kicked = cause == DisconnectCause.DisconnectByServerLogic;
    }

    void OnDisconnectedFromPhoton()
    {
        connectionLost = true;
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (null != playerLeftHandler)
        {
            playerLeftHandler(otherPlayer);
        }
    }

    public void setPlayerLeftHandler(PlayerLeftHandler handler)
    {
        playerLeftHandler = handler;
    }

    public bool isPlayerInRoom(PhotonPlayer player)
    {
        return System.Array.IndexOf(PhotonNetwork.playerList, player) >= 0;
    }

    public static bool isConnectionLost()
    {
        return connectionLost;
    }

    public static int getConnectedPlayerCount()
    {
        return PhotonNetwork.playerList.Length;
    }

    private static float sessionElapsed()
    {
        // Sessions repeat on the room's clock: SESSION_DURATION of race, then SESSION_BREAK. The
        // clock is kept after leaving the room; until it is known, no time has passed.
        if (null != PhotonNetwork.room && null != PhotonNetwork.room.customProperties[SessionStartKey])
        {
            sessionStart = (double)PhotonNetwork.room.customProperties[SessionStartKey];
        }
        return sessionStart.HasValue ? (float)((PhotonNetwork.time - sessionStart.Value) % (SESSION_DURATION + SESSION_BREAK)) : 0.0f;
    }

    /// <summary>
    /// Seconds left in the session.
    /// </summary>
    public static int getTimeLasts()
    {
        return (int)(SESSION_DURATION - sessionElapsed());
    }

    /// <summary>
    /// Seconds until the next session starts.
    /// </summary>
    public static int getTimeLeft()
    {
        return (int)(SESSION_DURATION + SESSION_BREAK - sessionElapsed());
    }

    public static void leaveRoom()
    {
        PhotonNetwork.LeaveRoom();
    }
}
