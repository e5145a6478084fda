using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void FirstRunSetsTheDefaultsAndKeepsThemForTheNextRun()
    {
        Do("wait 0.1");
        Assert.Contains("scene: Menu", output.ToString());
        Assert.Equal(875, PlayerPrefs.GetInt("coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("n_costumes_unlocked"));

        PlayerPrefs.SetInt("coins", 3);
        Restart();
        Do("wait 0.1");
        Assert.Equal(3, PlayerPrefs.GetInt("coins"));

        Do("call MenuController.Clear");
        Assert.Equal(875, PlayerPrefs.GetInt("coins"));
        Assert.Equal(0, PlayerPrefs.GetInt("costume_index_equipped"));
    }
}
