/*
 * Drives the costume shop through the shared GameTest commands and checks what it shows and what
 * it stores. Enter writes the coin balance and the owned costume indices into PlayerPrefs and then
 * opens the shop, so each test starts from a known wallet. The static helpers read the shop back:
 * Costumes comes from the screen text, and Placeholders comes from the opaque locked-slot objects.
 * Store purchases fail unless BillingStandIn.PayNextPurchase is called before them. Play and Ads
 * cover rounds played and the ad lines they log.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : GameTest
{
    static shop_controller Shop => shop_controller.instance;

    /// <summary>
    /// Takes every screen line that starts with the 9-character prefix "costume: " and keeps the
    /// trimmed name after it, in screen order; only the current page's costumes appear.
    /// </summary>
    static string[] Costumes => Screen.Split('\n').Where(l => l.StartsWith("costume: ")).Select(l => l.Substring(9).Trim()).ToArray();

    /// <summary>
    /// Counts locked slots on the page by their placeholder's material alpha being exactly 1; a
    /// page holds nine slots, so with four costumes owned 9 - 4 = 5 remain.
    /// </summary>
    static int Placeholders => Shop.unknown_costume_objs.Count(u => u.GetComponent<MeshRenderer>().material.color.a == 1);

    /// <summary>
    /// Counts ad lines across the whole captured output rather than since the last read, so asserts
    /// compare totals for the test so far.
    /// </summary>
    int Ads => output.ToString().Split('\n').Count(l => l.StartsWith("ad: an advertisement was shown"));

    /// <summary>
    /// Owned costumes are stored as costume0, costume1 and so on, each holding an index into the
    /// humanoids list, with n_costumes_unlocked as their count; Enter(500, 0, 3, 6, 11) writes four
    /// keys and a count of 4.
    /// </summary>
    void Enter(int coins, params int[] owned)
    {
        Do("wait 0.1");
        PlayerPrefs.SetInt("coins", coins);
        PlayerPrefs.SetInt("n_costumes_unlocked", owned.Length);
        for (int i = 0; i < owned.Length; i++) PlayerPrefs.SetInt("costume" + i, owned[i]);
        // The prefs are written before the shop is opened, so the page it shows reflects them.
        Do("call MenuController.goto_costume_shop", "wait 1");
    }

    /// <summary>
    /// Each round goes menu, first level, then the round's menu button, which lands back on the
    /// menu so the next round can start the same way.
    /// </summary>
    void Play(int times)
    {
        PlayerPrefs.SetInt("how to play", 1);
        for (int i = 0; i < times; i++)
            Do("call MenuController.goto_play", "wait 1", "call LevelItem[0].Click", "wait 1", "call GameControl.Press_singleplayer_menu", "wait 1");
    }

    [Fact]
    public void ShopShowsTheCoinsTheUnlockedCostumesAndPlaceholdersForTheRest()
    {
        // Indices 0, 3, 6 and 11 fill the first four slots in stored order; the other five slots
        // of the nine-slot page stay placeholders.
        Enter(500, 0, 3, 6, 11);
        Assert.Contains("scene: Costumes", Screen);
        Assert.Contains("coin_count: 500 coins", Screen);
        Assert.Contains("wearing_text: wearing", Screen);
        Assert.Equal(new[] { "Zombie", "Farmer", "Tourist", "Astronaut" }, Costumes);
        Assert.Equal(5, Placeholders);
    }

    [Fact]
    public void NextAndPrevPageMoveBetweenPagesOfNine()
    {
        // Eleven costumes fill page one with nine and leave two for page two, which then shows 9 -
        // 2 = 7 placeholders; page two has a page before it, so prev is white.
        Enter(0, Enumerable.Range(0, 11).ToArray());
        Assert.Equal(9, Costumes.Length);
        Do("call shop_controller.press_next_page", "wait 0.1");
        Assert.Equal(new[] { "Banker", "Janitor" }, Costumes);
        Assert.Equal(7, Placeholders);
        Assert.Equal(Color.white, Shop.prev_button.color);
        Do("call shop_controller.press_prev_page", "wait 0.1");
        Assert.Equal(9, Costumes.Length);
        Assert.Equal(0, Placeholders);
    }

    [Fact]
    public void PressedCostumeWearsAnUnlockedCostumeAndIgnoresALockedSlot()
    {
        Enter(0, 0, 1, 2);
        // The glow's offset from slot 0 is taken first, so the later check can demand the same
        // offset from slot 2.
        var offset = Shop.glow.transform.position - Shop.costume_objs[0].transform.position;
        Do("call shop_controller.pressed_costume 2");
        Assert.Equal(2, PlayerPrefs.GetInt("costume_index_equipped"));
        Assert.Equal(Shop.costume_objs[2].transform.position + offset, Shop.glow.transform.position);
        Assert.Same(Shop.unknown_costume_objs[2].transform, Shop.wearing_text.transform.parent);

        // Only three costumes are owned, so slot 3 is a placeholder: the equipped index and the
        // wearing label stay on slot 2.
        Do("call shop_controller.pressed_costume 3");
        Assert.Equal(2, PlayerPrefs.GetInt("costume_index_equipped"));
        Assert.Same(Shop.unknown_costume_objs[2].transform, Shop.wearing_text.transform.parent);
    }

    [Fact]
    public void BasicCrateTakesTheCoinsAndShowsTheNewCostumeUntilOkay()
    {
        // A basic crate costs 875 - 525 = 350 coins.
        Enter(875, 0);
        Do("call shop_controller.Press_Regular_Chest", "wait 1.5");
        Assert.Equal(525, PlayerPrefs.GetInt("coins"));
        Assert.Contains("coin_count: 525 coins", Screen);
        Assert.Equal(2, PlayerPrefs.GetInt("n_costumes_unlocked"));
        // The crate's pick is stored under costume1, the next key after the starting costume0, and
        // the chest panel stays open until Press_Okay_Chest.
        string name = GameControl.Instance.humanoids[PlayerPrefs.GetInt("costume1")].name;
        Assert.True(Shop.regular_chest.gameObject.activeSelf);

        Do("call shop_controller.Press_Okay_Chest", "wait 0.1");
        Assert.False(Shop.regular_chest.gameObject.activeSelf);
        // After Okay the page shows both costumes and 9 - 2 = 7 placeholders.
        Assert.Equal(new[] { "Zombie", name }, Costumes);
        Assert.Equal(7, Placeholders);
    }

    [Fact]
    public void DeclinedPurchasesSayTheyFailedAndChangeNothing()
    {
        // Without BillingStandIn.PayNextPurchase the store purchase fails: the loading splash must
        // be gone, a failure popup shown, the ads pref left unset and the remove-ads button still
        // visible.
        Do("wait 0.1", "call MenuController.PressAds");
        Assert.False(PopupControl.Instance.loading_splash.activeSelf);
        Assert.Contains("popup_text: The purchase failed.", Screen);
        Assert.NotEqual(1, PlayerPrefs.GetInt("ads"));
        Assert.True(MenuController.instance.remove_ads_button.activeSelf);

        // press_ok closes the first popup; the premium crate then fails the same way and unlocks
        // nothing.
        Do("call PopupControl.press_ok", "call MenuController.goto_costume_shop", "wait 1", "call shop_controller.Press_Premium_Chest", "wait 1");
        Assert.False(PopupControl.Instance.loading_splash.activeSelf);
        Assert.Contains("popup_text: The purchase failed.", Screen);
        Assert.Equal(1, PlayerPrefs.GetInt("n_costumes_unlocked"));
        Assert.False(Shop.regular_chest.gameObject.activeSelf);
    }

    [Fact]
    public void BackReturnsToWhereTheShopWasOpenedFrom()
    {
        // The shop returns to whichever screen opened it: Menu when opened from the main menu,
        // Multiplayer Menu when opened from the multiplayer menu.
        PlayerPrefs.SetInt("how to play", 1);
        Do("wait 0.1", "call MenuController.goto_costume_shop", "wait 1", "call shop_controller.press_back", "wait 1");
        Assert.StartsWith("scene: Menu", Screen);

        Do("call MenuController.goto_multiplayer", "wait 1", "call mp_menu_control.press_costume_shop", "wait 1");
        Assert.StartsWith("scene: Costumes", Screen);
        Do("call shop_controller.press_back", "wait 1");
        Assert.StartsWith("scene: Multiplayer Menu", Screen);
    }

    [Fact]
    public void EveryThirdPlayShowsAnAd()
    {
        // Two rounds log no ad and the third logs one.
        Play(2);
        Assert.Equal(0, Ads);
        Play(1);
        Assert.Equal(1, Ads);
    }

    [Fact]
    public void BasicCrateGivesRegularCostumesFirstThenAnyButPremiumUntilNoneAreLeft()
    {
        // Ten crates cost 10 x 350 = 3500 of the 5000 coins, leaving 1500; with the starting
        // costume that makes 11 owned.
        Enter(5000, 0);
        var types = GameControl.Instance.humanoids.Select(h => h.type).ToArray();
        for (int i = 0; i < 10; i++)
            Do("call shop_controller.Press_Regular_Chest", "wait 1.5", "call shop_controller.Press_Okay_Chest");
        var owned = Enumerable.Range(0, 11).Select(i => PlayerPrefs.GetInt("costume" + i)).ToArray();
        // The first four owned, the starting one included, must be of the regular type, and the
        // sorted list must be exactly 0 through 10, so no index appears twice and none lies
        // outside that range.
        Assert.All(owned.Take(4), c => Assert.Equal(GameControl.humanoid_type.regular, types[c]));
        Assert.Equal(Enumerable.Range(0, 11), owned.OrderBy(c => c));

        // An eleventh crate has nothing left to give: a popup says so, and neither coins nor count
        // change.
        Do("call shop_controller.Press_Regular_Chest", "wait 1.5");
        Assert.Contains("popup_text: You have every costume a basic crate holds.", Screen);
        Assert.Equal(11, PlayerPrefs.GetInt("n_costumes_unlocked"));
        Assert.Equal(1500, PlayerPrefs.GetInt("coins"));
    }

    [Fact]
    public void BasicCrateNeedsTheFullPrice()
    {
        // 349 is one coin short of the 350 price, so coins, count and chest panel stay as they
        // were; exactly 350 is enough and leaves 0.
        Enter(349, 0);
        Do("call shop_controller.Press_Regular_Chest", "wait 1.5");
        Assert.Contains("popup_text: Not enough coins.", Screen);
        Assert.Equal(349, PlayerPrefs.GetInt("coins"));
        Assert.Equal(1, PlayerPrefs.GetInt("n_costumes_unlocked"));
        Assert.False(Shop.regular_chest.gameObject.activeSelf);

        PlayerPrefs.SetInt("coins", 350);
        Do("call PopupControl.press_ok", "call shop_controller.Press_Regular_Chest", "wait 1.5");
        Assert.Equal(0, PlayerPrefs.GetInt("coins"));
        Assert.Equal(2, PlayerPrefs.GetInt("n_costumes_unlocked"));
    }

    [Fact]
    public void PagingStopsWhereThereIsNoOtherPage()
    {
        // Nine costumes fit on one page, so both buttons are grey and neither press changes the
        // page.
        Enter(0, Enumerable.Range(0, 9).ToArray());
        foreach (var press in new[] { "prev", "next" })
        {
            Do("call shop_controller.press_" + press + "_page", "wait 0.1");
            Assert.Equal(9, Costumes.Length);
        }
        Assert.Equal(Color.grey, Shop.prev_button.color);
        Assert.Equal(Color.grey, Shop.next_button.color);

        Do("call shop_controller.press_back", "wait 1");
        // With ten costumes, the second next press stays on page two, which shows the one
        // remaining costume.
        Enter(0, Enumerable.Range(0, 10).ToArray());
        Do("call shop_controller.press_next_page", "call shop_controller.press_next_page", "wait 0.1");
        Assert.Equal(new[] { "Banker" }, Costumes);
        Assert.Equal(Color.grey, Shop.next_button.color);
    }

    [Fact]
    public void PaidPremiumCrateAndNoAdsAreGiven()
    {
        // Index 11 is already owned, and the paid premium crate adds a third costume, 12 or 13.
        Enter(0, 0, 11);
        BillingStandIn.PayNextPurchase();
        Do("call shop_controller.Press_Premium_Chest", "wait 1.5");
        int costume = PlayerPrefs.GetInt("costume2");
        Assert.Equal(3, PlayerPrefs.GetInt("n_costumes_unlocked"));
        Assert.Contains(costume, new[] { 12, 13 });
        Assert.True(Shop.regular_chest.gameObject.activeSelf);
        Assert.False(PopupControl.Instance.loading_splash.activeSelf);

        Do("call shop_controller.Press_Okay_Chest", "call shop_controller.press_back", "wait 1");
        // PayNextPurchase is called before each purchase that should succeed; this call pays for
        // the remove-ads purchase.
        BillingStandIn.PayNextPurchase();
        Do("call MenuController.PressAds");
        Assert.Equal(1, PlayerPrefs.GetInt("ads"));
        Assert.False(MenuController.instance.remove_ads_button.activeSelf);
        Assert.Contains("popup_text: Thank you! Ads are removed.", Screen);
    }

    [Fact]
    public void AdCountSkipsPlayersWithoutAdsAndCountsWeightedPlays()
    {
        // With ads set to 1, three rounds show no ad; TryAd's argument weights a play, and two
        // plays of weight 2 give one ad, where three plain plays also gave one.
        PlayerPrefs.SetInt("ads", 1);
        Play(3);
        Assert.Equal(0, Ads);

        PlayerPrefs.SetInt("ads", 0);
        Do("call GameControl.TryAd 2", "call GameControl.TryAd 2");
        Assert.Equal(1, Ads);
    }
}
