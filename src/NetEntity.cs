using UnityEngine;
using System;
using ExitGames.Client.Photon;

/// <summary>
/// The network part of a car. Its state and its car's drift points are published in the owner's
/// player properties, so every player sees them; race data sent to it is delivered to its owner.
/// </summary>
public class NetEntity : MonoBehaviour
{
    public enum DataField
    {
        InvitationSent,
        InvitationAccepted,
        InvitationRejected,
        DuelScore,
        DuelFinished
    }

    public enum State
    {
        Ready,
        Waiting,
        Dueling,
        NotAvailable
    }

    private const string StateKey = "state";
    private const string ScoreKey = "score";

    public Action<NetEntity, DataField, int> onNetEntityData;

    private PhotonView photonView;
    private RoarCar car;
    private RemoteCarUI remoteCarUI;
    private int publishedScore = -1;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
        car = GetComponent<RoarCar>();
    }

    void Start()
    {
        // Another player's car shows its name tag.
        if (!photonView.isMine && null != GuiInGame.Instance)
        {
            GuiInGame.Instance.createRemoteCarUI(this);
        }
    }

    void Update()
    {
        if (!photonView.isMine || !PhotonNetwork.inRoom || null == car)
        {
            return;
        }

        int score = (int)car.GetTotalScore();
        if (score != publishedScore)
        {
            publishedScore = score;
            Hashtable properties = new Hashtable();
            properties[ScoreKey] = score;
            PhotonNetwork.player.SetCustomProperties(properties);
        }
    }

    public PhotonPlayer getOwner()
    {
        return photonView.owner;
    }

    public State getState()
    {
        object state = getOwner().customProperties[StateKey];
        return null == state ? State.Ready : (State)(int)state;
    }

    public void setState(State state)
    {
        Hashtable properties = new Hashtable();
        properties[StateKey] = (int)state;
        getOwner().SetCustomProperties(properties);
    }

    public RemoteCarUI getRemoteCarUI()
    {
        return remoteCarUI;
    }

    public void setRemoteCarUI(RemoteCarUI ui)
    {
        remoteCarUI = ui;
    }

    /// <summary>
    /// Delivers the data to this entity's owner, whose own entity raises onNetEntityData with the
    /// sender's entity.
    /// </summary>
    public void SendRaceData(int senderId, DataField field, int value)
    {
        photonView.RPC("ReceiveRaceData", getOwner(), senderId, (int)field, value);
    }

    [PunRPC]
    private void ReceiveRaceData(int senderId, int field, int value)
    {
        foreach (NetEntity entity in FindObjectsOfType<NetEntity>())
        {
            if (null != entity.getOwner() && entity.getOwner().ID == senderId)
            {
                if (null != onNetEntityData)
                {
                    onNetEntityData(entity, (DataField)field, value);
                }
                return;
            }
        }
    }
}
