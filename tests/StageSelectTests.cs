// Stage select (S1, S2) and the level maps (P1).
using System.Linq;
using SA.Common.Pattern;
using UnityEngine;
using Xunit;

public class StageSelectTests
{
    static StageBtn Stage(int n) => Scene.Find<StageBtn>("STAGE " + n);

    static void Open(int curLevel, bool isTest = false)
    {
        // An extra first load happens only while screenWid is still 0.
        if (Vars.screenWid == 0) Scene.Load("StageSelect");
        Vars.curLevel = curLevel;
        // isTest is set only during the load and the one-second wait, then cleared so later loads
        // in the run see normal play.
        Vars.isTest = isTest;
        Scene.Load("StageSelect");
        Scene.Do("wait 1");
        Vars.isTest = false;
    }

    [Fact]
    public void S1_GridOpensClearedStagesMarksTheCurrentAndScrollsToItsRow()
    {
        // With curLevel 9, stage 9 shows as cleared (01), stage 10 as next (02) and stage 11 as
        // locked (03, no number).
        Open(9);
        Assert.Equal(40, StageSelectScene.Panel.btns.transform.childCount);
        Assert.Equal("levelselect_01", Stage(9).stageImg.spriteName);
        Assert.Equal("levelselect_02", Stage(10).stageImg.spriteName);
        Assert.Equal("levelselect_03", Stage(11).stageImg.spriteName);
        Assert.False(Stage(11).stageTxt.enabled);
        // Stage 10 sits at (-75, 0) in the grid, and the spring scrolls to y 280 for its row.
        Assert.Equal((-75f, 0f), (Stage(10).transform.localPosition.x, Stage(10).transform.localPosition.y));
        Assert.Equal(280, StageSelectScene.Panel.spring.transform.localPosition.y);
        // In test mode even stage 40 is open and clickable.
        Open(0, true);
        Assert.Equal("levelselect_01", Stage(40).stageImg.spriteName);
        Assert.NotNull(Stage(40).GetComponent<BoxCollider>());
    }

    [Fact]
    public void S2_OpenStageLoadsLevel2_LockedIgnoresClick_BackAndStore()
    {
        Open(1);
        int loads = EngineHost.SceneLoads.Count;
        // A locked stage takes no click and starts no scene load.
        Assert.Contains("no click reaches", Scene.Do("click \"STAGE 3\""));
        Assert.Equal(loads, EngineHost.SceneLoads.Count);
        Scene.Do("send SelectStagePanel getHexa");
        Assert.EndsWith("hexa2", EngineHost.OpenedUrls.Last());
        // An open stage sets selectLevel and loads Level2.
        Scene.Do("click \"STAGE 2\"");
        Assert.Equal(2, Vars.selectLevel);
        Assert.Equal("Level2", EngineHost.CurrentScene);
        Open(1);
        // Escape from stage select returns to Title.
        Scene.Do("key Escape");
        Assert.Equal("Title", EngineHost.CurrentScene);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void P1_MapsLoadLevelCellsAsIs_ArcadeCellsOverTen_MissingChangesNothing()
    {
        Open(0);
        Levels levels = Singleton<Levels>.Instance;
        // LoadLevel keeps map values as stored: 51, 20 and 0, with mission and speed as text.
        levels.LoadLevel(14);
        Assert.Equal(51, levels.cubes[3, 1]);
        Assert.Equal(20, levels.cubes[0, 0]);
        Assert.Equal(0, levels.cubes[0, 5]);
        Assert.Equal("4_1", levels.mission["mission1"].ToString());
        Assert.Equal("32", levels.status["startSpeed"].ToString());
        // Load reads map 11 into the same cubes field.
        levels.Load(11);
        Assert.Equal(new[] { 1, 3, 5, 7, 0, 3 }, Enumerable.Range(0, 6).Select(c => levels.cubes[0, c]));
        int[,] before = levels.cubes;
        // For a missing map, cubes stays the same array with the same values, such as map 11's 7
        // at [0, 3].
        levels.LoadLocal("LEVEL/", 99);
        Assert.Same(before, levels.cubes);
        Assert.Equal(7, levels.cubes[0, 3]);
    }
}
