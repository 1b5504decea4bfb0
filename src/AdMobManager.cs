using UnityEngine;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Ads;

/// <summary>
/// Ads, Play Games sign-in, leaderboards, achievements and saved games for every scene. It lives on
/// the lasting "AdMobManager" object made by Singleton, so Init runs once per process.
/// </summary>
public class AdMobManager : MonoBehaviour {
	/// <summary>The battle board; its scores pack the points and the level (last three digits).</summary>
	public string leaderBoardId = "leaderboard_battle";
	public string arcadeLeaderBoardId = "leaderboard_arcade";
	/// <summary>Achievement number n is reported as this prefix followed by n.</summary>
	public string achievementIdPrefix = "achievement_";

	/// <summary>The saved settings a snapshot carries.</summary>
	static readonly string[] saveKeys = {"curLevel", "bestScore_arcade", "level", "levelCount", "hand", "snd", "bgm", "playTime", "win", "lose", "point"};

	bool isInit = false;

	public void Init () {
		if(isInit) return;
		isInit = true;

		AdService.RequestBanner(1);
		AdService.RequestInterstitial();
		RequestAd();

		GooglePlayManager.ActionGameSaveLoaded += OnGameSaveLoaded;
		SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
	}

	void OnDestroy () {
		GooglePlayManager.ActionGameSaveLoaded -= OnGameSaveLoaded;
	}

	public void bannerShow_1 () {
		AdService.RequestBanner(1);
	}

	public void bannerShow_2 () {
		AdService.RequestBanner(2);
	}

	/// <summary>Shows the loaded interstitial, if any, and loads the next one.</summary>
	public void ShowInterstitialAd () {
		if(AdService.InterstitialLoaded)
			AdService.ShowInterstitial();
		AdService.RequestInterstitial();
	}

	public bool isRewardAdsReady () {
		return AdService.RewardedLoaded;
	}

	public void RequestAd () {
		AdService.RequestRewarded();
	}

	/// <summary>With no rewarded ad loaded, only asks for one.</summary>
	public void rewardAdsShow () {
		if(!isRewardAdsReady())
		{
			RequestAd();
			return;
		}
		AdService.ShowRewarded(rewardAdsCompleted);
	}

	/// <summary>The player watched the ad to the end: the game on screen continues.</summary>
	void rewardAdsCompleted () {
		GameObject manager = GameObject.Find("AcadeManager");
		if(manager == null)
			manager = GameObject.Find("LevelManager");
		if(manager != null)
			manager.SendMessage("continueGame", SendMessageOptions.DontRequireReceiver);
		RequestAd();
	}

	public void submitArcadeScore (int score) {
		if(!connectCheck()) return;
		SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.SubmitScoreById(arcadeLeaderBoardId, score);
	}

	public void achivementComplete (int n) {
		if(!connectCheck()) return;
		SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById(achievementIdPrefix + n);
	}

	public bool connectCheck () {
		return SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected;
	}

	/// <summary>
	/// The Play Games screens need a signed-in player; without one the tap only starts the sign-in,
	/// as on the title screen.
	/// </summary>
	bool signedInOrConnect () {
		if(connectCheck()) return true;
		SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
		return false;
	}

	public void showAchivement () {
		if(signedInOrConnect())
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
	}

	public void showAllLeaderBoard () {
		if(signedInOrConnect())
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowLeaderBoardsUI();
	}

	public void showArcadeLeaderBoard () {
		if(signedInOrConnect())
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(arcadeLeaderBoardId);
	}

	/// <summary>Saves every saved setting as a new snapshot, as a JSON object of key and value.</summary>
	public void saveGame () {
		if(!signedInOrConnect()) return;
		Dictionary<string, int> values = new Dictionary<string, int>();
		foreach(string key in saveKeys)
			values[key] = PlayerPrefs.GetInt(key);
		byte[] data = Encoding.UTF8.GetBytes(JsonMapper.ToJson(values));
		string name = "save_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
		string description = "Stage " + values["curLevel"] + ", LV." + values["level"];
		SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.CreateNewSnapshot(name, description, data);
	}

	public void ShowSavedGamesUI () {
		if(signedInOrConnect())
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowSavedGamesUI();
	}

	/// <summary>The chosen snapshot's settings replace the saved ones; other keys stay as they are.</summary>
	void OnGameSaveLoaded (GP_Snapshot snapshot) {
		JsonData data;
		try
		{
			data = JsonMapper.ToObject(Encoding.UTF8.GetString(snapshot.bytes));
		}
		catch(JsonException e)
		{
			Debug.LogWarning("Saved game unreadable: " + e.Message);
			return;
		}
		if(!data.IsObject) return;
		foreach(string key in saveKeys)
		{
			if(!data.ContainsKey(key)) continue;
			JsonData value = data[key];
			int n;
			if(value.IsInt)
				PlayerPrefs.SetInt(key, (int)value);
			else if(int.TryParse(value.ToString(), out n))
				PlayerPrefs.SetInt(key, n);
		}
		PlayerPrefs.Save();
		Vars.loadVars();
	}

	/// <summary>The game on screen pauses when the app loses focus.</summary>
	void OnApplicationPause (bool pause) {
		if(!pause) return;
		GameObject acade = GameObject.Find("AcadeManager");
		if(acade != null)
			acade.SendMessage("APP_PAUSE", SendMessageOptions.DontRequireReceiver);
		GameObject level = GameObject.Find("LevelManager");
		if(level != null)
			level.SendMessage("APP_PAUSE", SendMessageOptions.DontRequireReceiver);
	}
}
