/*
 * Plays single-player rounds through the GameTest commands and checks level select, the level
 * panel, movement, biting, goals, round end and saved scores. StartLevel opens a level from level
 * select, and Step waits until the head of the line moves, so tests count movement in steps rather
 * than seconds. Head is the line's first grid position, compared with Tile vectors at y 0, while
 * zombie objects stand at tile centres offset 0.5 on x and z. Many checks wait 12 seconds before
 * looking at the round-over screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SingleplayerTests : GameTest
{
    static GameControl Game => GameControl.Instance;
    static TerrainControl Map => TerrainControl.instance;
    static CongaLine Line => GameControl.Instance.local_conga;
    /// <summary>
    /// AssertFreeTiles reads only the first conga_objects.Count of these positions as zombie tiles.
    /// </summary>
    static Vector3 Head => Line.conga_positions[0];
    static Vector3 Tile(int x, int z) => new Vector3(x, 0, z);

    void ToLevelSelect()
    {
        PlayerPrefs.SetInt("how to play", 1);
        Do("wait 0.1", "call GameControl.press_play_singleplayer", "wait 1");
    }

    // from level select; humans at (5, z), the spawn's column in level 1
    void StartLevel(int level, params short[] humans)
    {
        ToLevelSelect();
        Do("call LevelItem[" + level + "].Click", "wait 1");
        foreach (short z in humans) Map.CreateHumanAt(5, z, 0);
    }

    // waits for the line's next step; the frames it took
    int Step(int steps = 1)
    {
        int frames = 0;
        for (int i = 0; i < steps; i++)
            for (var head = Head; Head == head && frames < 300; frames++) Do("wait 0.02");
        return frames;
    }

    /// <summary>
    /// A brain counts as lit only with both a white image and an enabled outline.
    /// </summary>
    static bool Lit(GameObject brain) => brain.GetComponent<Image>().color == Color.white && brain.GetComponent<Outline>().enabled;

    static GameObject LevelButton(int i) => LevelSelectControl.instance.level_buttons[i];

    static bool RoundOver => Game.singleplayer_round_over_splash.gameObject.activeSelf;

    [Fact]
    public void LevelSelectShowsEachLevelWithItsBrainsAndBackGoesToMenu()
    {
        PlayerPrefs.SetInt("score0", 10);
        ToLevelSelect();
        // Levels are listed in order; score0 of 10 reaches level 1's first two goals, 5 and 10, so
        // 2 of the 9 brains in all are counted and its first two icons are lit.
        Assert.Contains(string.Join(Environment.NewLine, "number: 1", "number: 2", "number: 3"), Screen);
        Assert.Contains("text_brains_collected: 2 /9", Screen);
        var brains = Enumerable.Range(1, 3).Select(j => Lit(LevelButton(0).transform.Find("GameObject").Find("brain" + j).gameObject));
        Assert.Equal(new[] { true, true, false }, brains);
        // Level 3 is dimmed to 0.4 because level 2 has no saved score, while levels 1 and 2 are
        // fully opaque.
        Assert.Equal(new[] { 1f, 1f, 0.4f }, Enumerable.Range(0, 3).Select(i => LevelButton(i).GetComponent<CanvasGroup>().alpha));

        Do("call LevelSelectControl.ClickBack", "wait 1");
        Assert.StartsWith("scene: Menu", Screen);
    }

    [Fact]
    public void LevelOneShowsItsPanelThenWalksFromTheSpawnUnderTheSnow()
    {
        StartLevel(0);
        // Level 1 starts at score 1 with goals 5, 10 and 15, and the goal text shows /5 until the
        // first goal is reached.
        foreach (var text in new[] { "level_num: Level 1", "level_name: Graveyard", "num1: 5", "num2: 10", "num3: 15", "SP_goal_text: /5", "text_score: 1" })
            Assert.Contains(text, Screen);
        Do("wait 2");
        // After two seconds the head is at the spawn (5, 4); two steps up the z axis put it at (5,
        // 6), with the snow 7 units above it.
        Assert.Equal(Tile(5, 4), Head);

        Step(2);
        Do("wait 0.04");
        Assert.Equal(Tile(5, 6), Head);
        Assert.Equal(Head + Vector3.up * 7, Host.Find("snow_scr").transform.position);
    }

    [Fact]
    public void TappingASideOfTheScreenTurnsTheLine()
    {
        StartLevel(0);
        Step();
        // Select is lazy, so each tap and its step run in order only when ToList enumerates; from
        // (5, 5) a right tap gives (6, 5), a low tap (6, 4), a left tap (5, 4) and a high tap (5,
        // 5).
        var path = new[] { "tap 0.9 0.5", "tap 0.5 0.1", "tap 0.1 0.5", "tap 0.5 0.9" }.Select(tap => { Do(tap); Step(); return Head; });
        Assert.Equal(new[] { Tile(6, 5), Tile(6, 4), Tile(5, 4), Tile(5, 5) }, path.ToList());
    }

    [Fact]
    public void BitingHumansCountsTheScoreLightsTheFirstBrainAndSpeedsTheLineUp()
    {
        // The first step reaches (5, 5) and the second bites at (5, 6) and is timed; three more
        // bites give a score of 1 + 4 = 5, so the goal text moves on to /10 and the first brain
        // lights.
        StartLevel(0, 6, 7, 8, 9);
        int humans = Map.list_human_objects.Count;
        Step();
        int slow = Step();
        Step(3);
        Assert.Contains("text_score: 5", Screen);
        Assert.Contains("SP_goal_text: /10", Screen);
        Assert.Equal(new[] { true, false, false }, Game.mini_brains.Select(Lit));
        // The human list keeps its size, while each bitten tile in the grid is emptied.
        Assert.Equal(humans, Map.list_human_objects.Count);
        Assert.All(new[] { 6, 7, 8, 9 }, z => Assert.Null(Map.human_objects[5, z]));
        Assert.True(Step() < slow);
    }

    [Fact]
    public void DyingAboveTheFirstGoalSavesTheHighscoreAndCountsTheCoinsIn()
    {
        StartLevel(0, 5, 6, 7, 8, 9);
        var coins = new List<string>();
        // For 600 x 0.02 = 12 seconds every distinct text of the coin counter is recorded, so the
        // count-up can be checked value by value.
        for (int i = 0; i < 600; i++, Do("wait 0.02"))
            if (coins.LastOrDefault() != Game.text_roundover_coins.text) coins.Add(Game.text_roundover_coins.text);
        Assert.Contains("new_highscore: New Highscore!", Screen);
        // Earnings are 1.8 times the score, truncated: a score of 6 gives (int)10.8 = 10, so the
        // counter must show every value from 875 to 885 and the balance must end at 885.
        int earned = (int)(1.8f * Line.score);
        Assert.Contains("<color=#ffffff>+" + earned + " coins</color>", coins);
        var counted = coins.Where(c => c.Contains("coins:")).Select(c => int.Parse(c.Split(' ').Last()));
        Assert.Equal(Enumerable.Range(875, earned + 1), counted.Distinct());
        Assert.Equal(875 + earned, PlayerPrefs.GetInt("coins"));
        Assert.Equal(Line.score, PlayerPrefs.GetInt("score0"));
    }

    [Fact]
    public void DyingBelowTheFirstGoalShowsTheOldHighscoreAndEarnsNoCoins()
    {
        PlayerPrefs.SetInt("score0", 3);
        // One human makes the score 2, below both the goal of 5 and the saved 3, so no coins are
        // earned and the old highscore stays.
        StartLevel(0, 5);
        Do("wait 12");
        Assert.Contains("new_highscore: Highscore: 3", Screen);
        Assert.Contains("text_roundover_coins: +0 coins", Screen);
        Assert.Equal(875, PlayerPrefs.GetInt("coins"));
        Assert.Equal(3, PlayerPrefs.GetInt("score0"));
    }

    [Fact]
    public void NextStartsTheNextLevel()
    {
        StartLevel(0);
        // Level 2 starts at its spawn (10, 3) and moves right.
        Do("wait 12", "call GameControl.Press_singleplayer_next", "wait 1");
        Assert.Contains("level_num: Level 2", Screen);
        Assert.Contains("level_name: Crossroads", Screen);
        Assert.False(RoundOver);
        Assert.Equal(Tile(10, 3), Head);
        Step();
        Assert.Equal(Tile(11, 3), Head);
    }

    [Fact]
    public void NextAfterTheLastLevelShowsAPopupWhoseOkGoesToMenu()
    {
        // Saved scores for levels 1 and 2 let level 3 be started.
        PlayerPrefs.SetInt("score0", 5);
        PlayerPrefs.SetInt("score1", 8);
        StartLevel(2);
        Do("wait 12", "call GameControl.Press_singleplayer_next", "wait 1");
        Assert.Contains("popup_text: You have finished every level!", Screen);

        Do("call PopupControl.press_ok", "wait 1");
        Assert.StartsWith("scene: Menu", Screen);
        Assert.DoesNotContain("popup_text", Screen);
    }

    [Fact]
    public void RedoStartsTheLevelAgain()
    {
        StartLevel(0, 5);
        // Redo resets the score to 1 and puts the head back at the spawn (5, 4).
        Do("wait 12", "call GameControl.Singleplayer_redo_level", "wait 0.5");
        Assert.False(RoundOver);
        Assert.Contains("text_score: 1", Screen);
        Assert.Equal(Tile(5, 4), Head);
        Step();
        Assert.Equal(Tile(5, 5), Head);
    }

    /// <summary>
    /// Both buttons leave the round: the score GUI is hidden and the round-over coin text is gone
    /// from the screen.
    /// </summary>
    [Theory]
    [InlineData("Press_singleplayer_menu", "Menu")]
    [InlineData("Press_singleplayer_shop", "Costumes")]
    public void MenuAndShopLeaveTheRound(string button, string scene)
    {
        StartLevel(0);
        Do("wait 12", "call GameControl." + button, "wait 1");
        Assert.StartsWith("scene: " + scene, Screen);
        Assert.False(Game.GUI_Score.activeSelf);
        Assert.DoesNotContain("text_roundover_coins", Screen);
    }

    [Fact]
    public void AScoreSavedUnlocksTheNextLevelInLevelSelect()
    {
        // Four humans bring the score to 5, level 1's first goal, which is enough to unlock level
        // 2.
        StartLevel(0, 5, 6, 7, 8);
        Do("wait 12", "call GameControl.Press_singleplayer_menu", "wait 1", "call GameControl.press_play_singleplayer", "wait 1");
        Assert.Equal(1f, LevelButton(1).GetComponent<CanvasGroup>().alpha);

        Do("call LevelItem[1].Click", "wait 1");
        Assert.Contains("level_num: Level 2", Screen);
    }

    [Fact]
    public void TheMapFileGivesKillTilesSpawnsAndStartDirections()
    {
        Func<int, int, CongaLine.direction> dir = (x, z) => (CongaLine.direction)Map.scenicRotation[x, z];
        Do("wait 0.1");
        // Rows run from the top of the text down to z 0, so with four rows row r is z = 3 - r and
        // the column is x. The map is 5 wide, set by its longest rows. The second row has only
        // four characters, so its missing cell (4, 2) is a kill tile. S at row 1, column 2 is the
        // spawn (2, 2), and e at row 2, column 1 is the multiplayer spawn (1, 1). The six non-wall
        // cells of rows 1 and 2, S and e included, are spawnable.
        Map.LoadMap(System.Text.Encoding.UTF8.GetBytes("#####\r\n#.S.\r\n#e..#\r\n#####\r\n"), true);
        Assert.Equal((5, 4), (Map.killMap.GetLength(0), Map.killMap.GetLength(1)));
        Assert.True(Map.killMap[0, 2] && Map.killMap[4, 2] && Map.killMap[2, 3] && Map.killMap[2, 0]);
        Assert.False(Map.killMap[1, 2] || Map.killMap[3, 1]);
        Assert.Equal((2, 2, CongaLine.direction.up), (Map.spawnX, Map.spawnZ, dir(2, 2)));
        Assert.Equal((new Vector2(1, 1), CongaLine.direction.right), (Map.mp_spawns.Single(), dir(1, 1)));
        Assert.Equal(6, Map.can_spawn_humanoids_here.Count);

        // The level 2 spawn checked here is the one NextStartsTheNextLevel expects.
        Map.LoadMap((Resources.Load("Levels/level2") as TextAsset).bytes, true);
        Assert.Equal((10, 3, CongaLine.direction.right), (Map.spawnX, Map.spawnZ, dir(10, 3)));
        Assert.Equal((new Vector2(3, 10), CongaLine.direction.left), (Map.mp_spawns.Single(), dir(3, 10)));
        Assert.True(Map.killMap[6, 12] && Map.killMap[2, 7] && !Map.killMap[3, 7]);
    }

    // every tile that is no kill tile, no zombie's and no human's, once
    static void AssertFreeTiles()
    {
        // Human tiles come from their transforms minus the 0.5 centre offset.
        var taken = Line.conga_positions.Take(Line.conga_objects.Count).Select(p => new Vector2(p.x, p.z))
            .Concat(Map.list_human_objects.Select(h => new Vector2(h.transform.position.x - 0.5f, h.transform.position.z - 0.5f)));
        var expected = new List<Vector2>();
        for (int x = 0; x < Map.killMap.GetLength(0); x++)
            for (int z = 0; z < Map.killMap.GetLength(1); z++)
                if (!Map.killMap[x, z] && !taken.Contains(new Vector2(x, z))) expected.Add(new Vector2(x, z));
        // Both lists are sorted by x * 100 + y, which keeps the order right while y stays below
        // 100, so any tile that is missing, extra or listed twice fails.
        Assert.Equal(expected.OrderBy(v => v.x * 100 + v.y), Map.can_spawn_humanoids_here.OrderBy(v => v.x * 100 + v.y));
    }

    [Fact]
    public void ABiteGrowsTheLineOnTheNextStepAndKeepsTheFreeTilesRight()
    {
        StartLevel(0, 5);
        AssertFreeTiles();
        Step();
        // The bite at (5, 5) raises the score at once; the new zombie joins one step later at the
        // centre of the tile the head left, (5.5, 0, 5.5), and the flag clears on the following
        // step.
        Assert.Equal(2, Line.score);
        Assert.Single(Line.conga_objects);
        Assert.Null(Map.human_objects[5, 5]);
        AssertFreeTiles();

        Step();
        Assert.True(Line.added_tail_zombie);
        Assert.Equal(2, Line.conga_objects.Count);
        Assert.Equal(new Vector3(5.5f, 0, 5.5f), Line.conga_objects[1].transform.position);
        AssertFreeTiles();
        Step();
        Assert.False(Line.added_tail_zombie);
        AssertFreeTiles();
    }

    [Fact]
    public void AKillTileInsideTheMapEndsTheRound()
    {
        StartLevel(0);
        // Four steps up reach (5, 8), and two steps left reach (3, 8), where the round ends within
        // 1.1 seconds.
        Step(4);
        Do("tap 0.1 0.5");
        Step(2);
        Do("wait 1.1");
        Assert.True(RoundOver);
        Assert.Equal(Tile(3, 8), Head);
    }

    [Fact]
    public void WalkingIntoItsOwnLineEndsTheRound()
    {
        StartLevel(0, 5, 6, 7, 8);
        // After four bites and five steps the body runs up column 5 to (5, 9); right, down and
        // left bring the head back onto (5, 8), which is no kill tile, so the line's own body ends
        // the round.
        Step(5);
        foreach (var tap in new[] { "tap 0.9 0.5", "tap 0.5 0.1", "tap 0.1 0.5" }) { Do(tap); Step(); }
        Assert.Equal(Tile(5, 8), Head);
        Assert.False(Map.killMap[5, 8]);
        Do("wait 1.1");
        Assert.True(RoundOver);
    }

    [Fact]
    public void TheLineNeverTurnsStraightBackOnceItHasMoved()
    {
        StartLevel(0);
        // Once the line has moved up, a down tap is ignored and the head keeps going to (5, 6).
        Step();
        Do("tap 0.5 0.1");
        Step();
        Assert.Equal(Tile(5, 6), Head);
    }

    [Fact]
    public void EachGoalLightsItsBrainAndOnlyAHigherScoreIsSaved()
    {
        // The goals are replaced before the level loads, so bites scoring 2, 3 and 4 each reach
        // the next goal; the goal text then advances and one more brain lights, and after all
        // three goals the goal text is empty.
        Map.level_goals[0] = new[] { 2, 3, 4 };
        StartLevel(0, 5, 6, 7);
        var goals = Enumerable.Range(0, 3).Select(i => { Step(); return Game.SP_goal_text.text + " " + string.Concat(Game.mini_brains.Select(b => Lit(b) ? "*" : "-")); });
        Assert.Equal(new[] { "/3 *--", "/4 **-", " ***" }, goals.ToList());
        Do("wait 12");
        int best = Line.score;
        Assert.Equal(best, PlayerPrefs.GetInt("score0"));

        // The redo places no humans, and the saved best and the shown highscore must both be
        // unchanged after it.
        Do("call GameControl.Singleplayer_redo_level", "wait 12");
        Assert.Contains("new_highscore: Highscore: " + best, Screen);
        Assert.Equal(best, PlayerPrefs.GetInt("score0"));
    }

    [Fact]
    public void ALevelIsLockedUntilThePreviousLevelHasABrain()
    {
        // A score of 4 is below level 1's first goal of 5, so level 2 is dimmed, clicking it stays
        // in level select, and the outro context is set to return there.
        PlayerPrefs.SetInt("score0", 4);
        ToLevelSelect();
        Assert.Equal(0.4f, LevelButton(1).GetComponent<CanvasGroup>().alpha);
        Do("call LevelItem[1].Click", "wait 1");
        Assert.StartsWith("scene: Level Select", Screen);
        Assert.Equal(GameControl.outro_context.goto_level_select, Game.outro_context_t);
    }
}
