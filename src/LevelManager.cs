/*
 * Runs a stage-based falling-block puzzle on an 11-wide, 19-high board. Each stage's starting
 * layout, speeds and periodic events come from Levels, and missionManager decides when the stage
 * is cleared. Board state lives in two parallel arrays: grid holds occupancy and blocks holds the
 * visible cells. Moves, rotations and landings are tested against grid through getGrid, which maps
 * the piece's local position to a cell. Update drives the fall timer and the keyboard or touch-pad
 * input; a landing runs parkBlock, which stamps the piece, clears full rows and scores, then
 * either ends the stage or spawns the next piece through makeMoveBlock. Game over can offer up to
 * three ad-rewarded continues that empty the upper rows, and a hold slot lets the player swap the
 * falling piece once per spawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using SA.Common.Pattern;

public class LevelManager : MonoBehaviour {
	/// <summary>
	/// Local x of column 0. Start sets it to -315, and every cell and the spawn point are placed
	/// from it in steps of GRID.size.
	/// </summary>
	int startx;
	/// <summary>
	/// Seconds left before the piece steps down one row. Update counts it down, and downMoveBlock
	/// refills it from downTime.
	/// </summary>
	float timer;
	public MoveBlock moveBlock;
	public MoveBlock nextBlock;
	public MoveBlock current;
	int score;
	int lines;
	int bestScore;
	public UILabel scoreTxt;
	public UILabel resultTxt;
	/// <summary>
	/// Set by gameReset. Until then Update ignores play input and Escape.
	/// </summary>
	bool isStart;
	bool pause;
	int line_2_count;
	int line_3_count;
	int line_4_count;
	
	public missionManager mManager;

	public GameObject bgPanel;
	public GameObject bgObj;

	public GameObject wall_r;
	public GameObject wall_l;
	public GameObject pausePanel;
	public GameObject homeBtn;
	public GameObject nextBtn;
	public GameObject resumeBtn;
	public GameObject replayBtn;
	public GameObject effect;
	public GameObject breakEffect;
	public GameObject effectPanel;
	public GameObject missionEffect;
	public GameObject scoreEffect;
	public GameObject levelupEffect;
	public GameObject missionPreview;
	
	public UILabel stageTxt;
	public UILabel missionCountTxt;
	public UILabel clearTxt;
	
	int missionCount;
	
	int upCount;
	int createCount;
	int speedUpCount;
	
	bool isShowPreview;
	
	public UISprite[] clearImgArr;
	
	int checkLine;
	
	/// <summary>
	/// While true, Escape calls clearClick instead of pausing.
	/// </summary>
	bool isCheckNext;
	public GameObject nextPanel;
	
	/// <summary>
	/// currentNum is the last piece number getRandom returned, and sameCount is how many draws in a
	/// row matched it.
	/// </summary>
	int currentNum;
	int sameCount;
	/// <summary>
	/// True from landing until makeMoveBlock spawns the next piece. Update and the move methods
	/// ignore input while it is set, so the piece cannot move during row clearing.
	/// </summary>
	bool isPark;
	
	/// <summary>
	/// Board size in cells: w columns by h rows.
	/// </summary>
	int w = 11;
	int h = 19;
	/// <summary>
	/// Occupancy indexed [row, column], with row 0 at the bottom; any value above zero counts as
	/// filled. makeStage replaces this 1x1 placeholder, so Start must call it before anything reads
	/// the board.
	/// </summary>
	int[,] grid = new int[1,1];
	/// <summary>
	/// Seconds per automatic one-row drop. It is never allowed below maxSpeed.
	/// </summary>
	float downTime = 1;
	
	/// <summary>
	/// Visible cell for each grid entry. Block_BG.x holds the row and Block_BG.y holds the column.
	/// </summary>
	Block_BG[,] blocks = new Block_BG[1,1];
	bool isSnd = true;
	
	/// <summary>
	/// Lowest row that is completely empty when levelClear runs, or -1 while none has been found.
	/// </summary>
	int lastLine = -1;
	bool gameEnd;
	
	/// <summary>
	/// Cleared by levelClear and set again by gameInit and replayGame, so nextStage only advances
	/// after a clear.
	/// </summary>
	bool isFirstStage = true;
	
	int stageNum = 1;
	
	/// <summary>
	/// Continues used in this run. gameOver stops offering a continue once it reaches 3.
	/// </summary>
	int continueTime;
	
	public UILabel continueLevelTxt;
	
	/// <summary>
	/// Floor for downTime in seconds, taken from the stage's maxSpeed value in gameReset.
	/// </summary>
	float maxSpeed = 0.06f;
	
	public GameObject pauseObj;
	public GameObject resultObj;
	
	/// <summary>
	/// btnDown is true while the touch pad is held. vec remembers which pad direction fired last
	/// (1, 2 or 3, or 0 for none), so a held finger does not restart the same move.
	/// </summary>
	bool btnDown;
	int vec;
	
	float  _shootingAngle = 90;
	
	/// <summary>
	/// Index of the touch that btnCheck found inside the pad region, or -1 if there was none.
	/// </summary>
	int touch = -1;
	Vector2 pos = new Vector2(0,0);
	
	/// <summary>
	/// Countdown before the held direction repeats. The first repeat waits firstDelayTime, later
	/// ones wait delayTime (or downdelayTime for down).
	/// </summary>
	float padPressTime = 0;
	public UISprite comboImg;
	float firstDelayTime = .2f;
	float delayTime = .05f;
	float downdelayTime = .03f;
	/// <summary>
	/// Value 4 is set by UP, but Update does nothing for it, so up never auto-repeats.
	/// </summary>
	int pressNum = 0; //1 좌 2 우 3 하
	
	public GameObject bg1;
	public GameObject bg2;
	
	public GameObject l_btn;
	public GameObject r_btn;
	public GameObject d_btn;
	public GameObject lotBtn;
	public GameObject boxBtn;
	public GameObject boxPoint;
	public UISprite handBtn;
	
	public GameObject continuePanel;
	public UISprite continueBtn;
	
	public UILabel notReady;
	
	/// <summary>
	/// Set when the player declines a continue, so the next gameOver goes straight to the fail
	/// screen.
	/// </summary>
	bool isContinue;
	
	/// <summary>
	/// True while the continue offer is on screen; Escape then declines it through continueClose.
	/// </summary>
	bool isContinued;
	
	public GameObject holdBtn;
	public MoveBlock holdBlock;
	
	/// <summary>
	/// True once the hold slot has a piece in it. hideHold empties the slot at each stage start.
	/// </summary>
	bool isHold;
	
	
	void Awake(){
		// Runs only while Vars.screenWid is still zero. The screen's height-to-width ratio is
		// compared with 1600/960. Example: 1920x1080 gives 1.667/1.778 = 0.9375, which is kept. A
		// 2340x1080 screen gives about 0.77, which is below 0.91, so the width is pinned to 1 and
		// resize is flagged.
		if(Vars.screenWid == 0){
			float maxWid = 1600/960f;
			float curWid = (float)Screen.height / Screen.width;
     		Vars.screenWid = maxWid / curWid; 
			if(Vars.screenWid < 0.91f){
				Vars.screenWid = 1f;
				Vars.resize = true;
			}
			Vars.loadVars();
			Singleton<AdMobManager>.Instance.Init();
		}
	}
	
	/// <summary>
	/// Periodic events are stored as interval+1 and counted down, firing on reaching 1. Example:
	/// lineUp 3 gives upCount 4, so a row rises after every third parked piece. A value of 0 leaves
	/// the counter at 0, so that event never fires.
	/// </summary>
	void setMission(){
		mManager.setMission(stageNum);
		upCount = 0;
		createCount = 0;
		
		if(int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString()) > 0){
			upCount = int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString()) +1;
		}
		
		if(int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString()) > 0){
			createCount = int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString()) +1;
		}
		
		if(int.Parse(Singleton<Levels>.Instance.status["increaseSpeed"].ToString()) > 0){
			speedUpCount = int.Parse(Singleton<Levels>.Instance.status["increaseSpeed"].ToString()) +1;
		}else{
			speedUpCount = 0;
		}
		
		
		// Update returns early while the preview is shown, so play stays frozen for the 3 seconds
		// until removePreview runs.
		isShowPreview = true;
		missionPreview.SetActive(true);
		Invoke("removePreview", 3);
	}
	
	/// <summary>
	/// Ends the preview that setMission started and begins the stage music; from here Update lets
	/// play run.
	/// </summary>
	void removePreview(){
		isShowPreview = false;
		missionPreview.SetActive(false);
		
		Singleton<AudioManager>.Instance.PlayMusic (Vars.soundSource.getSnd("snd_bgm_arcade"), 0.3f);
	}
	
	/// <summary>
	/// Starts the clear sequence when missionCount is zero, and reports whether it did.
	/// </summary>
	bool checkClearMission(){
		if(missionCount == 0){
			Debug.Log("clear");
			
			StartCoroutine(levelClear());
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Freezes play and saves the stage as reached. It then fills the empty rows with clear images
	/// for bonus points, and finally shows the result panel with next, resume, replay and home
	/// buttons.
	/// </summary>
	IEnumerator levelClear(){
		holdDisable();
		Vars.selectLevel = stageNum;
		Vars.saveLevel(Vars.selectLevel);
		isFirstStage = false;
		Singleton<AudioManager>.Instance.StopMusic();
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_levelclear"), 0.5f);
		// Lifting the piece far above the board hides it and keeps getGrid from finding a cell
		// under it.
		moveBlock.transform.localPosition = new Vector3(0,1000,0);
		
		gameEnd = true;
		
		yield return new WaitForSeconds(2f);
		
		lastLine = -1;
	
		// Finds the lowest row whose w cells are all zero. Example: if rows 0 to 14 each hold a
		// block and rows 15 to 18 are empty, lastLine becomes 15.
		for(int y=0;y<h;y++){
			checkLine = 0;
			for(int x=0;x<w;x++){
				if(grid[y,x] == 0){
					checkLine ++;
				}
			}
			
			if(checkLine == w && lastLine == -1){
				lastLine = y;
			}
		}
		
		// One clear image per empty row, from the bottom up, each worth ten points more than the
		// previous one. With lastLine 15 that is 4 images and 10+20+30+40 = 100 points.
		for(int i=0;i<(h-lastLine);i++){
			clearImgArr[i].enabled = true;
			score += (i+1) * 10;
			scoreTxt.text = score.ToString();
			yield return new WaitForSeconds(0.05f);
		}
		
		
		
		yield return new WaitForSeconds(1f);
		
		
		resultTxt.text = "CLEAR!!";
		pausePanel.transform.localPosition = new Vector3(0,0,0);
		pauseObj.SetActive(false);
		resultObj.SetActive(true);
		resultObj.GetComponent<UISprite>().spriteName = "clear_"+Vars.countryCode;
		resultObj.GetComponent<UISprite>().MakePixelPerfect();
		nextBtn.SetActive(true);
		homeBtn.SetActive(true);
		resumeBtn.SetActive(true);
		replayBtn.SetActive(true);
		homeBtn.transform.localPosition = new Vector3(-150,-370,0);
		resumeBtn.transform.localPosition = new Vector3(0,-370,0);
		nextBtn.transform.localPosition = new Vector3(0,-370,0);
		replayBtn.transform.localPosition = new Vector3(150,-370,0);
		
		Singleton<AdMobManager>.Instance.bannerShow_2();
		handBtn.gameObject.SetActive(false);
		
		// On the final stage there is nothing to advance to, so next and resume are hidden.
		if(stageNum == Vars.maxStage){
			nextBtn.SetActive(false);
			resumeBtn.SetActive(false);
		}
	}
	
	void nextStage(){
		// Ignores the Next button unless levelClear has run since the last start or replay.
		if(isFirstStage){
			return;	
		}
		// An interstitial is shown only after enough plays: at least 3 before stage 20, or at
		// least 2 from stage 20 on.
		if(Vars.playTime >= 3 && stageNum < 20){
			Singleton<AdMobManager>.Instance.ShowInterstitialAd();
		}else if(Vars.playTime >= 2 && stageNum >= 20){
			Singleton<AdMobManager>.Instance.ShowInterstitialAd();
		}
		
		StartCoroutine(next());
	}
	
	IEnumerator next(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_btn"), 1f);
		yield return new WaitForSeconds(0.05f);
		
		// Hides the previous stage's clear images before the next layout is loaded.
		for(int i=0;i<clearImgArr.Length;i++){
			clearImgArr[i].enabled = false;
		}
		
		stageNum ++;
		Vars.selectLevel = stageNum;
		loadLevel(stageNum);
	}
	
	void clearClick(){
		isCheckNext = false;
		nextPanel.SetActive(false);
		Singleton<AdMobManager>.Instance.ShowInterstitialAd();
	}
	
	
	// Use this for initialization
	void Start () {
		// Falls back to stage 1 when no stage was chosen.
		if(Vars.selectLevel == 0){
			Vars.selectLevel = 1;
		}
		
		AndroidGoogleAnalytics.Instance.SendView ("LEVEL");
		
		
		
		startx = -315;
		continuePanel.transform.localPosition = new Vector3(-2500,0,0);
		nextBlock.setNext();
		// makeStage must come before gameInit, because gameInit and gameReset write into grid and
		// blocks.
		makeStage();
		setPos();
		
		Vars.hand = PlayerPrefs.GetInt("hand");
		setHand();
		gameInit();
	}
	
	void loadLevel(int stage){
		Singleton<Levels>.Instance.LoadLevel(stage);
	}
	
	void gameInit(){
		// Resets per-run state and asks Levels to load the selected stage. gameReset, which reads
		// the loaded stage, fills the board.
		if(holdBlock != null){
			holdBlock.setNext();
		}
		hideHold();
		for(int i=0;i<clearImgArr.Length;i++){
			// Stacks the clear images downward one cell apart and hides them.
			clearImgArr[i].transform.localPosition = new Vector3(0,-i*GRID.size,0);
			clearImgArr[i].enabled = false;
		}
		
		isFirstStage = true;
		score = 0;
		stageNum = Vars.selectLevel;
		loadLevel(stageNum);
		continueTime = 0;
		isCheckNext = false;
		nextPanel.SetActive(false);
	}
	
	/// <summary>
	/// Rebuilds the board from the stage data that Levels has loaded, sets speeds and counters, and
	/// spawns the first piece. The status keys lineUp, makeBlock, increaseSpeed, startSpeed and
	/// upSpeed are parsed without a presence check, so the loaded stage must carry them.
	/// </summary>
	void gameReset(){
		if(holdBlock != null){
			holdBlock.setNext();
		}
		hideHold();
		
		Singleton<AdMobManager>.Instance.bannerShow_1();
		clearTxt.enabled = false;
		isContinue = false;
		setMission();
		
		// maxSpeed is a percentage cut from one second. Example: 80 gives 1 - 0.8 = 0.2 s; 97
		// gives 0.03, which is raised to 0.06. A missing or zero value also gives 0.06.
		if(Singleton<Levels>.Instance.status.ToJson().Contains("maxSpeed")){
			if(float.Parse(Singleton<Levels>.Instance.status["maxSpeed"].ToString()) == 0){
				maxSpeed = 0.06f;
			}else{
				maxSpeed = 1 - float.Parse(Singleton<Levels>.Instance.status["maxSpeed"].ToString())*0.01f;
				if(maxSpeed < 0.06f){
					maxSpeed = 0.06f;
				}
			}
		}else{
			maxSpeed = 0.06f;
		}
		
		// Example: startSpeed 30 gives an initial drop every 0.7 s.
		downTime = 1 - float.Parse(Singleton<Levels>.Instance.status["startSpeed"].ToString())*0.01f;
		if(downTime < maxSpeed){
			downTime = maxSpeed;
		}
		
		comboImg.enabled = false;
		
		pausePanel.transform.localPosition = new Vector3(-1500,0,0);
		
		for(int y=0; y<h; y++){
			for(int x=0; x<w; x++){
				// Each stage cube packs the image as tens and the lock count as units. Example: 35
				// shows image 3 with lock 5. grid then keeps only 1 for occupied cells.
				grid[y,x] = Singleton<Levels>.Instance.cubes[y,x];
				if(grid[y,x] == 0){
					blocks[y,x].hide();
				}else{
					blocks[y,x].setImg(grid[y,x]/10);
					
					if(grid[y,x]%10 > 0){
						blocks[y,x].setLock(grid[y,x]%10);
					}
					
					grid[y,x] = 1;
				}
				
			}
		}
		
		lines = 0;
		line_2_count = 0;
		line_3_count = 0;
		line_4_count = 0;
		score = 0;
		scoreTxt.text = score.ToString();
		stageTxt.text = stageNum.ToString();
		gameEnd = false;
		
		pause = false;
		isStart = true;
		timer = downTime;
		// The next piece is filled first, because makeMoveBlock copies the falling piece from
		// nextBlock.
		nextBlock.makeMoveBlock(getRandom(), getRot());
		makeMoveBlock();
		
		// This stored play count drives the interstitial thresholds in nextStage and replayGame.
		Vars.playTime ++;
		PlayerPrefs.SetInt("playTime", Vars.playTime);
	}
	
	/// <summary>
	/// Hides the clear images from the top down, one every 0.05 s, and then spawns a piece. It
	/// indexes clearImgArr up to h-1.
	/// </summary>
	IEnumerator showStage(){
	
		for(int i=h-1;i>-1;i--){
			clearImgArr[i].enabled = false;
			yield return new WaitForSeconds(0.05f);
		}
		
		makeMoveBlock();
	}
	
	/// <summary>
	/// Returns a piece number from 1 to 7 and limits immediate repeats. Only the draw that raises
	/// sameCount to exactly 2 is shifted to the next number, with 7 wrapping to 1. Example: after
	/// 3, a second 3 becomes 4. current is rebuilt only when the draw differs from the last one.
	/// </summary>
	int getRandom() {
		int num = UnityEngine.Random.Range(1, 8);
		
		if(currentNum != num){
			currentNum = num;
			current.makeMoveBlock(currentNum, 0);
			
			sameCount = 1;
		}else if(currentNum == num){
			sameCount ++;
			if(sameCount == 2){
				num++;
				if(num == 8){
					num = 1;		
				}
			}
			
			currentNum = num;
		}
	
		return num;
	}
	
	int getRot(){
		return UnityEngine.Random.Range(0,4);
	}
	
	/// <summary>
	/// Creates one background cell per board position. Row i sits at y = i*GRID.size - 337, so row
	/// 0 is the lowest.
	/// </summary>
	void makeStage(){
		grid = new int[h,w];
		blocks = new Block_BG[h,w];
		for (int i=0;i<h;i++) {
			for (int j=0;j<w;j++) {
				GameObject tempBlock = NGUITools.AddChild(bgPanel, bgObj);
				Block_BG block = tempBlock.GetComponent<Block_BG>();
				
				block.name = "Line_" + i + "_" + j;
				block.transform.localPosition = new Vector3(startx+j*GRID.size,i*GRID.size - 310 - 27, 0);
				
				grid[i,j] = 0;
				blocks[i,j] = block;
				// Block_BG.x stores the row and y the column. The collision methods read them in
				// that order.
				blocks[i,j].x = i;
				blocks[i,j].y = j;
				blocks[i,j].hide();
			}
		}
	}
	
	/// <summary>
	/// Spawns the next piece at the top, refills the preview, re-arms hold and checks for a blocked
	/// spawn. It also steps the speed-up countdown, which is why every spawn counts toward
	/// increaseSpeed.
	/// </summary>
	void makeMoveBlock(){
		isPark = false;
		
		timer = downTime;
		// Spawn point: column 5, row h-2.
		moveBlock.transform.localPosition = new Vector3(startx+5*GRID.size, h*GRID.size- (GRID.size*2) - 310 - 27, 0);
		moveBlock.makeMoveBlock(nextBlock.blockNum, nextBlock.rotNum);
		
		// Piece 7 in rotations 1 to 3 starts one row lower.
		if(nextBlock.blockNum == 7){
			if(nextBlock.rotNum == 1 || nextBlock.rotNum == 2 || nextBlock.rotNum == 3){
				moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);	
			}
		}
		
		nextBlock.makeMoveBlock(getRandom(), getRot());
		
		holdEnable();
		
		// Runs after the piece is placed, so a spawn overlapping filled cells ends the game at
		// once.
		checkEnd();
		
		// Example: increaseSpeed 5 and upSpeed 10 make every fifth spawn cut downTime by 0.1 s,
		// down to maxSpeed. When increaseSpeed is 0 the counter starts at 0 and only goes
		// negative, so it never fires.
		speedUpCount --;
		if(speedUpCount == 1){
			Debug.Log("upspeed : " + downTime);
			downTime -= float.Parse(Singleton<Levels>.Instance.status["upSpeed"].ToString())*0.01f;
			
			if(downTime < maxSpeed){
				downTime = maxSpeed;
			}
			
			timer = downTime;
			
			speedUpCount = int.Parse(Singleton<Levels>.Instance.status["increaseSpeed"].ToString()) + 1;
		}
	}
	
	/// <summary>
	/// Pushes every filled cell up one row and adds a new bottom row of image-9 blocks with one
	/// random empty column. Locks move with their blocks.
	/// </summary>
	void lineUp(){
		List<int> randAry = new List<int>();
		for(int i=0;i<w;i++){
			randAry.Add(i);
		}
		
		// The removed index becomes the one gap column in the new bottom row.
		int num = UnityEngine.Random.Range(0, randAry.Count);
		randAry.Remove(randAry[num]);
		
		
		// Rows are shifted from the top down, so a cell that has just moved is not moved again.
		// Cells in the top row have nowhere to go and stay.
		for(int y=grid.GetLength(0)-1; y > -1 ;y--){
			// Before each row shift the falling piece is tested. If it now overlaps, it is lifted
			// a cell and the timer is cut to 0.01 s so the next drop comes almost at once.
			if(enableMove(moveBlock.transform.localPosition) == false){
			
				moveBlock.transform.localPosition += new Vector3(0,GRID.size,0);
				
				timer = 0.01f;
			}
			
			for(int x=0; x<grid.GetLength(1); x++){
				if(grid[y,x] != 0){
					if(y+1 < h){
						grid[y+1,x] = 1;
						blocks[y+1,x].show(blocks[y,x].blockNum);
						if(blocks[y,x].lockNum > 0){
							blocks[y+1,x].setLock(blocks[y,x].lockNum);
						}
						grid[y,x] = 0;
						blocks[y,x].hide();
					}
				}
			}
		}
			
		for(int i=0;i<w;i++){
			if(randAry.Contains(i)){
				grid[0,i] = 1;
				blocks[0,i].show(9);
			}
		}
		
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_move"), 0.5f);
	}
	
	/// <summary>
	/// Adds one fill block on top of a random column's stack. A placement that would complete a row
	/// is undone and retried in another random column, with at most 6 attempts. Columns whose stack
	/// reaches h-3 or higher are skipped.
	/// </summary>
	void makeBlock()
	{
		// Each pass picks a random column and finds topY, the cell just above its highest filled
		// block, or 0 if the column is empty. Example: highest block in row 4 gives topY 5.
		bool isCheck = true;
		int repeatCount = 5;
		
		while(isCheck){
			int x = UnityEngine.Random.Range(0, w);
			int topY = 0;
			
			for(int y=h-1 ;y > -1 ;y--){
				if(grid[y,x] > 0){
					topY = y+1;
					break;
				}
			}
			
			// The block is written first, then the row is counted; a full row (count == w) means
			// the block is taken back and another column is tried.
			if(topY == 0){
				grid[topY,x] = 1;
				int count = 0;
				for(int i=0;i<w;i++){
					if(grid[topY,i] > 0){
						count++;
					}
				}
				
				if(count == w){
					grid[topY,x] = 0;	
				}else{
					blocks[topY,x].setImg(9);
					Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_move"), 0.5f);
					isCheck = false;	
				}
			}else if(topY < h - 3){
				grid[topY,x] = 1;
				int count = 0;
				for(int i=0;i<w;i++){
					if(grid[topY,i] > 0){
						count++;
					}
				}
				
				if(count == w){
					grid[topY,x] = 0;	
				}else{
					blocks[topY,x].setImg(9);
					Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_move"), 0.5f);
					isCheck = false;	
				}
			}else{
				
			}
			
			// Six passes at most (5 down to -1), so a board with no usable column simply gets no
			// block.
			repeatCount--;
			if(repeatCount < 0){
				isCheck = false;
			}
		}
	}
	
	/// <summary>
	/// Tests the current piece at its spawn cell (row h-2, column 5, or one row lower for piece 7
	/// in rotations 1 to 3). Cells above the board are ignored.
	/// </summary>
	void checkEnd(){
		Block_BG end = getGrid(moveBlock.transform.localPosition);
		
		if(end != null){
			int x = end.x;
			int y = end.y;
			// getGrid returns the cell under the piece's origin. A nonzero centerX moves the start
			// one column left and a nonzero centerY one row down, so blockGrid[i,j] lands on row
			// x+i, column y+j. enableMove and parkBlock use the same mapping.
			if(moveBlock.centerX != 0){
				y -= 1;
			}
			
			if(moveBlock.centerY != 0){
				x -= 1;
			}
			
			for (int i=0; i<moveBlock.blockGrid.GetLength(0); i++) {
				for (int j=0; j<moveBlock.blockGrid.GetLength(1); j++) {
					if(moveBlock.blockGrid[i,j] == 1){
						
						// Cells above the board are skipped, so only overlap with filled board
						// cells ends the game.
						if(x+i < h){
							if(grid[x+i,y+j] > 0){
								gameOver();
								return;	
							}
						}
					}
				}
			}
			
		}
	}
	
	/// <summary>
	/// Tests the rotated shape in rotGrid with the preCenter offsets, so moveBlock.prepareRot must
	/// run first. Unlike enableMove, any cell above the top row rejects the rotation.
	/// </summary>
	bool enableRotate(){
		Block_BG bg = getGrid(moveBlock.transform.localPosition);
		if(bg != null){
			int x = bg.x;
			int y = bg.y;
			
			if(moveBlock.preCenterX != 0){
				y -= 1;
			}
			
			if(moveBlock.preCenterY != 0){
				x -= 1;
			}
			
			for (int i=0; i<moveBlock.rotGrid.GetLength(0); i++) {
				for (int j=0; j<moveBlock.rotGrid.GetLength(1); j++) {
					if(moveBlock.rotGrid[i,j] == 1){
						// A shape that starts left of column 0, or whose grid width reaches past
						// column w-1, is rejected as a whole, even where only empty shape cells
						// stick out.
						if(y < 0){
							return false;
						}
						
						if(y+moveBlock.rotGrid.GetLength(1) > w){
							return false;
						}
						
						if(x+i> h || y+j > w || x+i < 0 || y+j < 0){
							return false;
						}
						
						if(x+i >= h){
							return false;
						}
						
						if(grid[x+i,y+j] > 0){
							return false;
						}
					}
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Scans all h*w cells for the one whose square, half a cell each way, strictly contains pos. A
	/// position exactly on a cell border, or off the board, returns null.
	/// </summary>
	Block_BG getGrid(Vector3 pos){
		
		for(int i =0;i<h;i++){
			for(int j=0;j<w;j++){
				if(pos.x > blocks[i,j].transform.localPosition.x-GRID.size/2){
					if(pos.x < blocks[i,j].transform.localPosition.x+GRID.size/2){
						if(pos.y > blocks[i,j].transform.localPosition.y-GRID.size/2){
							if(pos.y < blocks[i,j].transform.localPosition.y+GRID.size/2){
								return blocks[i,j];
							}
						}
					}
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Reports whether the piece would fit with its origin at pos, using the offsets described in
	/// checkEnd. Off-board positions return false.
	/// </summary>
	bool enableMove(Vector3 pos){
		Block_BG bg = getGrid(pos);
		if(bg != null){
			int x = bg.x;
			int y = bg.y;
			
			if(moveBlock.centerX != 0){
				y -= 1;
			}
			
			if(moveBlock.centerY != 0){
				x -= 1;
			}
			
			for (int i=0; i<moveBlock.blockGrid.GetLength(0); i++) {
				for (int j=0; j<moveBlock.blockGrid.GetLength(1); j++) {
					if(moveBlock.blockGrid[i,j] > 0){
						if(y < 0){
							return false;
						}
						
						// The width test uses the full blockGrid width. Example: a 3-wide grid
						// starting at column 9 ends past column 10 (9+3 > 11), so it is refused.
						if(y+moveBlock.blockGrid.GetLength(1) > w){
							return false;
						}
						
						// Rows above the top of the board are ignored, so a piece can hang partly
						// above the board.
						if(x+i < h){
							if(grid[x+i,y+j] > 0){
								return false;
							}
						}
					}
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Moves the piece one row down, or parks it when it cannot go lower, and restarts the fall
	/// timer either way.
	/// </summary>
	void downMoveBlock(){
		
		timer = downTime;
		
		// Row 0 sits at y -337, so a piece already at or below it parks without a collision test.
		if(moveBlock.transform.localPosition.y - moveBlock.centerY > -337){
			// Above y 468 the piece drops without a collision test.
			if(moveBlock.transform.localPosition.y - moveBlock.centerY > 468){
				moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
			}else{
				if(enableMove(moveBlock.transform.localPosition - new Vector3(0,GRID.size,0))){
					moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
				}else{
					
					Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_park"), 0.2f);
					StartCoroutine(parkBlock());
					
				}
			}
		}else{
			Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_park"), 0.2f);
			StartCoroutine(parkBlock());
		}
	}
	
	/// <summary>
	/// Stamps the landed piece into the board and clears full rows. It then either clears the
	/// stage, re-runs itself, or applies line-up and make-block events and spawns the next piece.
	/// isPark stays true for the whole sequence.
	/// </summary>
	IEnumerator parkBlock(){
		if(holdBtn != null){
			// Hold is disabled until makeMoveBlock re-enables it for the next piece.
			holdBtn.GetComponent<BoxCollider>().enabled = false;
		}
		
		isPark = true;
		Vars.isCrash = false;
		yield return new WaitForSeconds(0.1f);
		Block_BG end = getGrid(moveBlock.transform.localPosition);
		if(end != null){
			int x = end.x;
			int y = end.y;
			
			if(moveBlock.centerX != 0){
				y -= 1;
			}
			
			if(moveBlock.centerY != 0){
				x -= 1;
			}
			
			// Copies each filled shape cell into grid and shows its image, skipping cells above
			// the board. The landing is worth 8 points.
			for (int i=0; i<moveBlock.blockGrid.GetLength(0); i++) {
				for (int j=0; j<moveBlock.blockGrid.GetLength(1); j++) {
					if(moveBlock.blockGrid[i,j] == 1){
						
						if(x+i < h){
							grid[x+i,y+j] = 1;
							blocks[x+i,y+j].show(moveBlock.blockNum);
						}
					}
				}
			}
			
			score += 8;
			scoreTxt.text = score.ToString();
		}
		
		yield return new WaitForSeconds(0.1f);
		
		// Moves the piece off the board, so a re-run of parkBlock finds no cell under it and
		// neither stamps it again nor adds the 8 points.
		moveBlock.transform.localPosition = new Vector3(0,15*100,0);
		
		int fillLineCount = 0;
		int getScore = 0;
		int fillLine = 0;
		int startFillLine = -1;
		int[,] copyGrid = new int[h,w];
		List<int> lineNumArr = new List<int>();
		
		// Rows are scanned from the bottom up. startFillLine keeps the lowest full row, and
		// lineNumArr keeps every full row.
		for(int i=0;i<grid.GetLength(0);i++){
			int fillBlock = 0;
			for(int j=0; j<grid.GetLength(1); j++){
				if(grid[i,j] > 0){
					fillBlock ++;
				}
			}
			
			if(fillBlock == w){
				
				lineNumArr.Add(i);
				
				if(startFillLine == -1){
					startFillLine = i;
				}
				if(fillLine == 0){
					for(int x = 0; x<h; x++){
						for(int y = 0 ; y< w ;y++){
							copyGrid[x,y] = blocks[x,y].blockNum;
						}
					}
					
				}
				
				
				fillLine ++;
				yield return new WaitForSeconds(0.1f);
				
				
				Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_break"), 0.5f);
				
				// Unlocked cells get the normal effect and a blank image; locked cells get
				// breakEffect instead.
				for(int j=0; j<grid.GetLength(1); j++){
					
					if(blocks[i,j].lockNum == 0){
						GameObject obj = NGUITools.AddChild(effectPanel, effect);
						obj.transform.localPosition = blocks[i,j].transform.localPosition;
						
						blocks[i,j].img.spriteName = "block_back01";
					}else{
						GameObject obj = NGUITools.AddChild(effectPanel, breakEffect);
						obj.transform.localPosition = blocks[i,j].transform.localPosition;
					}
				}
				
				// Each full row adds 100 to getScore, and the total is later multiplied by the row
				// count.
				getScore += 100;
				
				yield return new WaitForSeconds(0.1f);
			}
			
		}
		
		float py = 0;
		if(fillLine > 0){
			
			yield return new WaitForSeconds(0.2f);
		
			int downLine = 0;
			// Compacts from the lowest full row upward. downLine counts the full rows already
			// passed, which is how far each later row must drop.
			for(int i=startFillLine;i<grid.GetLength(0);i++){
				for(int j=0; j<grid.GetLength(1); j++){
					if(lineNumArr.Contains(i)){
						py = blocks[i,j].transform.localPosition.y;
						getPosotion(blocks[i,j], i, j, downLine, true);
					}else{
						getPosotion(blocks[i,j], i, j, downLine, false);
					}
				}
				if(lineNumArr.Contains(i)){
					downLine ++;
				}
				
			}
			
			mManager.checkLine(fillLine);
			
			if(fillLine > 1){
				comboImg.enabled = true;
				comboImg.spriteName = "x"+fillLine;
				
				comboImg.GetComponent<Animation>().Play("COMBO");	
			}
			// Example: two rows give getScore 200, times 2 = 400; four rows give 400 × 4 = 1600.
			score += getScore * fillLine;
			scoreTxt.text = score.ToString();
			
			GameObject scorePop = NGUITools.AddChild(effectPanel, scoreEffect);
			scorePop.transform.localPosition = new Vector3(-76,py,0);
			scorePop.GetComponent<UILabel>().text = "+" + (getScore*fillLine).ToString();
		}
		
		
		
		mManager.checkScore(score);
		
		// Both missions done ends the stage. Otherwise, if rows were cleared, the scan runs again
		// on the compacted grid in case a row is still full.
		if(mManager.missionClear_1 && mManager.missionClear_2){
			yield return new WaitForSeconds(0.2f);
			StartCoroutine(levelClear());	
		}else if(fillLine > 0){
			StartCoroutine(parkBlock());	
		}else{
			// Line-up and make-block events only count landings that cleared no rows.
			if(upCount > 0){
				upCount --;
				
				if(upCount == 1){
					lineUp();
					upCount = int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString()) + 1;
				}
			}
			
			// Needs createCount above 1, so a stage with makeBlock 0 never creates blocks.
			if(createCount > 1){
				createCount --;
			
				if(createCount == 1){
					createCount = int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString()) + 1;
					makeBlock();
				}
			}
			
			yield return new WaitForSeconds(0.2f);
			makeMoveBlock();
		}
	}
	
	/// <summary>
	/// Moves or removes one cell during compaction: x is the row, y the column, and down is the
	/// number of cleared rows below. Removed unlocked cells are reported to mManager.checkBlock. A
	/// locked cell loses one lock and drops like the others instead of vanishing.
	/// </summary>
	void getPosotion(Block_BG block, int x, int y, int down, bool isRemove){
		// Only the lowest cleared row has down 0. Its cells are removed or unlocked in place.
		if(down == 0){
			if(block.lockNum == 0){
				mManager.checkBlock(block.blockNum);
				grid[x,y] = 0;
				block.hide();
			}else{
				block.unlock();	
			}
		}else{
			
			if(isRemove){
				if(block.lockNum == 0){
					mManager.checkBlock(block.blockNum);
					grid[x,y] = 0;
					block.hide();
				}else{
					block.unlock();
					// When the target cell down rows below is still filled, the cell falls to the
					// lowest empty cell between, checking one to down-1 rows below. Example: down
					// 2 with the target taken and the row just below empty gives lastChek 1. If
					// none is empty, the cell stays.
					if(grid[x-down,y] != 0){
						int lastChek = 0;
						for(int i=1; i<down;i++){
							if(grid[x-i,y] == 0){
								lastChek = i;
							}
						}
						
						if(lastChek > 0){
							grid[x-lastChek,y] = blocks[x,y].blockNum;
							blocks[x-lastChek,y].show(grid[x-lastChek,y]);
							
							if(blocks[x,y].lockNum > 0){
								blocks[x-lastChek,y].lockNum = blocks[x,y].lockNum;
								blocks[x-lastChek,y].lockImg.enabled = true;
								blocks[x-lastChek,y].lockImg.spriteName = "chain_0"+blocks[x-lastChek,y].lockNum.ToString();
							}
							
							
							
							grid[x,y] = 0;
							block.hide();
						}
					}else{
						// grid takes the block number here rather than 1; it still counts as
						// filled because only values above zero are tested.
						grid[x-down,y] = blocks[x,y].blockNum;
						blocks[x-down,y].show(grid[x-down,y]);
						
						if(blocks[x,y].lockNum > 0){
							blocks[x-down,y].lockNum = blocks[x,y].lockNum;
							blocks[x-down,y].lockImg.enabled = true;
							blocks[x-down,y].lockImg.spriteName = "chain_0"+blocks[x-down,y].lockNum.ToString();
						}
						
						
						grid[x,y] = 0;
						block.hide();
					}
				}
			}else{
				if(grid[x-down,y] != 0){
					int lastChek = 0;
					for(int i=1; i<down;i++){
						if(grid[x-i,y] == 0){
							lastChek = i;
						}
					}
					
					if(lastChek > 0){
						grid[x-lastChek,y] = blocks[x,y].blockNum;
						blocks[x-lastChek,y].show(grid[x-lastChek,y]);
						if(blocks[x,y].lockNum > 0){
							blocks[x-lastChek,y].lockNum = blocks[x,y].lockNum;
							blocks[x-lastChek,y].lockImg.enabled = true;
							blocks[x-lastChek,y].lockImg.spriteName = "chain_0"+blocks[x-lastChek,y].lockNum.ToString();
						}
						
						grid[x,y] = 0;
						block.hide();
					}
				}else{
				
					grid[x-down,y] = blocks[x,y].blockNum;
					blocks[x-down,y].show(grid[x-down,y]);
					if(blocks[x,y].lockNum > 0){
						blocks[x-down,y].lockNum = blocks[x,y].lockNum;
						blocks[x-down,y].lockImg.enabled = true;
						blocks[x-down,y].lockImg.spriteName = "chain_0"+blocks[x-down,y].lockNum.ToString();
					}
					grid[x,y] = 0;
					block.hide();
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the click, then leaves for stage select 0.3 s later through goHome.
	/// </summary>
	void homeClick(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("goHome", 0.3f);
	}
	
	void goHome(){
		Singleton<AdMobManager>.Instance.ShowInterstitialAd();
		Singleton<AudioManager>.Instance.StopMusic();
		Application.LoadLevel("StageSelect");
	}
	
	void resumeClick(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("resumeGame", 0.3f);
	}
	
	
	/// <summary>
	/// Hides the pause panel by moving it off screen and lets Update run play again.
	/// </summary>
	void resumeGame(){
		Singleton<AdMobManager>.Instance.bannerShow_1();
		Singleton<AudioManager>.Instance.UnpauseMusic();
		pause = false;
		pausePanel.transform.localPosition = new Vector3(-1500,0,0);
	}
	
	void replayClick(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Singleton<AudioManager>.Instance.StopMusic();
		Invoke("replayGame", 0.3f);
	}
	
	/// <summary>
	/// Restarts at the same stage through gameInit after resetting continue state, with the same
	/// interstitial thresholds as nextStage.
	/// </summary>
	void replayGame(){
		isContinued = false;
		isFirstStage = true;
		
		if(Vars.playTime >= 3 && stageNum < 20){
			Singleton<AdMobManager>.Instance.ShowInterstitialAd();
		}else if(Vars.playTime >= 2 && stageNum >= 20){
			Singleton<AdMobManager>.Instance.ShowInterstitialAd();
		}
		
		gameInit();
	}
	
	void pauseClick(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		Invoke("pauseGame", 0.3f);
	}
	
	/// <summary>
	/// Freezes play and shows the pause panel with home, resume and replay buttons in a row.
	/// </summary>
	void pauseGame(){
		Debug.Log("aaa");
		pauseObj.SetActive(true);
		resultObj.SetActive(false);
		handBtn.gameObject.SetActive(true);
		Singleton<AudioManager>.Instance.PauseMusic();
		pause = true;
		resultTxt.text = "PAUSE";
		pausePanel.transform.localPosition = new Vector3(0,0,0);
		nextBtn.SetActive(false);
		homeBtn.SetActive(true);
		resumeBtn.SetActive(true);
		replayBtn.SetActive(true);
		homeBtn.transform.localPosition = new Vector3(-150,-220,0);
		resumeBtn.transform.localPosition = new Vector3(0,-220,0);
		replayBtn.transform.localPosition = new Vector3(150,-220,0);
		
		Singleton<AdMobManager>.Instance.bannerShow_2();
	}
	
	/// <summary>
	/// Ends play and submits the best score. The first time, it offers a continue if the player has
	/// not declined one, fewer than three have been used, and a reward ad is ready; otherwise it
	/// shows the fail panel.
	/// </summary>
	void gameOver(){
		
		gameEnd = true;

		if(score > bestScore){
			bestScore = score;
		}
		Singleton<AdMobManager>.Instance.submitArcadeScore(bestScore);
		
		if(!isContinue && continueTime < 3 && Singleton<AdMobManager>.Instance.isRewardAdsReady()){
			Singleton<AudioManager>.Instance.PauseMusic();
			isContinued = true;
			continuePanel.transform.localPosition = new Vector3(0,0,0);
			Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_continue"), 0.3f);
			continueBtn.alpha = 1f;
			continueBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
			notReady.enabled = false;
			continueLevelTxt.text = "LEVEL "+stageNum.ToString();
		}else{
			// With no reward ad ready, a new one is requested before the fail panel appears.
			if(!Singleton<AdMobManager>.Instance.isRewardAdsReady()){
				Singleton<AdMobManager>.Instance.RequestAd();	
			}
			
			
			pauseObj.SetActive(false);
			resultObj.SetActive(true);
			resultObj.GetComponent<UISprite>().spriteName = "fail_"+Vars.countryCode;
			resultObj.GetComponent<UISprite>().MakePixelPerfect();
			handBtn.gameObject.SetActive(false);
			Singleton<AudioManager>.Instance.StopMusic();
			Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_gameover"), 0.5f);
			pause = true;
			resultTxt.text = "FAIL";
			pausePanel.transform.localPosition = new Vector3(0,0,0);
			nextBtn.SetActive(false);
			homeBtn.SetActive(true);
			resumeBtn.SetActive(false);
			replayBtn.SetActive(true);
			homeBtn.transform.localPosition = new Vector3(-100,-370,0);
			replayBtn.transform.localPosition = new Vector3(100,-370,0);
			Singleton<AdMobManager>.Instance.bannerShow_2();
			
			// Cleared so the next run can offer a continue again.
			isContinue = false;
		}
	}
	
	/// <summary>
	/// Handles Escape first, then gates play on preview, start, landing, game end and pause. After
	/// that it runs key presses, held-direction repeats, the fall timer and the touch pad.
	/// </summary>
	void Update () {
		// Number keys 1 and 2 force a stage clear and a random fill block.
		if(Input.GetKeyDown(KeyCode.Alpha1)){
			StartCoroutine(levelClear());
		}
		if(Input.GetKeyDown(KeyCode.Alpha2)){
			makeBlock();	
		}
		if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow)){
			PAD_RELEASE();
		}
		
		// Escape is ignored during the preview. It closes the next panel, toggles pause after a
		// declined continue, declines a shown continue, goes home after the game ends, or
		// otherwise toggles pause.
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(isShowPreview){
				
			}else if(isCheckNext){
				clearClick();
			}else if(isStart){
				if(isContinue){
					if(pause){
						resumeGame();
					}else{
						pauseGame();
					}
				}else if(isContinued){
					continueClose();
				}else if(gameEnd){
					goHome();
				}else if(pause){
					resumeGame();
				}else{
					pauseGame();
				}
			}
		}
		
		if(isShowPreview){
			return;
		}
		
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		
		if(gameEnd){
			return;
		}
		
		if(pause){
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.Space)){
			ROTATE_PRESS();
		}
		// LEFT shifts the piece toward positive x, so the right arrow calls LEFT and the left
		// arrow calls RIGHT.
		if(Input.GetKeyDown(KeyCode.RightArrow)){
			LEFT();
		}
		if(Input.GetKeyDown(KeyCode.LeftArrow)){
			RIGHT();
		}
		if(Input.GetKeyDown(KeyCode.UpArrow)){
			UP();
		}
		if(Input.GetKeyDown(KeyCode.DownArrow)){
			DOWN();
		}
		// While a direction is held, its method is called every frame, and padPressTime inside it
		// spaces out the actual moves.
		if(pressNum != 0){
			if(pressNum == 1){
				LEFT();
			}else if(pressNum == 2){
				RIGHT();
			}else if(pressNum == 3){
				DOWN();
			}else if(pressNum == 4){
			}
		}
		
		// When the countdown crosses zero the piece drops one row; downMoveBlock refills the
		// timer.
		if(timer > 0){
			timer -= Time.deltaTime;
			
			if(timer <= 0){
				downMoveBlock();
			}
		}
		
		if(btnDown){
			btnCheck();
		}
	}
	
	void BtnBoxClick(){
		btnDown = true;
	}
	
	/// <summary>
	/// Turns a touch or mouse position into a pad direction. It measures the point against the pad
	/// center and fires a move only when the direction sector changes.
	/// </summary>
	void btnCheck(){
		touch = -1;
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			for(int i=0 ; i<Input.touchCount; i++){
				// Converts pixels to UI units: the full width spans 768*screenWid and the full
				// height 1280, with the origin at screen center.
				float fx = (Input.GetTouch(i).position.x - Screen.width/2)*(768 * Vars.screenWid / Screen.width);
				float fy = (Input.GetTouch(i).position.y - Screen.height/2)*(1280/(float)Screen.height);
				
				// The last touch inside the pad region wins. Hand 0 uses the lower-left area and
				// hand 1 the mirrored lower-right area.
				if(Vars.hand == 0){
					if(fx > -332 && fx < 80){
						if(fy > -633 && fy < -85){
							touch = i;
							pos = new Vector2(fx, fy);
						}
					}
				}else if(Vars.hand == 1){
					if(fx < 332 && fx > -80){
						if(fy > -633 && fy < -85){
							touch = i;
							pos = new Vector2(fx, fy);
						}
					}
				}
			}
		}else{
			// Other platforms always use the mouse position, whether or not it is inside the pad.
			float fx = (Input.mousePosition.x - Screen.width/2)*(768 * Vars.screenWid / Screen.width);
			float fy = (Input.mousePosition.y - Screen.height/2)*(1280/(float)Screen.height);
			pos = new Vector2(fx, fy);
			touch = 1;
		}
		
			
		
		if(touch == -1){
			return;
		}
		
		boxPoint.transform.localPosition = new Vector3(pos.x, pos.y, 0) - boxBtn.transform.localPosition;

		// The angle points from the touch back to the pad center. Example: a touch straight below
		// gives about 90 (down), and a touch to the right gives close to 180, which selects LEFT,
		// the positive x move.
		_shootingAngle = (Mathf.Atan2((0 - boxPoint.transform.localPosition.y),( 0 - boxPoint.transform.localPosition.x))) * 180 / 3.14f;
		
		if (_shootingAngle < -90 && _shootingAngle >= -180 || _shootingAngle > 130 && _shootingAngle < 180)
		{
			//LEFT
			if(vec != 1){
				PAD_RELEASE();
				LEFT();
				r_btn.SendMessage("ON");
				vec = 1;
			}
		}
		else if (_shootingAngle < 50 && _shootingAngle > -90)
		{
			//RIGHT
			if(vec != 2){
				PAD_RELEASE();
				RIGHT();
				l_btn.SendMessage("ON");
				vec = 2;
			}
		}
		else if (_shootingAngle > 50 && _shootingAngle < 130)
		{
			//DOWN
			if(vec != 3){
				// Down also needs the point more than 40 units below the center, so small drags do
				// not drop the piece.
				if(boxPoint.transform.localPosition.y < -40){
					PAD_RELEASE();
					DOWN();
					d_btn.SendMessage("ON");
					vec = 3;
				}
			}
		}
		else
		{
			
		}
	}
	
	/// <summary>
	/// Releasing the pad stops any repeat and clears the direction, and the marker is parked off to
	/// the side.
	/// </summary>
	void BtnBoxClickUp(){
		touch = -1;
		PAD_RELEASE();
		vec = 0;
		btnDown = false;
		boxPoint.transform.localPosition = new Vector3(1000,0);
	}
	
	
	void LEFT(){
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		if(gameEnd){
			return;
		}
		
		// Timing example: the first call moves at once and waits 0.2 s; while held, later moves
		// come every 0.05 s. The click sound plays only on the first press.
		if(padPressTime <= 0){
			if(pressNum == 1){
				padPressTime = delayTime;	
			}else{
				Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
				padPressTime = firstDelayTime;	
			}
			pressNum = 1;
			
			// A move is allowed only if it stays short of wall_l and the piece fits in the new
			// cell.
			if(moveBlock.transform.localPosition.x+GRID.size < wall_l.transform.localPosition.x){
				if(enableMove(moveBlock.transform.localPosition + new Vector3(GRID.size, 0,0))){
					if(isSnd){
						Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_btn"), 0.4f);
					}
					
					moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
				}
			}
		}else{
			padPressTime -= Time.deltaTime;
		}
		
		
		
		
	}
	
	void RIGHT(){
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		if(gameEnd){
			return;
		}
		
		if(padPressTime <= 0){
			if(pressNum == 2){
				padPressTime = delayTime;	
			}else{
				Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
				padPressTime = firstDelayTime;	
			}
			pressNum = 2;
			
			// Mirror of LEFT toward negative x, bounded by wall_r.
			if(moveBlock.transform.localPosition.x-GRID.size > wall_r.transform.localPosition.x){
				if(enableMove(moveBlock.transform.localPosition - new Vector3(GRID.size, 0,0))){
					if(isSnd){
						Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_btn"), 0.4f);
					}
					moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
				}
			}
		}else{
			padPressTime -= Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Lifts the piece one row with no collision test, up to y 480. It is reached only from the up
	/// arrow.
	/// </summary>
	void UP(){
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		if(gameEnd){
			return;
		}
		
		if(padPressTime <= 0){
			if(pressNum == 4){
				padPressTime = delayTime;	
			}else{
				padPressTime = firstDelayTime;	
			}
			pressNum = 4;
			if(moveBlock.transform.localPosition.y < 480){
				moveBlock.transform.localPosition += new Vector3(0, GRID.size, 0);
			}
		}else{
			padPressTime -= Time.deltaTime;
		}
	}
	
	/// <summary>
	/// The held-down repeat uses downdelayTime 0.03 s and counts down at twice the frame time, so
	/// after the first 0.1 s the piece steps about every 0.015 s.
	/// </summary>
	void DOWN(){
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		if(gameEnd){
			return;
		}
		
		if(padPressTime <= 0){
			if(pressNum == 3){
				padPressTime = downdelayTime;
				
			}else{
				Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
				padPressTime = firstDelayTime;	
			}
			pressNum = 3;
			
			if(isSnd){
					Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_btn"), 0.4f);
				}
			
			downMoveBlock();
		}else{
			padPressTime -= Time.deltaTime*2f;
		}
	}
	
	/// <summary>
	/// Turns off all three button highlights and clears the repeat, so the next press counts as a
	/// first press.
	/// </summary>
	void PAD_RELEASE(){
		l_btn.SendMessage("OFF");
		r_btn.SendMessage("OFF");
		d_btn.SendMessage("OFF");
		pressNum = 0;
		padPressTime = 0;
	}
	
	/// <summary>
	/// Rotates if the turned shape fits. Otherwise it tries one-cell kicks: right when x is below
	/// -180, left when x is above 0, and for piece 7 two cells left. If no kick fits, the position
	/// is restored. Between -180 and 0 no kick is tried.
	/// </summary>
	void ROTATE_PRESS(){
		if(!isStart){
			return;
		}
		
		if(isPark){
			return;
		}
		
		if(gameEnd){
			return;
		}
		
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		// prepareRot fills rotGrid and preCenter, which enableRotate reads, so it must come first.
		moveBlock.prepareRot();
		if(enableRotate()){
			moveBlock.rotate();
		}else{
			
			if(moveBlock.transform.localPosition.x < -180){
				moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
				if(enableRotate()){
					moveBlock.rotate();
				}else{
					moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
				}	
			}else if(moveBlock.transform.localPosition.x > 0){
				moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
					
				if(enableRotate()){
					moveBlock.rotate();
				}else if(moveBlock.blockNum == 7){
					
					moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
					if(enableRotate()){
						moveBlock.rotate();
					}else{
						moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
						moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
					}
				}else{
					moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);	
				}
					
			}
		}
	}
	
	/// <summary>
	/// Repeats the screen-width setup from Awake if it has not run, then widens the backgrounds to
	/// match. Resized screens fix the UI root height at 1400 and stretch the backgrounds further.
	/// </summary>
	void setPos(){
		if(Vars.screenWid == 0){
			float maxWid = 1600/960f;
			float curWid = (float)Screen.height / Screen.width;
     		Vars.screenWid = maxWid / curWid; 
			Debug.Log(Vars.screenWid);
			Singleton<AdMobManager>.Instance.Init();
			
			if(Vars.screenWid < 0.91f){
				Vars.screenWid = 1f;
				Vars.resize = true;
			}
			
			Vars.loadVars();
		}
		
		bg1.transform.localScale = new Vector3(Vars.screenWid, 1,1);
		bg2.transform.localScale = new Vector3(Vars.screenWid, 1,1);
		
		if(Vars.resize){
			GameObject.Find("UI Root").GetComponent<UIRoot>().maximumHeight = 1400;
			GameObject.Find("UI Root").GetComponent<UIRoot>().minimumHeight = 1400;
			
			bg1.transform.localScale = new Vector3(Vars.screenWid, 1.2f,1);
			bg2.transform.localScale = new Vector3(Vars.screenWid, 1.5f,1);
			bg2.transform.localPosition = new Vector3(0, -768, 0);
		}
	}
	
	/// <summary>
	/// Changes the fall delay by 0.01 s without the maxSpeed clamp.
	/// </summary>
	void speedup(){
		downTime -= 0.01f;
	}
	
	void speeddown(){
		downTime += 0.01f;
	}
	
	/// <summary>
	/// Shows the hand toggle's icon for the current side and moves the buttons to match.
	/// </summary>
	void setHand(){
		
		if(Vars.hand == 0){
			handBtn.transform.Find("left").GetComponent<UISprite>().enabled = false;
			handBtn.transform.Find("right").GetComponent<UISprite>().enabled = true;
		}
		
		if(Vars.hand == 1){
			handBtn.transform.Find("left").GetComponent<UISprite>().enabled = true;
			handBtn.transform.Find("right").GetComponent<UISprite>().enabled = false;
		}
		
		setButtonPos();
	}
	
	/// <summary>
	/// Flips between hands 0 and 1 and stores the choice for the next session.
	/// </summary>
	void changeHand(){
		if(Vars.hand == 0){
			Vars.hand = 1;
			PlayerPrefs.SetInt("hand", Vars.hand);
		}else if(Vars.hand == 1){
			Vars.hand = 0;
			PlayerPrefs.SetInt("hand", Vars.hand);
		}
		
		setHand();
	}
	
	/// <summary>
	/// Half the screen width in UI units is 384*screenWid. Example with screenWid 1 and hand 0:
	/// left button at -235, right at -23, down at -128, rotate at 237. Hand 1 mirrors these
	/// positions.
	/// </summary>
	void setButtonPos(){
		if(Vars.hand == 0){
		
			l_btn.transform.localPosition = new Vector3(-(Screen.width/2)*(768 * Vars.screenWid / Screen.width)+149, -459, 0);
			r_btn.transform.localPosition = new Vector3(-(Screen.width/2)*(768 * Vars.screenWid / Screen.width)+361, -459, 0);
			d_btn.transform.localPosition = new Vector3(-(Screen.width/2)*(768 * Vars.screenWid / Screen.width)+256, -557, 0);
			lotBtn.transform.localPosition = new Vector3((Screen.width/2)*(768 * Vars.screenWid / Screen.width)-147, -505, 0);
			boxBtn.transform.localPosition = new Vector3(d_btn.transform.localPosition.x, -459, 0);
		}
		
		if(Vars.hand == 1){
			l_btn.transform.localPosition = new Vector3((Screen.width/2)*(768 * Vars.screenWid / Screen.width)-361, -459, 0);
			r_btn.transform.localPosition = new Vector3((Screen.width/2)*(768 * Vars.screenWid / Screen.width)-149, -459, 0);
			d_btn.transform.localPosition = new Vector3((Screen.width/2)*(768 * Vars.screenWid / Screen.width)-256, -557, 0);
			lotBtn.transform.localPosition = new Vector3(-(Screen.width/2)*(768 * Vars.screenWid / Screen.width)+147, -505, 0);
			boxBtn.transform.localPosition = new Vector3(d_btn.transform.localPosition.x, -459, 0);
		}
	}
	
	/// <summary>
	/// Shows the reward ad; continueGame resumes play afterwards.
	/// </summary>
	void continueOk(){
		Singleton<AdMobManager>.Instance.rewardAdsShow();
	}
	
	/// <summary>
	/// Counts the continue, closes the offer and hides the piece while the upper rows are cleared.
	/// </summary>
	void continueGame(){
		continueTime ++;
		isContinued = false;
		moveBlock.transform.localPosition = new Vector3(0,1000,0);
		continuePanel.transform.localPosition = new Vector3(-2500,0,0);
		continueRemoveBlock();
	}
	
	void continueRemoveBlock(){
		StartCoroutine(continueRemove());
	}
	
	/// <summary>
	/// Empties rows 8 to 18 and shows a break effect on each filled cell. The fall speed goes back
	/// to the stage's start speed, and after a short pause the next piece spawns.
	/// </summary>
	IEnumerator continueRemove(){
		
		yield return new WaitForSeconds(0.5f);
		
		moveBlock.transform.localPosition = new Vector3(0, 15*100,0);
		
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_break"), 0.5f);
		
		for(int i=h-1;i>7;i--){
			
			for(int j=0; j<w; j++){
				if(grid[i,j] > 0){
					GameObject obj = NGUITools.AddChild(effectPanel, effect);
					obj.transform.localPosition = blocks[i,j].transform.localPosition;
					
					blocks[i,j].img.spriteName = "block_back01";
				}
				
				grid[i,j] = 0;
				blocks[i,j].hide();
			}
		}
		
		downTime = 1 - float.Parse(Singleton<Levels>.Instance.status["startSpeed"].ToString())*0.01f;
		if(downTime < maxSpeed){
			downTime = maxSpeed;
		}
		
		yield return new WaitForSeconds(0.4f);
		Singleton<AudioManager>.Instance.UnpauseMusic();
		yield return new WaitForSeconds(0.2f);
		
		makeMoveBlock();
		gameEnd = false;
		pause = false;
			
	}
	
	/// <summary>
	/// Declining marks isContinue, so the repeated gameOver call goes straight to the fail panel.
	/// </summary>
	void continueClose(){
		isContinued = false;
		continuePanel.transform.localPosition = new Vector3(-2500,0,0);
		
		isContinue = true;
		gameOver();
	}
	
	/// <summary>
	/// Plays the click and hands the button name and this object to BtnUtil.
	/// </summary>
	void BtnClick(GameObject obj){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_btn"), 1f);
		
		Singleton<BtnUtil>.Instance.BtnClick(obj.name, this.gameObject);
	}
	
	/// <summary>
	/// Pauses on an app pause unless the game has ended or the preview is still showing.
	/// </summary>
	void APP_PAUSE(){
		if(!gameEnd){
			if(!isShowPreview){
				pauseGame();
			}
		}
	}
	
	/// <summary>
	/// Empties the hold slot. This only happens when a hold button is assigned.
	/// </summary>
	public void hideHold(){
		if(holdBtn != null){
			isHold = false;
			holdBlock.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The first hold stores the falling piece and spawns the next one; later holds swap the
	/// falling piece with the stored one and respawn it at the top, applying the same piece-7
	/// offset. Hold is then disabled until the next spawn, so it works once per piece.
	/// </summary>
	public void hold(){
		Singleton<AudioManager>.Instance.Play (Vars.soundSource.getSnd("snd_rot"), 0.5f);
		if(holdBtn != null){
			if(isHold == false){
				holdBlock.gameObject.SetActive(true);
				holdBlock.makeMoveBlock(moveBlock.blockNum, moveBlock.rotNum);
				moveBlock.makeMoveBlock(nextBlock.blockNum, nextBlock.rotNum);
				moveBlock.transform.localPosition = new Vector3(startx+5*GRID.size, h*GRID.size- (GRID.size*2) - 310 - 27, 0);
				if(nextBlock.blockNum == 7){
					if(nextBlock.rotNum == 1 || nextBlock.rotNum == 2 || nextBlock.rotNum == 3){
						moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);	
					}
				}
				nextBlock.makeMoveBlock(getRandom(), getRot());
			}else{
				int num = holdBlock.blockNum;
				int rot = holdBlock.rotNum;
				holdBlock.makeMoveBlock(moveBlock.blockNum, moveBlock.rotNum);
				moveBlock.makeMoveBlock(num, rot);
				moveBlock.transform.localPosition = new Vector3(startx+5*GRID.size, h*GRID.size- (GRID.size*2) - 310 - 27, 0);
				
				if(num == 7){
					if(rot == 1 || rot == 2 || rot == 3){
						moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);	
					}
				}
			}
			
			isHold = true;
			
			holdDisable();
		}
		
		
	}
	
	/// <summary>
	/// Greys out the hold button and blocks its clicks; holdEnable in makeMoveBlock undoes this.
	/// </summary>
	void holdDisable(){
		if(holdBtn != null){
			holdBtn.GetComponent<BoxCollider>().enabled = false;
			holdBtn.GetComponent<UISprite>().alpha = .5f;
		}
	}
	
	void holdEnable(){
		if(holdBtn != null){
			holdBtn.GetComponent<BoxCollider>().enabled = true;
			holdBtn.GetComponent<UISprite>().alpha = 1;
		}
	}
	
}
