using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Online battle controller: the own playfield and falling piece, a small copy of the opponent's
/// field, the messages of the room (through RTMManager) and the result panel. Playfield row 0 is
/// the bottom row, as in AcadeManager, whose piece and row-clear rules this class follows.
/// Messages are "TAG$payload": USER and REPLAY carry name^icon^level^country^win^lose^point.
/// </summary>
public class BattleManager : MonoBehaviour {
    private int w = 11;
    private int h = 19;
    private int[,] grid = new int[1,1];
    private int startx;
    private float downTime = 1;
    private float timer;
    private Block_BG[,] blocks = new Block_BG[1,1];
    private Block_BG[,] guestBlocks = new Block_BG[1,1];
    public MoveBlock moveBlock;
    public MoveBlock nextBlock;
    public MoveBlock current;
    private int score = 0;
    private int lines = 0;
    public UILabel scoreTxt;
    public UILabel resultTxt;
    private bool isStart = false;
    public GameObject bgPanel;
    public GameObject bgObj;
    /// <summary>Holds the opponent's cells, "Guest_row_column", at guestScale of the own ones.</summary>
    public GameObject guestPanel;
    public float guestScale = 0.3f;
    public GameObject wall_r;
    public GameObject wall_l;
    /// <summary>The result panel: resultTxt shows WIN or LOSE above home and replay.</summary>
    public GameObject pausePanel;
    public GameObject homeBtn;
    public GameObject replayBtn;
    public GameObject effect;
    public GameObject effectPanel;
    /// <summary>EffectScript prefab flown toward the opponent's field for each BOOM or ATTACK sent.</summary>
    public GameObject attackEffect;
    /// <summary>EffectScript1 prefab flown from the opponent's field to each cell a BOOM drops.</summary>
    public GameObject boomEffect;
    public UISprite comboImg;

    public RTMManager rtmManager;
    public Panel_connect connectPanel;

    public string countryCode;
    public int winCount;
    public int loseCount;
    public int pointCount;

    int currentNum;
    int sameCount;

    bool isPark;
    bool gameEnd;

    /// <summary>
    /// isReplay: the player asked for a replay. guestReplay: the opponent asked first, with
    /// guestData as its USER data.
    /// </summary>
    bool isReplay;
    bool guestReplay;
    string guestData;

    bool btnDown;
    int vec;

    /// <summary>Pad auto-repeat timing in seconds.</summary>
    private float firstDelayTime = 0.2f;
    private float delayTime = 0.05f;
    private float downdelayTime = 0.03f;

    private float padPressTime;
    int pressNum;

    public GameObject l_btn,r_btn,d_btn,lotBtn,boxBtn,boxPoint;
    public UISprite handBtn;

    /// <summary>The screen scale, worked out by the first scene of the process.</summary>
    private void Awake(){
        if(Vars.screenWid == 0)
        {
            float ratio = (float)Screen.height / Screen.width;
            Vars.screenWid = 1.6666666f/ratio;
            if(Vars.screenWid < 0.91f)
            {
                Vars.screenWid = 1f;
                Vars.resize = true;
            }
            Vars.loadVars();
            Singleton<AdMobManager>.Instance.Init();
        }
    }

    void Start () {
        winCount = PlayerPrefs.GetInt("win");
        loseCount = PlayerPrefs.GetInt("lose");
        pointCount = PlayerPrefs.GetInt("point");
        countryCode = Vars.countryCode;

        startx = -315;
        nextBlock.setNext();
        moveBlock.transform.localPosition = new Vector3(0,1000,0);
        pausePanel.transform.localPosition = new Vector3(-1500,0,0);
        comboImg.enabled = false;

        makeStage();

        Vars.hand = PlayerPrefs.GetInt("hand");
        setHand();

        // Panel_connect fills the own card and starts matchmaking.
        connectPanel.SendMessage("Init");
    }

