/*
 * Runs the title screen. On first load it derives a horizontal background scale from the screen's
 * aspect ratio, then restores the sound, music and hand settings from PlayerPrefs and shows them
 * in button sprites. Most menu handlers play a click sound and use Invoke to run the real action
 * 0.3 s later, which loads a scene or moves a panel. Panels are shown by moving them to x 0 and
 * hidden by moving them far to the left. The isSet, isExit and isSelectLeaderBoard flags record
 * which panel is in view, so Escape can close it.
 */
using UnityEngine;

public class TitleManager : MonoBehaviour {
	public UISprite sndBtn;
	public UISprite bgmBtn;
	public UISprite leftBtn;
	public UISprite rightBtn;
	public GameObject exitPanel;
	public GameObject bg;
	public GameObject settingPanel;
	bool isSet = false;
	bool isExit = false;
	public GameObject selectRankPanel;
	bool isRank = false;
	bool isSelectLeaderBoard = false;

	void Awake () {
		// screenWid and Vars.loadVars are computed only while Vars.screenWid is still 0. The
		// height/width ratio is compared with 1.6667: a 1080×1920 screen gives 1.6667/1.7778 =
		// 0.9375, which is kept. A 1080×2340 screen gives about 0.77, which is below 0.91, so the
		// scale is pinned to 1 and Vars.resize is set.
		if(Vars.screenWid == 0)
		{
			float baseRatio = 1.6666666f;
			float screenRatio = (float)Screen.height / Screen.width;
			Vars.screenWid = baseRatio / screenRatio;
			if(Vars.screenWid < 0.91f)
			{
				Vars.screenWid = 1;
				Vars.resize = true;
			}
			Vars.loadVars();
		}
	}

	void Start () {
		SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendView("TITLE");
		// closeSetting runs first, so the settings panel starts off-screen and isSet starts false.
		closeSetting();
		
		// PlayerPrefs.GetInt returns 0 for a key that was never saved, so a first run shows the
		// bt_soundon sprites and hand 0.
		Vars.snd = PlayerPrefs.GetInt("snd");
		Vars.bgm = PlayerPrefs.GetInt("bgm");
		Vars.hand = PlayerPrefs.GetInt("hand");
		setSndBtn();
		setBgmBtn();
		setHandBtn();
		
		exitPanel.transform.localPosition = new Vector3(-1500,0,0);
		selectRankPanel.transform.localPosition = new Vector3(-3500,0,0);
		
		if(!GameObject.Find("AdMobManager"))
		{
			//admob 초기화  
			Singleton<AdMobManager>.Instance.Init();    
		}
		// Only the x scale follows screenWid, so the background is stretched or narrowed to the
		// aspect ratio.
		bg.transform.localScale = new Vector3(Vars.screenWid,1,1);
	}

