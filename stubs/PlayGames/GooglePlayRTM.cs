// Stand-in for the Android Play Games plug-in's real-time multiplayer (GooglePlayRTM and its GP_RTM
// types), written for this port: one room at a time. The host plays the matchmaking server and the
// opponent through OpponentJoin, OpponentSay, OpponentLeave and OpponentDisconnect.
using System;
using System.Collections.Generic;
using System.Text;

public class GooglePlayRTM : SA.Common.Pattern.Singleton<GooglePlayRTM>
{
    public static event Action<GP_RTM_Result> ActionLeftRoom = delegate { };
    public static event Action<GP_GamesStatusCodes> ActionRoomCreated = delegate { };
    public static event Action<GP_RTM_Network_Package> ActionDataRecieved = delegate { };
    public static event Action<GP_RTM_Room> ActionRoomUpdated = delegate { };
    public static event Action<string[]> ActionPeerLeft = delegate { };
    public static event Action<string[]> ActionPeersDisconnected = delegate { };

    /// <summary>Every message sent to the room, read as UTF-8.</summary>
    public static readonly List<string> Sent = new List<string>();

    int variant;
    string opponentId;

    /// <summary>The room this device is in; its status is NONE when there is none.</summary>
    public GP_RTM_Room currentRoom { get; private set; } = new GP_RTM_Room(0);

    /// <summary>The variant the next room is opened with; the host's opponent joins whatever the variant.</summary>
    public void SetVariant(int value) { variant = value; }

    /// <summary>Opens a new room that waits for an automatic match; a room already open is left first.</summary>
    public void FindMatch(int minPlayers, int maxPlayers)
    {
        if (currentRoom.status != GP_RTM_RoomStatus.NONE) LeaveRoom();
        currentRoom = new GP_RTM_Room(variant);
        currentRoom.status = GP_RTM_RoomStatus.AUTO_MATCHING;
        ActionRoomCreated(GP_GamesStatusCodes.STATUS_OK);
        ActionRoomUpdated(currentRoom);
    }

    /// <summary>Reaches the others only in a joined room; what reaches them is recorded in Sent.</summary>
    public void SendDataToAll(byte[] data, GP_RTM_PackageType packageType)
    {
        if (currentRoom.status != GP_RTM_RoomStatus.JOINED || opponentId == null) return;
        Sent.Add(Encoding.UTF8.GetString(data));
    }

    public void LeaveRoom()
    {
        if (currentRoom.status == GP_RTM_RoomStatus.NONE) return;
        opponentId = null;
        currentRoom.status = GP_RTM_RoomStatus.NONE;
        ActionLeftRoom(new GP_RTM_Result());
        ActionRoomUpdated(currentRoom);
    }

    /// <summary>
    /// Host side: the server matches an opponent with the waiting room; the room goes CONNECTING,
    /// then JOINED. False when no room is waiting.
    /// </summary>
    public bool OpponentJoin(string playerId = "opponent")
    {
        GP_RTM_RoomStatus status = currentRoom.status;
        if (status != GP_RTM_RoomStatus.AUTO_MATCHING && status != GP_RTM_RoomStatus.INVITING) return false;
        GP_RTM_Room room = currentRoom;
        room.status = GP_RTM_RoomStatus.CONNECTING;
        ActionRoomUpdated(room);
        if (room != currentRoom || room.status != GP_RTM_RoomStatus.CONNECTING) return false;
        opponentId = playerId;
        room.status = GP_RTM_RoomStatus.JOINED;
        ActionRoomUpdated(room);
        return true;
    }

    /// <summary>Host side: the opponent sends a UTF-8 message. False when there is no opponent.</summary>
    public bool OpponentSay(string message)
    {
        if (currentRoom.status != GP_RTM_RoomStatus.JOINED || opponentId == null) return false;
        ActionDataRecieved(new GP_RTM_Network_Package(Encoding.UTF8.GetBytes(message)));
        return true;
    }

    /// <summary>Host side: the opponent leaves; ActionPeerLeft comes while still JOINED, then the room is left.</summary>
    public bool OpponentLeave() { return OpponentGone(false); }

    /// <summary>Host side: the opponent's connection drops; as OpponentLeave with ActionPeersDisconnected.</summary>
    public bool OpponentDisconnect() { return OpponentGone(true); }

    bool OpponentGone(bool disconnected)
    {
        if (opponentId == null) return false;
        string[] gone = { opponentId };
        GP_RTM_Room room = currentRoom;
        if (disconnected) ActionPeersDisconnected(gone);
        else ActionPeerLeft(gone);
        if (room == currentRoom && opponentId == gone[0])
        {
            opponentId = null;
            LeaveRoom();
        }
        return true;
    }
}

public enum GP_RTM_RoomStatus { NONE, INVITING, AUTO_MATCHING, CONNECTING, JOINED }

public enum GP_RTM_PackageType { Reliable }

public enum GP_GamesStatusCodes { STATUS_OK }

public class GP_RTM_Room
{
    public GP_RTM_Room(int variant)
    {
        this.variant = variant;
    }

    public int variant { get; }
    public GP_RTM_RoomStatus status { get; internal set; }
}

public class GP_RTM_Network_Package
{
    public GP_RTM_Network_Package(byte[] buffer)
    {
        this.buffer = buffer;
    }

    public byte[] buffer { get; }
}

public class GP_RTM_Result
{
}
