/*
 * Runs the arcade mode of a falling-block puzzle on a field of w columns by h rows. Start builds
 * the cell views; gameInit resets score and stage and asks Levels to load stage 1; gameReset
 * copies that stage's cells, speed, mission and hazard settings into the field. Update drives
 * gravity through a countdown timer and routes keys, an on-screen direction pad and Escape to the
 * move, rotate and pause handlers. When a piece can fall no further, parkBlock writes it into
 * grid, clears full rows, scores, runs the stage's rising rows and dropped cells, and spawns the
 * next piece; checkEnd ends the game if that piece overlaps at spawn. Clearing the mission's row
 * count runs levelClear, which covers the field, awards a bonus and loads the next stage, while
 * the grid array, the Block_BG views and the isStart, isPark, gameEnd and pause flags are shared
 * by all these paths and read by coroutines across their waits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AcadeManager : MonoBehaviour {

    public Material m;


    /// <summary>
    /// Field size, w columns by h rows. grid and blocks are indexed [row, column] with row 0 at the
    /// bottom, and the spawn, cover and clear loops all use these two values.
    /// </summary>
    private int w = 11;
    private int h = 19;
    /// <summary>
    /// Occupancy per cell, 0 or 1 only: gameReset turns level values into 1 and keeps the image
    /// number in the Block_BG view. The 1x1 placeholder is replaced by makeStage.
    /// </summary>
    private int[,] grid = new int[1,1];
    /// <summary>
    /// Local x of column 0, set to -315 in Start; each later column sits GRID.size further along
    /// +x.
    /// </summary>
    private int startx;
    /// <summary>
    /// Seconds per gravity step. gameReset derives it from the stage, and parkBlock shortens it
    /// every fifth cleared row.
    /// </summary>
    private float downTime = 1;
    /// <summary>
    /// Countdown to the next gravity step, run down in Update; downMoveBlock and makeMoveBlock
    /// reload it from downTime.
    /// </summary>
    private float timer;
    /// <summary>
    /// View for each cell. Block_BG.x holds the row and Block_BG.y the column, and every collision
    /// routine reads them that way.
    /// </summary>
    private Block_BG[,] blocks = new Block_BG[1,1];
    /// <summary>
    /// moveBlock is the falling piece and nextBlock the preview that makeMoveBlock copies from;
    /// current is only redrawn by getRandom when a draw differs from the last one.
    /// </summary>
    public MoveBlock moveBlock;
    public MoveBlock nextBlock;
    public MoveBlock current;
    /// <summary>
    /// Carried across stages and continues; only gameInit sets it back to 0.
    /// </summary>
    private int score = 0;
    /// <summary>
    /// Rows cleared since gameReset; each multiple of 5 triggers a speed-up in parkBlock.
    /// </summary>
    private int lines = 0;
    private int bestScore = 0;
    public UILabel scoreTxt;
    public UILabel bestTxt;
    public UILabel resultTxt;
    public UISprite resultImg;
    private bool isStart = false;
    private bool pause  = false;
    private bool isSnd = true;
    /// <summary>
    /// Per-stage tallies of parks that cleared 2, 3 or 4 rows; achievements fire when one reaches
    /// exactly 5 or 10.
    /// </summary>
    private int line_2_count;
    private int line_3_count;
    private int line_4_count;
    public GameObject bgPanel;
    public GameObject bgObj;
    public GameObject wall_r;
    public GameObject wall_l;
    public GameObject pausePanel;
    public GameObject homeBtn;
    public GameObject resumeBtn;
    public GameObject replayBtn;
    public GameObject effect;
    public GameObject effectPanel;
    public GameObject missionEffect;
    public GameObject scoreEffect;
    public GameObject levelupEffect;

    public UILabel stageTxt;

    public UILabel missionCountTxt;
    public UILabel clearTxt;
    /// <summary>
    /// Rows still to clear in this stage. parkBlock floors it at 0, and 0 ends the stage.
    /// </summary>
    private int missionCount;

    /// <summary>
    /// Park countdowns for lineUp and makeBlock. 0 disables one; otherwise it runs from the stage
    /// setting plus 1 down to 1, firing and reloading at 1.
    /// </summary>
    private int upCount;
    private int createCount;

    /// <summary>
    /// Lowest fully empty row found by levelClear, or -1. next() continues covering from index h -
    /// lastLine.
    /// </summary>
    private int lastLine = -1;

	/// <summary>
	/// True when the coming stage should spawn at once instead of running showStage; it also makes
	/// nextStage do nothing.
	/// </summary>
	private bool isFirstStage = true;


    /// <summary>
    /// Covers drawn over the field between stages and during a continue, enabled and disabled one
    /// row at a time.
    /// </summary>
    public UISprite[] clearImgArr;
    
    /// <summary>
    /// Count of empty cells in the row levelClear is scanning.
    /// </summary>
    private int checkLine;
    
    /// <summary>
    /// True while the next-stage panel waits; Escape then acts as its button.
    /// </summary>
    private bool isCheckNext = false;

    public GameObject nextPanel;


    /// <summary>
    /// Set just before an interstitial is shown so that the APP_PAUSE which follows does not open
    /// the pause menu.
    /// </summary>
    bool showAd = false;
    /// <summary>
    /// Last piece number and how many times in a row it came up; getRandom uses both to break up a
    /// repeat.
    /// </summary>
    int currentNum;
    int sameCount;


    /// <summary>
    /// True from the start of parkBlock until makeMoveBlock spawns the next piece; Update and the
    /// move handlers ignore input while it is set.
    /// </summary>
    bool isPark;
    /// <summary>
    /// True after a stage clear or a game over; Update then stops gravity and input.
    /// </summary>
    bool gameEnd;

    private int stageNum = 1;
    
    public UISprite roundimg;
    public UISprite roundimg2;
    public UILabel roundTxt;
    public UILabel roundTxt2;


    public GameObject resultObj;

    /// <summary>
    /// Angle in degrees from the touch point toward the pad centre, computed in btnCheck.
    /// </summary>
    private float _shootingAngle = 90;
    /// <summary>
    /// Index of the touch inside the pad area, 1 for mouse input, -1 when there is none.
    /// </summary>
    int touch = -1;
    Vector2 pos = new Vector2(0,0);

    bool btnDown;


    /// <summary>
    /// Pad direction now held: 0 none, 1 LEFT, 2 RIGHT, 3 DOWN. btnCheck acts only when this
    /// changes and leaves holding to key repeat.
    /// </summary>
    int vec;  
    /// <summary>
    /// Continues used in this game; gameOver offers no more after 3.
    /// </summary>
    int continueTime;


    /// <summary>
    /// Key-repeat timing: a fresh press waits firstDelayTime before repeating, after which side
    /// moves repeat every delayTime and drops every downdelayTime.
    /// </summary>
    private float firstDelayTime = 0.2f;
    private float delayTime = 0.05f;
    private float downdelayTime = 0.03f;

    /// <summary>
    /// Time left before the held control acts again; the handlers count it down themselves.
    /// </summary>
    private float padPressTime;
    /// <summary>
    /// Held control: 1 LEFT, 2 RIGHT, 3 DOWN, 4 UP, 0 none. While it is nonzero Update calls the
    /// matching handler every frame.
    /// </summary>
    int pressNum;

    public UISprite comboImg;


    public GameObject bg1,bg2;

    public GameObject l_btn,r_btn,d_btn,lotBtn,boxBtn,boxPoint;
    public UISprite handBtn;
    
    public GameObject continuePanel;
    public UISprite continueBtn;
    public UILabel notReady;
    
    /// <summary>
    /// isContinue is set when the player declines a continue, so the gameOver call that follows
    /// goes straight to the result screen.
    /// </summary>
    bool isContinue;
    /// <summary>
    /// True while the continue offer is on screen; Escape then declines it.
    /// </summary>
    bool isContinued;
    
    public GameObject buyResultPanel;
    public UILabel buyResultTxt;
    
    
    public GameObject holdBtn;
    public MoveBlock holdBlock;
    /// <summary>
    /// True once a piece is stored in holdBlock; the next hold then swaps instead of drawing from
    /// nextBlock.
    /// </summary>
    bool isHold;

    private void Awake(){
        // Runs once per session: after this screenWid is nonzero, so later scene loads skip the
        // block.
        if(Vars.screenWid == 0)
        {
            // baseWidth is 1280/768, the height-to-width ratio of the canvas that btnCheck maps
            // touches to. screenWid is that divided by the screen's own ratio: 1920x1080 portrait
            // gives 1.667/1.778, about 0.94, and 1024x768 gives 1.25.
            float baseWidth = 1.6666666f;
            float height = Screen.height;
            float width = Screen.width;
            
            float ratio = height / width;
            
            Vars.screenWid = baseWidth/ratio;
            
            
            // Screens taller than about 1.83 times their width land here; for example 2160x1080
            // gives 0.83. The width is then clamped to 1, and Vars.resize makes setPos enlarge the
            // UI root and stretch the backgrounds.
            if(Vars.screenWid < 0.91f)
            {
                Vars.screenWid = 1f;
                Vars.resize = true;
            }
            Vars.loadVars();
            
            Singleton<AdMobManager>.Instance.Init();
        }
    }
    
    void setMission()
    {
        // Both hazard countdowns default to off before the stage settings are read.
        upCount = 0;
        createCount = 0;
        
        // The mission string is split at underscores, and its second part is parsed as the number
        // of rows to clear. A string with no underscore throws here.
        string[] str = Singleton<Levels>.Instance.mission["mission1"].ToString().Split("_"[0]);
        missionCount = int.Parse(str[1]);
        missionCountTxt.text = missionCount.ToString();
        
        // Settings are stored plus one so that parkBlock fires every Nth park. A setting of 3
        // gives 4, then 3, 2 and 1 over three parks, so it fires at the third and reloads to 4.
        if( int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString()) > 0)
        {
            upCount = int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString())+1;
        }
        
        if( int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString()) > 0)
        {
            createCount = int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString())+1;
        }
    }
    
    bool checkClearMission()
    {
        // Only exactly 0 counts. On true the caller spawns no piece, because levelClear takes over
        // the stage change.
        if(missionCount == 0)
        {
            StartCoroutine(levelClear());
            return true;
        }
        return false;
    }
    
    IEnumerator levelClear()
    {
        holdDisable();
        
		isFirstStage = false;
        Singleton<AudioManager>.Instance.StopMusic();

        // Moves the falling piece out of view; every other place that hides a piece uses the same
        // position.
        moveBlock.transform.localPosition = new Vector3(0,1000,0);
        
        // Stops Update from moving or dropping anything during the clear sequence.
        gameEnd = true;
        
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_levelclear"),0.5f);
        yield return new WaitForSeconds(2);
        
        lastLine = -1;
        
        // Finds the lowest row with no filled cell; rows above it are not checked.
        for(int i = 0 ; i < h ; i ++)
        {
            checkLine = 0;
            for(int j = 0 ; j < w ; j ++)
            {
                if(grid[i,j] == 0)
                {
                    
                    checkLine ++;
                }
            }
            if(checkLine == w && lastLine == -1)
            {
                lastLine = i;
            }
        }
        // One cover and one bonus step for each row from lastLine up to the top. With lastLine 5
        // and h 19 that is 14 covers, and the bonus is 10+20+...+140 = 1050.
        for(int i = 0 ; i < (h - lastLine) ; i ++)
        {
            clearImgArr[i].enabled = true;
            
            score += (i+1)*10;
            
            scoreTxt.text = score.ToString();
            
            // The best score is saved under the same key as in parkBlock, so it survives the app
            // closing mid-sequence.
            if(score > bestScore)
            {
                bestScore = score;
                bestTxt.text = bestScore.ToString();
                PlayerPrefs.SetInt("bestScore_arcade", bestScore);
            }
            
            yield return new WaitForSeconds(0.05f);
        }
        
        
        // The best score is reported, not this game's score.
        Singleton<AdMobManager>.Instance.submitArcadeScore(bestScore);
        
        yield return new WaitForSeconds(1);
        
        // playTime counts gameReset calls. On every third stage start since the last panel, the
        // next-stage panel waits for clearClick; otherwise the next stage starts at once.
        if(Vars.playTime >= 3)
        {
            Vars.playTime = 0;
            isCheckNext = true;
            nextPanel.SetActive(true);
            
            
            roundTxt2.text = stageNum.ToString();
            
            // Centres the round label: the image starts half the combined width left of 0, and the
            // number follows 5 units after it.
            float width = (roundimg2.width +  roundTxt2.width)/2;
            
            roundimg2.transform.localPosition = new Vector3(-width,83,0);
            roundTxt2.transform.localPosition = new Vector3(roundimg2.transform.localPosition.x + roundimg2.width+5,102,0);
            
        }else
        {
            nextStage();
        }

    }
    
    void nextStage()
    {
		// gameInit, replayGame and continueRemove set isFirstStage and levelClear clears it, so
		// this only goes on after a stage was cleared.
		if(isFirstStage)
		{
			return;
		}

        StartCoroutine(next());
    }
    
    IEnumerator next()
    {
        // Enables the covers levelClear left off, so the whole field is covered while the next
        // stage loads; showStage uncovers it again.
        for(int i = (h - lastLine) ; i < h ; i ++)
        {
            clearImgArr[i].enabled = true;
            
            yield return new WaitForSeconds(0.05f);
        }
        
        
        stageNum ++;
        // Only asks Levels to load. The field, speed and mission come from Levels when gameReset
        // reads cubes and status.
        loadLevel(stageNum);
    }
    
    void clearClick()
    {
        // Closing the panel starts an interstitial; showAd keeps the app-pause it causes from
        // opening the pause menu.
        isCheckNext = false;
        nextPanel.SetActive(false);
        showAd = true;
        Singleton<AdMobManager>.Instance.ShowInterstitialAd();
        nextStage();
    }
    
    // Use this for initialization
    void Start () {
        
        
        // Resets the counter that decides when levelClear shows the next-stage panel.
        Vars.playTime = 0;
        
        SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendView("ACADE");
        
        
        
        bestScore = PlayerPrefs.GetInt("bestScore_arcade");
        
        bestTxt.text = bestScore.ToString();
        
        // Must be set before makeStage, which places columns from it.
        startx = -315;
        
        continuePanel.transform.localPosition = new Vector3(-2500,0,0);
        
        // The preview is set up before makeStage and gameInit, and gameReset fills it later.
        nextBlock.setNext();
        
        
        // makeStage must run before gameInit, since gameReset writes into the blocks it creates.
        makeStage();
        setPos();
        
        Vars.hand = PlayerPrefs.GetInt("hand");
        setHand();
        gameInit();
    }
    
    void loadLevel(int stage)
    {
        // Past stage 30 the data for levels 20 to 29 repeats: stage 31 loads 21, 35 loads 25 and
        // 40 loads 20.
        if(stage > 30)
        {
            Singleton<Levels>.Instance.Load(20+stage%10);
        }else
        {
            Singleton<Levels>.Instance.Load(stage);
        }
    }
    
    
    void gameInit()
    {
        if(holdBlock != null)
        {
            holdBlock.setNext();
        }
        hideHold();
        
        for(int i = 0 ; i < clearImgArr.Length ; i ++)
        { 
            // Clear-cover images are stacked GRID.size units apart going downward. The loops index
            // them by row 0..h-1, so the array needs at least h entries.
            clearImgArr[i].transform.localPosition = new Vector3(0,-(i*GRID.size),0);
            clearImgArr[i].enabled = false;
        }
        
		// Marks the coming stage to spawn at once without the uncover animation, and makes
		// nextStage ignore calls until a stage is cleared.
		isFirstStage = true;
        score = 0;
        stageNum = 1;
        
        loadLevel(stageNum);
        
        continueTime = 0;
        
        isCheckNext = false;
        nextPanel.SetActive(false);
    }
    
    void gameReset()
    {
        if(holdBlock != null)
        {
            holdBlock.setNext();
        }
        hideHold();
        
        clearTxt.enabled = false;
        
        isContinue = false;
        
        setMission();
        
        // startSpeed is a percentage taken off one second: a value of 20 gives 0.8 s per step.
        downTime = 1-(float.Parse(Singleton<Levels>.Instance.status["startSpeed"].ToString()) * 0.01f) ;
        
        // From stage 31 the level value is replaced: 0.09 s at stage 31, 0.08 s at 32, and the
        // 0.07 s floor from stage 33 on.
        if(stageNum > 30)
        {
            downTime = 1-( 0.9f +((stageNum-30)*0.01f) );
            if(downTime < 0.07f) downTime = 0.07f;
        }
        
        comboImg.enabled = false;
        
        pausePanel.transform.localPosition = new Vector3(-1500,0,0);
        
        // Level cells hold an image number. The view keeps that number and grid stores only 1, so
        // later code can test grid against 1.
        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                grid[i,j] = Singleton<Levels>.Instance.cubes[i,j];
                
                if(grid[i,j] == 0)
                { 
                    blocks[i,j].hide();
                }else
                {
                    blocks[i,j].setImg(grid[i,j]);
                    grid[i,j] = 1;
                }
            }
        }
        
        lines = 0;
        line_2_count = 0;
        line_3_count = 0;
        line_4_count = 0;
        
        scoreTxt.text = score.ToString();
        
        stageTxt.text = stageNum.ToString();
        
        gameEnd = false;
        
        pause = false;
        isStart = true;
        
        timer = downTime;
        
        // The preview is filled before the first spawn, because makeMoveBlock copies nextBlock
        // into moveBlock.
        nextBlock.makeMoveBlock(getRandom(),getRot());
        
		// A first stage or a continue spawns now; a later stage spawns when showStage finishes
		// uncovering the field.
		if(isFirstStage)
		{
			makeMoveBlock();
			Singleton<AudioManager>.Instance.PlayMusic(Vars.soundSource.getSnd("snd_bgm_arcade"),0.3f);
		}else
		{
			StartCoroutine(showStage());
		}
        
        
        // Counted per stage start, including restarts from continueRemove.
        Vars.playTime ++;
    }
    
	IEnumerator showStage()
	{
		for(int i = (h - 1) ; i > -1 ; i --)
		{
			clearImgArr[i].enabled = false;
			yield return new WaitForSeconds(0.05f);
		}
		Singleton<AudioManager>.Instance.PlayMusic(Vars.soundSource.getSnd("snd_bgm_arcade"),0.3f);
		makeMoveBlock();
	}

    int getRandom()
    {
        // Random.Range with ints excludes the upper bound, so num is 1 to 7.
        int num = Random.Range(1,8);
        
        // A new number resets the run and is shown on current.
        if(currentNum != num)
        {
            currentNum = num;
            current.makeMoveBlock(currentNum,0);
            
            sameCount = 1;
            
        }else if(currentNum == num)
        {
            // A single repeat is bumped by one, wrapping 7 to 1: after a 3, drawing 3 returns 4.
            // sameCount then stays above 2, so a draw equal to the new number is returned as drawn
            // until a different draw resets the run to 1.
            sameCount ++;
            if(sameCount == 2)
            {
                num ++;
                if(num == 8) num = 1;
            }
            currentNum = num;
        }

        return num;
    }

    
    int getRot()
    {
        // Rotation index 0 to 3.
        return Random.Range(0,4);
    }
    
    
    void makeStage()
    {
        // Replaces the 1x1 placeholders with full h by w arrays.
        grid = new int[h,w];
        blocks = new Block_BG[h,w];
        
        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                GameObject block_ = NGUITools.AddChild(bgPanel,bgObj);
                Block_BG b = block_.GetComponent<Block_BG>();
                b.name = "Line_"+i+"_"+j;
                // Column j is placed along x from startx and row i along y, with row 0 at -337, so
                // higher rows sit higher on screen.
                b.transform.localPosition = new Vector3((startx+(j*GRID.size)),(i*GRID.size) - 310 - 27 , 0);
                
                grid[i,j] = 0;
                blocks[i,j] = b;
                // x takes the row and y the column, matching how getGrid's callers read them.
                blocks[i,j].x = i;
                blocks[i,j].y = j;
                blocks[i,j].hide();
            }
        }
    }
    
    void makeMoveBlock()
    { 
        isPark = false;
        timer = downTime;
        
        // The spawn cell is column 5, row h-2: the y works out to (h-2)*GRID.size - 337, the y of
        // row 17 in makeStage.
        moveBlock.transform.localPosition = new Vector3((startx+(5*GRID.size)),h * GRID.size - GRID.size - GRID.size - 310 - 27, 0);
        moveBlock.makeMoveBlock(nextBlock.blockNum,nextBlock.rotNum);
        
        // Piece 7 in rotations 1 to 3 starts one row lower; hold() applies the same rule.
        if(nextBlock.blockNum == 7)
        {
            if(nextBlock.rotNum == 1 || nextBlock.rotNum == 2 || nextBlock.rotNum == 3)
            {
                moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
            }
        }
        
        nextBlock.makeMoveBlock(getRandom(),getRot());
        
        // Hold becomes available again once per new piece.
        holdEnable();
        
        // Must follow the position and shape setup, because checkEnd tests moveBlock's current
        // shape at its current cell.
        checkEnd();
    }
    
    void lineUp()
    {
        // One random column is taken out of the list, and that column stays open in the new bottom
        // row.
        List<int> lineList = new List<int>();
        
        for(int i = 0 ; i < w ; i ++)
        {
            lineList.Add(i);
        }
        
        int rand = Random.Range(0,lineList.Count);
        lineList.Remove(lineList[rand]);
        
        // Rows are shifted from the top down so that each row moves into the row above, which has
        // already been vacated. Cells in the top row have nowhere to go and are left in place.
        for(int i = grid.GetLength(0) - 1 ; i > -1 ; i --)
        {
            // Each pass first tests the falling piece against the field as it now stands; if it
            // overlaps, the piece is pushed up a row and the timer set to 0.01 so gravity acts
            // almost at once.
            if(!enableMove(moveBlock.transform.localPosition))
            {
                moveBlock.transform.localPosition += new Vector3(0 , GRID.size,0);
                timer = 0.01f;
            }
            
            for(int j = 0 ; j < grid.GetLength(1) ; j ++)
            {
                if(grid[i,j] != 0)
                {
                    if(i+1 >= h) continue;
                    grid[i+1,j] = 1;
                    // The image is taken from the source cell before that cell is hidden.
                    blocks[i+1,j].show(blocks[i,j].blockNum);
                    
                    grid[i,j] = 0;
                    blocks[i,j].hide();
                }
            }
        }
        
        // Fills row 0 with image 9 in every column except the open one.
        for(int i = 0 ; i < w ; i ++)
        {
            if(lineList.Contains(i))
            {
                grid[0,i] = 1;
                blocks[0,i].show(9);
            }
        }
        
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_move"),0.5f);
    }
    
    /// <summary>
    /// Drops one garbage cell on top of a random column. A placement that would complete a row is
    /// undone and another column is tried. repeatCount gives at most 6 attempts. When the column
    /// top is at row h-3 or higher, that attempt places nothing.
    /// </summary>
    void makeBlock()
    { 
        bool b = true;
        int repeatCount = 5;
        
        while(b)
        {
            // y becomes the row just above the highest filled cell in column x, or 0 when the
            // column is empty.
            int x = Random.Range(0,w);
            int y = 0;
            
            for(int i = (h-1) ; i > -1 ; i --)
            {
                if(grid[i,x] == 1)
                {
                    y = i + 1;
                    break;
                }
            }
            
            // An empty column takes the cell in row 0.
            if(y == 0)
            { 
                grid[y,x] = 1;
                
                // The row is counted after the cell is placed. If it now has all w cells, the cell
                // is taken out again and another column is tried, so a dropped cell never
                // completes a row on its own.
                int cnt = 0;
                for(int i = 0 ; i < w ; i ++)
                {
                    if(grid[y,i] == 1)
                    {
                        cnt ++;
                    }
                }
                
                if(cnt == w)
                {
                    grid[y,x] = 0;
                }else
                {
                    blocks[y,x].setImg(9);
                    Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_move"),0.5f);
                    b = false;
                }
            }else if(y < h-3)
            {
                grid[y,x] = 1;
                
                int cnt = 0;
                for(int i = 0 ; i < w ; i ++)
                {
                    if(grid[y,i] == 1)
                    {
                        cnt ++;
                    }
                }
                
                if(cnt == w)
                {
                    grid[y,x] = 0;
                }else
                {
                    blocks[y,x].setImg(9);
                    Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_move"),0.5f);
                    b = false;
                }
            }
            
            // repeatCount starts at 5 and stops the loop once below 0, which allows 6 attempts
            // whether or not they place anything.
            repeatCount --;
            
            if(repeatCount < 0) b = false;
        }   
    }
    
    /// <summary>
    /// Game-over test at spawn. The spawn cell is row h-2, column 5 (one row lower for piece 7 in
    /// rotations 1 to 3), and any overlap of the new piece with filled cells ends the game.
    /// </summary>
    void checkEnd()
    {
        Block_BG pos = getGrid(moveBlock.transform.localPosition);

        if(pos != null)
        {
            int x = pos.x;
            int y = pos.y;
            
            // centerX and centerY each shift the shape's origin cell (lowest row and column index)
            // by one column or one row from the cell that the piece's position falls in.
            if(moveBlock.centerX != 0) y -= 1;
            if(moveBlock.centerY != 0) x -= 1;
            
            for(int xx = 0 ; xx < moveBlock.blockGrid.GetLength(0) ; xx ++)
            {
                for(int yy = 0 ; yy < moveBlock.blockGrid.GetLength(1) ; yy ++)
                {
                    if(moveBlock.blockGrid[xx,yy] == 1)
                    {
                        // Cells at row h or above are ignored, so a piece that reaches above the
                        // field does not by that alone end the game.
                        if(x+xx < h && grid[x+xx,y+yy] == 1)
                        {
                            gameOver();
                            return;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Tests the rotated shape (rotGrid, prepared by prepareRot) at the current cell. It rejects
    /// shapes that extend past either wall, below row 0, at or above row h, or onto filled cells.
    /// </summary>
    bool enableRotate()
    {
        Block_BG pos = getGrid(moveBlock.transform.localPosition);
        
        if(pos != null)
        {
            int x = pos.x;
            int y = pos.y;
            
            
            // Uses the offsets that prepareRot computed for the rotated shape, not those of the
            // current shape.
            if(moveBlock.preCenterX != 0) y -= 1;
            if(moveBlock.preCenterY != 0) x -= 1;
            
            
            for(int xx = 0 ; xx < moveBlock.rotGrid.GetLength(0) ; xx ++)
            {
                for(int yy = 0 ; yy < moveBlock.rotGrid.GetLength(1) ; yy ++)
                {
                    if(moveBlock.rotGrid[xx,yy] == 1)
                    {
                        if(y < 0) return false;
                        // The right-edge test uses the full width of rotGrid, including any of its
                        // columns that are empty.
                        if(y  + moveBlock.rotGrid.GetLength (1) > w) return false;
                        
                        if(x+xx > h || y+yy > w || x+xx < 0 || y+yy < 0) return false;
                        
                        if(x+xx >= h) return false;
                        
                        if(grid[x+xx,y+yy] == 1) return false;
                    }
                }
            }
            return true;
        }
        return false;
    }
    
    Block_BG getGrid(Vector3 pos)
    {
        // Linear scan for the cell whose GRID.size square contains pos. The bounds are strict, and
        // when no cell matches it returns null, which every caller treats as blocked or skips.
        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                if(pos.x > (blocks[i,j].transform.localPosition.x - GRID.size/2))
                {
                    if(pos.x < (blocks[i,j].transform.localPosition.x + GRID.size/2))
                    {
                        if(pos.y > (blocks[i,j].transform.localPosition.y - GRID.size/2))
                        {
                            if(pos.y < (blocks[i,j].transform.localPosition.y + GRID.size/2))
                            {
                                return blocks[i,j];
                            }
                        }
                    }
                }
            }
        }
        return null;
    }
    
    bool enableMove(Vector3 pos)
    {
        // A position that falls in no cell counts as blocked.
        Block_BG b = getGrid(pos);
        
        if(b != null)
        {
            int x = b.x;
            int y = b.y;
            
            if(moveBlock.centerX != 0) y -= 1;
            if(moveBlock.centerY != 0) x -= 1;
            
            for(int xx = 0 ; xx < moveBlock.blockGrid.GetLength(0) ; xx ++)
            {
                for(int yy = 0 ; yy < moveBlock.blockGrid.GetLength(1) ; yy ++)
                {
                    if(moveBlock.blockGrid[xx,yy] == 1)
                    {
                        // The whole shape width must fit: with w 11, a shape 3 cells wide is
                        // allowed with its origin at columns 0 to 8.
                        if(y < 0) return false;
                        if(y  + moveBlock.blockGrid.GetLength (1) > w) return false;
                        
                        // Rows at or above h are outside grid and are not tested, which lets a
                        // piece move while part of it is above the field.
                        if(x+xx < h)
                        {
                            if(grid[x+xx,y+yy] == 1)
                            {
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
    
    void downMoveBlock()
    {
        // Reloading here makes every step down, by gravity or by DOWN, restart the gravity
        // countdown.
        timer = downTime;
        
        // When the piece's y minus centerY is at or below -337, the y of row 0, the piece parks
        // with no collision test.
        if(moveBlock.transform.localPosition.y  - moveBlock.centerY > -337)
        {
            // Above y 468 the piece steps down with no collision test.
            if(moveBlock.transform.localPosition.y  - moveBlock.centerY > 468)
            {
                moveBlock.transform.localPosition -= new Vector3(0 , GRID.size,0);
            }else if(enableMove(moveBlock.transform.localPosition - new Vector3(0 , GRID.size,0)))
            {
                moveBlock.transform.localPosition -= new Vector3(0 , GRID.size,0);
            }else
            {
                StartCoroutine(parkBlock());
            }
        }else
        {
            StartCoroutine(parkBlock());
        }
    }
    
    IEnumerator parkBlock()
    {
        // Hold stays off for the whole park; makeMoveBlock turns it back on.
        if(holdBtn != null)
        {
            holdBtn.GetComponent<BoxCollider>().enabled = false;
        }
        
        // Update and the move handlers stop taking input from here until the next spawn.
        isPark = true;
        
        
        Block_BG pos = getGrid(moveBlock.transform.localPosition);
        int fillLineCount = 0;
        int getScore = 0;
        
        if(pos != null)
        {
            int x = pos.x;
            int y = pos.y;
            
            
            if(moveBlock.centerX != 0) y -= 1;
            if(moveBlock.centerY != 0) x -= 1;

            for(int xx = 0 ; xx < moveBlock.blockGrid.GetLength(0) ; xx ++)
            {
                for(int yy = 0 ; yy < moveBlock.blockGrid.GetLength(1) ; yy ++)
                {

                    // Cells above the top row are dropped instead of written.
                    if(moveBlock.blockGrid[xx,yy] == 1 && x+xx < h)
                    {
                        grid[x+xx,y+yy] = 1;
                        blocks[x+xx,y+yy].show(moveBlock.blockNum);
                    }
                }
            }
        }

        
        // Each park scores 8 points per stage number before any rows clear: stage 3 gives 24.
        score += stageNum*8;
        if(score > bestScore)
        {
            bestScore = score;
            bestTxt.text = bestScore.ToString();
            PlayerPrefs.SetInt("bestScore_arcade", bestScore);
        }
        
        yield return new WaitForSeconds(0.2f);
        
        
        // The piece is hidden only after the short pause, so it stays visible for that pause.
        moveBlock.transform.localPosition = new Vector3(0,1000,0);
        
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_park"),0.2f);

        // Scans rows bottom to top. Once k rows have cleared, everything above has moved down k
        // rows, so the original row i is now at i - fillLineCount. Example: rows 0 and 1 full; at
        // i 0, row 0 clears and row 1 drops to 0; at i 1 the index is 0 again, and that row clears
        // too.
        for(int i = 0 ;  i < grid.GetLength(0) ; i ++)
        {//가로
            int fillBlock = 0;
            int startFillLine = 0;
            int fillLine = 0;
            // These are reset for every row, so fillLine is at most 1, and each full row is
            // cleared and shifted in its own pass.
            int[,] copyGrid = new int[h,w];
            
            for(int j = 0 ; j < grid.GetLength(1) ; j ++)
            {//세로
                if(grid[i-fillLineCount,j] == 1)
                {
                    fillBlock ++;
                }
            }
            if(fillBlock == w)
            {
                // startFillLine holds the cleared row plus one; the shift below starts from the
                // cleared row itself.
                if(startFillLine == 0) startFillLine = (i-fillLineCount)+1;
                // Image numbers are copied before the row is hidden, so the shift can redraw each
                // moved cell with its own image.
                if(fillLine == 0)
                {
                    for(int ii = 0 ; ii < h ; ii ++)
                    {
                        for(int jj = 0 ; jj < w ; jj ++)
                        {
                            copyGrid[ii,jj] = blocks[ii,jj].blockNum;
                        }
                    }
                }
                fillLine ++;
                
                for(int j = 0 ; j < grid.GetLength(1) ; j ++)
                {//세로
                    //블럭없어짐
                    
                    grid[i-fillLineCount,j] = 0;
                    blocks[i-fillLineCount,j].hide();
                    
                    GameObject effectObj = NGUITools.AddChild(effectPanel ,effect);
                    effectObj.transform.localPosition = blocks[i-fillLineCount,j].transform.localPosition;
                    //이펙트 만들어줌
                }
                
                GameObject scoreEffectObj = NGUITools.AddChild(effectPanel ,scoreEffect);
                scoreEffectObj.transform.localPosition = new Vector3(-76,blocks[i-fillLineCount,0].transform.localPosition.y,0);
                scoreEffectObj.GetComponent<UILabel>().text = "100";
                
                
                lines ++;
                
                getScore += 100;
                
                
                
                // Every fifth row shortens the step by a fraction that shrinks as play gets
                // faster: above 0.5 s by a fifth (1.0 becomes 0.8), above 0.3 by a tenth, above
                // 0.2 by a fifteenth, above 0.15 by a twentieth, above 0.1 by a twenty-fifth, and
                // not at all at 0.1 or below.
                if(lines % 5 == 0)
                {
                    if(downTime > 0.5f)
                    {
                        downTime -= (downTime*1)/5;
                    }else if(downTime > 0.3f)
                    {
                        downTime -= (downTime*1)/10;
                    }else if(downTime > 0.2f)
                    {
                        downTime -= (downTime*1)/15;
                    }else if(downTime > 0.15f)
                    {
                        downTime -= (downTime*1)/20;
                    }else if(downTime > 0.1f)
                    {
                        downTime -= (downTime*1)/25;
                    }
                }
            }
            
            
            if(fillLine > 0)
            {
                // Moves each filled cell from the cleared row upward down by fillLine rows, lowest
                // row first, so every target row is already empty.
                for(int ii = (startFillLine-1) ; ii < grid.GetLength(0) ; ii ++)
                {
                    for(int jj = 0 ; jj < grid.GetLength(1) ; jj ++)
                    {
                        if(grid[ii,jj] == 1)
                        {
                            grid[ii,jj] = 0;
                            blocks[ii,jj].hide();
                            
                            grid[ii-fillLine,jj] = 1;
                            blocks[ii-fillLine,jj].show(copyGrid[ii,jj]);
                        }
                    }
                }
                
                fillLineCount ++;
                
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_break"),0.5f);

                yield return new WaitForSeconds(0.2f);
                
                // Each cleared row counts one toward the mission.
                missionCount --;
                if(missionCount <= 0){missionCount = 0;}
                missionCountTxt.text = missionCount.ToString();
            }
        }
        
        // Achievements depend on the number of rows cleared by this one park; counts 1 to 4 are
        // handled and any other count awards none.
        switch(fillLineCount){
            case 1:
                Singleton<AdMobManager>.Instance.achivementComplete(13);
                Singleton<AdMobManager>.Instance.achivementComplete(14);
                Singleton<AdMobManager>.Instance.achivementComplete(15);
                break;
            case 2:
                Singleton<AdMobManager>.Instance.achivementComplete(16);
                Singleton<AdMobManager>.Instance.achivementComplete(17);
                Singleton<AdMobManager>.Instance.achivementComplete(18);
                
                line_2_count ++;

                if(line_2_count == 5)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(7);
                }else if(line_2_count == 10)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(8);
                }
                break;
            case 3:
                Singleton<AdMobManager>.Instance.achivementComplete(19);
                Singleton<AdMobManager>.Instance.achivementComplete(20);
                Singleton<AdMobManager>.Instance.achivementComplete(21);
                
                line_3_count ++;
                
                if(line_3_count == 5)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(9);
                }else if(line_3_count == 10)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(10);
                }
                break;
            case 4:
                Singleton<AdMobManager>.Instance.achivementComplete(22);
                Singleton<AdMobManager>.Instance.achivementComplete(23);
                Singleton<AdMobManager>.Instance.achivementComplete(24);
                
                line_4_count ++;
                
                if(line_4_count == 5)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(11);
                }else if(line_4_count == 10)
                {
                    Singleton<AdMobManager>.Instance.achivementComplete(12);
                }
                
                break;
        }
        
        
        // Sprite names follow the count: x2, x3, x4.
        if(fillLineCount > 1)
        {
            comboImg.enabled = true;
            comboImg.spriteName = "x"+ fillLineCount;
            comboImg.GetComponent<Animation>().Play("COMBO");
        }
        
        // Rows score 100 each, multiplied by the row count, so n rows give 100*n*n: 2 rows give
        // 400 and 4 rows 1600.
        score += getScore*fillLineCount;
        scoreTxt.text = score.ToString();
        
        if(score > bestScore)
        {
            bestScore = score;
            bestTxt.text = bestScore.ToString();
            PlayerPrefs.SetInt("bestScore_arcade", bestScore);
        }

        yield return new WaitForSeconds(0.2f);
        
        
        // While the mission is open, the hazards run before the spawn, so checkEnd tests the new
        // piece against the raised field.
        if(! checkClearMission())
        {
            //라인업
            if(upCount > 1)
            {
                upCount -= 1;
                if(upCount == 1)
                {
                    upCount = int.Parse(Singleton<Levels>.Instance.status["lineUp"].ToString())+1;
                    lineUp();
                }
            }
            //무료블럭
            if(createCount > 1)
            {
                createCount -= 1;
                if(createCount == 1)
                {
                    createCount = int.Parse(Singleton<Levels>.Instance.status["makeBlock"].ToString())+1;
                    makeBlock();
                }
            }
			
            makeMoveBlock();
        }
    }
    
    void homeClick()
    { 
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        // Invoke finds goHome by name after 0.3 s; renaming the method breaks this without a
        // compile error. The other click handlers work the same way.
        Invoke("goHome", 0.3f);
    }
    
    void goHome()
    {
        // showAd keeps the app-pause caused by the interstitial from opening the pause menu.
        showAd = true;
        Singleton<AdMobManager>.Instance.ShowInterstitialAd();
        Singleton<AudioManager>.Instance.StopMusic();

        Application.LoadLevel("Title");
    }
    
    void resumeClick()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        Invoke("resumeGame", 0.3f);
    }
    
    void resumeGame()
    {
        Singleton<AdMobManager>.Instance.bannerShow_1();
        
        Singleton<AudioManager>.Instance.UnpauseMusic();
        pause = false;
        pausePanel.transform.localPosition = new Vector3(-1500,0,0);
    }
    
    void replayClick()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        Singleton<AudioManager>.Instance.StopMusic();
        Invoke("replayGame", 0.3f);
    }
    
    void replayGame()
    {
        // Clears any open continue offer so that Escape in the new game does not decline it.
        isContinued = false;
        
		isFirstStage = true;
		
        showAd = true;
        Singleton<AdMobManager>.Instance.ShowInterstitialAd();
        gameInit();
    }
    
    void pauseClick()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        Invoke("pauseGame", 0.3f);
    }
    
    void pauseGame()
    {
        // The pause panel is shared with the game-over screen; pause mode hides the score details
        // and shows all three buttons.
        resultObj.SetActive(false);
        handBtn.gameObject.SetActive(true);

        Singleton<AudioManager>.Instance.PauseMusic();
        
        pause = true;
        
        resultTxt.text = "PAUSE";
		resultImg.spriteName = "title_pause_"+Vars.countryCode;
		resultImg.MakePixelPerfect();
        
        pausePanel.transform.localPosition = new Vector3(0,0,0);
        
        homeBtn.SetActive(true);
        resumeBtn.SetActive(true);
        replayBtn.SetActive(true);
        
        homeBtn.transform.localPosition = new Vector3(-150,-220,0);
        resumeBtn.transform.localPosition = new Vector3(0,-220,0);
        replayBtn.transform.localPosition = new Vector3(150,-220,0);
        
        Singleton<AdMobManager>.Instance.bannerShow_2();
    }
    
    void gameOver()
    {
        // Set first so that Update stops play whether the continue offer or the result screen
        // follows.
        gameEnd = true;
        
        Singleton<AdMobManager>.Instance.submitArcadeScore(bestScore);
        
        // A continue is offered only if the player has not just declined one, fewer than 3 were
        // used, and a reward ad is ready; otherwise the result screen is shown.
        if(!isContinue && continueTime < 3 && Singleton<AdMobManager>.Instance.isRewardAdsReady())
        {
            Singleton<AudioManager>.Instance.PauseMusic();
            isContinued = true;
            
            continuePanel.transform.localPosition = new Vector3(0,0,0);

            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_continue"),0.3f);
            
            
            continueBtn.alpha = 1;
            
            continueBtn.gameObject.GetComponent<BoxCollider>().enabled = true;
            
            notReady.enabled = false;
            
            roundTxt.text = stageNum.ToString();
            
            float width = (roundimg.width +  roundTxt.width)/2;
            
            roundimg.transform.localPosition = new Vector3(-width,83,0);
            roundTxt.transform.localPosition = new Vector3(roundimg.transform.localPosition.x + roundimg.width+5,102,0);
            

        }else
        {
            // This branch is the final end of the game, so the round reached is reported.
            SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("ROUND",stageNum.ToString(),"1",1);
            
            handBtn.gameObject.SetActive(false);

            Singleton<AudioManager>.Instance.StopMusic();

            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_gameover"),0.5f);
            
            pause = true;
            
            resultTxt.text = "GAME\nOVER";
			resultImg.spriteName = "title_result_"+Vars.countryCode;
			resultImg.MakePixelPerfect();
            
            pausePanel.transform.localPosition = new Vector3(0,0,0);
            
            homeBtn.SetActive(true);
            resumeBtn.SetActive(false);
            replayBtn.SetActive(true);
            
            homeBtn.transform.localPosition = new Vector3(-100,-370,0);
            replayBtn.transform.localPosition = new Vector3(100,-370,0);
            
            resultObj.SetActive(true);
            
            resultObj.transform.Find("curScore").GetComponent<UILabel>().text = score.ToString();
            resultObj.transform.Find("bestScore").GetComponent<UILabel>().text = bestScore.ToString();
            
            resultObj.transform.Find("resultRoundTxt").GetComponent<UILabel>().text = stageNum.ToString();
            // Centres the round image and number as a pair around x 130, with the number placed 10
            // units after the image.
            float width = resultObj.transform.Find("resultRoundImg").GetComponent<UISprite>().width+resultObj.transform.Find("resultRoundTxt").GetComponent<UILabel>().width;
            resultObj.transform.Find("resultRoundImg").GetComponent<UISprite>().transform.localPosition = new Vector3(-(width/2)+130,resultObj.transform.Find("resultRoundImg").GetComponent<UISprite>().transform.localPosition.y,0);
            float x = resultObj.transform.Find("resultRoundImg").GetComponent<UISprite>().transform.localPosition.x + resultObj.transform.Find("resultRoundImg").GetComponent<UISprite>().width;
            resultObj.transform.Find("resultRoundTxt").GetComponent<UILabel>().transform.localPosition = new Vector3(x+10,resultObj.transform.Find("resultRoundTxt").GetComponent<UILabel>().transform.localPosition.y,0);
            
            Singleton<AdMobManager>.Instance.bannerShow_2();
            
            // Cleared so that the next game over checks for a continue again.
            isContinue = false;
        }
    }
    
    void Update () {
        
        // Alpha1 and Alpha2 call levelClear and makeBlock directly, whatever state the game is in.
        if(Input.GetKeyDown(KeyCode.Alpha1))
        {
            StartCoroutine(levelClear());
        }
        if(Input.GetKeyDown(KeyCode.Alpha2))
        {
            makeBlock();
        }
        
        
        
        // Releasing any arrow key ends key repeat.
        if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
        {
            PAD_RELEASE();
        }
        
        
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            
            // Escape goes, in order, to the next-stage panel, then, once a game has started, to
            // declining a continue offer, leaving after the game ended, or toggling pause.
            if(isCheckNext)
            {
                clearClick();
            }else
            {
                
                if(isStart)
                {
                    if(isContinue)
                    {
                        if(pause)
                        {
                            resumeGame();
                        }else
                        {
                            pauseGame();
                        }
                    }else
                    {
                        if(isContinued)
                        {
                            continueClose();
                        }else
                        {
                            if(gameEnd)
                            {
                                goHome();
                            }else
                            {
                                if(pause)
                                {
                                    resumeGame();
                                }else
                                {
                                    pauseGame();
                                }
                            }
                        }
                    }
                }
            
            }
        }
        // The guards below stop every kind of movement until the game has started, while a piece
        // parks, after the end and during pause.
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        if(pause) return;
        
        if(Input.GetKeyDown(KeyCode.Space))
        {
            ROTATE_PRESS();
        }
        
        // RightArrow calls LEFT and LeftArrow calls RIGHT; LEFT moves the piece toward +x and
        // RIGHT toward -x.
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            LEFT();
        }
        if(Input.GetKeyDown(KeyCode.LeftArrow))
        {
            RIGHT();
        }
        if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            UP();
        }
        if(Input.GetKeyDown(KeyCode.DownArrow))
        {
            DOWN();
        }
        
        // Key repeat: the held handler runs every frame and acts only when its padPressTime has
        // run down. UP (4) is never repeated.
        if(pressNum != 0)
        {
            switch(pressNum)
            {
                case 1 : 
                    LEFT();
                    break;
                    
                case 2 :
                    RIGHT();
                    break;
                    
                case 3 :
                    DOWN();
                    break;
                    
                case 4 :
                    break;
            }
        }
        
        
        // Gravity: when the countdown crosses zero the piece drops one row, and downMoveBlock
        // reloads the timer.
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            
            if(timer <= 0)
            {
                downMoveBlock();
            }
            
        }
        
        
        // The pad is polled every frame between BtnBoxClick and BtnBoxClickUp.
        if(btnDown)
        {
            btnCheck();
        }
    }
    
    
    void BtnBoxClick()
    {
        // Starts pad polling; btnCheck does the work each frame.
        btnDown = true;
    }
    
    void btnCheck()
    {
        touch = -1;
        
        // On Android each touch is mapped to a canvas 768*screenWid wide and 1280 high centred on
        // the screen, and the last touch inside the pad area for the current hand setting wins.
        if(Application.platform == RuntimePlatform.Android)
        {
            for (var i = 0; i < Input.touchCount; ++i)
            {
                
                float y,x;
                
                x = (Input.GetTouch(i).position.x - Screen.width / 2)*(768*Vars.screenWid / Screen.width) ;
                y = (Input.GetTouch(i).position.y - Screen.height / 2)*(1280f / Screen.height);
                
                if(Vars.hand == 0)
                {
                    if(x > -332 && x < 80 && y > -633 && y < -85)
                    {
                        touch = i;
                        pos = new Vector2(x,y);
                    }
                }else if(Vars.hand == 1)
                {
                    if(x < 332 && x > -80 && y > -633 && y < -85)
                    {
                        touch = i;
                        pos = new Vector2(x,y);
                    }
                }
                
            }
        }else
        {
            // Any other platform uses the mouse, which always counts as a touch while the pad is
            // held.
            float y,x;
            
            x = (Input.mousePosition.x - Screen.width / 2)*(768*Vars.screenWid / Screen.width) ;
            y = (Input.mousePosition.y - Screen.height / 2)*(1280f / Screen.height);
            
            pos = new Vector2(x,y);
            
            touch = 1;
        }
        
        if(touch == -1)
        {
            return;
        }
        boxPoint.transform.localPosition = new Vector3(pos.x,pos.y ,0) - boxBtn.transform.localPosition;
        
        // Angle of the vector from the touch to the pad centre, in degrees, using 3.14 for pi. A
        // touch left of centre gives about 0 and selects RIGHT; a touch at (100,-10) gives about
        // 174 and selects LEFT; a touch straight below gives 90 and selects DOWN. Angles of
        // exactly 50, 130 or -90 match no branch.
        _shootingAngle = Mathf.Atan2(0-boxPoint.transform.localPosition.y,0-boxPoint.transform.localPosition.x)*180/3.14f;
        if((_shootingAngle < -90 && _shootingAngle >= -180) || (_shootingAngle > 130 && _shootingAngle < 180))
        {
            // Acts once per direction change: the old repeat is released, the new move is made and
            // its button lit, and Update's key repeat carries it on from there.
            if(vec != 1)
            {
                PAD_RELEASE();
                LEFT();
                r_btn.SendMessage("ON");
                vec = 1;
            }
        }else if(_shootingAngle < 50 && _shootingAngle > -90)
        {
            if(vec != 2)
            {
                PAD_RELEASE();
                RIGHT();
                l_btn.SendMessage("ON");
                vec = 2;
            }
        }else if(_shootingAngle > 50 && _shootingAngle < 130)
        {
            if(vec != 3)
            {
                // Down only counts when the touch is more than 40 units below the pad centre.
                if(boxPoint.transform.localPosition.y < -40)
                {
                    PAD_RELEASE();
                    DOWN();
                    d_btn.SendMessage("ON");
                    vec = 3;
                }
            }
        }
    }
    
    void BtnBoxClickUp()
    {
        touch = -1;
        PAD_RELEASE();
        
        vec = 0;
        
        btnDown = false;
        // Parks the pad marker at x 1000, away from the pad.
        boxPoint.transform.localPosition = new Vector3(1000,0,0);
    }
    
    
    void LEFT()
    {
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        // Acts only once the repeat delay has run out and otherwise just counts it down. A fresh
        // press sets firstDelayTime (0.2 s) before the first repeat; a continued hold sets
        // delayTime (0.05 s).
        if(padPressTime <= 0)
        {
            if(pressNum == 1)
            {
                padPressTime = delayTime;
            }else
            {
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
                padPressTime = firstDelayTime;
            }
            
            pressNum = 1;
            
            // The target must stay short of wall_l on the +x side and must be free in the field.
            if(moveBlock.transform.localPosition.x + GRID.size < wall_l.transform.localPosition.x)
            {
                if(enableMove(moveBlock.transform.localPosition + new Vector3(GRID.size , 0,0)))
                {
                    if(isSnd) Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
                    moveBlock.transform.localPosition += new Vector3(GRID.size , 0,0);
                }
            }
        }else
        {
            padPressTime -= Time.deltaTime;
        }
    }
    
    
    void RIGHT()
    {
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        // Same repeat scheme as LEFT, for movement toward -x bounded by wall_r.
        if(padPressTime <= 0)
        {
            if(pressNum == 2)
            {
                padPressTime = delayTime;
            }else
            {
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
                 
                padPressTime = firstDelayTime;
            }
            
            pressNum = 2;
            
            if(moveBlock.transform.localPosition.x - GRID.size > wall_r.transform.localPosition.x)
            {
                if(enableMove(moveBlock.transform.localPosition - new Vector3(GRID.size , 0,0)))
                {
                    if(isSnd) Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
                    moveBlock.transform.localPosition -= new Vector3(GRID.size , 0,0);
                }
            }
        }else
        {
            padPressTime -= Time.deltaTime;
        }
    }
    
    
    void UP()
    {
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        if(padPressTime <= 0)
        {
            if(pressNum == 4)
            {
                padPressTime = delayTime;
            }else
            {
                padPressTime = firstDelayTime;
            }
            
            pressNum = 4;
            
            // Moves the piece up with no collision test while its y is below 480.
            if(moveBlock.transform.localPosition.y <480)
            {
                moveBlock.transform.localPosition += new Vector3(0 , GRID.size,0);
            }
        }else
        {
            padPressTime -= Time.deltaTime;
        }
    }
    
    
    void DOWN()
    {
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        if(padPressTime <= 0)
        {
            if(pressNum == 3)
            {
                padPressTime = downdelayTime;
            }else
            {
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
                
                padPressTime = firstDelayTime;
            }
            
            pressNum = 3;
            
            if(isSnd) Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
            downMoveBlock();
        }else
        {
            // This delay runs down at twice real time, so the first repeat comes after about 0.1 s
            // and later ones about every 0.015 s.
            padPressTime -= Time.deltaTime*2f;
        }
    }
    
    void PAD_RELEASE()
    {   
        l_btn.SendMessage("OFF");
        r_btn.SendMessage("OFF");
        d_btn.SendMessage("OFF");
        
        
        pressNum = 0;
        // Zeroing padPressTime lets the next press act at once.
        padPressTime = 0;
    }
    
    
    void ROTATE_PRESS()
    {
        if(!isStart) return;
        
        if(isPark) return;
        
        if(gameEnd) return;
        
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        
        // prepareRot must run before enableRotate, which tests the rotGrid it prepares.
        moveBlock.prepareRot();
        if(enableRotate())
        {
            moveBlock.rotate();
        }else{
            // Wall kicks: left of x -180 the piece tries one cell toward +x; right of x 0 it tries
            // one cell toward -x, and piece 7 also tries a second cell. A failed kick restores the
            // position, and between -180 and 0 there is no kick.
            if(moveBlock.transform.localPosition.x < -180)
            {
                moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
                
                if(enableRotate())
                {
                    moveBlock.rotate();
                }else
                {
                    moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
                }
                
            }else if(moveBlock.transform.localPosition.x > 0)
            {
                moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
                
                if(enableRotate())
                {
                    moveBlock.rotate();
                }else if(moveBlock.blockNum == 7)
                {
                    moveBlock.transform.localPosition -= new Vector3(GRID.size,0,0);
                    
                    if(enableRotate())
                    {
                        moveBlock.rotate();
                    }else
                    {
                        moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
                        moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
                    }
                    
                    
                }else
                {
                    moveBlock.transform.localPosition += new Vector3(GRID.size,0,0);
                }
            }
        }
    }
    
    void setPos()
    {
        // Does the same setup as Awake, for the case where Awake's block has not yet run.
        if(Vars.screenWid == 0)
        {
            float baseWidth = 1.6666666f;
            float height = Screen.height;
            float width = Screen.width;
            
            float ratio = height / width;
            
            Vars.screenWid = baseWidth/ratio;
            
            Singleton<AdMobManager>.Instance.Init();
            
            if(Vars.screenWid < 0.91f)
            {
                Vars.screenWid = 1f;
                Vars.resize = true;
            }
            Vars.loadVars();
        }
        
        bg1.transform.localScale = new Vector3(Vars.screenWid,1,1);
        bg2.transform.localScale = new Vector3(Vars.screenWid,1,1);
        
        // On very tall screens the UI root is pinned to a height of 1400, and the backgrounds are
        // stretched and moved to fill the extra height.
        if(Vars.resize)
        {
            GameObject.Find("UI Root").GetComponent<UIRoot>().maximumHeight = 1400;
            GameObject.Find("UI Root").GetComponent<UIRoot>().minimumHeight = 1400;
            
            bg1.transform.localScale = new Vector3(Vars.screenWid,1.2f,1);
            bg2.transform.localScale = new Vector3(Vars.screenWid,1.5f,1);
            
            bg2.transform.localPosition = new Vector3(0,-768,0);
        }
    }
    
    void speedup()
    {
        downTime -= 0.01f;
    }
    
    void speeddown()
    {
        downTime += 0.01f;
    }
    

    
    void setHand()
    {
        if(Vars.hand == 0)
        {
            handBtn.transform.Find("left").GetComponent<UISprite>().enabled = false;
            handBtn.transform.Find("right").GetComponent<UISprite>().enabled = true;
        }
        if(Vars.hand == 1)
        {
            handBtn.transform.Find("left").GetComponent<UISprite>().enabled = true;
            handBtn.transform.Find("right").GetComponent<UISprite>().enabled = false;
        }
        
        setButtonPos();
    }
    
    void changeHand()
    {            
        // The choice is saved, so Start restores it through setHand in the next session.
        if(Vars.hand == 0)
        {
            Vars.hand = 1;
            PlayerPrefs.SetInt("hand", Vars.hand);
        }else if(Vars.hand == 1)
        {
            Vars.hand = 0;
            PlayerPrefs.SetInt("hand", Vars.hand);
        }

        setHand();
    }
    
    void setButtonPos()
    {
        if(Vars.hand == 0)
        {
            // (Screen.width/2)*(768*screenWid/Screen.width) is half the canvas width,
            // 384*screenWid, so each button keeps a fixed distance from a screen edge. Hand 0 puts
            // the direction buttons on the -x side and rotate on the +x side, and hand 1 mirrors
            // them.
            l_btn.transform.localPosition = new Vector3(-(Screen.width / 2)*(768*Vars.screenWid / Screen.width)+149,-459,0);
            r_btn.transform.localPosition = new Vector3(-(Screen.width / 2)*(768*Vars.screenWid / Screen.width)+361,-459,0);
            d_btn.transform.localPosition = new Vector3(-(Screen.width / 2)*(768*Vars.screenWid / Screen.width)+256,-557,0);
            
            lotBtn.transform.localPosition = new Vector3((Screen.width / 2)*(768*Vars.screenWid / Screen.width)-147,-505,0);
            boxBtn.transform.localPosition = new Vector3(d_btn.transform.localPosition.x,-459,0);
        }
        
        if(Vars.hand == 1)
        {
            l_btn.transform.localPosition = new Vector3((Screen.width / 2)*(768*Vars.screenWid / Screen.width)-361,-459,0);
            r_btn.transform.localPosition = new Vector3((Screen.width / 2)*(768*Vars.screenWid / Screen.width)-149,-459,0);
            d_btn.transform.localPosition = new Vector3((Screen.width / 2)*(768*Vars.screenWid / Screen.width)-256,-557,0);
            
            lotBtn.transform.localPosition = new Vector3(-(Screen.width / 2)*(768*Vars.screenWid / Screen.width)+147,-505,0);
            boxBtn.transform.localPosition = new Vector3(d_btn.transform.localPosition.x,-459,0);
        }
    }
    
    void continueOk()
    {
        Singleton<AdMobManager>.Instance.rewardAdsShow();
    }
    
    void continueGame()
    {
        SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Continue Game",stageNum.ToString(),"1",1);

        // Counts toward the limit of 3 that gameOver checks.
        continueTime ++;
        isContinued = false;
        
        moveBlock.transform.localPosition = new Vector3(0,1000,0);
        continuePanel.transform.localPosition = new Vector3(-2500,0,0);
        
        
        continueRemoveBlock();
    }
    
    void continueRemoveBlock()
    {
        Singleton<AudioManager>.Instance.UnpauseMusic();

        StartCoroutine(continueRemove());
    }
    
    /// <summary>
    /// Continue sequence: cover the field, rebuild it from the level via gameReset (as a first
    /// stage, so that it spawns at once and starts no showStage), hide the piece that gameReset
    /// spawned, uncover the field, then spawn a fresh piece.
    /// </summary>
    IEnumerator continueRemove()
    {
        for(int i = 0 ; i < h ; i ++)
        {
            clearImgArr[i].enabled = true;
            
            yield return new WaitForSeconds(0.02f);
        }
        
        isFirstStage = true;
        gameReset();
        
        moveBlock.transform.localPosition = new Vector3(0,1000,0);
        
        yield return new WaitForSeconds(0.3f);
        
        for(int i = h - 1 ; i > -1 ; i --)
        {
            clearImgArr[i].enabled = false;
            yield return new WaitForSeconds(0.02f);
        }
        
        makeMoveBlock();
        gameEnd = false;
        pause = false;
    }
    
    void continueClose()
    {
        isContinued = false;
        continuePanel.transform.localPosition = new Vector3(-2500,0,0);
        
        // Marks the offer as declined, so the gameOver call below goes straight to the result
        // screen.
        isContinue = true;
        
        gameOver();
    }
    
    void BtnClick(GameObject obj)
    {
        // BtnUtil receives the button's name and this object and dispatches from there.
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),1);
        Singleton<BtnUtil>.Instance.BtnClick(obj.name , this.gameObject);
    }
    
    
    void buyComplete()
    {
        SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("buyContinue","STAGE_"+stageNum.ToString(),"1",1);
        
        buyResultTxt.text = "Purchase\nComplete!!";
        buyResultPanel.transform.localPosition = new Vector3(0,0,0);
        // After 1.5 s the message is removed and play resumes through continueGame.
        Invoke("remvoeBuyResultSuccess", 1.5f);
    }
    
    void buyCancel()
    {
        buyResultTxt.text = "Purchase\nCancel!!";
        buyResultPanel.transform.localPosition = new Vector3(0,0,0);
        Invoke("remvoeBuyResult", 1.5f);
    }
    
    void buyFailed()
    {
        buyResultTxt.text = "Purchase\nFailed!!";
        buyResultPanel.transform.localPosition = new Vector3(0,0,0);
        Invoke("remvoeBuyResult", 1.5f);
    }
    
    void remvoeBuyResult()
    {
        buyResultPanel.transform.localPosition = new Vector3(4500,0,0);
    }
    
    void remvoeBuyResultSuccess()
    {
        
        buyResultPanel.transform.localPosition = new Vector3(4500,0,0);
        
        continueGame();
    }
    
    
    void APP_PAUSE()
    { 
        // Pauses on app pause unless the game has ended or an ad was just shown; showAd is cleared
        // either way, so it skips only one pause.
        if(!gameEnd && !showAd){
            pauseGame();
        }
        showAd = false;
    }
    
    
    public void hideHold()
    {
        // Acts only when a hold button exists, and holdBlock must then be set too.
        if(holdBtn != null)
        {
            isHold = false;
            holdBlock.gameObject.SetActive(false);
        }
    }
    
    public void hold()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        
        if(holdBtn != null)
        {
            // The first hold stores the falling piece, takes the preview and draws a new preview;
            // later holds swap the falling piece with the stored one. Either way the new piece
            // restarts from the spawn cell.
            if(!isHold)
            {
                holdBlock.gameObject.SetActive(true);
                
                holdBlock.makeMoveBlock(moveBlock.blockNum,moveBlock.rotNum);
                
                moveBlock.makeMoveBlock(nextBlock.blockNum,nextBlock.rotNum);
                
                moveBlock.transform.localPosition = new Vector3((startx+(5*GRID.size)),h * GRID.size - GRID.size - GRID.size - 310 - 27, 0);
                if(nextBlock.blockNum == 7)
                {
                    if(nextBlock.rotNum == 1 || nextBlock.rotNum == 2 || nextBlock.rotNum == 3)
                    {
                        moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
                    }
                }
                
                nextBlock.makeMoveBlock(getRandom(),getRot());
            }else
            {
                int num = holdBlock.blockNum;
                int rot = holdBlock.rotNum;
                
                holdBlock.makeMoveBlock(moveBlock.blockNum,moveBlock.rotNum);
                
                moveBlock.makeMoveBlock(num , rot);
                
                moveBlock.transform.localPosition = new Vector3((startx+(5*GRID.size)),h * GRID.size - GRID.size - GRID.size - 310 - 27, 0);
                
                if(num == 7)
                {
                    if(rot == 1 || rot == 2 || rot == 3)
                    {
                        moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
                    }
                }
            }
            // One hold per piece: the button stays off until makeMoveBlock spawns the next piece.
            isHold = true;
            holdDisable();
        }
    }
    
    void holdDisable()
    {
        // Greyed to half alpha with its collider off, so taps on it do nothing until holdEnable.
        if(holdBtn != null)
        {
            holdBtn.GetComponent<BoxCollider>().enabled = false;
            holdBtn.GetComponent<UISprite>().alpha = 0.5f;
        }
    }
    
    void holdEnable()
    {
        if(holdBtn != null)
        {
            holdBtn.GetComponent<BoxCollider>().enabled = true;
            holdBtn.GetComponent<UISprite>().alpha = 1;
        }
    }
}