	void reviewClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		// The 0.3 s Invoke delay lets the click sound start before the action runs. The other
		// click handlers use the same pattern.
		Invoke("review", 0.3f);
	}

	void review()
	{
		Application.OpenURL("market://details?id=com.example.tetris");
	}

	void startClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("startGame", 0.3f);
	}

	void startGame()
	{
		Application.LoadLevel("Main2");
	}

	void levelClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("levelGame", 0.3f);
	}

	void levelGame()
	{
		Application.LoadLevel("StageSelect");
	}

	void arcadeClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("arcadeGame", 0.3f);
	}

	void arcadeGame()
	{
		Application.LoadLevel("Arcade2");
	}

	void settingClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("openSetting", 0.3f);
	}

	void openSetting()
	{
		isSet = true;
		settingPanel.transform.localPosition = new Vector3(0,0,0);
	}

	void closeSettingClick()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("closeSetting", 0.3f);
	}

	void closeSetting()
	{
		isSet = false;
		settingPanel.transform.localPosition = new Vector3(-2500,0,0);
	}

	/// <summary>
	/// A value of 0 shows bt_soundon and any other value shows bt_soundoff. setBgm and setSound
	/// flip the value between 0 and 1, save it, then refresh the sprite.
	/// </summary>
	void setBgmBtn()
	{
		if(Vars.bgm == 0)
			bgmBtn.spriteName = "bt_soundon";
		else
			bgmBtn.spriteName = "bt_soundoff";
	}

	void setBgm()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		if(Vars.bgm == 0)
			Vars.bgm = 1;
		else
			Vars.bgm = 0;
		PlayerPrefs.SetInt("bgm", Vars.bgm);
		setBgmBtn();
	}

	void setSndBtn()
	{
		if(Vars.snd == 0)
			sndBtn.spriteName = "bt_soundon";
		else
			sndBtn.spriteName = "bt_soundoff";
	}

	void setSound()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		if(Vars.snd == 0)
			Vars.snd = 1;
		else
			Vars.snd = 0;
		PlayerPrefs.SetInt("snd", Vars.snd);
		setSndBtn();
	}

	void setHandBtn()
	{
		// Hand values 0 and 1 swap the two check sprites between the buttons. Any other stored
		// value leaves both sprites unchanged.
		if(Vars.hand == 0)
		{
			rightBtn.spriteName = "bt_check_01";
			leftBtn.spriteName = "bt_check_02";
		}
		if(Vars.hand == 1)
		{
			rightBtn.spriteName = "bt_check_02";
			leftBtn.spriteName = "bt_check_01";
		}
	}

	void setRight()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Vars.hand = 0;
		PlayerPrefs.SetInt("hand", Vars.hand);
		setHandBtn();
	}

	void setLeft()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Vars.hand = 1;
		PlayerPrefs.SetInt("hand", Vars.hand);
		setHandBtn();
	}

	void battleClick()
	{
		// Without a connection the scene is not loaded. Only Connect is started, so the player has
		// to tap again.
		if(Singleton<AdMobManager>.Instance.connectCheck())
		{
			Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
			Invoke("battleGame", 0.3f);
		} else {
			SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}

	void battleGame()
	{
		Application.LoadLevel("Multi");
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.Alpha0)) {
			PlayerPrefs.DeleteAll();
		}
		// Escape closes the open panel in a fixed priority: leaderboard choice, then settings,
		// then the exit dialog. With none open, it opens the exit dialog. It does nothing while a
		// GameObject named Panel_FullAd exists.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if(GameObject.Find("Panel_FullAd"))    return;
			if(isSelectLeaderBoard)
				closeSelectLeaderBoard();
			else if(isSet)
				closeSetting();
			else if(isExit)
				cancel();
			else
				exitGame();
		}
	}

	void exitGame()
	{
		isExit = true;
		exitPanel.transform.localPosition = new Vector3(0,0,0);
		Singleton<AdMobManager>.Instance.bannerShow_2();
	}

	void yesClick()
	{
		Invoke("exit", 0.3f);
	}

	void exit()
	{
		Application.Quit();
	}

	void noClick()
	{
		Invoke("cancel", 0.3f);
	}

	void cancel()
	{
		isExit = false;
		exitPanel.transform.localPosition = new Vector3(-1500,0,0);
		Singleton<AdMobManager>.Instance.bannerShow_1();
	}

	void showRankPanel()
	{
		GameObject.Find("Panel_Rank").SendMessage("makeList");
	}

	void showMyRank()
	{
		GameObject.Find("Panel_Rank").SendMessage("setMyRank");
	}

	void selectLeaderBoard()
	{
		if(Singleton<AdMobManager>.Instance.connectCheck())
		{
			isSelectLeaderBoard = true;
			selectRankPanel.transform.localPosition = new Vector3(0,0,0);
		} else {
			SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}

	void closeSelectLeaderBoard()
	{
		isSelectLeaderBoard = false;
		selectRankPanel.transform.localPosition = new Vector3(-3500,0,0);
	}

	void leaderBoardClick()
	{
		showAllRank();
	}

	void achivementClick()
	{
		Singleton<AdMobManager>.Instance.showAchivement();
	}

	void showAllRank()
	{
		Singleton<AdMobManager>.Instance.showAllLeaderBoard();
	}

	void arcadeLeaderBoardClick()
	{
		closeSelectLeaderBoard();
		Singleton<AdMobManager>.Instance.showArcadeLeaderBoard();
	}

	void reset()
	{
		// Wipes all prefs, zeroes the in-memory Vars copies, writes bestScore back as 0, and
		// reloads Title so that Start rereads the cleared values.
		PlayerPrefs.DeleteAll();
		Vars.bgm = 0;
		Vars.snd = 0;
		Vars.hand = 0;
		Vars.level = 0;
		Vars.levelCount = 0;
		Vars.curLevel = 0;
		PlayerPrefs.SetInt("bestScore", 0);
		Application.LoadLevel("Title");
	}

	void CreateNewSnapshot()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Singleton<AdMobManager>.Instance.saveGame();
	}

	void ShowSavedGamesUI()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Singleton<AdMobManager>.Instance.ShowSavedGamesUI();
	}

	void moreGame()
	{
		Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
		// Unlike the other menu actions, this one opens the page at once, with no 0.3 s delay.
		Application.OpenURL("https://play.google.com/store/apps/dev?id=0000000000000000000");
		SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("moreGame", "1", "1", 1L);
	}
}
