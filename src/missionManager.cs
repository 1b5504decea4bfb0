/*
 * Tracks the two goals of a level and draws each one twice: once in a preview panel and once in a
 * result panel. setMission must run first. It reads each goal from Levels as a "type_count"
 * string, resets progress and lays out the widgets. During play, checkBlock, checkScore and
 * checkLine receive cleared blocks, the score and the number of lines cleared. Each lowers a
 * matching goal's count; at zero it clamps the count, sets the public missionClear flag and shows
 * the clearObj marker.
 */
using UnityEngine;

public class missionManager : MonoBehaviour {
	public GameObject mission_1;
	public GameObject mission_2;
	public GameObject missionPreview_1;
	public GameObject missionPreview_2;
	
	public UILabel resultLevelTxt;
	public UILabel previewLevelTxt;
	
	public UISprite previewBg;
	public UISprite resultLevelImg;
	public UISprite previewLevelImg;
	
	/// <summary>
	/// missionNum is the goal type: 1 score, 2 lines, 3 to 5 double, triple and quad clears, 8
	/// bomb, 11 and up a block colour. missionCount is the amount still needed, or the target score
	/// for type 1.
	/// </summary>
	int missionNum_1 = 0;
	int missionCount_1 = 0;
	public bool missionClear_1 = false;
	
	int missionNum_2 = 0;
	int missionCount_2 = 0;
	public bool missionClear_2 = false;
	
	int setNum = 0;
	// Use this for initialization
	void Start () {
		// Appends the country code to the sprite name, so a sprite must exist for each code, and
		// resizes the widget to fit it.
		previewLevelImg.spriteName = previewLevelImg.spriteName + "_" + Vars.countryCode;
		previewLevelImg.MakePixelPerfect();
	}
	
	public void setMission(int num)
	{
		setNum = num;
		
		missionNum_1 = 0;
		missionCount_1 = 0;
		missionClear_1 = false;
		
		missionNum_2 = 0;
		missionCount_2 = 0;
		missionClear_2 = false;
		
		mission_1.transform.Find ("clearObj").gameObject.SetActive(false);
		mission_2.transform.Find ("clearObj").gameObject.SetActive(false);
		
		// Each entry is split on '_', so "13_20" gives type 13 and count 20. If the underscore is
		// missing or a part is not numeric, int.Parse or tmp[1] throws.
		string[] tmp = Singleton<Levels>.Instance.mission["mission1"].ToString().Split ('_');
		missionNum_1 = int.Parse(tmp[0]);
		missionCount_1 = int.Parse(tmp[1]);
		
		tmp = Singleton<Levels>.Instance.mission["mission2"].ToString().Split ('_');
		missionNum_2 = int.Parse(tmp[0]);
		missionCount_2 = int.Parse(tmp[1]);
		
		// For a type-0 goal, makeMission sets missionClear back to true, so an absent goal counts
		// as cleared.
		makeMission(mission_1, missionNum_1, missionCount_1, missionClear_1);
		makeMission(mission_2, missionNum_2, missionCount_2, missionClear_2);
		
		makeMission(missionPreview_1, missionNum_1, missionCount_1, false);
		makeMission(missionPreview_2, missionNum_2, missionCount_2, false);
		
		// With no second goal, the single preview icon is centred at x 0. Otherwise the first icon
		// moves to x -60, beside the second.
		if(missionNum_2 == 0)
		{
			missionPreview_2.SetActive(false);
			missionPreview_1.transform.localPosition = new Vector3(0,-70,0);
		} else {
			missionPreview_2.SetActive(true);
			missionPreview_1.transform.localPosition = new Vector3(-60,-70,0);
		}
		
		previewLevelTxt.text = setNum.ToString();
		// Centres the image and the number as one group. With an image 100 wide and text 40 wide,
		// posX is 70, so the image sits at -70 and the text at -70 + 100 + 5 = 35.
		float posX = (previewLevelImg.width + previewLevelTxt.width) / 2;
		previewLevelImg.transform.localPosition = new Vector3(-posX, 90, 0);
		previewLevelTxt.transform.localPosition = new Vector3(previewLevelImg.transform.localPosition.x + previewLevelImg.width + 5, 108, 0);
		
		// setPos lays out the result labels 0.3 s later, at a different height, using the widths
		// the labels have at that moment.
		Invoke("setPos", 0.3f);
	}
	
