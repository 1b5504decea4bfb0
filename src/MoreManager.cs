/*
 * Builds a cross-promotion screen. Start logs a start event, scales the panels to the screen's
 * aspect ratio, and shuffles the app list without the current package, giving one app to each
 * image. getGames greys out entries found in an installed-apps list, while btnClick and more open
 * store pages and log events.
 */
using UnityEngine;
using System.Collections.Generic;
using SA.Common.Pattern;
public class MoreManager : MonoBehaviour 
{
	string[] apps = new string[]{"com.lormelin.numbercoloring","com.lormelin.stitchcoloring","com.lormelin.blockpuzzle_1","com.lormelin.block_pop",
				"com.lormelin.blockpuzzle2","com.lormelin.tetris","com.lormelin.blockpuzzle4","com.lormelin.tetris2","com.lormelin.blockpuzzle8x8",
				"com.lormelin.bricks","kr.lormelin.bb","com.lormelin.brick2","com.lormelin.popblock","com.lormelin.bubble_pop","com.lormelin.drawpuzzle",
				"com.lormelin.hexa","com.lormelin.hexa2","com.lormelin.jewelpuzzle_2","com.lormelin.maze","com.lormelin.mazerun","com.lormelin.monster2048",
		"com.lormelin.newbricks2"};
	public UISprite[] imgs;
	public UISprite[] getimgs;
	List<string> appname=new List<string>();
	public GameObject closeBtn;
	public GameObject bg;

	public GameObject gamePanel;
	public GameObject btnPanel;

	void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{
		Singleton<AndroidGoogleAnalytics>.Instance.StartTracking();

		Singleton<AndroidGoogleAnalytics>.Instance.SetTrackerID("UA-XXXXXXXX-X");
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("StartGame", "1", "1", 1);

		string packageName="com.lormelin.tetris";

		//비율계산
		float ratio=9/16f;
		float my=(float)Screen.height/Screen.width;

		// ratio3 compares a 9:16 layout with the screen. On 1080x2400, my is 2.22 and ratio3 is
		// about 0.25, so both panels shrink; on 1080x1920, ratio3 is 1 and nothing is scaled.
		float ratio3=ratio/my;
		Debug.Log(ratio3);
		if(ratio3<0.9f)
		{
			gamePanel.transform.localScale=new Vector3(ratio3,ratio3,1);
			btnPanel.transform.localScale=new Vector3(ratio3,ratio3,1);
		}

		//위치 계산
		float x=Screen.width/2*(720f*ratio3/Screen.width);
		float y=Screen.height/2*(1280f/Screen.height);
		
		closeBtn.transform.localPosition=new Vector3(x,y,0);
		bg.transform.localScale=new Vector3(ratio3,1,1);

		for(int i=0;i<apps.Length;i++)
		{
			appname.Add(apps[i]);
		}
		if(appname.Contains(packageName))
		{
			appname.Remove(packageName);
		}
		int a=0;
		int b=0;
		// Swaps appname.Count random pairs. a and b may be equal, and then that pass changes
		// nothing.
		for(int i=0;i<appname.Count;i++)
		{
			a=Random.Range(0,appname.Count);
			b=Random.Range(0,appname.Count);
			
			string temp=appname[a];
			appname[a]=appname[b];
			appname[b]=temp;
			
		}
		for(int i=0;i<imgs.Length;i++)
		{
			// Each sprite is named after the last dot-separated segment of its package. imgs must
			// be no longer than appname, because the loop reads appname[i].
			int lastIndex=appname[i].Split('.').Length;

			string sprName=appname[i].Split('.')[lastIndex-1];
			imgs[i].spriteName=sprName;
			getimgs[i].enabled=false;
		}
		if(Application.platform==RuntimePlatform.Android) 
		{
			AndroidJavaClass plugin = new AndroidJavaClass ("com.lormelin.test.MainActivity");
			
			plugin.CallStatic ("loadApps");
		} else 
		{
			// Off Android, a fixed comma-separated list is passed to getGames after one second.
			Invoke("receiveList", 1f);
		}
	}


	private void receiveList()
	{
		string installedApps="com.lormelin.tetris,com.lormelin.blockpuzzle_1,com.lormelin.block_pop,com.lormelin.blockpuzzle4,com.lormelin.brick2,lormelin.banpick.stitch,com.lormelin.maze,com.lormelin.monster2048,";
		
		getGames(installedApps);
	}
	public void getGames(string installedApps)
	{
		Debug.Log(installedApps);
		for(int i=0;i<imgs.Length;i++)
		{
			// Wrapping both sides in commas matches whole entries only, so a package name cannot
			// match part of a longer name.
			if((","+installedApps+",").Contains(","+appname[i]+","))
			{
				imgs[i].GetComponent<UIButtonMessage>().enabled=false;
				imgs[i].GetComponent<UIButtonScale>().enabled=false;
				imgs[i].color=new Color(0.3f,0.3f,0.3f,1);
				getimgs[i].enabled=true;
				imgs[i].transform.Find("hot").gameObject.SetActive(false);
			}
		}
	}
	void btnClick(GameObject obj)
	{
		// The characters from index 4 on are parsed as a 1-based slot number, so a suffix of 3
		// opens appname[2].
		int n=int.Parse(obj.name.Substring(4,obj.name.Length-4));
		int lastIndex=appname[n-1].Split('.').Length;
		
		string sprName=appname[n-1].Split('.')[lastIndex-1];

		Debug.Log (sprName);

		Application.OpenURL("market://details?id="+appname[n-1]);
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("GET", sprName, "1", 1);
	}
	
	void more()
	{
		Application.OpenURL("https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID");
		Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("GET", "MoreGames", "1", 1);
	}

	void next()
	{
		Application.LoadLevel(1);
	}
}
