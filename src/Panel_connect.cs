/*
 * Drives the matchmaking screen for a one-on-one battle. It shows the local player's card, starts
 * auto-matching, waits for the opponent's card and then hands control to the battle manager. Init
 * runs setMyData before findMatch and then hides the exit button, which setMyData has already
 * scheduled to reappear after three seconds. An incoming opponent string cancels every pending
 * Invoke, so the exit button stays hidden. setGuest then starts play three seconds later, while
 * resetGuest only refreshes the card. Starting play slides the panel off screen and resets the
 * manager.
 */
using UnityEngine;
using System.Collections;
using SA.Common.Pattern;

public class Panel_connect : MonoBehaviour
{
    public BattleManager manager;
    public GameObject myObj;
    public GameObject guestObj;
    public GameObject loading;
    public GameObject exitBtn;

    public UITexture guestTexture;

    void Update()
    {
        // Pressing A starts play at once, without waiting for an opponent.
        if (Input.GetKeyDown(KeyCode.A))
        {
            gamePlay();
        }
    }
    void setMyData()
    {
        // Player card fields are filled only on Android. Other platforms still get the delayed
        // exit button.
        if (Application.platform == RuntimePlatform.Android)
        {
            myObj.transform.Find("levelTxt").GetComponent<UILabel>().text = "LV." + Vars.level;
            myObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + Vars.level;
            // Levels above 60 reuse the icon of level minus 60, tinted red, so level 75 shows
            // class_1_15 in red.
            if (Vars.level > 60)
            {
                myObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + (Vars.level - 60);
                myObj.transform.Find("levelicon").GetComponent<UISprite>().color = Color.red;
            }
            myObj.transform.Find("nameTxt").GetComponent<UILabel>().text = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.name;
            if (SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.hasIconImage)
            {
                StartCoroutine(setProfileImg(SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.iconImageUrl, myObj.transform.Find("iconTexture").GetComponent<UITexture>()));

            }
            myObj.transform.Find("flag").GetComponent<UISprite>().spriteName = manager.countryCode + "-hd";
            myObj.transform.Find("winTxt").GetComponent<UILabel>().text = manager.winCount.ToString();
            myObj.transform.Find("loseTxt").GetComponent<UILabel>().text = manager.loseCount.ToString();
            myObj.transform.Find("pointTxt").GetComponent<UILabel>().text = manager.pointCount.ToString();

            guestObj.SetActive(false);
            loading.SetActive(true);
        }
        // This runs on every platform, so the exit button returns after three seconds unless an
        // opponent arrives first.
        Invoke("enableExit", 3f);
    }

    void Init()
    {
        setMyData();
        findMatch();
        exitBtn.SetActive(false);
    }

    void enableExit()
    {
        exitBtn.SetActive(true);
    }
    IEnumerator setProfileImg(string url, UITexture texture)
    {
        WWW www = new WWW(url);
        // Waits for the download to finish before assigning the texture.
        yield return www;
        texture.mainTexture = www.texture;
    }
    IEnumerator setProfileImg2(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        guestTexture.mainTexture = www.texture;
    }
    void resetGuest(string userData)
    {
        // The opponent string holds caret-separated fields: name, icon address, level, country
        // code, wins, losses and points. Anything with fewer than seven fields is ignored.
        string[] data = userData.Split("^"[0]);
        if (data.Length < 7) return;

        // CancelInvoke stops all pending Invoke calls on this component. That includes enableExit
        // and any gamePlay already scheduled by setGuest.
        CancelInvoke();
        exitBtn.SetActive(false);

        guestObj.SetActive(true);
        loading.SetActive(false);

        int guestLevel;
        // A level that fails to parse leaves guestLevel at 0, so the icon keeps the raw text and
        // gets no red tint.
        int.TryParse(data[2], out guestLevel);


        guestObj.transform.Find("levelTxt").GetComponent<UILabel>().text = "LV." + data[2];
        guestObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + data[2];
        if (guestLevel > 60)
        {
            guestObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + (guestLevel - 60);
            guestObj.transform.Find("levelicon").GetComponent<UISprite>().color = Color.red;
        }
        guestObj.transform.Find("nameTxt").GetComponent<UILabel>().text = data[0];
        // An icon address of five characters or fewer is treated as absent, and no download
        // starts.
        if (data[1].Length > 5) StartCoroutine(setProfileImg2(data[1]));
        guestObj.transform.Find("flag").GetComponent<UISprite>().spriteName = data[3] + "-hd";
        guestObj.transform.Find("winTxt").GetComponent<UILabel>().text = data[4].ToString();
        guestObj.transform.Find("loseTxt").GetComponent<UILabel>().text = data[5].ToString();
        guestObj.transform.Find("pointTxt").GetComponent<UILabel>().text = data[6].ToString();
    }
    void setGuest(string userData)
    {
        string[] data = userData.Split("^"[0]);
        if (data.Length < 7) return;

        CancelInvoke();
        exitBtn.SetActive(false);

        guestObj.SetActive(true);
        loading.SetActive(false);

        int guestLevel;
        int.TryParse(data[2], out guestLevel);


        guestObj.transform.Find("levelTxt").GetComponent<UILabel>().text = "LV." + data[2];
        guestObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + data[2];
        if (guestLevel > 60)
        {
            guestObj.transform.Find("levelicon").GetComponent<UISprite>().spriteName = "class_1_" + (guestLevel - 60);
            guestObj.transform.Find("levelicon").GetComponent<UISprite>().color = Color.red;
        }
        guestObj.transform.Find("nameTxt").GetComponent<UILabel>().text = data[0];
        if (data[1].Length > 5) StartCoroutine(setProfileImg2(data[1]));
        guestObj.transform.Find("flag").GetComponent<UISprite>().spriteName = data[3] + "-hd";
        guestObj.transform.Find("winTxt").GetComponent<UILabel>().text = data[4].ToString();
        guestObj.transform.Find("loseTxt").GetComponent<UILabel>().text = data[5].ToString();
        guestObj.transform.Find("pointTxt").GetComponent<UILabel>().text = data[6].ToString();

        // Unlike resetGuest, this schedules the start of play three seconds after the card
        // appears.
        Invoke("gamePlay", 3f);
    }

    void gamePlay()
    {
        // Moving the panel far to the right takes it off screen rather than disabling it.
        transform.localPosition = new Vector3(2000, 0, 0);
        manager.gameReset();
    }

    public void findMatch()
    {
        guestObj.SetActive(false);
        loading.SetActive(true);
        
        // Requests a match with the minimum and maximum both set to 1, under variant 2.
        int min = 1;
        int max = 1;
        SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.SetVariant(2);
        SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.FindMatch(min, max);
    }
    public void conneting()
    {
    }


}