	void setPos()
	{
		resultLevelTxt.text = setNum.ToString();
		float posX = (resultLevelImg.width + resultLevelTxt.width) / 2;
		resultLevelImg.transform.localPosition = new Vector3(-posX, 121, 0);
		resultLevelTxt.transform.localPosition = new Vector3(resultLevelImg.transform.localPosition.x + resultLevelImg.width + 5, 139, 0);
	}
	
	void makeMission(GameObject obj, int mType, int mCount, bool isClear)
	{
		// Type 0 activates clearObj but hides its sprite. It then marks the goal cleared if the
		// object's name contains mission_1 or mission_2.
		if(mType == 0)
		{
			obj.SetActive(true);
			if(obj.transform.Find("clearObj"))
			{
				obj.transform.Find("clearObj").gameObject.SetActive(true);
				obj.transform.Find ("clearObj").GetComponent<UISprite>().enabled = false;
			}
			
			if(obj.name.Contains("mission_1"))
				missionClear_1 = true;
			else if(obj.name.Contains("mission_2"))
				missionClear_2 = true;
		} else {
			// Other types hide clearObj and re-enable its sprite so the check methods can show it
			// later. A type not listed in the switch keeps its previous img sprite.
			obj.SetActive(true);
			if(obj.transform.Find("clearObj"))
			{
				obj.transform.Find("clearObj").gameObject.SetActive(false);
				obj.transform.Find ("clearObj").GetComponent<UISprite>().enabled = true;
			}
			obj.transform.Find("img").gameObject.SetActive(true);
			obj.transform.Find("countTxt").gameObject.SetActive(true);
			
			// 이미지 처리
			switch(mType)
			{
			case 1:		//score
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "mission_score";
				break;
			case 2:		// lineClear
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "mission_line";
				break;
			case 3:		// doubleClear
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "mission_x2";
				break;
			case 4:		// tripleClear
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "mission_x3";
				break;
			case 5:		// quadClear
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "mission_x4";
				break;
			case 8:		// bomb
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_8";
				break;
			case 11:	// 01_red
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_1";
				break;
			case 12:	// 02_pink
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_2";
				break;
			case 13:	// 03_orange
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_3";
				break;
			case 14:	// 04_green
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_4";
				break;
			case 15:	// 05_sky
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_5";
				break;
			case 16:	// 06_purple
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_6";
				break;
			case 17:	// 07_blue
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_7";
				break;
			case 19:	// 09_wrap
				obj.transform.Find("img").GetComponent<UISprite>().spriteName = "block_9";
				break;
			}
			obj.transform.Find("img").GetComponent<UISprite>().MakePixelPerfect();
			// The starting count is written without the "x" prefix that the check methods add.
			obj.transform.Find("countTxt").GetComponent<UILabel>().text = mCount.ToString();
		}
	}
	
