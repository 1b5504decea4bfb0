using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One row of the battle ranking: rank, points, name, level and the player's icon.
/// </summary>
public class rankList : MonoBehaviour
{
    public UILabel rankTxt;
    public UILabel pointTxt;
    public UILabel nameTxt;
    public UILabel levelTxt;
    public UITexture icon;

    /// <summary>url "null" means the player has no icon.</summary>
    public void setRank(int rank, int points, string name, int level, string url)
    {
        rankTxt.text = rank.ToString();
        pointTxt.text = points.ToString();
        nameTxt.text = name;
        levelTxt.text = "LV." + level;
        if (url != "null") StartCoroutine(loadIcon(url));
    }

    IEnumerator loadIcon(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        icon.mainTexture = www.texture;
    }

    /// <summary>
    /// Fills the row from the signed-in player's own entry on the battle board. Nothing happens
    /// when nobody is signed in, the board has no scores or the player has none on it.
    /// </summary>
    public void setMyRank()
    {
        GooglePlayManager manager = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance;
        GooglePlayerTemplate me = manager.player;
        if (me == null) return;
        GPLeaderBoard leaderBoard = manager.GetLeaderBoard(Singleton<AdMobManager>.Instance.leaderBoardId);
        if (leaderBoard == null) return;
        List<GPScore> scores = leaderBoard.GetScoresList(GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL);
        GPScore mine = scores.Find(s => s.PlayerId == me.playerId);
        if (mine == null) return;

        // The score packs the points (every digit but the last three) and the level (the last
        // three), as Panel_Rank.makeList reads it; 12345 gives 12 points at level 345.
        string packed = mine.LongScore.ToString();
        int cut = packed.Length > 3 ? packed.Length - 3 : 0;
        int points = cut > 0 ? int.Parse(packed.Substring(0, cut)) : 0;
        int level = int.Parse(packed.Substring(cut));

        string url = me.hasIconImage ? me.iconImageUrl : "null";
        setRank(mine.Rank, points, me.name, level, url);
    }
}
