/*
 * Checks the first-run defaults and that they persist across a restart, and walks every main-menu
 * button to its scene and back. Each step is a host command, and a wait lets a scene change take
 * effect.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void FirstRunSetsTheDefaultsAndKeepsThemForTheNextRun()
    {
        // LoadScene takes effect at the end of a frame, so the Menu only exists after the first
        // frames have run.
        Do("wait 0.1");
        Assert.Contains("scene: Menu", output.ToString());
        Assert.Equal(875, PlayerPrefs.GetInt("coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("n_costumes_unlocked"));

        PlayerPrefs.SetInt("coins", 3);
        // Restart reuses the same PlayerPrefs file, so the 3 coins survive while the defaults are
        // not written again.
        Restart();
        Do("wait 0.1");
        Assert.Equal(3, PlayerPrefs.GetInt("coins"));

        Do("call MenuController.Clear");
        Assert.Equal(875, PlayerPrefs.GetInt("coins"));
        Assert.Equal(0, PlayerPrefs.GetInt("costume_index_equipped"));
    }

    [Fact]
    public void EachMenuButtonReachesItsSceneAndMenuKeepsOneGameControl()
    {
        // How to play is unset on a first run, so play shows it first, and three presses of next
        // pass its pages.
        Do("call MenuController.goto_play", "wait 1");
        Assert.Contains("how_to_play_text: Tap the left", Screen);
        Do("call GameControl.how_to_play_press_next", "call GameControl.how_to_play_press_next");
        Assert.Contains("how_to_play_next_button_text: Okay", Screen);
        Do("call GameControl.how_to_play_press_next", "wait 1");
        Assert.Equal("Level Select", Engine.sceneName);

        Do("call LevelSelectControl.ClickBack", "wait 1", "call MenuController.goto_multiplayer", "wait 1");
        Assert.Equal("Multiplayer Menu", Engine.sceneName);
        Do("call mp_menu_control.press_back", "wait 1", "call MenuController.goto_costume_shop", "wait 1");
        Assert.Equal("Costumes", Engine.sceneName);
        Do("call shop_controller.press_back", "wait 1");
        Assert.Equal("Menu", Engine.sceneName);
        // After all these round trips there is still only one GameControl and one GUI_cam.
        Assert.Single(Engine.Live<GameControl>());
        Assert.Single(Engine.Live<Camera>(), c => c.name == "GUI_cam");

        Do("call MenuController.goto_editor", "wait 0.1");
        Assert.Equal("Editor", Engine.sceneName);
        EditorController.instance.camera_focal_point = new Vector3(4, 0, 7);
        Do("wait 0.1");
        // The camera sits at the focal point plus a fixed offset scaled by camDist, and it follows
        // a focal point changed after the scene loaded.
        Assert.Equal(new Vector3(4, 0, 7) + new Vector3(0, 6.6f, -3.3f) * GameControl.Instance.camDist, Camera.main.transform.position);
    }
}