	public void checkBlock(int blockNum)
	{
		// Block goals are stored as block number plus 10, so block 3 matches goal 13. A bomb goal
		// uses 8 directly and needs blockNum 8; the first test would match that block only for
		// goal 18.
		if(missionNum_1 == (blockNum+10))
		{
			// The count > 0 guard keeps a cleared goal from dropping below zero or clearing a
			// second time.
			if(missionCount_1 > 0)
			{
				missionCount_1--;
				if(missionCount_1 <= 0)
				{
					missionCount_1 = 0;
					missionClear_1 = true;
					mission_1.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
			}
		} else if(missionNum_1 == 8 && blockNum == 8 && missionCount_1 > 0)
		{ // 폭탄체크
			missionCount_1--;
			if(missionCount_1 <= 0)
			{
				missionCount_1 = 0;
				missionClear_1 = true;
				mission_1.transform.Find("clearObj").gameObject.SetActive(true);
			}
			mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
		}
		
		if(missionNum_2 == (blockNum+10))
		{
			if(missionCount_2 > 0)
			{
				missionCount_2--;
				if(missionCount_2 <= 0)
				{
					missionCount_2 = 0;
					missionClear_2 = true;
					mission_2.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
			}
		} else if(missionNum_2 == 8 && blockNum == 8 && missionCount_2 > 0)
		{ // 폭탄체크
			missionCount_2--;
			if(missionCount_2 <= 0)
			{
				missionCount_2 = 0;
				missionClear_2 = true;
				mission_2.transform.Find("clearObj").gameObject.SetActive(true);
			}
			mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
		}
	}
	
	/// <summary>
	/// Only the first goal is compared. Here the count is a threshold and is not reduced: the goal
	/// clears once the score reaches it, and the label stays unchanged.
	/// </summary>
	public void checkScore(int score)
	{
		if(missionNum_1 == 1)
		{
			if(missionCount_1 <= score)
			{
				missionClear_1 = true;
				mission_1.transform.Find("clearObj").gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// A clear of 2, 3 or 4 lines counts one toward a type 3, 4 or 5 goal. After that, any clear,
	/// including a single line, subtracts its full line count from a type 2 goal.
	/// </summary>
	public void checkLine(int line)
	{
		// 라인 체크
		if(line == 2)
		{	// 더블 체크
			if(missionNum_1 == 3 && missionCount_1 > 0)
			{
				missionCount_1--;
				if(missionCount_1 <= 0)
				{
					missionCount_1 = 0;
					missionClear_1 = true;
					mission_1.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
			} 
			if(missionNum_2 == 3 && missionCount_2 > 0)
			{
				missionCount_2--;
				if(missionCount_2 <= 0)
				{
					missionCount_2 = 0;
					missionClear_2 = true;
					mission_2.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
			}
		} else if(line == 3)
		{
			if(missionNum_1 == 4 && missionCount_1 > 0)
			{ // 트리플
				missionCount_1--;
				if(missionCount_1 <= 0)
				{
					missionCount_1 = 0;
					missionClear_1 = true;
					mission_1.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
			} 
			if(missionNum_2 == 4 && missionCount_2 > 0)
			{
				missionCount_2--;
				if(missionCount_2 <= 0)
				{
					missionCount_2 = 0;
					missionClear_2 = true;
					mission_2.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
			}
		} else if(line == 4)
		{
			if(missionNum_1 == 5 && missionCount_1 > 0)
			{
				missionCount_1--;
				if(missionCount_1 <= 0)
				{
					missionCount_1 = 0;
					missionClear_1 = true;
					mission_1.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
			} 
			if(missionNum_2 == 5 && missionCount_2 > 0)
			{
				missionCount_2--;
				if(missionCount_2 <= 0)
				{
					missionCount_2 = 0;
					missionClear_2 = true;
					mission_2.transform.Find("clearObj").gameObject.SetActive(true);
				}
				mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
			}
		}
		
		// A type 2 goal can overshoot. With 5 left, a 4-line clear leaves 1; a following 2-line
		// clear gives -1, which is clamped to 0 and clears the goal.
		if(missionNum_1 == 2 && missionCount_1 > 0)
		{
			missionCount_1 -= line;
			if(missionCount_1 <= 0)
			{
				missionCount_1 = 0;
				missionClear_1 = true;
				mission_1.transform.Find("clearObj").gameObject.SetActive(true);
			}
			mission_1.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_1.ToString();
		} 
		if(missionNum_2 == 2 && missionCount_2 > 0)
		{
			missionCount_2 -= line;
			if(missionCount_2 <= 0)
			{
				missionCount_2 = 0;
				missionClear_2 = true;
				mission_2.transform.Find("clearObj").gameObject.SetActive(true);
			}
			mission_2.transform.Find("countTxt").GetComponent<UILabel>().text = "x" + missionCount_2.ToString();
		}
	}
}
