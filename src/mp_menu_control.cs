/*
 * Runs the multiplayer lobby screen. It swaps the equipped costume models into place and shows
 * level, rank and coins from PlayerPrefs, then moves through the matchmaking states (buttons,
 * searching, found match) to a countdown that joins the game. After a finished match, Start runs a
 * staged round-end sequence: each black-bar animation leads to BlackBarComplete, which switches on
 * round_end_stage_t to run the exp gain, an optional level up and rank up, then the coin count.
 * FixedUpdate eases the camera, bars and panel alphas toward targets picked by menu_state_t, so
 * the other methods mostly just change state fields. Pressing play also starts a 4-second timer
 * that, unless StopFakeMatch runs first, cancels matchmaking and fakes a match against a generated
 * competitor.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class mp_menu_control : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awoken instance; Press_Invite goes
	/// through it rather than through this.
	/// </summary>
	public static mp_menu_control Instance = null;
	/// <summary>
	/// none is an in-between state used during timed delays: press_back, press_play_now and
	/// press_costume_shop need show_buttons and cancel needs show_searching, so presses are
	/// ignored, while FixedUpdate's default branch moves the camera to the waiting position.
	/// </summary>
	public enum menu_state { none, show_buttons, show_searching , show_foundMatch, round_end};
	public menu_state menu_state_t = menu_state.show_buttons;
	public Sprite[] rank_images = null;
	public Animation[] loading_bubbles = null;
	public Animation question_mark_outline = null;
	public Animation anm_button_back = null;
	public Animation anm_button_play = null;
	public Animation anm_button_costume = null;
	public Animation anm_butotn_invite;
	public GameObject player_self = null;
	public GameObject player_other = null;
	public GameObject player_other_overhead = null;
	public Image progress_bar_gold = null;
	/// <summary>
	/// Being static, it outlives this component; Start reads it and clears it, so the round-end
	/// sequence runs once each time it is set.
	/// </summary>
	static public bool just_finished_mp_game = false;
	/// <summary>
	/// Targets for the alpha fades in FixedUpdate, not visibility switches; the canvas groups fade
	/// toward 1 or 0.
	/// </summary>
	bool show_progress_bar = true, show_coin_count = true;
	public Text text_countdown = null;
	public Text text_username = null;
	public Text input_username = null;
	public Text text_username_other = null;
	public Text text_coins = null;
	public Text text_my_level = null;
	public Text text_level_percentage = null;
	public Text text_other_level = null;
	public Text new_username_window_header;
	public Transform camera_waiting_for_match_position = null;
	Vector3 camera_start;
	public Transform camera_round_over_position = null;
	public GameObject username_overhead = null;
	public GameObject new_username_window = null;
	public CanvasGroup MP_buttons = null;
	public CanvasGroup MP_buttons_waiting = null;
	public CanvasGroup MP_buttons_found = null;
	public CanvasGroup back_button;
	/// <summary>
	/// One enumerator is created in Start and reused, so starting it again after StopCoroutine
	/// resumes the loop where it stopped instead of restarting it.
	/// </summary>
	IEnumerator bubbles;
	public Animation shadow_other;
	public GameObject shadow_self;

	public Image mp_rank_self, mp_rank_other;
	/// <summary>
	/// Clamps only the top end to the last sprite index; with 7 rank images, level 3 gives index 3
	/// and level 10 gives index 6.
	/// </summary>
	int get_rank(int level) {
		int r = level;
		if(r >= rank_images.Length)
			r = rank_images.Length - 1;
		return r;
	}

	/// <summary>
	/// The level is truncated to a whole number, e.g. 10 games gives level 7.22, so rank index 7
	/// (if that many images exist).
	/// </summary>
	int my_curr_rank() {
		return get_rank((int)(get_player_level(PlayerPrefs.GetInt("mp-games"))));
	}

	/// <summary>
	/// True during the round-end exp stage until the bar reaches level_percentage; FixedUpdate then
	/// picks the next stage.
	/// </summary>
	bool incrementing_progress_bar = false;
	public CanvasGroup alpha_progress_bar = null;
	public CanvasGroup alpha_coin_count = null;
	/// <summary>
	/// Stages run gain_exp, optionally level_up and rank_up, then get_coins; round_end_stage_t
	/// starts at gain_exp because that is the enum's default value.
	/// </summary>
	enum round_end_stage {gain_exp, level_up, get_coins, rank_up};
	round_end_stage round_end_stage_t;
	public GameObject round_end;
	public GameObject exp_bar = null;
	public GameObject coin_count = null;
	public Transform exp_bar_lower_pos = null;
	public Transform coin_count_upper_pos;
	/// <summary>
	/// Captured in Start as the resting positions that the show_buttons state eases back to after
	/// the round-end layout.
	/// </summary>
	Vector3 exp_bar_upper_pos, coin_count_lower_pos;
	public Animation black_bar = null;
	public Text exp_text = null;
	int level_before;
	/// <summary>
	/// Static so the rank recorded in found_match survives until the next Start, which shows the
	/// old badge and compares against it to detect a rank up.
	/// </summary>
	static int rank_before;

	void Awake() {
		Instance = this;
	}

	public bool in_lobby = false;
	public bool intro_already_shown = false;
	void Start() {
		// The placeholder player_self is replaced by an instance of the equipped costume prefab
		// that copies its world position, scale and rotation; the prefab index is read from the
		// "costume" key for the equipped slot.
		AudioControl.Instance.PlayMenuMusic();

		GameObject o = GameObject.Instantiate( GameControl.Instance.humanoids[ PlayerPrefs.GetInt( "costume" + PlayerPrefs.GetInt( "costume_index_equipped" ) ) ].prefab );
		o.transform.position = player_self.transform.position;
		o.transform.localScale = player_self.transform.localScale;
		o.transform.rotation = player_self.transform.rotation;
		Destroy(player_self);
		player_self = o;

		player_self.SetActive(false);

		// A second copy goes under roundend_costume_self's parent with its local transform and
		// replaces it, so the round-end scene also shows the equipped costume.
		GameObject q = GameObject.Instantiate( GameControl.Instance.humanoids[ PlayerPrefs.GetInt( "costume" + PlayerPrefs.GetInt( "costume_index_equipped" ) ) ].prefab );
		q.transform.parent = GameControl.Instance.roundend_costume_self.transform.parent;
		q.transform.localPosition = GameControl.Instance.roundend_costume_self.transform.localPosition;
		q.transform.localRotation = GameControl.Instance.roundend_costume_self.transform.localRotation;
		q.transform.localScale = GameControl.Instance.roundend_costume_self.transform.localScale;
		Destroy(GameControl.Instance.roundend_costume_self);
		GameControl.Instance.roundend_costume_self = q;

		NetworkInterface.Instance.mp_level = string.Empty;

		// Taken before FixedUpdate has moved the camera, so show_buttons can return it here.
		camera_start = Camera.main.transform.position;
		bubbles = searching_for_match_loading_bubbles();
		exp_bar_upper_pos = exp_bar.transform.localPosition;
		coin_count_lower_pos = coin_count.transform.localPosition;

		// set_lobby_text(true) computes the level from one game fewer, i.e. before the match just
		// played, so the bar can animate up to the new value. The exp bar and coin count start in
		// their round-end slots and drift back once the state becomes show_buttons.
		if(just_finished_mp_game) {
			just_finished_mp_game = false;
			show_progress_bar = false;
			show_coin_count = false;
			set_lobby_text(true);
			mp_rank_self.sprite = rank_images[rank_before];
			menu_state_t = menu_state.round_end;
			round_end.SetActive(true);
			player_self.SetActive(true);
			username_overhead.SetActive(true);
			exp_bar.transform.localPosition = exp_bar_lower_pos.localPosition;
			exp_bar.transform.localScale = exp_bar_lower_pos.transform.localScale;
			coin_count.transform.localPosition = coin_count_upper_pos.localPosition;
			coin_count.transform.localScale = coin_count_upper_pos.localScale;
			StartCoroutine(round_end_splash_A());

		} else if (!NetworkBackend.Instance.isConnectedToMaster) {
			// Offline at start: only the splash and the connection request happen here; the lobby
			// contents are not set up in this branch.
			PopupControl.Instance.show_loading_splash("Connecting to server", 1f, Color.grey);
			NetworkBackend.Instance.do_connect_to_master();
		} else {
			set_main_menu();
		}
	}

	/// <summary>
	/// First round-end step; round_end_stage_t is still gain_exp, so the next BlackBarComplete
	/// starts the exp bar fill.
	/// </summary>
	IEnumerator round_end_splash_A() {
		yield return new WaitForSeconds(0.6f);
		exp_text.text = "+49 <color=#ffffff>exp!</color>";
		black_bar.Play("mp-round-end-black-bar");
		exp_bar.SetActive(true);
		AudioControl.Instance.Play(AudioControl.Instance.sfx_roundend_notification);
	}

	/// <summary>
	/// Used when the rank did not change, going straight to the coin stage.
	/// </summary>
	IEnumerator round_end_splash_B() {
		yield return new WaitForSeconds(0.4f);
		show_get_coins();
	}

	/// <summary>
	/// Used when a level up also changed the rank; the rank-up stage then leads on to coins.
	/// </summary>
	IEnumerator round_end_splash_B_alt() {
		yield return new WaitForSeconds(0.4f);
		show_rank_up();
	}

	IEnumerator round_end_splash_C() {
		// Coins from before the reward, floored at 0: with 120 coins and 30 just earned it starts
		// at 90.
		int coins_before = (int)Mathf.Clamp(PlayerPrefs.GetInt("coins") - NetworkInterface.Instance.coins_just_earned, 0, Mathf.Infinity);
		text_coins.text = "<color=#cccccc>coins:</color> " + coins_before;
		yield return new WaitForSeconds(0.2f);
		AudioControl.Instance.Play(AudioControl.Instance.sfx_get_coins);
		float seconds = 0.5f, intervals = 20;
		// Runs 21 steps (i 0 to 20), each 0.025 s. intervals is a float, so i / intervals is not
		// integer division; at i = 10 it shows 90 + 30 * 0.5 = 105.
		for(int i = 0; i <= intervals; i ++) {
			text_coins.text = "<color=#cccccc>coins:</color> " + (coins_before + NetworkInterface.Instance.coins_just_earned * (i / intervals)).ToString("N0");
			yield return new WaitForSeconds(seconds / intervals);
		}
		// The integer Random.Range excludes its upper bound, so this passes 1 or 2.
		GameControl.Instance.TryAd(UnityEngine.Random.Range(1, 3));
		yield return new WaitForSeconds(0.8f);

		// If the connection dropped during the sequence, control goes to NetworkInterface;
		// otherwise the lobby returns to the button state.
		if (!NetworkBackend.Instance.isConnectedToMaster) {
			NetworkInterface.Instance.OnDisconnectFromMasterServer();
		}else {
			menu_state_t = menu_state.show_buttons;
			MP_buttons.gameObject.SetActive(true);
			back_button.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Advances the round-end sequence based on round_end_stage_t; each show_* method sets the
	/// stage before playing the black bar.
	/// </summary>
	public void BlackBarComplete() {
		switch(round_end_stage_t) {
		case round_end_stage.gain_exp:
			show_progress_bar = true;
			// player_level still holds the pre-match value from set_lobby_text(true). The bar
			// target is the new level minus the old whole level, so it can exceed 1: old 7.22 and
			// new 8.30 gives 1.30, which SetProgressBar wraps.
			level_before = (int)player_level;
			float _level_after = get_player_level(PlayerPrefs.GetInt("mp-games"));
			level_percentage = (_level_after - level_before);
			incrementing_progress_bar = true;
			AudioControl.Instance.Play(AudioControl.Instance.sfx_gain_exp);
			break;
		case round_end_stage.level_up:
			set_lobby_text(false);
			// Snaps the bar to the new level's fraction so it does not ease back down from a value
			// above 1.
			progress_bar_w = level_percentage;
			if(my_curr_rank() != rank_before) {
				StartCoroutine(round_end_splash_B_alt());
			}else
				StartCoroutine(round_end_splash_B());
			break;
		case round_end_stage.rank_up:
			// Shows the new badge, then moves on to coins.
			mp_rank_self.sprite = rank_images[my_curr_rank()];
			StartCoroutine(round_end_splash_B());
			break;
		case round_end_stage.get_coins:
			coin_count.SetActive(true);
			show_coin_count = true;
			StartCoroutine(round_end_splash_C());
			break;
		}
	}

	/// <summary>
	/// Uses the plain black-bar clip, while the level-up and rank-up stages play the " 1" clip.
	/// </summary>
	void show_get_coins() {
		exp_text.text = "+" + NetworkInterface.Instance.coins_just_earned + " <color=#ffffff>coins!</color>";
		round_end_stage_t = round_end_stage.get_coins;
		black_bar.Play("mp-round-end-black-bar");
		AudioControl.Instance.Play(AudioControl.Instance.sfx_roundend_notification);
	}

	void show_rank_up() {
		exp_text.text = "Rank up!";
		round_end_stage_t = round_end_stage.rank_up;
		black_bar.Play("mp-round-end-black-bar 1");
		AudioControl.Instance.Play(AudioControl.Instance.sfx_roundend_notification);
	}

	void FixedUpdate() {
		// The fill counts as done within 0.01 of the target. Rank is derived from the whole level,
		// so when the level is unchanged the rank cannot have changed either, and this branch goes
		// straight to coins.
		if(incrementing_progress_bar && Mathf.Abs(progress_bar_w - level_percentage) < 0.01f) {
			incrementing_progress_bar = false;
			if(level_before != (int)get_player_level(PlayerPrefs.GetInt("mp-games"))) {
				exp_text.text = "Level up!";
				round_end_stage_t = round_end_stage.level_up;
				black_bar.Play("mp-round-end-black-bar 1");
				AudioControl.Instance.Play(AudioControl.Instance.sfx_level_up);
			}else {
				set_lobby_text(false);
				progress_bar_w = level_percentage;
				show_get_coins();
			}
		}




		// Each Lerp with fixedDeltaTime * k is an exponential ease: with a 0.02 s step and k = 4,
		// it covers 8% of the remaining distance per step and never lands exactly on the target.
		switch(menu_state_t) {
		case menu_state.show_buttons:
			// The bar eases at speed 5 in the lobby and at speed 2 at round end, so the exp gain
			// fills visibly slower.
			SetProgressBar(5f);
			Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, camera_start, Time.fixedDeltaTime * 4f);
			exp_bar.transform.localScale = Vector3.Lerp(exp_bar.transform.localScale, Vector3.one, Time.fixedDeltaTime * 4f);
			exp_bar.transform.localPosition = Vector3.Lerp(exp_bar.transform.localPosition, exp_bar_upper_pos, Time.fixedDeltaTime * 4f);
			coin_count.transform.localScale = Vector3.Lerp(coin_count.transform.localScale, Vector3.one, Time.fixedDeltaTime * 4f);
			coin_count.transform.localPosition = Vector3.Lerp(coin_count.transform.localPosition, coin_count_lower_pos, Time.fixedDeltaTime * 4f);
			Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, 2.25f, Time.fixedDeltaTime * 4f);

			break;
		case menu_state.round_end:
			SetProgressBar(2f);
			Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, camera_round_over_position.position, Time.fixedDeltaTime * 4f);
			Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, 1.8f, Time.fixedDeltaTime * 4f);

			break;
		default:
			// Covers none, show_searching and show_foundMatch: a wider zoom at the waiting
			// position.
			Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, 2.6f, Time.fixedDeltaTime * 4f);
			Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, camera_waiting_for_match_position.position, Time.fixedDeltaTime * 4f);
			break;
		} 

		if(menu_state_t == menu_state.show_buttons) {
			// The chained assignment gives back_button the same alpha computed from
			// MP_buttons.alpha.
			MP_buttons.alpha = back_button.alpha = Mathf.Lerp(MP_buttons.alpha, 1, Time.fixedDeltaTime * 8f);
			username_overhead.transform.localScale = Vector3.Lerp(username_overhead.transform.localScale, Vector3.one, Time.fixedDeltaTime * 4f);
		} else {
			MP_buttons.alpha = back_button.alpha = Mathf.Lerp(MP_buttons.alpha, 0, Time.fixedDeltaTime * 8f);
			username_overhead.transform.localScale = Vector3.Lerp(username_overhead.transform.localScale, Vector3.one * 0.75f, Time.fixedDeltaTime * 4f);
		}

		if(menu_state_t == menu_state.show_searching)
			MP_buttons_waiting.alpha = Mathf.Lerp(MP_buttons_waiting.alpha, 1, Time.fixedDeltaTime * 8f);
		else MP_buttons_waiting.alpha = Mathf.Lerp(MP_buttons_waiting.alpha, 0, Time.fixedDeltaTime * 8f);

		if(menu_state_t == menu_state.show_foundMatch)
			MP_buttons_found.alpha = Mathf.Lerp(MP_buttons_found.alpha, 1, Time.fixedDeltaTime * 8f);
		else MP_buttons_found.alpha = Mathf.Lerp(MP_buttons_found.alpha, 0, Time.fixedDeltaTime * 8f);

		if(show_progress_bar)
			alpha_progress_bar.alpha = Mathf.Lerp(alpha_progress_bar.alpha, 1, Time.fixedDeltaTime * 8f);
		else 
			alpha_progress_bar.alpha = Mathf.Lerp(alpha_progress_bar.alpha, 0, Time.fixedDeltaTime * 8f);

		if(show_coin_count)
			alpha_coin_count.alpha = Mathf.Lerp(alpha_coin_count.alpha, 1, Time.fixedDeltaTime * 8f);
		else 
			alpha_coin_count.alpha = Mathf.Lerp(alpha_coin_count.alpha, 0, Time.fixedDeltaTime * 8f);
	}

	/// <summary>
	/// The whole part is the level and the fraction is progress into it. 0 games gives 1 and 1 game
	/// gives 2.2; 2 games gives 1.7 + 2 / 1.802 = 2.81; 100 games gives 1.7 + 100 / 1.9 = 54.33, so
	/// levels come more slowly as games grow.
	/// </summary>
	public static float get_player_level(int games) {
		if(games == 0)
			return 1;
		if(games == 1)
			return 2.2f;
		return 1.7f + games / (1.8f + 0.001f * games);
	}

	public void fail_connect_to_master_server() {
		PopupControl.Instance.show_popup(PopupControl.popup_context.failed_connect_to_master, string.Empty);
	}

	/// <summary>
	/// The intro transition plays at most once per component; later calls only hide the loading
	/// splash.
	/// </summary>
	public void try_show_intro() {
		if(intro_already_shown) {
			PopupControl.Instance.hide_loading_splash();
		}
		else {
			PopupControl.Instance.hide_loading_splash();
			GameControl.Instance.intro_transition.gameObject.SetActive(true);
			GameControl.Instance.intro_transition.Stop();
			GameControl.Instance.intro_transition.Play();
			intro_already_shown = true;
		}
	
	}



	/// <summary>
	/// With on_round_end, one game is left out: at 10 games it uses 9, giving 6.675, so level 6 and
	/// a fraction of 0.675.
	/// </summary>
	void set_lobby_text(bool on_round_end) {
		in_lobby = true;
		text_username.text = PlayerPrefs.GetString("username");
		player_level = get_player_level(PlayerPrefs.GetInt("mp-games") + (on_round_end? -1 : 0));
		level_percentage = player_level - (int)(player_level);
		text_my_level.text = "level " + ((int)(player_level));
	}

	public void set_main_menu() {
		set_lobby_text(false);
		mp_rank_self.sprite = rank_images[my_curr_rank()];
		EnableMainElements(true);
		text_coins.text = "<color=#cccccc>coins:</color> " + PlayerPrefs.GetInt("coins");
	}

	/// <summary>
	/// Shows or hides the lobby widgets and the player model together; the invite window hides them
	/// while it is open.
	/// </summary>
	public void EnableMainElements(bool B) {
		exp_bar.SetActive(B);
		coin_count.SetActive(B);
		MP_buttons.gameObject.SetActive(B);
		back_button.gameObject.SetActive(B);
		username_overhead.SetActive(B);

		player_self.SetActive(B);
		shadow_self.SetActive(B);
	}
		
	/// <summary>
	/// progress_bar_w is the shown fill and eases toward level_percentage; both can pass 1 during a
	/// level-up fill.
	/// </summary>
	float progress_bar_w;
	float level_percentage;
	float player_level;
	/// <summary>
	/// A fill of 1 or more wraps once: w = 1.3 draws 30 width at x -35 (with a centered pivot the
	/// left edge stays at -50) and labels "30% to level" player_level + 2.
	/// </summary>
	void SetProgressBar(float speed) {
		progress_bar_w = Mathf.Lerp(progress_bar_w, level_percentage, Time.fixedDeltaTime * speed);

		float col_h = 0f;
		if(progress_bar_w < 1)
			col_h = progress_bar_w;
		else col_h = progress_bar_w - 1;
		progress_bar_gold.rectTransform.sizeDelta = new Vector2(col_h * 100f, 14);
		progress_bar_gold.rectTransform.localPosition = new Vector2(-((1-col_h) * 50f), 0);

		text_level_percentage.text = ((int)(col_h * 100f)) + "% to level " + (((int)player_level + 1) + (progress_bar_w < 1f? 0 : 1));
	}

	/// <summary>
	/// Decides what the shared username window does on accept and on cancel.
	/// </summary>
	public enum input_context {new_username, invite_player};
	public input_context input_context_t;

	public void Press_Invite() {

		AudioControl.Instance.PlayClick();
		anm_butotn_invite.Play();
		EnableMainElements(false);
		Instance.input_context_t = input_context.invite_player;
		Instance.input_username.text = string.Empty;
		Instance.new_username_window.SetActive(true);
		Instance.new_username_window_header.text = "Username of the person you wish to invite:";
	
	}
		
	/// <summary>
	/// Blank input does nothing. A new username must have at least 3 characters before it is sent
	/// off to be checked.
	/// </summary>
	public void PressAcceptUsername() {
		if(ConsistsOfWhiteSpace(input_username.text) || input_username.text == string.Empty)
			return;
		AudioControl.Instance.PlayClick();
		switch(input_context_t) {
		case input_context.new_username:
			if(input_username.text.Length < 3) {
				PopupControl.Instance.show_popup(PopupControl.popup_context.username_too_short, string.Empty);
				break;
			}

			//username not too short
			PopupControl.Instance.show_loading_splash("Checking username", 0.87f, Color.white);
			NetworkInterface.Instance.Request_Username(input_username.text);
			break;

		case input_context.invite_player:
			//invite yourself
			if(input_username.text == PlayerPrefs.GetString("username"))
				break;

			GameControl.Instance.on_send_invite = true;
			PopupControl.Instance.show_loading_splash("Sending Invite", 0.87f, Color.white);
			NetworkInterface.Instance.SendInvite(input_username.text);
			break;
		}
	}

	public void PressCancelUsername() {
		AudioControl.Instance.PlayClick();
		switch(input_context_t) {
		case input_context.new_username:
			// Cancelling the new-username prompt disconnects and leaves the multiplayer menu
			// entirely.
			NetworkBackend.Instance.Do_DisconnectFromMaster();
			GameControl.Instance.press_mainmenu_from_a_menu();
			break;

		case input_context.invite_player:

			new_username_window.SetActive(false);
			EnableMainElements(true);
			break;
		}

	}

	/// <summary>
	/// Only the space character counts as blank, so tabs count as content; an empty string returns
	/// true.
	/// </summary>
	public bool ConsistsOfWhiteSpace(string s) {
		foreach(char c in s) {
			if(c != ' ') 
				return false;
		}
		return true;
	}
		
	public void press_back() {
		if(menu_state_t != menu_state.show_buttons)
			return;
		AudioControl.Instance.PlayClick();
		anm_button_back.Play();
		if(NetworkBackend.Instance.isConnectedToMaster)
			NetworkBackend.Instance.Do_DisconnectFromMaster();
		GameControl.Instance.press_mainmenu_from_a_menu();
	}

	public void press_costume_shop() {
		if(menu_state_t != menu_state.show_buttons)
			return;
		AudioControl.Instance.PlayClick();
		anm_button_costume.Play();
		GameControl.Instance.SHOP_BACK_CONTEXT = GameControl.shop_back_context.to_multiplayer;
		GameControl.Instance.press_costume_shop_in_a_menu();
	}

	/// <summary>
	/// Stays false until delay_show_waiting has called StartMatchmaking, so a cancel cannot arrive
	/// before the request is made.
	/// </summary>
	bool can_cancel_matchmaking = false;
	public void press_cancel_matchmaking() {
		if(!can_cancel_matchmaking)
			return;
		if(menu_state_t != menu_state.show_searching)
			return;
		AudioControl.Instance.PlayClick();
		question_mark_outline.Play("brain-disappear");
		show_progress_bar = true;
		show_coin_count = true;
		// Resets the fill so the lobby bar refills from empty; the bubbles coroutine is paused,
		// not discarded.
		progress_bar_w = 0;
		StopCoroutine(bubbles);
		menu_state_t = menu_state.show_buttons;
		MP_buttons.gameObject.SetActive(true);
		back_button.gameObject.SetActive(true);
		MP_buttons_waiting.gameObject.SetActive(false);
		anm_button_play.wrapMode = WrapMode.Loop;
		anm_button_play.Play("play-now-idle");

		StopFakeMatch();

		NetworkInterface.Instance.CancelMatchmaking();

	}

	/// <summary>
	/// Nulls the handle after stopping it, so repeated calls are harmless.
	/// </summary>
	public void StopFakeMatch() {
		if(try_fake_match_t != null)
			StopCoroutine(try_fake_match_t);
		try_fake_match_t = null;
	}

	/// <summary>
	/// Swaps in the opponent's costume the same way Start does for the player, both in the lobby
	/// and in the round-end slot.
	/// </summary>
	public void found_match( string username, short level ) {

		GameObject o = GameObject.Instantiate( GameControl.Instance.humanoids[ NetworkInterface.Instance.competitor_costume ].prefab );
		o.transform.position = player_other.transform.position;
		o.transform.localScale = player_other.transform.localScale;
		o.transform.rotation = player_other.transform.rotation;
		Destroy(player_other);
		player_other = o;

		player_other.SetActive(false);
		shadow_other.gameObject.SetActive(true);
		shadow_other.Play();

		GameObject q = GameObject.Instantiate( GameControl.Instance.humanoids[ NetworkInterface.Instance.competitor_costume ].prefab );
		q.transform.parent = GameControl.Instance.roundend_costume_other.transform.parent;
		q.transform.localPosition = GameControl.Instance.roundend_costume_other.transform.localPosition;
		q.transform.localRotation = GameControl.Instance.roundend_costume_other.transform.localRotation;
		q.transform.localScale = GameControl.Instance.roundend_costume_other.transform.localScale;
		Destroy(GameControl.Instance.roundend_costume_other);
		GameControl.Instance.roundend_costume_other = q;

		text_username_other.text = username;
		text_other_level.text = "level " + level;
		mp_rank_other.sprite = rank_images[get_rank(level)];
		// The player's rank at match start, compared after the match to detect a rank up.
		rank_before = my_curr_rank();
		// none during the 0.6 s reveal delay, so buttons stay inactive.
		menu_state_t = menu_state.none;
		StartCoroutine(delay_show_found());
	}

	IEnumerator delay_show_found() {
		question_mark_outline.Play("brain-disappear");
		yield return new WaitForSeconds(0.6f);
		AudioControl.Instance.Play(AudioControl.Instance.sfx_match_found);
		player_other.SetActive(true);
		player_other_overhead.SetActive(true);
		MP_buttons_found.gameObject.SetActive(true);
		menu_state_t = menu_state.show_foundMatch;
		StartCoroutine(countdown_start());
	}

	IEnumerator try_fake_match_t;
	/// <summary>
	/// After 4 s it cancels real matchmaking and sets up an AI opponent, a random level path and
	/// spawn 0 or 1 with equal odds, then reuses found_match.
	/// </summary>
	IEnumerator try_fake_match() {
		yield return new WaitForSeconds(4f);
		NetworkInterface.Instance.CancelMatchmaking();
		AI_control.instance.is_fake_match = true;
		AI_control.instance.generate_fake_competitor();
		NetworkInterface.Instance.set_mp_user_data(AI_control.instance.curr_fake_competitor.costume, AI_control.instance.curr_fake_competitor.name);
		NetworkInterface.Instance.mp_level = "Levels/" + TerrainControl.instance.level_filePaths[UnityEngine.Random.Range(0, TerrainControl.instance.level_filePaths.Count)];
		NetworkInterface.Instance.mp_spawnID = UnityEngine.Random.value < 0.5f? 1 : 0;
		found_match(AI_control.instance.curr_fake_competitor.name, AI_control.instance.curr_fake_competitor.level);
	}

	/// <summary>
	/// Both coroutines start here: matchmaking is requested about 1.2 s later, so the fake match
	/// fires about 2.8 s after that unless it is stopped.
	/// </summary>
	public void press_play_now() {
		if(menu_state_t != menu_state.show_buttons)
			return;
		AudioControl.Instance.PlayClick();
		anm_button_play.wrapMode = WrapMode.ClampForever;
		anm_button_play.Play("blobble");
		can_cancel_matchmaking = false;
		show_progress_bar = false;
		show_coin_count = false;
		menu_state_t = menu_state.none;
		StartCoroutine(delay_show_waiting() );

		try_fake_match_t = try_fake_match();
		StartCoroutine(try_fake_match_t);
	}

	/// <summary>
	/// Counts 5 down to 1 at one second each, then fades the music and joins the game.
	/// </summary>
	IEnumerator countdown_start() {
		for(int i = 5; i > 0; i--) {
			text_countdown.text = "Starting in " + i;
			yield return new WaitForSeconds(1f);
		}
		AudioControl.Instance.FadeOutMusic();
		GameControl.Instance.multiplayer_join_game();
	}

	/// <summary>
	/// Waits 0.6 s to show the searching panel, then 0.6 s more before calling StartMatchmaking.
	/// </summary>
	IEnumerator delay_show_waiting() {
		yield return new WaitForSeconds(0.6f);
		StartCoroutine(bubbles);
		MP_buttons.gameObject.SetActive(false);
		back_button.gameObject.SetActive(false);
		MP_buttons_waiting.gameObject.SetActive(true);
		menu_state_t = menu_state.show_searching;
		question_mark_outline.Play("brain-appear");
		AudioControl.Instance.Play(AudioControl.Instance.sfx_mp_connect, 0.6f);
		yield return new WaitForSeconds(0.6f);
		NetworkInterface.Instance.StartMatchmaking();
		can_cancel_matchmaking = true;
	}

	/// <summary>
	/// Loops forever, replaying the first three bubble animations 0.2 s apart; it runs until
	/// stopped.
	/// </summary>
	IEnumerator searching_for_match_loading_bubbles() {
		while(true) {
			for(int i = 0; i < 3; i++) {
				loading_bubbles[i].Stop();
				loading_bubbles[i].Play();
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

}
