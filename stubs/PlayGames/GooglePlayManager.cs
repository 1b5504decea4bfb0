// Stand-in for the Android Play Games plug-in's games services (GooglePlayManager), written for
// this port: the signed-in player, leaderboards, achievements and saved games, all kept in memory.
// The host adds other players' scores and plays the person picking a saved game.
using System;
using System.Collections.Generic;
using System.Linq;

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    /// <summary>Every screen opened, in order: "achievements", "leaderboards", "leaderboard ID", "saved games".</summary>
    public static readonly List<string> Screens = new List<string>();
    /// <summary>The achievement ids unlocked, each once, in the order they were unlocked.</summary>
    public static readonly List<string> UnlockedAchievements = new List<string>();
    /// <summary>Raised with the snapshot the person picked in the saved-games screen.</summary>
    public static event Action<GP_Snapshot> ActionGameSaveLoaded = delegate { };

    readonly Dictionary<string, GPLeaderBoard> leaderBoards = new Dictionary<string, GPLeaderBoard>();
    readonly Dictionary<string, GooglePlayerTemplate> players = new Dictionary<string, GooglePlayerTemplate>();
    readonly List<GP_Snapshot> snapshots = new List<GP_Snapshot>();
    bool savedGamesOpen;

    /// <summary>The signed-in player; null until signed in.</summary>
    public GooglePlayerTemplate player { get; private set; }

    internal void SignIn(GooglePlayerTemplate signedIn)
    {
        player = signedIn;
        if (signedIn != null) players[signedIn.playerId] = signedIn;
        else savedGamesOpen = false;
    }

    public GooglePlayerTemplate GetPlayerById(string playerId)
    {
        GooglePlayerTemplate found;
        return playerId != null && players.TryGetValue(playerId, out found) ? found : null;
    }

    /// <summary>The board, or null until it has any score.</summary>
    public GPLeaderBoard GetLeaderBoard(string leaderboardId)
    {
        GPLeaderBoard board;
        return leaderboardId != null && leaderBoards.TryGetValue(leaderboardId, out board) ? board : null;
    }

    /// <summary>The signed-in player's score; ignored when nobody is signed in.</summary>
    public void SubmitScoreById(string leaderboardId, long score)
    {
        if (player == null) return;
        Submit(leaderboardId, player.playerId, score);
    }

    /// <summary>Host side: another player's score reaches the board.</summary>
    public void AddPlayerScore(string leaderboardId, GooglePlayerTemplate other, long score)
    {
        players[other.playerId] = other;
        Submit(leaderboardId, other.playerId, score);
    }

    void Submit(string leaderboardId, string playerId, long score)
    {
        GPLeaderBoard board;
        if (!leaderBoards.TryGetValue(leaderboardId, out board))
        {
            board = new GPLeaderBoard();
            leaderBoards[leaderboardId] = board;
        }
        board.Add(playerId, score);
    }

    /// <summary>Ignored when nobody is signed in; an achievement unlocks once.</summary>
    public void UnlockAchievementById(string achievementId)
    {
        if (player == null || UnlockedAchievements.Contains(achievementId)) return;
        UnlockedAchievements.Add(achievementId);
    }

    public void ShowAchievementsUI() { Open("achievements"); }

    public void ShowLeaderBoardsUI() { Open("leaderboards"); }

    public void ShowLeaderBoardById(string leaderboardId) { Open("leaderboard " + leaderboardId); }

    public void ShowSavedGamesUI()
    {
        if (Open("saved games")) savedGamesOpen = true;
    }

    bool Open(string screen)
    {
        if (player == null) return false;
        Screens.Add(screen);
        return true;
    }

    /// <summary>Saves a snapshot for the signed-in player; one of the same name is replaced.</summary>
    public void CreateNewSnapshot(string name, string description, byte[] data)
    {
        if (player == null) return;
        snapshots.RemoveAll(s => s.name == name);
        snapshots.Add(new GP_Snapshot(name, description, (byte[])data.Clone()));
    }

    /// <summary>The saved snapshots, oldest first.</summary>
    public IList<GP_Snapshot> Snapshots { get { return snapshots.AsReadOnly(); } }

    /// <summary>
    /// Host side: the person picks a snapshot in the open saved-games screen, which closes it and
    /// raises ActionGameSaveLoaded. False when the screen is not open or there is no such snapshot.
    /// </summary>
    public bool ChooseSnapshot(string name)
    {
        GP_Snapshot chosen = snapshots.FirstOrDefault(s => s.name == name);
        if (!savedGamesOpen || chosen == null) return false;
        savedGamesOpen = false;
        ActionGameSaveLoaded(new GP_Snapshot(chosen.name, chosen.description, (byte[])chosen.bytes.Clone()));
        return true;
    }
}

public class GooglePlayerTemplate
{
    public GooglePlayerTemplate(string playerId, string name, string iconImageUrl)
    {
        this.playerId = playerId;
        this.name = name;
        this.iconImageUrl = iconImageUrl;
    }

    public string playerId { get; }
    public string name { get; }
    public string iconImageUrl { get; }
    public bool hasIconImage { get { return !string.IsNullOrEmpty(iconImageUrl); } }
}

public class GP_Snapshot
{
    public GP_Snapshot(string name, string description, byte[] bytes)
    {
        this.name = name;
        this.description = description;
        this.bytes = bytes;
    }

    public string name { get; }
    public string description { get; }
    public byte[] bytes { get; }
}

public enum GPBoardTimeSpan { ALL_TIME }

public enum GPCollectionType { GLOBAL }

public class GPScore
{
    public GPScore(string playerId, long score, int rank)
    {
        PlayerId = playerId;
        LongScore = score;
        Rank = rank;
    }

    public string PlayerId { get; }
    public long LongScore { get; }
    /// <summary>1 for the best score of the list it came in.</summary>
    public int Rank { get; }
}

/// <summary>Keeps each player's best score.</summary>
public class GPLeaderBoard
{
    readonly List<KeyValuePair<string, long>> best = new List<KeyValuePair<string, long>>();

    internal void Add(string playerId, long score)
    {
        int i = best.FindIndex(e => e.Key == playerId);
        if (i < 0) best.Add(new KeyValuePair<string, long>(playerId, score));
        else if (score > best[i].Value) best[i] = new KeyValuePair<string, long>(playerId, score);
    }

    /// <summary>Best first; equal scores keep the order they were reached in.</summary>
    public List<GPScore> GetScoresList(GPBoardTimeSpan timeSpan, GPCollectionType collection)
    {
        return best.OrderByDescending(e => e.Value).Select((e, i) => new GPScore(e.Key, e.Value, i + 1)).ToList();
    }
}
