/*
 * Fills a scrollable list with up to 30 all-time global leaderboard entries and pins the player's
 * own rank row. Rows are placed by the running counter num, which only close clears. A second fill
 * without a close in between stacks new rows below the old ones. close also destroys the rows,
 * parks the own-rank row off screen and springs the list back to the top.
 */
using UnityEngine;
using System.Collections.Generic;
using SA.Common.Pattern;

public class Panel_Rank : MonoBehaviour
{
    public GameObject listObj;
    public GameObject panel;
    public SpringPanel spring;
    public rankList myRank;

    int num = 0;

    // Use this for initialization
    void Start()
    {
        myRank.transform.localPosition = new Vector3(0, -1000, 0);
    }
    void reset()
    {
        foreach (Transform child in panel.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void makeList()
    {
        // Leaves the list untouched when the leaderboard for the configured id is not loaded.
        if (SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard(Singleton<AdMobManager>.Instance.leaderBoardId) == null) return;
        GPLeaderBoard leaderBoard = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard(Singleton<AdMobManager>.Instance.leaderBoardId);
        GPBoardTimeSpan pointSpan = GPBoardTimeSpan.ALL_TIME;
        GPCollectionType collection = GPCollectionType.GLOBAL;
        List<GPScore> scores = leaderBoard.GetScoresList(pointSpan, collection);
        int count = scores.Count;
        if (count > 30) count = 30;
        for (int i = 0; i < count; i++)
        {
            GameObject listPref = NGUITools.AddChild(panel, listObj);
            // Rows step down 115 units from 328, so the third row (num 2) sits at 98.
            listPref.transform.localPosition = new Vector3(0, 328 - 115 * num, 0);
            listPref.name = "Rank_" + (num + 1);

            long score = (int)scores[i].LongScore;
            // The score packs two numbers: every digit but the last three, and the last three. For
            // example, 12345 gives points = 12 and level = 345. Scores need at least four digits
            // for both parts to parse.
            int points = int.Parse(score.ToString().Substring(0, score.ToString().Length - 3));
            int level = int.Parse(score.ToString().Substring(score.ToString().Length - 3, 3));
            
            GooglePlayerTemplate player = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetPlayerById(scores[i].PlayerId);
            // When the player has no icon, the literal text null is passed on as the address.
            string url = "null";
            string playerName = "";
            if (player != null)
            {
                playerName = player.name;
                if (player.hasIconImage) url = player.iconImageUrl;
            }
            listPref.GetComponent<rankList>().setRank(i + 1, points, playerName, level, url);
            // Highlights the signed-in player's own row in red.
            if (player != null && player.playerId == SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.playerId) listPref.GetComponent<UISprite>().color = Color.red;

            num++;
        }


        // Springs the scroll position back to the top after filling.
        spring.target.y = 0;
        spring.enabled = true;
    }
    void setMyRank()
    {
        // Moves the own-rank row from its hidden spot at -1000 into view at -430.
        myRank.transform.localPosition = new Vector3(0, -430, 0);
        myRank.setMyRank();
    }

    void close()
    {
        myRank.transform.localPosition = new Vector3(0, -1000, 0);
        num = 0;
        spring.target.y = 0;
        spring.enabled = true;
        reset();
    }


}
