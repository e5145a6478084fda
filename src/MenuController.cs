/*
 * Runs the main menu: on start it hides the remove-ads button if the ads flag is set, writes
 * first-run defaults, and starts the menu music. Each menu button plays its own animation, then a
 * coroutine plays a click sound and hands the screen change to GameControl.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour {

	public static MenuController instance;

	public GameObject remove_ads_button;

	public Animation button_SP;

	public Animation button_MP;

	public Animation button_costumes;

	enum action{to_SP, to_MP, to_costumes}

	void Start () 
	{
		instance = this;

		if (PlayerPrefs.GetInt("ads")==1)
			remove_ads_button.SetActive(false);

		// The defaults_set flag stays 0 until SetDefaults runs, so defaults are written only once.
		if (PlayerPrefs.GetInt("defaults_set") == 0)
			SetDefaults();

		AudioControl.Instance.PlayMenuMusic();
	}

	public void PressAds()
	{
		PopupControl.Instance.show_loading_splash("Processing", 0.85f, Color.white);

		iap_control.instance.BuyNoAds ();
	}

	public void Buy_NoAds_Succeed()
	{
		PopupControl.Instance.show_popup(PopupControl.popup_context.buy_noads, string.Empty);
		remove_ads_button.SetActive(false);
	}

	public static void SetDefaults()
	{
		PlayerPrefs.SetInt("n_costumes_unlocked", 1);
		PlayerPrefs.SetInt("costume0", 0);
		PlayerPrefs.SetInt("costume_index_equipped", 0);
		// Starting coins are two and a half chests' worth, truncated to an int.
		PlayerPrefs.SetInt("coins", (int)(shop_controller.coins_per_chest*2.5f));
		
		PlayerPrefs.SetInt("defaults_set", 1);
	}

	public void goto_editor()
	{
		SceneManager.LoadScene("Editor");
	}

	public void goto_play()
	{
		button_SP.Play ();

		do_action (action.to_SP);
	}

	public void goto_multiplayer()
	{
		button_MP.Play ();

		do_action (action.to_MP);
	}

	public void goto_costume_shop()
	{
		button_costumes.Play ();

		do_action (action.to_costumes);
	}

	void do_action(action act)
	{
		StartCoroutine(delay_action(act));
	}
	IEnumerator delay_action(action act)
	{
		AudioControl.Instance.Play (AudioControl.Instance.sfx_menu_button, 0.5f);
		// The screen change waits 0.02 seconds after the click sound starts.
		yield return new WaitForSeconds (0.02f);

		switch (act) 
		{
			case action.to_SP:
			{
				GameControl.Instance.press_play_singleplayer();
				break;
			}
			case action.to_MP:
			{
				GameControl.Instance.press_multiplayer_from_menu();
				break;
			}
			case action.to_costumes:
			{
				// Sets where the shop's back button returns before opening the shop.
				GameControl.Instance.SHOP_BACK_CONTEXT = GameControl.shop_back_context.to_menu;
				GameControl.Instance.press_costume_shop_in_a_menu();
				break;
			}
		}
	}

	public void Clear()
	{
		// Wipes every saved value, defaults_set included, so SetDefaults restores the first-run
		// state.
		PlayerPrefs.DeleteAll();

		SetDefaults ();
	}
}
