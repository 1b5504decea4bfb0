/*
 * Bridges the real-time multiplayer service and the battle panel. It subscribes to room, peer and
 * data events, forwards room state changes and peer departures to the panel, and turns text
 * messages into panel calls. Outgoing strings are UTF-8 encoded and sent reliably to every peer.
 * Incoming data is decoded the same way and dispatched only while the current room is joined. The
 * isActive flag makes the panel send the local player's data once per join.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using SA.Common.Pattern;

/// <summary>
/// This class contains complete set of scripts 
/// to manage real time multiplayer client
/// </summary>
public class RTMManager : MonoBehaviour
{
    public BattleManager battlePanel;

    private bool isActive = false;
    public bool isFindMatch = false;

    void Start()
    {
        //init RTM (real time multiplayer) events
        GooglePlayRTM.ActionLeftRoom += OnRoomLeft;
        GooglePlayRTM.ActionRoomCreated += OnRoomCreated;
        GooglePlayRTM.ActionDataRecieved += OnGCDataReceived;
        GooglePlayRTM.ActionRoomUpdated += OnRoomUpdate;
        GooglePlayRTM.ActionPeerLeft += OnPeerLeft;
        GooglePlayRTM.ActionPeersDisconnected += OnPeersDisconnected;
    }

    /// <summary>
    /// The events are static, so each handler added in Start must be removed here. Otherwise the
    /// service would keep calling into a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        //Removing all event handlers     
        GooglePlayRTM.ActionLeftRoom -= OnRoomLeft;
        GooglePlayRTM.ActionRoomCreated -= OnRoomCreated;
        GooglePlayRTM.ActionDataRecieved -= OnGCDataReceived;
        GooglePlayRTM.ActionRoomUpdated -= OnRoomUpdate;
        GooglePlayRTM.ActionPeerLeft -= OnPeerLeft;
        GooglePlayRTM.ActionPeersDisconnected -= OnPeersDisconnected;
    }

    void OnRoomLeft(GP_RTM_Result package)
    {
    }
    void OnRoomCreated(GP_GamesStatusCodes code)
    {
    }
    void OnPeerLeft(string[] ids)
    {
        // Peer departures outside a joined room are ignored.
        if (SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.currentRoom.status == GP_RTM_RoomStatus.JOINED)
            battlePanel.peerLeft();
        else
            return;
    }
    void OnPeersDisconnected(string[] id)
    {
        if (SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.currentRoom.status == GP_RTM_RoomStatus.JOINED)
            battlePanel.peersDisconnected();
        else
            return;
    }
    void OnRoomUpdate(GP_RTM_Room room)
    {
        if (room.status == GP_RTM_RoomStatus.JOINED)
        {
            // Room updates repeat while the room is joined, and this flag lets sendMyData run only
            // on the first one.
            if (isActive)
            {
                return;
            }
            battlePanel.sendMyData();

            isFindMatch = false;
            isActive = true;
        }
        else
        {
            if (room.status == GP_RTM_RoomStatus.AUTO_MATCHING)
            {
                isFindMatch = true;
                battlePanel.findMatch();
            }
            // Any non-joined status clears the flag, so rejoining sends the data again.
            isActive = false;

            if (room.status == GP_RTM_RoomStatus.CONNECTING)
            {
                battlePanel.conneting();
            }

            if (room.status == GP_RTM_RoomStatus.INVITING)
            {
                battlePanel.waintingFriend();
            }
        }
    }

    public void sendMessage(string str)
    {
        SendData(str);
    }
    void SendData(string str)
    {
        UTF8Encoding utf8 = new UTF8Encoding();
        byte[] package = utf8.GetBytes(str);
        SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.SendDataToAll(package, GP_RTM_PackageType.Reliable);
    }

    void OnGCDataReceived(GP_RTM_Network_Package package)
    {
        UTF8Encoding utf8 = new UTF8Encoding();
        string str = utf8.GetString(package.buffer);

        // Messages that arrive while the room is not joined are dropped.
        if (SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.currentRoom.status != GP_RTM_RoomStatus.JOINED)
            return;

        // Messages take the form TAG$payload, so ATTACK$3 calls receiveAttack with 3. Tags are
        // matched by substring in this order, so a message that contains two tags goes to the
        // first one. Only the text between the first and second $ is passed on.
        if (str.Contains("USER"))
        {
            string[] data = str.Split("$"[0]);
            // A tag with no $ separator is ignored.
            if (data.Length > 1) battlePanel.setUser(data[1]);
        }
        else if (str.Contains("PARK"))
        {
            string[] data = str.Split("$"[0]);
            if (data.Length > 1) battlePanel.receiveParkBlock(data[1]);
        }
        else if (str.Contains("END"))
        {
            string[] data = str.Split("$"[0]);
            if (data.Length > 1) battlePanel.gameResult(data[1]);
        }
        else if (str.Contains("REPLAY"))
        {
            string[] data = str.Split("$"[0]);
            if (data.Length > 1) battlePanel.receiveReplay(data[1]);
        }
        else if (str.Contains("ATTACK"))
        {
            string[] data = str.Split("$"[0]);
            if (data.Length > 1) battlePanel.receiveAttack(data[1]);
        }
        else if (str.Contains("BOOM"))
        {
            string[] data = str.Split("$"[0]);
            if (data.Length > 1) battlePanel.receiveBoom(data[1]);
        }
    }

    void Update()
    {
    }
}