    /// <summary>
    /// The own cells as AcadeManager.makeStage makes them, and the opponent's, the same grid at
    /// guestScale. Block_BG.x stores the row and .y the column.
    /// </summary>
    void makeStage()
    {
        grid = new int[h,w];
        blocks = new Block_BG[h,w];
        guestBlocks = new Block_BG[h,w];

        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                Block_BG b = NGUITools.AddChild(bgPanel,bgObj).GetComponent<Block_BG>();
                b.name = "Line_"+i+"_"+j;
                b.transform.localPosition = new Vector3((startx+(j*GRID.size)),(i*GRID.size) - 310 - 27 , 0);
                b.x = i;
                b.y = j;
                b.hide();
                blocks[i,j] = b;

                Block_BG g = NGUITools.AddChild(guestPanel,bgObj).GetComponent<Block_BG>();
                g.name = "Guest_"+i+"_"+j;
                g.transform.localPosition = new Vector3(j*GRID.size*guestScale,i*GRID.size*guestScale,0);
                g.transform.localScale = new Vector3(guestScale,guestScale,1);
                g.x = i;
                g.y = j;
                g.hide();
                guestBlocks[i,j] = g;
            }
        }
    }

    /// <summary>Rooms AUTO_MATCHING, CONNECTING and INVITING show the connect panel with its loading sign.</summary>
    public void findMatch()
    {
        showConnect();
    }

    public void conneting()
    {
        showConnect();
        connectPanel.conneting();
    }

    public void waintingFriend()
    {
        showConnect();
    }

    void showConnect()
    {
        connectPanel.transform.localPosition = new Vector3(0,0,0);
        connectPanel.loading.SetActive(true);
        pausePanel.transform.localPosition = new Vector3(-1500,0,0);
    }

    string myData()
    {
        GooglePlayerTemplate player = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player;
        string icon = "null";
        if(player.hasIconImage) icon = player.iconImageUrl;
        return player.name + "^" + icon + "^" + Vars.level + "^" + countryCode + "^" + winCount + "^" + loseCount + "^" + pointCount;
    }

    public void sendMyData()
    {
        rtmManager.sendMessage("USER$" + myData());
    }

    /// <summary>The opponent's card; Panel_connect starts the round 3 s later.</summary>
    public void setUser(string data)
    {
        guestData = data;
        connectPanel.SendMessage("setGuest", data);
    }

    /// <summary>A new round: both fields cleared, the first pieces, one row a second.</summary>
    public void gameReset()
    {
        // A round started at once (key A) calls off the start Panel_connect.setGuest left pending.
        connectPanel.CancelInvoke("gamePlay");
        StopAllCoroutines();

        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                grid[i,j] = 0;
                blocks[i,j].hide();
                guestBlocks[i,j].hide();
            }
        }

        pausePanel.transform.localPosition = new Vector3(-1500,0,0);
        comboImg.enabled = false;

        score = 0;
        lines = 0;
        scoreTxt.text = score.ToString();
        downTime = 1;

        isReplay = false;
        guestReplay = false;
        gameEnd = false;
        isStart = true;

        nextBlock.makeMoveBlock(getRandom(),getRot());
        makeMoveBlock();

        Singleton<AudioManager>.Instance.PlayMusic(Vars.soundSource.getSnd("snd_bgm_arcade"),0.3f);
    }

    /// <summary>
    /// A piece type from 1 to 7; the first repeat of the previous type is bumped to the next one,
    /// as in AcadeManager.
    /// </summary>
    int getRandom()
    {
        int num = Random.Range(1,8);

        if(currentNum != num)
        {
            currentNum = num;
            current.makeMoveBlock(currentNum,0);
            sameCount = 1;
        }else
        {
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
        return Random.Range(0,4);
    }

    /// <summary>Spawns the preview piece at column 5, two rows below the top; a blocked spawn loses.</summary>
    void makeMoveBlock()
    {
        isPark = false;
        timer = downTime;

        moveBlock.transform.localPosition = new Vector3((startx+(5*GRID.size)),h * GRID.size - GRID.size - GRID.size - 310 - 27, 0);
        moveBlock.makeMoveBlock(nextBlock.blockNum,nextBlock.rotNum);

        if(nextBlock.blockNum == 7)
        {
            if(nextBlock.rotNum == 1 || nextBlock.rotNum == 2 || nextBlock.rotNum == 3)
            {
                moveBlock.transform.localPosition -= new Vector3(0,GRID.size,0);
            }
        }

        nextBlock.makeMoveBlock(getRandom(),getRot());

        checkEnd();
    }

    /// <summary>Topping out: a new piece that overlaps the stack ends the round.</summary>
    void checkEnd()
    {
        if(!enableMove(moveBlock.transform.localPosition)) gameOver();
    }

    /// <summary>ATTACK$n: n garbage rows pushed in at the bottom. Ignored outside a round.</summary>
    public void receiveAttack(string data)
    {
        for(int i = 0 ; i < count(data) ; i ++)
        {
            lineUp();
        }
    }

    /// <summary>The n of an ATTACK or BOOM, 0 outside a round.</summary>
    int count(string data)
    {
        int n;
        if(!isStart || gameEnd || !int.TryParse(data, out n)) return 0;
        return n;
    }

    /// <summary>
    /// Pushes the stack up one row and adds a garbage row with one random gap, as
    /// AcadeManager.lineUp; cells in the top row are dropped. A piece in the field that the risen
    /// stack would overlap rises with it and parks on the next frame.
    /// </summary>
    void lineUp()
    {
        int gap = Random.Range(0,w);

        for(int i = h - 1 ; i > -1 ; i --)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                if(grid[i,j] != 0)
                {
                    if(i+1 >= h) continue;
                    grid[i+1,j] = 1;
                    blocks[i+1,j].show(blocks[i,j].blockNum);

                    grid[i,j] = 0;
                    blocks[i,j].hide();
                }
            }
        }

        for(int i = 0 ; i < w ; i ++)
        {
            if(i != gap)
            {
                grid[0,i] = 1;
                blocks[0,i].show(9);
            }
        }

        if(getGrid(moveBlock.transform.localPosition) != null && !enableMove(moveBlock.transform.localPosition))
        {
            moveBlock.transform.localPosition += new Vector3(0 , GRID.size,0);
            timer = 0.01f;
        }

        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_move"),0.5f);
    }

    /// <summary>BOOM$n: n cells dropped by makeBlock's rule. Ignored outside a round.</summary>
    public void receiveBoom(string data)
    {
        for(int i = 0 ; i < count(data) ; i ++)
        {
            makeBlock();
        }
    }

    /// <summary>
    /// AcadeManager.makeBlock's rule: the cell on top of a random column, not when the column top
    /// is at row h-3 or higher and not when it would complete its row; at most 6 tries. The cell
    /// is taken and shown when its flight arrives (boomBlock).
    /// </summary>
    void makeBlock()
    {
        for(int repeatCount = 0 ; repeatCount < 6 ; repeatCount ++)
        {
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
            if(y >= h-3) continue;

            int cnt = 0;
            for(int i = 0 ; i < w ; i ++)
            {
                if(grid[y,i] == 1) cnt ++;
            }
            if(cnt == w-1) continue;

            GameObject effectObj = NGUITools.AddChild(effectPanel ,boomEffect);
            effectObj.transform.localPosition = guestPanel.transform.localPosition;
            effectObj.GetComponent<EffectScript1>().setTarget(blocks[y,x],gameObject);
            return;
        }
    }

    /// <summary>Sent by EffectScript1 on arrival; a cell taken meanwhile, or a round ended, drops it.</summary>
    void boomBlock(Block_BG block)
    {
        if(gameEnd || grid[block.x,block.y] != 0) return;
        grid[block.x,block.y] = 1;
        block.setImg(9);
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_effect_boom"),0.5f);
    }

    /// <summary>A PARK: the opponent's field as 209 characters of 0/1, row 0 first.</summary>
    public void receiveParkBlock(string data)
    {
        if(data.Length < h*w) return;
        for(int i = 0 ; i < h*w ; i ++)
        {
            if(data[i] == '1') guestBlocks[i/w,i%w].setImg(9);
            else guestBlocks[i/w,i%w].hide();
        }
    }

    /// <summary>The opponent topped out (END$score): a win, during a round only.</summary>
    public void gameResult(string data)
    {
        if(isStart && !gameEnd) win();
    }

    /// <summary>
    /// The opponent left: a win during a round; otherwise the connect panel goes back to
    /// matchmaking (a pending start is called off).
    /// </summary>
    public void peerLeft()
    {
        if(isStart && !gameEnd)
        {
            win();
        }else
        {
            connectPanel.CancelInvoke("gamePlay");
            connectPanel.SendMessage("Init");
        }
    }

    public void peersDisconnected()
    {
        peerLeft();
    }

    void gameOver()
    {
        rtmManager.sendMessage("END$" + score);
        loseCount ++;
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_gameover"),0.5f);
        showResult("LOSE");
    }

    /// <summary>A win is 10 points; every 5th win raises the level.</summary>
    void win()
    {
        winCount ++;
        pointCount += 10;
        Vars.levelCount ++;
        if(Vars.levelCount == 5)
        {
            Vars.level ++;
            Vars.levelCount = 0;
            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_levelup"),0.5f);
        }
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_battleWin"),0.5f);
        showResult("WIN");
    }

    /// <summary>
    /// Ends the round and saves the stats; a win submits pointCount*1000 + level, the score
    /// Panel_Rank splits into points and level (a loss changes neither).
    /// </summary>
    void showResult(string result)
    {
        gameEnd = true;
        isReplay = false;
        guestReplay = false;
        Singleton<AudioManager>.Instance.StopMusic();
        moveBlock.transform.localPosition = new Vector3(0,1000,0);

        PlayerPrefs.SetInt("win", winCount);
        PlayerPrefs.SetInt("lose", loseCount);
        PlayerPrefs.SetInt("point", pointCount);
        PlayerPrefs.SetInt("level", Vars.level);
        PlayerPrefs.SetInt("levelCount", Vars.levelCount);
        if(result == "WIN") SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.SubmitScoreById(Singleton<AdMobManager>.Instance.leaderBoardId, pointCount*1000 + Vars.level);

        resultTxt.text = result;
        pausePanel.transform.localPosition = new Vector3(0,0,0);
        homeBtn.SetActive(true);
        replayBtn.SetActive(true);
    }

    /// <summary>
    /// Asks the opponent for a replay; when it asked first the round starts in 3 s. With the
    /// opponent gone the connect panel goes back to matchmaking.
    /// </summary>
    void replayClick()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        if(SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.currentRoom.status != GP_RTM_RoomStatus.JOINED)
        {
            connectPanel.SendMessage("Init");
            return;
        }
        isReplay = true;
        replayBtn.SetActive(false);
        rtmManager.sendMessage("REPLAY$" + myData());
        if(guestReplay) connectPanel.SendMessage("setGuest", guestData);
    }

    public void receiveReplay(string data)
    {
        guestData = data;
        if(isReplay)
        {
            connectPanel.SendMessage("setGuest", data);
        }else
        {
            guestReplay = true;
            connectPanel.SendMessage("resetGuest", data);
        }
    }

    void homeClick()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
        Invoke("goHome", 0.3f);
    }

    void goHome()
    {
        SA.Common.Pattern.Singleton<GooglePlayRTM>.Instance.LeaveRoom();
        Singleton<AudioManager>.Instance.StopMusic();
        Application.LoadLevel("Title");
    }

    Block_BG getGrid(Vector3 pos)
    {
        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                Vector3 p = blocks[i,j].transform.localPosition;
                if(pos.x > p.x - GRID.size/2 && pos.x < p.x + GRID.size/2 && pos.y > p.y - GRID.size/2 && pos.y < p.y + GRID.size/2)
                {
                    return blocks[i,j];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The piece (its rotGrid when rot) at pos fits between the walls and the filled cells; parts
    /// above the top row are allowed unless rotating.
    /// </summary>
    bool enableMove(Vector3 pos, bool rot = false)
    {
        Block_BG b = getGrid(pos);
        if(b == null) return false;

        int[,] shape = rot ? moveBlock.rotGrid : moveBlock.blockGrid;
        int x = b.x;
        int y = b.y;

        if((rot ? moveBlock.preCenterX : moveBlock.centerX) != 0) y -= 1;
        if((rot ? moveBlock.preCenterY : moveBlock.centerY) != 0) x -= 1;

        for(int xx = 0 ; xx < shape.GetLength(0) ; xx ++)
        {
            for(int yy = 0 ; yy < shape.GetLength(1) ; yy ++)
            {
                if(shape[xx,yy] == 1)
                {
                    if(y < 0) return false;
                    if(y + shape.GetLength(1) > w) return false;
                    if(rot && (x+xx < 0 || x+xx >= h)) return false;
                    if(x+xx < h && grid[x+xx,y+yy] == 1) return false;
                }
            }
        }
        return true;
    }

    /// <summary>Moves the piece down one row, or parks it; above y=468 it moves unchecked.</summary>
    void downMoveBlock()
    {
        timer = downTime;

        if(moveBlock.transform.localPosition.y - moveBlock.centerY > -337)
        {
            if(moveBlock.transform.localPosition.y - moveBlock.centerY > 468)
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

    /// <summary>
    /// Locks the piece, clears full rows as AcadeManager.parkBlock does (8 points a piece, 100 x
    /// rows x rows, faster every 5 lines), sends PARK with the field and BOOM / ATTACK for the rows
    /// cleared at once, then spawns the next piece.
    /// </summary>
    IEnumerator parkBlock()
    {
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
                    if(moveBlock.blockGrid[xx,yy] == 1 && x+xx < h)
                    {
                        grid[x+xx,y+yy] = 1;
                        blocks[x+xx,y+yy].show(moveBlock.blockNum);
                    }
                }
            }
        }

        score += 8;

        yield return new WaitForSeconds(0.2f);

        moveBlock.transform.localPosition = new Vector3(0,1000,0);

        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_park"),0.2f);

        // Rows are scanned bottom-up; row i is read at i-fillLineCount once fillLineCount rows
        // have been removed below it.
        for(int i = 0 ; i < h ; i ++)
        {
            int row = i-fillLineCount;
            int fillBlock = 0;

            for(int j = 0 ; j < w ; j ++)
            {
                if(grid[row,j] == 1) fillBlock ++;
            }
            if(fillBlock != w) continue;

            for(int j = 0 ; j < w ; j ++)
            {
                grid[row,j] = 0;
                blocks[row,j].hide();

                GameObject effectObj = NGUITools.AddChild(effectPanel ,effect);
                effectObj.transform.localPosition = blocks[row,j].transform.localPosition;
            }

            // Every filled cell above the cleared row moves down one row, keeping its image.
            for(int ii = row+1 ; ii < h ; ii ++)
            {
                for(int jj = 0 ; jj < w ; jj ++)
                {
                    if(grid[ii,jj] == 1)
                    {
                        grid[ii,jj] = 0;
                        grid[ii-1,jj] = 1;
                        blocks[ii-1,jj].show(blocks[ii,jj].blockNum);
                        blocks[ii,jj].hide();
                    }
                }
            }

            lines ++;
            getScore += 100;

            // Every 5 lines the fall step shrinks by a fifth, then by less as it gets shorter (1/10
            // below 0.5 s, ... 1/25 below 0.15 s), as in AcadeManager; at 0.1 s it stays.
            if(lines % 5 == 0)
            {
                float[] limits = {0.5f, 0.3f, 0.2f, 0.15f, 0.1f};
                for(int k = 0 ; k < limits.Length ; k ++)
                {
                    if(downTime > limits[k])
                    {
                        downTime -= downTime/(5*(k+1));
                        break;
                    }
                }
            }
            fillLineCount ++;

            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_break"),0.5f);

            yield return new WaitForSeconds(0.2f);
        }

        if(fillLineCount > 1)
        {
            comboImg.enabled = true;
            comboImg.spriteName = "x"+ fillLineCount;
            comboImg.GetComponent<Animation>().Play("COMBO");
        }

        score += getScore*fillLineCount;
        scoreTxt.text = score.ToString();

        StringBuilder park = new StringBuilder("PARK$");
        for(int i = 0 ; i < h ; i ++)
        {
            for(int j = 0 ; j < w ; j ++)
            {
                park.Append(grid[i,j]);
            }
        }
        rtmManager.sendMessage(park.ToString());

        // One row sends a BOOM of one cell; 2, 3 and 4 rows send 1, 2 and 4 garbage rows.
        if(fillLineCount > 0)
        {
            string[] attacks = {"BOOM$1", "ATTACK$1", "ATTACK$2", "ATTACK$4"};
            rtmManager.sendMessage(attacks[fillLineCount-1]);

            GameObject attackObj = NGUITools.AddChild(effectPanel ,attackEffect);
            attackObj.transform.localPosition = new Vector3(-105,0,0);
            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_effect"),0.5f);
        }

        yield return new WaitForSeconds(0.2f);

        if(!gameEnd) makeMoveBlock();
    }

    void Update () {
        if(Input.GetKeyDown(KeyCode.Space)) ROTATE_PRESS();
        // Arrow keys are crossed to match the pad: LEFT() moves toward +x and RIGHT() toward -x.
        if(Input.GetKeyDown(KeyCode.RightArrow)) LEFT();
        if(Input.GetKeyDown(KeyCode.LeftArrow)) RIGHT();
        if(Input.GetKeyDown(KeyCode.UpArrow)) UP();
        if(Input.GetKeyDown(KeyCode.DownArrow)) DOWN();
        if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
        {
            PAD_RELEASE();
        }

        if(!canMove()) return;

        // Auto-repeat for a held pad direction.
        if(pressNum == 1) LEFT();
        else if(pressNum == 2) RIGHT();
        else if(pressNum == 3) DOWN();

        if(timer > 0)
        {
            timer -= Time.deltaTime;

            if(timer <= 0)
            {
                downMoveBlock();
            }
        }

        if(btnDown)
        {
            btnCheck();
        }
    }

    void BtnBoxClick()
    {
        btnDown = true;
    }

    /// <summary>
    /// The touch in the pad area (the mouse off Android), in UI units, steers the pad by its angle
    /// from the pad centre, as in AcadeManager; down only well below the centre.
    /// </summary>
    void btnCheck()
    {
        bool touch = false;
        Vector2 pos = new Vector2(0,0);

        if(Application.platform == RuntimePlatform.Android)
        {
            for (var i = 0; i < Input.touchCount; ++i)
            {
                float x = (Input.GetTouch(i).position.x - Screen.width / 2)*(768*Vars.screenWid / Screen.width) ;
                float y = (Input.GetTouch(i).position.y - Screen.height / 2)*(1280f / Screen.height);
                bool inPad = Vars.hand == 0 ? (x > -332 && x < 80) : (x < 332 && x > -80);

                if(inPad && y > -633 && y < -85)
                {
                    touch = true;
                    pos = new Vector2(x,y);
                }
            }
        }else
        {
            pos = new Vector2((Input.mousePosition.x - Screen.width / 2)*(768*Vars.screenWid / Screen.width), (Input.mousePosition.y - Screen.height / 2)*(1280f / Screen.height));
            touch = true;
        }

        if(!touch) return;

        boxPoint.transform.localPosition = new Vector3(pos.x,pos.y ,0) - boxBtn.transform.localPosition;

        float angle = Mathf.Atan2(0-boxPoint.transform.localPosition.y,0-boxPoint.transform.localPosition.x)*180/3.14f;
        if((angle < -90 && angle >= -180) || (angle > 130 && angle < 180)) pad(1, r_btn);
        else if(angle < 50 && angle > -90) pad(2, l_btn);
        else if(angle > 50 && angle < 130 && boxPoint.transform.localPosition.y < -40) pad(3, d_btn);
    }

    /// <summary>A new pad direction (vec 1 LEFT, 2 RIGHT, 3 DOWN) acts once and lights its button.</summary>
    void pad(int v, GameObject btn)
    {
        if(vec == v) return;
        PAD_RELEASE();
        if(v == 1) LEFT();
        else if(v == 2) RIGHT();
        else DOWN();
        btn.SendMessage("ON");
        vec = v;
    }

    void BtnBoxClickUp()
    {
        PAD_RELEASE();
        vec = 0;
        btnDown = false;
        boxPoint.transform.localPosition = new Vector3(1000,0,0);
    }

    bool canMove()
    {
        return isStart && !isPark && !gameEnd;
    }

    /// <summary>
    /// The first press in a direction acts at once and then waits firstDelayTime; repeats in the
    /// same direction wait delayTime. Returns whether the pad acts this frame.
    /// </summary>
    bool padReady(int num, float repeat, float step)
    {
        if(padPressTime > 0)
        {
            padPressTime -= step;
            return false;
        }
        if(pressNum == num)
        {
            padPressTime = repeat;
        }else
        {
            Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);
            padPressTime = firstDelayTime;
        }
        pressNum = num;
        return true;
    }

    void LEFT()
    {
        if(!canMove() || !padReady(1, delayTime, Time.deltaTime)) return;

        // wall_l lies on the +x side, so moving +x is bounded by it.
        if(moveBlock.transform.localPosition.x + GRID.size < wall_l.transform.localPosition.x)
        {
            if(enableMove(moveBlock.transform.localPosition + new Vector3(GRID.size , 0,0)))
            {
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
                moveBlock.transform.localPosition += new Vector3(GRID.size , 0,0);
            }
        }
    }

    void RIGHT()
    {
        if(!canMove() || !padReady(2, delayTime, Time.deltaTime)) return;

        if(moveBlock.transform.localPosition.x - GRID.size > wall_r.transform.localPosition.x)
        {
            if(enableMove(moveBlock.transform.localPosition - new Vector3(GRID.size , 0,0)))
            {
                Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
                moveBlock.transform.localPosition -= new Vector3(GRID.size , 0,0);
            }
        }
    }

    void UP()
    {
        if(!canMove()) return;
        if(padPressTime > 0)
        {
            padPressTime -= Time.deltaTime;
            return;
        }
        padPressTime = pressNum == 4 ? delayTime : firstDelayTime;
        pressNum = 4;

        if(moveBlock.transform.localPosition.y < 480)
        {
            moveBlock.transform.localPosition += new Vector3(0 , GRID.size,0);
        }
    }

    void DOWN()
    {
        // Down repeats faster and counts down at twice the frame time.
        if(!canMove() || !padReady(3, downdelayTime, Time.deltaTime*2f)) return;

        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_btn"),0.4f);
        downMoveBlock();
    }

    void PAD_RELEASE()
    {
        l_btn.SendMessage("OFF");
        r_btn.SendMessage("OFF");
        d_btn.SendMessage("OFF");

        pressNum = 0;
        padPressTime = 0;
    }

    /// <summary>
    /// Rotation with wall kicks, as in AcadeManager: blocked, the piece shifts one cell away from
    /// the nearer wall (type 7 up to two on the +x side) and tries again, else stays.
    /// </summary>
    void ROTATE_PRESS()
    {
        if(!canMove()) return;

        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"),0.5f);

        moveBlock.prepareRot();
        Vector3 start = moveBlock.transform.localPosition;
        List<float> shifts = new List<float>{0};
        if(start.x < -180) shifts.Add(GRID.size);
        else if(start.x > 0)
        {
            shifts.Add(-GRID.size);
            if(moveBlock.blockNum == 7) shifts.Add(-2*GRID.size);
        }

        foreach(float shift in shifts)
        {
            moveBlock.transform.localPosition = start + new Vector3(shift,0,0);
            if(enableMove(moveBlock.transform.localPosition, true))
            {
                moveBlock.rotate();
                return;
            }
        }
        moveBlock.transform.localPosition = start;
    }

    void setHand()
    {
        handBtn.transform.Find("left").GetComponent<UISprite>().enabled = Vars.hand == 1;
        handBtn.transform.Find("right").GetComponent<UISprite>().enabled = Vars.hand == 0;

        setButtonPos();
    }

    void changeHand()
    {
        Vars.hand = Vars.hand == 0 ? 1 : 0;
        PlayerPrefs.SetInt("hand", Vars.hand);
        setHand();
    }

    /// <summary>The pad sits on the left for hand 0 and is mirrored for hand 1, as in AcadeManager.</summary>
    void setButtonPos()
    {
        float half = (Screen.width / 2)*(768*Vars.screenWid / Screen.width);

        if(Vars.hand == 0)
        {
            l_btn.transform.localPosition = new Vector3(-half+149,-459,0);
            r_btn.transform.localPosition = new Vector3(-half+361,-459,0);
            d_btn.transform.localPosition = new Vector3(-half+256,-557,0);
            lotBtn.transform.localPosition = new Vector3(half-147,-505,0);
        }else
        {
            l_btn.transform.localPosition = new Vector3(half-361,-459,0);
            r_btn.transform.localPosition = new Vector3(half-149,-459,0);
            d_btn.transform.localPosition = new Vector3(half-256,-557,0);
            lotBtn.transform.localPosition = new Vector3(-half+147,-505,0);
        }
        boxBtn.transform.localPosition = new Vector3(d_btn.transform.localPosition.x,-459,0);
    }
}
