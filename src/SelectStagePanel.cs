/*
 * Builds the stage-select grid with one button per stage in rows of four. Stages past the player's
 * progress are locked, and the view scrolls so the current stage is visible. The screen scale
 * factor is computed once in Awake and then sets the background width. A tapped button reports
 * back through setStage, which stores the choice and loads the level scene. Escape returns to the
 * title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectStagePanel : MonoBehaviour
{
    public GameObject bgObj;
    public GameObject btns;
    public GameObject btnPrefab;
    public GameObject bg;
    public SpringPanel spring;
    public UISprite dragBg;

    StageBtn[] stagebtns = new StageBtn[1];

    void Awake()
    {
        if (Vars.screenWid == 0)
        {
            // Compares the ideal height-to-width ratio of 800/480 with the screen's own. A 1920 by
            // 1080 portrait screen gives 1.667 / 1.778 = 0.94, which is kept. A 2340 by 1080
            // screen gives 0.77, which is below 0.91, so the scale is pinned to 1 and resize is
            // set.
            float idealWidth = (800.0f / 480.0f);
            float curWidth = (float)Screen.height / Screen.width;
            Vars.screenWid = idealWidth / curWidth;
            if (Vars.screenWid < 0.91f)
            {
                Vars.screenWid = 1.0f;
                Vars.resize = true;
            }
            Vars.loadVars();
        }
    }
    void Start()
    {
        foreach (Transform child in btns.transform)
        {
            Destroy(child.gameObject);
        }

        bgObj.transform.localScale = new Vector3(Vars.screenWid, 1, 1);

        stagebtns = new StageBtn[Vars.maxStage];
        float firstX = -230;
        float firstY = 320;
        float margin = 155;

        for (int i = 0; i < Vars.maxStage; i++)
        {


            GameObject stage = NGUITools.AddChild(btns, btnPrefab);
            stage.name = "STAGE " + (i + 1);
            StageBtn stageB = stage.GetComponent<StageBtn>();
            stageB.stageNum = i + 1;
            stageB.stageTxt.text = stageB.stageNum.ToString();
            stagebtns[i] = stageB;
            // Compares the zero-based index with curLevel. With curLevel 3, stages 1 to 3 are open
            // and stage 4 is current.
            if (i == Vars.curLevel)
            {
                stageB.stageSet(i + 1, false, true);
            }
            else if (i < Vars.curLevel)
            {
                stageB.stageSet(i + 1, false, false);
            }
            else
            {
                // Test mode leaves every later stage open.
                if (Vars.isTest)
                {
                    stageB.stageSet(i + 1, false, false);
                }
                else
                {
                    stageB.stageSet(i + 1, true, false);
                }
            }

            if (i > 0 && i % 4 == 0)
            {
                firstY -= 160;
            }
            dragBg.height = (Vars.maxStage / 4) * 160;



            stage.transform.localPosition = new Vector3(firstX + (i % 4) * margin, firstY, 0);
        }


        // The scroll target is the current row times 160, capped at the content height minus 960
        // and lowered by 40 when positive. With 100 stages and curLevel 30, this gives 7 * 160 -
        // 40 = 1080.
        int scrollPoint = (Vars.curLevel / 4) * 160;

        if (scrollPoint > (Vars.maxStage / 4) * 160 - 960)
        {
            scrollPoint = (Vars.maxStage / 4) * 160 - 960;
        }

        if (scrollPoint > 0)
        {
            scrollPoint -= 40;
        }

        spring.target.y = scrollPoint;
        spring.enabled = true;
    }

    void setStage(int stageNum)
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
        Vars.selectLevel = stageNum;
        SceneManager.LoadScene("Level2");
    }
    void backMenu()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
        SceneManager.LoadScene("Title");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            backMenu();
        }
    }

    void getHexa()
    {
        Singleton<AudioManager>.Instance.Play(Vars.soundSource.getSnd("snd_rot"), 0.5f);
        Application.OpenURL("market://details?id=com.example.hexa2");
    }
}
