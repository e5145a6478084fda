/*
 * Drives the multiplayer lobby and rounds through host commands: connecting, choosing a username,
 * invites, matchmaking against an AI competitor, and round ends with their rewards. Other tests
 * build conga lines by hand with Line, place them on a small map with Ai, and check single AI
 * steps and line collisions directly. ToLobby and ToRound preset PlayerPrefs so that a test starts
 * at the point it checks. Watch samples a text every 0.02 s to see a countdown or a sequence of
 * stages in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MultiplayerTests : GameTest
{
    static mp_menu_control Lobby => mp_menu_control.Instance;
    static GameControl Game => GameControl.Instance;
    /// <summary>
    /// Read afresh on each use, so it follows other_conga after a dead line is replaced.
    /// </summary>
    static Vector3 AiHead => Game.other_conga.conga_positions[0];

    // z counts from 0 at the bottom row
    const string Walled = "#######\n#.#...#\n#.#...#\n#.....#\n#######";

    /// <summary>
    /// Each line only has to appear somewhere in the Show output; their order is not checked.
    /// </summary>
    void Sees(params string[] lines)
    {
        foreach (var line in lines) Assert.Contains(line, Screen);
    }

    /// <summary>
    /// Skips how to play and the username window; mp-games sets the level shown, and 2 seconds
    /// covers the connection latency.
    /// </summary>
    void ToLobby(int games = 0)
    {
        PlayerPrefs.SetInt("how to play", 1);
        PlayerPrefs.SetString("username", "Zed");
        PlayerPrefs.SetInt("mp-games", games);
        Do("wait 0.1", "call MenuController.goto_multiplayer", "wait 2");
    }

    /// <summary>
    /// Sixteen seconds lets the search, the lobby countdown and the round countdown all run out.
    /// </summary>
    void ToRound(int games = 0)
    {
        ToLobby(games);
        Do("call mp_menu_control.press_play_now", "wait 16");
    }

    // the values a text takes, in order, while the game runs until done
    List<string> Watch(System.Func<string> text, System.Func<bool> done)
    {
        // Runs at most 1000 steps of 0.02 s, 20 seconds in all. A value reappearing later is not
        // added again, and a text of "" makes this a plain wait until done.
        var seen = new List<string>();
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Do("wait 0.02");
            string t = Regex.Replace(text(), "<[^>]*>", "");
            if (t != "" && !seen.Contains(t)) seen.Add(t);
        }
        return seen;
    }

    /// <summary>
    /// Init gives the line only its head, costume 0 and a score of 1.
    /// </summary>
    static CongaLine Line(int x, int z)
    {
        var line = new GameObject().AddComponent<CongaLine>();
        line.Init((short)x, (short)z, 0);
        return line;
    }

    static Vector3 Tile(int x, int z) => new Vector3(x, 0, z);

    // the AI's first step on that map, humans given as x, z pairs
    static IEnumerator Ai(string map, CongaLine ai, CongaLine player, params int[] humans)
    {
        // Loads the map, installs the lines as other_conga and local_conga, places humans of type
        // 0, and runs the AI's first step. The enumerator it returns lets a test run further steps
        // with MoveNext.
        TerrainControl.instance.LoadMap(Encoding.UTF8.GetBytes(map), true);
        Game.other_conga = ai;
        Game.local_conga = player;
        for (int i = 0; i < humans.Length; i += 2) TerrainControl.instance.CreateHumanAt((short)humans[i], (short)humans[i + 1], 0);
        var steps = AI_control.instance.fake_movement();
        steps.MoveNext();
        return steps;
    }

    [Fact]
    public void FirstVisitShowsHowToPlayThenConnectsAndSavesANewUsername()
    {
        // This is a first visit, so how to play shows; after three presses and 0.8 s the lobby is
        // still connecting.
        Do("wait 0.1", "call MenuController.goto_multiplayer", "wait 1");
        Sees("how_to_play_text");
        Do("call GameControl.how_to_play_press_next", "call GameControl.how_to_play_press_next", "call GameControl.how_to_play_press_next", "wait 0.8");
        Sees("scene: Multiplayer Menu", "loading_splash_text: Connecting to server");

        Do("wait 0.5", "call mp_menu_control.PressAcceptUsername");
        Sees("new_username_window_header: Choose your username:");
        Assert.DoesNotContain("splash", Screen);
        // A two-letter name is refused with a popup.
        Do("type mp_menu_control.input_username Ze", "call mp_menu_control.PressAcceptUsername");
        Sees("popup_text: Your username needs at least 3 letters.");

        // GameServer accepts any name while connected, and the answer comes within the one-second
        // wait.
        Do("call PopupControl.press_ok", "type mp_menu_control.input_username Zed", "call mp_menu_control.PressAcceptUsername", "wait 1");
        Assert.Equal("Zed", PlayerPrefs.GetString("username"));
        Assert.False(Lobby.new_username_window.activeSelf);
        Sees("text_username: Zed", "text_my_level: level 1", "0% to level 2", "text_coins: coins: 875");
        Assert.Equal("rank 2", Lobby.mp_rank_self.sprite.name);
    }

    [Fact]
    public void CancellingTheUsernameReturnsToTheMenu()
    {
        PlayerPrefs.SetInt("how to play", 1);
        // Cancelling the username leaves for the Menu and disconnects.
        Do("wait 0.1", "call MenuController.goto_multiplayer", "wait 2", "call mp_menu_control.PressCancelUsername", "wait 1");
        Sees("scene: Menu");
        Assert.False(GameServer.connected);
    }

    [Fact]
    public void PlayNowFindsAnAiCompetitorAndStartsTheRound()
    {
        ToLobby(3);
        Do("call mp_menu_control.press_play_now", "wait 1.3");
        // After 1.3 s the menu is still searching; after a further 2.6 s no competitor is shown
        // yet, and 0.8 s later one is.
        Assert.Equal(mp_menu_control.menu_state.show_searching, Lobby.menu_state_t);
        Do("wait 2.6");
        Assert.DoesNotContain("text_username_other", Screen);

        Do("wait 0.8");
        var ai = AI_control.instance.curr_fake_competitor;
        Sees("text_username_other: " + ai.name, "text_other_level: level " + ai.level, "costume: " + Game.humanoids[ai.costume].name);
        Assert.InRange(ai.level, 1, 5);
        Assert.NotEqual(GameControl.humanoid_type.premium, Game.humanoids[ai.costume].type);
        Assert.Equal("rank " + (ai.level + 1), Lobby.mp_rank_other.sprite.name);
        // The lobby counts down from 5 until the Play scene loads, then the round counts 3, 2, 1
        // before GO!.
        Assert.Equal(new[] { "Starting in 5", "Starting in 4", "Starting in 3", "Starting in 2", "Starting in 1" },
            Watch(() => Lobby.text_countdown.text, () => Engine.sceneName == "Play"));

        Assert.Equal(new[] { "3", "2", "1" }, Watch(() => Game.text_mp_countdown.text, () => Game.mp_round_start_text.text == "GO!"));
        Sees("mp_time_remaining: 1:24");
        Vector3 mine = Game.local_conga.conga_positions[0], other = AiHead;
        // After 1.2 s both heads have left their starting tiles.
        Do("wait 1.2");
        Assert.NotEqual(mine, Game.local_conga.conga_positions[0]);
        Assert.NotEqual(other, AiHead);
    }

    [Fact]
    public void PlayersLineDiesOnAKillTileAndGetsBackUpWithScoreOne()
    {
        ToRound();
        var dead = Game.local_conga;
        // The player never steers, so the line walks until it dies on a kill tile.
        Watch(() => "", () => dead.mp_death);
        Assert.True(TerrainControl.instance.killMap[(int)dead.conga_positions[0].x, (int)dead.conga_positions[0].z]);
        Sees("text_score_mp: 1");

        // The 3.1 s wait passes time_dead_mp of 3 s; the new line starts at score 1, one tile in
        // +x from where the dead line lay.
        Do("tap 0.9 0.5", "wait 3.1");
        Assert.False(Game.local_conga.mp_death);
        Assert.Equal(1, Game.local_conga.score);
        Assert.Equal(Tile(dead.prevX + 1, dead.prevZ), Game.local_conga.conga_positions[0]);
    }

    [Fact]
    public void LineDeadWhenTheRoundEndsStaysDown()
    {
        ToRound();
        var dead = Game.local_conga;
        Watch(() => "", () => dead.mp_death);
        // The round ends while the line is down, so after the same wait it is not replaced.
        NetworkInterface.Instance.game_end(1, 1);
        Do("wait 3.1");
        Assert.Same(dead, Game.local_conga);
    }

    [Theory]
    [InlineData(0, 2, "+49 exp!|Level up!|Rank up!|+31 coins!")]
    [InlineData(3, 3, "+49 exp!|+31 coins!")]
    [InlineData(15, 10, "+49 exp!|Level up!|+31 coins!")]
    public void RoundEndCountsExpLevelRankAndCoinsIntoTheLobby(int games, int level, string stages)
    {
        // Winning 3 to 1 pays 3 * 2 + 25 = 31 coins in every case, taking 875 to 906.
        ToRound(games);
        NetworkInterface.Instance.game_end(3, 1);
        Sees("text_mp_winner: You win!", "mp_round_start_text: Round Over!");

        Do("wait 2", "call GameControl.press_mp_continue_after_round", "wait 1");
        // The experience stages appear in order until the buttons show; whether a level-up or
        // rank-up stage appears depends on the games already played.
        Assert.Equal(stages.Split('|'), Watch(() => Lobby.exp_text.text, () => Lobby.menu_state_t == mp_menu_control.menu_state.show_buttons));
        Assert.True(Lobby.MP_buttons.gameObject.activeSelf);
        Sees("text_my_level: level " + level, "text_coins: coins: 906");
        // The rank is level + 1, clamped to at most 10.
        Assert.Equal("rank " + Mathf.Clamp(level + 1, 1, 10), Lobby.mp_rank_self.sprite.name);
        Assert.Equal(games + 1, PlayerPrefs.GetInt("mp-games"));
        Assert.Equal(906, PlayerPrefs.GetInt("coins"));
    }

    [Theory]
    [InlineData(5, 3, "You win!", 35)]
    [InlineData(2, 4, "{0} wins!", 4)]
    [InlineData(2, 2, "Draw!", 4)]
    public void GameEndNamesTheWinnerAndPaysTheCoins(int mine, int other, string winner, int coins)
    {
        ToRound();
        NetworkInterface.Instance.game_end((short)mine, (short)other);
        // {0} is filled with the AI competitor's name for a loss.
        Assert.Equal(string.Format(winner, AI_control.instance.curr_fake_competitor.name), Game.text_mp_winner.text);
        Assert.Equal(875 + coins, PlayerPrefs.GetInt("coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("mp-games"));
    }

    [Fact]
    public void CancelMatchmakingReturnsToTheButtonsAndNoMatchStarts()
    {
        // Cancelling after 1.5 s returns to the buttons, and ten more seconds start no match.
        ToLobby();
        // a second tap before the buttons hide starts no second search
        Do("call mp_menu_control.press_play_now", "wait 0.2", "call mp_menu_control.press_play_now", "wait 1.3", "call mp_menu_control.press_cancel_matchmaking");
        Assert.True(Lobby.MP_buttons.gameObject.activeSelf);
        Assert.False(Lobby.MP_buttons_waiting.gameObject.activeSelf);
        Do("wait 10");
        Assert.Equal(mp_menu_control.menu_state.show_buttons, Lobby.menu_state_t);
        Assert.DoesNotContain("text_username_other", Screen);
        Sees("scene: Multiplayer Menu");
    }

    [Fact]
    public void InviteIgnoresOnesOwnNameAndReportsAnotherAsNotOnline()
    {
        ToLobby();
        // Inviting one's own name sends nothing: no popup and no splash.
        Do("call mp_menu_control.Press_Invite", "type mp_menu_control.input_username Zed", "call mp_menu_control.PressAcceptUsername", "wait 1");
        Sees("new_username_window_header: Username of the person you wish to invite:");
        Assert.DoesNotContain("popup_text", Screen);
        Assert.DoesNotContain("splash", Screen);

        Do("type mp_menu_control.input_username Bob", "call mp_menu_control.PressAcceptUsername");
        Sees("loading_splash_text: Sending Invite");
        // The 0.6 s wait passes the 0.5 s latency, after which the invite reports Bob as not
        // reached.
        Do("wait 0.6");
        Sees("popup_text: Bob is not online.");
        Assert.DoesNotContain("splash", Screen);

        Do("call PopupControl.press_ok", "call mp_menu_control.PressCancelUsername");
        Assert.False(Lobby.new_username_window.activeSelf);
        Sees("text_username: Zed");
    }

    [Fact]
    public void BackDisconnectsAndReturnsToTheMenu()
    {
        ToLobby();
        Do("call mp_menu_control.press_back", "wait 1");
        Sees("scene: Menu");
        Assert.False(GameServer.connected);
    }

    [Fact]
    public void CostumeShopsBackReturnsToTheLobby()
    {
        ToLobby();
        Do("call mp_menu_control.press_costume_shop", "wait 1");
        Sees("scene: Costumes");
        Do("call shop_controller.press_back", "wait 1");
        Sees("scene: Multiplayer Menu", "text_username: Zed");
    }

    [Fact]
    public void OfflineServerFailsWithAPopupWhoseOkReturnsToTheMenu()
    {
        // Set before ToLobby so that the connection attempt fails.
        GameServer.online = false;
        ToLobby();
        Sees("popup_text: Could not connect to the server.");
        Assert.DoesNotContain("splash", Screen);
        Do("call PopupControl.press_ok", "wait 1");
        Sees("scene: Menu");
    }

    [Theory]
    [InlineData(0, "level 1", "rank 2")]
    [InlineData(1, "level 2", "rank 3")]
    [InlineData(30, "level 18", "rank 10")]
    public void LobbyShowsLevelAndRankFromGamesPlayed(int games, string level, string rank)
    {
        // Examples: 0 games gives level 1 and 1 game gives level 2; 30 games gives level 18, and
        // its rank is capped at 10.
        ToLobby(games);
        Sees("text_my_level: " + level);
        Assert.Equal(rank, Lobby.mp_rank_self.sprite.name);
    }

    [Fact]
    public void AiHeadsForTheNearestHumanAndBitesIt()
    {
        // On Walled, the human at (3, 1) lies 2 tiles from the AI's head at (3, 3) and the one at
        // (5, 1) lies 4, so the first step goes to (3, 2). The second step bites, raising the
        // score to 2.
        var steps = Ai(Walled, Line(3, 3), Line(5, 3), 5, 1, 3, 1);
        Assert.Equal(Tile(3, 2), AiHead);
        steps.MoveNext();
        Assert.Equal(2, Game.other_conga.score);
        Assert.Equal("2", Game.text_score_mp_other.text);
        Assert.Equal(2, TerrainControl.instance.list_human_objects.Count);
    }

    [Fact]
    public void AiStepsOnlyWhereItSurvives()
    {
        // The wall at (2, 2) blocks the way to the human, so the AI steps down to (1, 1).
        Ai(Walled, Line(1, 2), Line(5, 3), 3, 2);
        Assert.Equal(Tile(1, 1), AiHead);

        // This line's head is at (3, 1) with its tail at (2, 1); the human lies beyond the tail,
        // so the AI turns to (4, 1) instead.
        var own = Line(2, 1);
        own.AdvanceTailZombies();
        own.SetLeadPosition(Tile(3, 1));
        Ai(Walled, own, Line(5, 3), 1, 1);
        Assert.Equal(Tile(4, 1), AiHead);

        // The player's head at (4, 2) blocks the way to the human, so the AI goes to (3, 1).
        Ai(Walled, Line(3, 2), Line(4, 2), 5, 2);
        Assert.Equal(Tile(3, 1), AiHead);

        // A dead line keeps its positions, head (4, 2) and tail (4, 1). Its head tile can be
        // entered but its tail tile cannot, so the AI at (3, 1) goes away to (2, 1).
        var dead = Line(4, 1);
        dead.AdvanceTailZombies();
        dead.SetLeadPosition(Tile(4, 2));
        dead.Die(true);
        Ai(Walled, Line(3, 2), dead, 5, 2);
        Assert.Equal(Tile(4, 2), AiHead);
        Ai(Walled, Line(3, 1), dead, 5, 1);
        Assert.Equal(Tile(2, 1), AiHead);
    }

    [Fact]
    public void CorneredAiDiesOnThePlayersLineAndGetsBackUpWhereItFell()
    {
        // In this three-tile corridor the first step bites the human at (2, 1); on the next step
        // the cornered AI dies on the player's tile (3, 1), and its score drops back to 1.
        var steps = Ai("#####\n#...#\n#####", Line(1, 1), Line(3, 1), 2, 1);
        Assert.Equal("2", Game.text_score_mp_other.text);
        var fallen = Game.other_conga;
        steps.MoveNext();
        Assert.True(fallen.mp_death);
        Assert.Equal(Tile(3, 1), fallen.conga_positions[0]);
        Assert.Equal("1", Game.text_score_mp_other.text);

        steps.MoveNext();
        Do("wait 0.02");
        // Compared with == rather than Assert.Null, because a destroyed Unity object only equals
        // null through that operator.
        Assert.True(fallen == null);
        Assert.False(Game.other_conga.mp_death);
        Assert.Equal(Tile(2, 1), Tile(Game.other_conga.prevX, Game.other_conga.prevZ));
        Assert.Equal(Tile(1, 1), AiHead);
    }

    [Fact]
    public void LinesCollideWithEveryTileOfALiveLineAndOnlyWhereADeadLineLies()
    {
        // The other line's head is at (3, 2) and its tail at (3, 1); a live line collides at both
        // tiles, but (2, 2) is clear.
        var other = Line(3, 1);
        other.AdvanceTailZombies();
        other.SetLeadPosition(Tile(3, 2));
        CongaLine head = Line(3, 2), tail = Line(3, 1), beside = Line(2, 2);
        Assert.True(Game.Test_collide_other_conga(head, other));
        Assert.True(Game.Test_collide_other_conga(tail, other));
        Assert.False(Game.Test_collide_other_conga(beside, other));

        // Once dead, only the tail tile still collides.
        other.Die(true);
        Assert.False(Game.Test_collide_other_conga(head, other));
        Assert.True(Game.Test_collide_other_conga(tail, other));

        beside.AdvanceTailZombies();

        beside.SetLeadPosition(Tile(2, 3));
        Assert.False(Game.test_collide_self_conga(beside));
        // Adding a second copy of the head tile makes the line collide with itself.
        beside.conga_positions.Add(Tile(2, 3));
        Assert.True(Game.test_collide_self_conga(beside));
    }
}
