/*
 * Drives menus, scene changes, rounds and the in-game camera from one object that survives scene
 * loads. A button handler sets outro_context_t and calls Play_Outro, and Outro_Complete later acts
 * on that context, mostly by loading a scene with play_mode_t already set. OnSceneLoaded reads
 * play_mode_t and calls LoadThenStart, which loads the level data and then starts a single-player
 * or multiplayer round. During a round, the local_movement coroutine advances the conga one grid
 * cell per step, while Update reads taps into input_direction and moves the camera toward
 * camFocus. FixedUpdate animates the score panels at round end.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// singleton
public class GameControl : MonoBehaviour 
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy themselves, so other code reaches this
    /// object through this field.
    /// </summary>
    public static GameControl Instance;
    
    /// <summary>
    /// One entry per humanoid kind, set up in the Inspector; the humanoids array holds these
    /// entries.
    /// </summary>
    [Serializable]
    public struct humanoid_define
    {
        public string name;
        public GameObject prefab;
        public Texture2D tex_infected;
        public humanoid_type type;
    };
    /// <summary>
    /// Inspector-filled table of humanoid_define entries.
    /// </summary>
    public humanoid_define[] humanoids;
    
    /// <summary>
    /// Direction and length of the camera's offset from its focus point. Every camera position in
    /// this class is a point plus camOffset scaled by a distance, and AngleCameraDownwards aims
    /// along the reverse of this vector.
    /// </summary>
    Vector3 camOffset = new Vector3(0.0f, 6.6f, -3.3f);

    public enum humanoid_type
    {
        regular = 0,
        regular_shitty = 1,
        premium = 2,
    }

    public enum play_mode
    {
        none = 0,
        single_player = 1,
        multiplayer = 2,
    };
    /// <summary>
    /// Decides what OnSceneLoaded does after a scene loads, and which score panels FixedUpdate
    /// animates; none means neither happens.
    /// </summary>
    [HideInInspector]public play_mode play_mode_t;


    /// <summary>
    /// Index into TerrainControl's level_filePaths, level_goals and level_names, and part of the
    /// "score" PlayerPrefs key.
    /// </summary>
    [HideInInspector]public int current_level;


    /// <summary>
    /// Single-player reward rate: coins_earned is this times the final score, cut down to a whole
    /// number.
    /// </summary>
    float coins_per_zombie = 1.8f;

    public GameObject bite_particle;
    public GameObject death_particle;


    public GameObject GUI_cam;
    public GameObject roundend_costume_self;
    public GameObject roundend_costume_other;
    
    public Animation mp_roundover_zombie_self;
    public Animation mp_roundover_zombie_other;
    public Animation singleplayer_round_start;
    public Animation anm_get_point;
    public Animation singleplayer_round_over_splash;
    public Animation singleplayer_round_over_brain_1;
    public Animation singleplayer_round_over_brain_2;
    public Animation singleplayer_round_over_brain_3;
    public Animation singleplayer_round_over_coins;
    public Animation outro_transition;
    public Animation intro_transition;
    public Animation anm_mp_countdown;
    public Animation anm_get_point_mp;
    public Animation anm_get_point_mp_other;
    public Animation anm_mp_round_over;
    
    // Right-hand part of GUI
    public Text    text_score;
    
    // Round-over panel
    public Text    text_roundover_coins;

    // Multiplayer variables
    public Text    text_mp_countdown;
    public Text    text_score_mp;
    public Text    text_score_mp_other;
    public Text    text_mp_winner;
    public Text    ingame_username_self;
    public Text    ingame_username_other;
    public Text    mp_time_remaining;
    public Text    mp_round_start_text;

    // Round-start panel
    public Text    singleplayer_round_start_level_num;
    public Text    singleplayer_round_start_level_name;
    public Text[]  brains_goal_nums;

    /// <summary>
    /// Camera and pacing values at score 1. Awake scales start_camDist by screen aspect, and
    /// local_movement interpolates from these toward the end_ values as the score rises.
    /// </summary>
    float start_camDist     = 1.6f;
    float start_maxCamSpeed = 1.9f;
    float start_congaSpeed  = 0.53f;

    /// <summary>
    /// Values reached at the zombie counts in end_maxSpeed_zombs and end_maxCam_zombs; end_camDist
    /// is also scaled by screen aspect in Awake.
    /// </summary>
    float end_camDist     = 2.3f;
    float end_maxCamSpeed = 2.8f;
    float end_congaSpeed  = 0.35f;
    [HideInInspector]public bool mp_I_am_ready;

    // when you get 25 zombies, end_congaSpeed and end_maxCamSpeed are reached
    float end_maxSpeed_zombs = 25;
    // when you get 50 zombies, end_camDist is reached
    float end_maxCam_zombs = 50;
    /// <summary>
    /// The player's conga, created fresh by Start_Singleplayer, Start_Multiplayer and the
    /// multiplayer respawn.
    /// </summary>
    [HideInInspector]public CongaLine local_conga;
    /// <summary>
    /// Opponent conga, used only in multiplayer; Test_collide_other_conga checks the local lead
    /// against it.
    /// </summary>
    [HideInInspector]public CongaLine other_conga;

    public CanvasGroup score_lower_bits;
    /// <summary>
    /// Handle to the running local_movement coroutine, kept so Halt_March can stop it.
    /// </summary>
    IEnumerator local_movement_t;

    public GameObject prefab_move_arrow;
    /// <summary>
    /// Instance of prefab_move_arrow made by CreateMoveArrow; FixedUpdate keeps it on the lead
    /// zombie.
    /// </summary>
    Animation         move_arrow;

    /// <summary>
    /// input_direction is the turn queued by the latest accepted tap. previous_direction is the
    /// direction of the last step actually taken, and Update checks new taps against it.
    /// </summary>
    CongaLine.direction input_direction;
    CongaLine.direction previous_direction;
    
    /// <summary>
    /// Multiplier on camOffset in both camera modes; in play mode it grows with the score in
    /// local_movement.
    /// </summary>
    public float camDist;
    float maxCamSpeed;
    float congaSpeed;

    /// <summary>
    /// Counts plays since the last ad was offered; TryAd resets it.
    /// </summary>
    int n_plays_since_last_ad;

    // coins-per-round
    int coins_earned;

    public enum outro_context
    {
        unknown = 0,
        goto_level_select,
        play_multiplayer,
        launch_singleplayer,
        ingame_next_level,
        ingame_goto_main,
        ingame_goto_shop,
        ingame_goto_mpMenu,
        ingame_multiplayer_complete,
        ingame_singleplayer_finished,
        menu_goto_main,
        goto_multiplayer_menu,
        menu_goto_shop,
    }
    /// <summary>
    /// Chosen before each Play_Outro call and read by Outro_Complete to decide where to go next.
    /// </summary>
    public outro_context outro_context_t;

    IEnumerator multiplayer_countdown_t;

    /// <summary>
    /// Set by AcceptInvite. No code here reads on_accept_invite or on_send_invite.
    /// </summary>
    public bool on_accept_invite;
    public bool on_send_invite;

    /// <summary>
    /// Counts plays toward an ad unless the "ads" pref is 1. Once the count reaches 3 it offers an
    /// ad if one is ready, and resets the count whether or not an ad was shown. For example, with
    /// the default inc of 1, the third call offers the ad.
    /// </summary>
    public void TryAd(int inc = 1)
    {
        if(PlayerPrefs.GetInt("ads") == 1) return;
        n_plays_since_last_ad += inc;

        if(n_plays_since_last_ad >= 3)
        {
            if(UnityEngine.Advertisements.Advertisement.IsReady()) UnityEngine.Advertisements.Advertisement.Show();
            n_plays_since_last_ad = 0;
        }
    }

    /// <summary>
    /// The singleton check runs first, so a duplicate created by reloading a scene removes itself
    /// and its GUI camera before changing any shared state.
    /// </summary>
    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            Destroy(GUI_cam);
            return;
        }

        // GetInt returns 0 for a missing key, so ads are initialized unless the "ads" pref has
        // been set to a nonzero value.
        if (PlayerPrefs.GetInt("ads") == 0)
        UnityEngine.Advertisements.Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);

        // oyun basladiginda ekranin width/heigth oranini bulalim
        float aspect_ratio = (float)Screen.width / (float)Screen.height;

        // ekran width/heigth aspect ratio'su değiştiğinde
        // burada paranlamlara göre kameranın item'leri daha yakın veya uzak gözükmesini sağlıyoruz
        float val_a = - 0.25f * aspect_ratio + 1.14f;
        // Wider screens shrink the starting camera distance. For example, at 16:9 (aspect 1.778)
        // val_a is about 0.696, so start_camDist goes from 1.6 to about 1.11.
        start_camDist = start_camDist * val_a;
        
        // end_camDist ayarı
        float val_c = - 0.18f * aspect_ratio + 1.10f;
        // At 16:9, val_c is about 0.78, so end_camDist goes from 2.3 to about 1.79. Aspect is read
        // only here, so a later change in screen shape leaves both distances as they are.
        end_camDist = end_camDist* val_c;

                // Singleton stuff
        Instance = this;    
        // Both this object and the GUI camera are kept across scene loads, so the UI references
        // set in the Inspector stay valid in every scene.
        DontDestroyOnLoad(this);

        DontDestroyOnLoad(GUI_cam);

        // Sahne değiştirirken belirli bir eventi tetikliyoruz -> Bu sayede OnSceneLoaded fonksiyonunu çağırabiliyoruz ...
        SceneManager.sceneLoaded += OnSceneLoaded;
        
        // -1 selects the menu rendering scale of 3; rounds switch to 1.44 through
        // Resize_Screen(0).
        Resize_Screen(-1);
    }

    //___________________________ MULTIPLAYER SINGLEPLAYER ____________________
    public GameObject green_score_part;
    public GameObject GUI_Score;

    public GameObject GUI_score_mp_other;
    public GameObject GUI_score_mp_self;
    public Transform singleplayer_roundover_score_endPosition;
    public Transform mp_roundover_score_endPosition_self;
    public Transform mp_roundover_score_endPosition_other;

    public Animation anm_new_highscore;
    public Text new_highscore;
    public Color col_new_highscore;
    public Color col_old_highscore;

    Vector3 sp_score_start_position;
    Vector3 mp_score_self_start_position;
    Vector3 mp_score_other_start_position;

    [HideInInspector]public bool lerp_score_to_endPosition;
    //____________________________ MULTIPLAYER SINGLEPLAYER _____________________

    public Text SP_goal_text;
    public GameObject[] mini_brains;
    Color col_mini_brain;


    /// <summary>
    /// Records where the score panels start, so Reset_Singleplayer_GUI and FixedUpdate can return
    /// them there after a round-over animation. Also records the first mini brain's color as the
    /// "not yet reached" tint.
    /// </summary>
    void Start()
    {
        // Initialize score animation start location
        sp_score_start_position   = green_score_part.transform.localPosition;
        mp_score_self_start_position  = GUI_score_mp_self.transform.localPosition;
        mp_score_other_start_position = GUI_score_mp_other.transform.localPosition;

        col_mini_brain = mini_brains[0].GetComponent<Image>().color;
    }
    
    //_______________________________________________________________________
    private enum cam_mode
    {
        none = 0,
        editor = 1,
        play = 2,
    }
    cam_mode CAM_MODE;



    public enum shop_back_context
    {
        to_menu = 0,
        to_multiplayer = 1,
    }
    /// <summary>
    /// Defaults to returning to the main menu; Press_singleplayer_shop sets it to to_menu again
    /// before leaving for the shop.
    /// </summary>
    [HideInInspector]public shop_back_context SHOP_BACK_CONTEXT = shop_back_context.to_menu;

    #region UTILITY_FUNCTIONS
    /// <summary>
    /// Horizontal plane through the origin. Nothing in this class reads it.
    /// </summary>
    Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
    #endregion

    /// <summary>
    /// Starts a level behind the outro transition; Outro_Complete then loads the Play scene in
    /// single-player mode.
    /// </summary>
    public void Singleplayer_launch_level(int level)
    {
        current_level = level;
        outro_context_t = outro_context.launch_singleplayer;
        Play_Outro();
    }

    /// <summary>
    /// Switches the outro overlay off and the intro on, so both transitions are never shown
    /// together.
    /// </summary>
    public void play_intro()
    {
        intro_transition.gameObject.SetActive(true);
        outro_transition.gameObject.SetActive(false);
        intro_transition.Play();
        AudioControl.Instance.Play(AudioControl.Instance.sfx_whoosh_intro, 1.0f);
    }

    /// <summary>
    /// Acts on outro_context_t after an outro. The local play_intro flag hides the method of the
    /// same name, so the call at the end needs this.play_intro().
    /// </summary>
    public void Outro_Complete()
    {
        bool play_intro = true;

        // Clears any popup and the how-to-play panel first, so the next screen is not covered.
        if(PopupControl.Instance.popup_showing) PopupControl.Instance.hide_popup();

        how_to_play_obj.SetActive(false);

        switch(outro_context_t)
        {
            case outro_context.launch_singleplayer:
                // Switches to the in-round rendering scale. The intro is skipped here because
                // delayed_load_start plays it once the level has loaded.
                Resize_Screen(0);
                play_intro = false;
                // play_mode_t must be set before LoadScene, because OnSceneLoaded uses it to
                // decide whether to load and start a level.
                play_mode_t = play_mode.single_player;
                SceneManager.LoadScene("Play");
                AudioControl.Instance.FadeOutMusic();
                break;
            // Until the "how to play" pref is set, this shows the tutorial instead. Its last page
            // calls Play_Outro again with this same context, and this time the scene loads.
            case outro_context.goto_level_select:
                // how to play göster bakalım
                if(PlayerPrefs.GetInt("how to play") == 0) 
                    Show_HowToPlay();
                else
                    SceneManager.LoadScene("Level Select");
                break;
            case outro_context.goto_multiplayer_menu:
                if(PlayerPrefs.GetInt("how to play") == 0) 
                    Show_HowToPlay();
                else
                    SceneManager.LoadScene("Multiplayer Menu");
                break;
            case outro_context.menu_goto_shop:
                SceneManager.LoadScene("Costumes");
                break;
            case outro_context.menu_goto_main:
                SceneManager.LoadScene("Menu");
                break;
            // play_mode_t goes back to none before the scene changes, so OnSceneLoaded returns at
            // once and no level is started in the menu or shop.
            case outro_context.ingame_goto_main:
            case outro_context.ingame_goto_shop:
                TryAd();
                play_mode_t = play_mode.none;
                CAM_MODE = cam_mode.none;
                Resize_Screen(-1);
                GUI_Score.SetActive(false);
                Reset_Singleplayer_GUI();
                if(outro_context_t == outro_context.ingame_goto_main)
                 SceneManager.LoadScene("Menu");
                else if(outro_context_t == outro_context.ingame_goto_shop)
                 SceneManager.LoadScene("Costumes");
                break;
            case outro_context.play_multiplayer:
                Resize_Screen(0);
                play_intro = false;
                play_mode_t = play_mode.multiplayer;
                SceneManager.LoadScene("Play");
                break;
            // Reached after the last level. No scene is loaded here: the round is torn down and a
            // game-over popup shows over the current scene.
            case outro_context.ingame_singleplayer_finished:
                Reset_Singleplayer_GUI();
                Stop_SinglePlayer();
                Resize_Screen(-1);
                PopupControl.Instance.show_popup(PopupControl.popup_context.singleplayer_gameover);
                break;
            // Reuses the loaded Play scene: tears down the current conga and loads the next level
            // file directly. delayed_load_start then plays the intro, so it is skipped here.
            case outro_context.ingame_next_level:
                TryAd();
                Reset_Singleplayer_GUI();
                Stop_SinglePlayer();
                play_intro = false;
                LoadThenStart("Levels/" + TerrainControl.instance.level_filePaths[current_level]);
                break;
            // Undoes the multiplayer round-over state: hides the round-over objects and score
            // panels, and stops their lerp. It also puts the panels back to 0.7 scale, because
            // FixedUpdate scaled them toward 1.
            case outro_context.ingame_goto_mpMenu:
            case outro_context.ingame_multiplayer_complete:
                play_mode_t = play_mode.none;
                CAM_MODE = cam_mode.none;
                Resize_Screen(-1);
                anm_mp_round_over.gameObject.SetActive(false);
                mp_roundover_zombie_self.gameObject.SetActive(false);
                mp_roundover_zombie_other.gameObject.SetActive(false);
                GUI_score_mp_other.SetActive(false);
                GUI_score_mp_self.SetActive(false);
                lerp_score_to_endPosition = false;
                GUI_score_mp_self.transform.localScale = GUI_score_mp_other.transform.localScale = Vector3.one * 0.7f;
                
                // The menu's just_finished_mp_game flag is set only after a finished round, not
                // when leaving to the menu mid-game.
                if(outro_context_t == outro_context.ingame_multiplayer_complete) 
                    mp_menu_control.just_finished_mp_game = true;
                
                SceneManager.LoadScene("Multiplayer Menu");
                break;
        }

        if(play_intro) this.play_intro();
    }

    /// <summary>
    /// Puts the single-player HUD back in its pre-round state: panel at the position recorded in
    /// Start, highscore banner hidden at zero scale, score reset to "1", and the lower score bits
    /// fully visible again.
    /// </summary>
    void Reset_Singleplayer_GUI()
    {
        lerp_score_to_endPosition = false;
        green_score_part.transform.localPosition = sp_score_start_position;

        anm_new_highscore.transform.localScale = Vector3.zero;
        singleplayer_round_over_splash.Stop();
        singleplayer_round_over_splash.gameObject.SetActive(false);
        text_score.text = "1";
        score_lower_bits.alpha = 1;
    }

    /// <summary>
    /// Runs about four seconds: a one-second pause, then 3, 2, 1 at one-second intervals, then GO.
    /// The timer from start_multiplayer is already running during this.
    /// </summary>
    IEnumerator multiplayer_countdown()
    {
        // wait a second before starting to give people a chance to wonder what's happening...
        yield return new WaitForSeconds(1f);

        for(int i = 3; i > 0; i--)
        {
            AudioControl.Instance.Play(AudioControl.Instance.sfx_countdown);
            text_mp_countdown.text = i + string.Empty;
            // Stop before Play restarts the number animation from its beginning for each digit.
            anm_mp_countdown.Stop();
            anm_mp_countdown.Play("mutliplayer-round-start-number");
            yield return new WaitForSeconds(1f);
        }
        anm_mp_countdown.Stop();
        mp_round_start_text.text = "GO!";
        anm_mp_countdown.Play("mutliplayer-round-start-go");

        AudioControl.Instance.Play(AudioControl.Instance.sfx_start_mp_game, 1f);
        AudioControl.Instance.PlayGameplayMusic();

        GUI_score_mp_other.SetActive(true);
        GUI_score_mp_self.SetActive(true);
        mp_time_remaining.gameObject.SetActive(true);
        // Passes multiplayer = true, so the conga starts with no extra delay; gameplay music was
        // already started just above.
        StartCoroutine(delayed_start_conga(true, false));
    }
    /// <summary>
    /// Resets the round-over panel: all three brains go to zero scale so their "brain-appear"
    /// animations grow them, and the coin row is hidden until coins are counted.
    /// </summary>
    void Singleplayer_RoundOver()
    {
        singleplayer_round_over_splash.gameObject.SetActive(true);
        singleplayer_round_over_brain_1.transform.localScale = Vector3.zero;
        singleplayer_round_over_brain_2.transform.localScale = Vector3.zero;
        singleplayer_round_over_brain_3.transform.localScale = Vector3.zero;
        singleplayer_round_over_coins.gameObject.SetActive(false);
        singleplayer_round_over_splash.Play("singleplayer-round-end");
    }

    /// <summary>
    /// Reveals the round result step by step. level_goals[current_level] holds the three brain
    /// thresholds in order.
    /// </summary>
    public IEnumerator Singleplayer_RoundOver_BrainsAppear()
    {
        int one_brain    = TerrainControl.instance.level_goals[current_level][0];
        int two_brains   = TerrainControl.instance.level_goals[current_level][1];
        int three_brains = TerrainControl.instance.level_goals[current_level][2];

        int old_score = PlayerPrefs.GetInt("score" + current_level);

        if(local_conga.score > old_score)
        {
            // A score of 1 is not stored as a highscore.
            if(local_conga.score != 1) PlayerPrefs.SetInt("score" + current_level, local_conga.score);

            // The "New Highscore!" banner needs a score strictly above the first goal. A score
            // exactly equal to it still saves and still earns coins, but shows no banner.
            if(local_conga.score > one_brain)
            {
                new_highscore.text = "New Highscore!";
                new_highscore.color = col_new_highscore;
                anm_new_highscore.gameObject.transform.localScale = Vector3.zero;
                anm_new_highscore.Play("brain-appear");
                yield return new WaitForSeconds(0.7f);
            }

        }
        else if(old_score != 0)
        {
            new_highscore.text = "Highscore: <color=#cccccc>" + old_score + "</color>" ;
            new_highscore.color = col_old_highscore;
            anm_new_highscore.Play("fade-in");
            yield return new WaitForSeconds(0.7f);
        }

        // Brains appear in order until the first unmet goal ends the loop. For example, with goals
        // 5, 10 and 15 and a score of 12, brains 1 and 2 appear 0.3 s apart and the loop stops at
        // brain 3.
        for(int i = 0; i < 3; i++) // gonna be the same 3 brains everytime for now
            {
                // dont count if you didnt achieve 1, 2, or 3 brains
                if(i == 0 && local_conga.score < one_brain) break;
                if(i == 1 && local_conga.score < two_brains) break;
                if(i == 2 && local_conga.score < three_brains) break;

                switch(i)
                {
                    case 0:
                        singleplayer_round_over_brain_1.Play("brain-appear");
                        AudioControl.Instance.Play(AudioControl.Instance.sfx_brain1, 0.8f);
                        break;
                    case 1:
                        singleplayer_round_over_brain_2.Play("brain-appear");
                        AudioControl.Instance.Play(AudioControl.Instance.sfx_brain2, 0.8f);
                        break;
                    case 2:
                        singleplayer_round_over_brain_3.Play("brain-appear");
                        AudioControl.Instance.Play(AudioControl.Instance.sfx_brain3, 0.8f);
                        break;
                }

                yield return new WaitForSeconds(0.3f);
            }
        // now count coins earned

        if(local_conga.score >= one_brain)
        {
            yield return new WaitForSeconds(0.1f);
            coins_earned = (int) (coins_per_zombie * local_conga.score);
            singleplayer_round_over_coins.gameObject.SetActive(true);

            singleplayer_round_over_coins.Play("coin-count-appear");
            text_roundover_coins.text = "<color=#ffffff>+" + coins_earned + " coins</color>";
        }
        else 
        {
            // Failing shows +0 coins and the fail button set instead of the coin animation.
            yield return new WaitForSeconds(0.3f);
            singleplayer_round_over_coins.gameObject.SetActive(false);
            text_roundover_coins.text = "<color=#cccccc>+0 coins</color>";
            singleplayer_round_over_splash.Play("singleplayer-buttons-fail-appear");
            AudioControl.Instance.Play(AudioControl.Instance.sfx_lose, 0.7f);
        }
    }

    //________________________ HOW TO PLAY ________________________
    int how_to_play_index;
    public GameObject how_to_play_obj;
    public Sprite[] how_to_play_images;
    public string[] how_to_play_messages;
    public Image how_to_play_image;
    public Text how_to_play_text;
    public Text how_to_play_next_button_text;

    /// <summary>
    /// Shows page 0 of the tutorial; how_to_play_press_next steps through the pages using
    /// how_to_play_index.
    /// </summary>
    public void Show_HowToPlay()
    {
        how_to_play_image.sprite = how_to_play_images[0];
        how_to_play_text.text = how_to_play_messages[0];
        how_to_play_obj.SetActive(true);
    }

    /// <summary>
    /// Page index 2 is the last one. Pressing on it stores the "how to play" flag, so the tutorial
    /// is not shown again, and repeats the pending outro so Outro_Complete can now load the scene.
    /// </summary>
    public void how_to_play_press_next()
    {
        AudioControl.Instance.PlayClick();
        if(how_to_play_index == 2) // which is now last page
        {
            PlayerPrefs.SetInt("how to play", 1);
            Play_Outro();
            return;
        }
        how_to_play_index++;
        how_to_play_image.sprite = how_to_play_images[how_to_play_index];
        how_to_play_text.text = how_to_play_messages[how_to_play_index];
        // Relabels the button once the last page is showing.
        if(how_to_play_index == 2) how_to_play_next_button_text.text = "Okay";
    }


    /// <summary>
    /// Sets on_accept_invite, accepts through the network interface, and swaps the invite popup for
    /// a loading splash.
    /// </summary>
    public void AcceptInvite()
    {
        on_accept_invite = true;
        NetworkInterface.Instance.AcceptInvite();
        PopupControl.Instance.hide_popup();
        PopupControl.Instance.show_loading_splash("Joining game", 0.87f, Color.white);
    }

    public void ShowScore()
    {
        text_roundover_coins.text = "<color=#cccccc>coins:</color> " + PlayerPrefs.GetInt("coins");
    }

    /// <summary>
    /// Counts the coin total up in 21 updates (i from 0 to 20 inclusive), each 0.01 s apart. For
    /// example, from 100 coins with 21 earned, i = 10 shows 100 + 21 × 0.5 = 110.5, displayed as a
    /// whole number with group separators.
    /// </summary>
    public IEnumerator SP_CountCoins()
    {
        AudioControl.Instance.Play(AudioControl.Instance.sfx_get_coins);

        int coins_before = PlayerPrefs.GetInt("coins");
        float seconds = 0.2f;
        float intervals = 20;

        for(int i = 0; i <= intervals; i++)
        {
            text_roundover_coins.text = "<color=#cccccc>coins:</color> " + (coins_before + coins_earned * (i / intervals)).ToString("N0");
            yield return new WaitForSeconds(seconds / intervals);
        }

        singleplayer_round_over_coins.Play("coin-count-complete");
        yield return new WaitForSeconds(1.2f);
        // The new total is written only after the final wait, so the coroutine has to run to its
        // end for the coins to be kept.
        PlayerPrefs.SetInt("coins", coins_before + coins_earned);

        singleplayer_round_over_splash.Play("singleplayer-buttons-appear");
    }

    //_____________________________SCENE CHANGING__________________________________________

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // This runs after every scene load. It starts a level only when a play mode was set before
        // the load.
        switch(play_mode_t)
        {
            case play_mode.none: return;
            case play_mode.single_player:
                GUI_Score.SetActive(true);
                LoadThenStart("Levels/" + TerrainControl.instance.level_filePaths[current_level]);
                break;
            case play_mode.multiplayer:
                // A multiplayer level starts only once the network layer has supplied a level
                // name.
                if(NetworkInterface.Instance.mp_level != string.Empty) LoadThenStart(NetworkInterface.Instance.mp_level);
                break;
        }
    }

    public void LoadThenStart(string level_name)
    {
        StartCoroutine(delayed_load_start(level_name));
    }

    /// <summary>
    /// Loads the level file from Resources, builds the map, waits 0.25 s, starts the round for the
    /// current play mode, then plays the intro.
    /// </summary>
    IEnumerator delayed_load_start(string level_name)
    {
        // Load the level data
        byte[] bytes = (Resources.Load(level_name) as TextAsset).bytes;
        TerrainControl.instance.LoadMap(bytes, true);

        // Delayed to give the map time to load
        yield return new WaitForSeconds(0.25f);

        // Start SinglePlayer
        if(play_mode_t == play_mode.single_player) Start_Singleplayer(false);
        else if(play_mode_t == play_mode.multiplayer) Start_Multiplayer();

        SnapCamToLocalConga();
        // Puts the camera 5 units to the side of the lead zombie. In play mode, Update's
        // SmoothDamp then slides it back in as the intro plays.
        Camera.main.transform.position += new Vector3(5,0,0);

        play_intro();
    }

    /// <summary>
    /// Creates the arrow only when none exists. Unity reports destroyed objects as null, so after
    /// Halt_March destroys it the next round gets a new one.
    /// </summary>
    void CreateMoveArrow()
    {
        if(move_arrow == null) move_arrow = Instantiate(prefab_move_arrow).GetComponent<Animation>();
    }

    /// <summary>
    /// The costume is found in two lookups: "costume_index_equipped" gives an index, and "costume"
    /// plus that index gives the value passed to Init.
    /// </summary>
    public void Start_Singleplayer(bool on_redo)
    {
        local_conga = new GameObject().AddComponent<CongaLine>();
        local_conga.Init(TerrainControl.instance.spawnX, TerrainControl.instance.spawnZ, PlayerPrefs.GetInt("costume" + PlayerPrefs.GetInt("costume_index_equipped")));

        ResetCam_OnPlay();
        TerrainControl.instance.GenerateHumans();
        // Movement starts after 2.3 s on a fresh level or 1 s on a redo; see delayed_start_conga.
        StartCoroutine(delayed_start_conga(false, on_redo));

        // Puts all three HUD mini brains back to the tint recorded in Start, with outlines off;
        // local_movement lights them as goals are reached.
        for(int i = 0; i < 3; i++)
        {
            mini_brains[i].GetComponent<Image>().color = col_mini_brain;
            mini_brains[i].GetComponent<Outline>().enabled = false;
        }
        SP_goal_text.text = "/" + TerrainControl.instance.level_goals[current_level][0];
        // On a redo the level-intro panel is not shown again.
        if(!on_redo)
        {
            for(int i = 0; i < 3; i++)
            {
                brains_goal_nums[i].text = TerrainControl.instance.level_goals[current_level][i] + string.Empty;
            }

            singleplayer_round_start_level_num.text = "Level " + (current_level + 1);
            singleplayer_round_start_level_name.text = TerrainControl.instance.level_names[current_level];
            singleplayer_round_start.Play();
        }
    }
    /// <summary>
    /// Builds both congas for a match. Spawn ID 0 gets the level's main spawn and the opponent gets
    /// mp_spawns[0]; any other ID gets the reverse. This way the two clients place the players in
    /// matching spots.
    /// </summary>
    public void Start_Multiplayer()
    {
        local_conga = new GameObject().AddComponent<CongaLine>();
        other_conga = new GameObject().AddComponent<CongaLine>();

        if(NetworkInterface.Instance.mp_spawnID == 0)
        {
            local_conga.Init(TerrainControl.instance.spawnX, TerrainControl.instance.spawnZ, PlayerPrefs.GetInt("costume" + PlayerPrefs.GetInt("costume_index_equipped")));
            other_conga.Init((short)TerrainControl.instance.mp_spawns[0].x, (short)TerrainControl.instance.mp_spawns[0].y, NetworkInterface.Instance.competitor_costume);
        }
        else
        {
            local_conga.Init((short)TerrainControl.instance.mp_spawns[0].x, (short)TerrainControl.instance.mp_spawns[0].y, PlayerPrefs.GetInt("costume" + PlayerPrefs.GetInt("costume_index_equipped")));
            other_conga.Init(TerrainControl.instance.spawnX, TerrainControl.instance.spawnZ, NetworkInterface.Instance.competitor_costume);
        }

        // Create humans
        if(AI_control.instance.is_fake_match) TerrainControl.instance.GenerateHumans();
        else
        foreach(Vector2 spawn in NetworkInterface.Instance.mp_humanoid_spawns)
        {
            TerrainControl.instance.CreateHumanAt((short)spawn.x, (short)spawn.y, 0);
        }

        ResetCam_OnPlay();
        
        PopupControl.Instance.show_loading_splash("Setting up game", 0.5f, Color.white);

        // A fake match starts on its own after a random 0.2–0.8 s; a real one sends a ready signal
        // and waits.
        if(AI_control.instance.is_fake_match) StartCoroutine(delayed_fake_start());
        else NetworkInterface.Instance.SendReady();
    }

    IEnumerator delayed_fake_start()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.8f));
        GameControl.Instance.start_multiplayer();
    }

    /// <summary>
    /// Points the camera at the lead zombie. maxCamSpeed is set to 99 so the camera can catch up
    /// right away, until local_movement sets it back to start_maxCamSpeed.
    /// </summary>
    void ResetCam_OnPlay()
    {
        camFocus = local_conga.conga_objects[0].transform;
        camDist = start_camDist;
        maxCamSpeed = 99;
        CAM_MODE = cam_mode.play;
        AngleCameraDownwards();
    }

    /// <summary>
    /// Editor camera mode: Update then follows EditorController's focal point at end_camDist.
    /// </summary>
    public void ResetCam_OnEditor()
    {
        CAM_MODE = cam_mode.editor;
        AngleCameraDownwards();
        camDist = end_camDist;
    }

    /// <summary>
    /// Removes the local CongaLine and the humans in list_human_objects, then stops movement and
    /// removes the arrow through Halt_March.
    /// </summary>
    public void Stop_SinglePlayer()
    {
        Destroy(local_conga);
        foreach(GameObject humanObj in TerrainControl.instance.list_human_objects) Destroy(humanObj);
        
        Halt_March();
    }

    /// <summary>
    /// Destroys the arrow and stops the movement coroutine, clearing its handle so a later call
    /// does not stop it again.
    /// </summary>
    public void Halt_March()
    {
        Destroy(move_arrow.gameObject);
        if(local_movement_t != null)
            StopCoroutine(local_movement_t);
        local_movement_t = null;
    }

    /// <summary>
    /// Starts a match. The timer is measured from here, so the roughly four-second countdown
    /// coroutine uses up part of the 84-second round.
    /// </summary>
    public void start_multiplayer()
    {
        // Reset scores
        GameControl.Instance.text_score_mp_other.text = "1";
        GameControl.Instance.text_score_mp.text = "1";
        mp_game_finished = false;

        mp_game_start_time = DateTime.Now;

        countdown_t = countdown();
        StartCoroutine(countdown_t);
        PopupControl.Instance.hide_loading_splash();
        
        multiplayer_countdown_t = multiplayer_countdown();
        StartCoroutine(multiplayer_countdown_t);
    }

    /// <summary>
    /// mp_game_finished makes MP_local_conga_got_back_up ignore a respawn that arrives after the
    /// round ends. The AI coroutine and the timer are stopped along with local movement.
    /// </summary>
    public void StopMultiplayer()
    {
        mp_game_finished = true;
        Halt_March();

        // stop AI
        if(AI_control.instance.is_fake_match)
        {
            if(AI_control.instance.fake_movement_t != null) AI_control.instance.StopCoroutine(AI_control.instance.fake_movement_t);
            AI_control.instance.fake_movement_t = null;
        }

        mp_time_remaining.gameObject.SetActive(false);
        
        if(countdown_t != null) StopCoroutine(countdown_t);
    }

    public void Multiplayer_End_Round()
    {
        StopMultiplayer();
        AudioControl.Instance.Play(AudioControl.Instance.sfx_mp_roundover, 1f);
        anm_mp_countdown.Stop();
        mp_round_start_text.text = "Round\nOver!";
        anm_mp_countdown.Play("mutliplayer-round-end");
        anm_mp_round_over.gameObject.SetActive(true);
        anm_mp_round_over.Play();
    }
    System.DateTime mp_game_start_time;
    /// <summary>
    /// Round length in seconds, counted by countdown from mp_game_start_time.
    /// </summary>
    float mp_game_length_s = 84f;
    IEnumerator countdown_t;
    /// <summary>
    /// Updates the timer every 0.5 s. remaining is 84 minus whole elapsed seconds, never below 0;
    /// for example, 25.7 s elapsed gives 59, shown as "0:59". A real match loops until
    /// StopMultiplayer ends it; a fake match ends itself once remaining reaches 0, reporting both
    /// scores.
    /// </summary>
    IEnumerator countdown()
    {
        while(true)
        {
            float remaining = Mathf.Clamp(mp_game_length_s - (int) (DateTime.Now - mp_game_start_time).TotalSeconds, 0, float.MaxValue);
            mp_time_remaining.text = string.Format("{0}:{1:00}", (int) remaining / 60, (int) remaining % 60);

            yield return new WaitForSeconds(0.5f);

            // remaining was computed before the wait, so a fake match reports the end up to 0.5 s
            // after the display first shows 0:00.
            if(AI_control.instance.is_fake_match && remaining == 0)
            {
                NetworkInterface.Instance.game_end((short) local_conga.score, (short) other_conga.score);
                break;
            }
        }
    }
    
    /// <summary>
    /// Empty object placed where the local conga died in multiplayer, so the camera stays on the
    /// death spot; MP_local_conga_got_back_up destroys it.
    /// </summary>
    GameObject temp_focus;

    public bool mp_game_finished;
    /// <summary>
    /// Waits 0, 1 or 2.3 s depending on mode and redo, then starts local movement, the arrow and,
    /// in a fake match, the AI's movement. Multiplayer music is started by the countdown instead.
    /// </summary>
    IEnumerator delayed_start_conga(bool multiplayer, bool on_redo)
    {
        float delay = multiplayer ? 0 : (on_redo ? 1 : 2.3f); 
        yield return new WaitForSeconds(delay);
        
        if(!multiplayer) AudioControl.Instance.PlayGameplayMusic();
        SnapCamToLocalConga();
        local_movement_t = local_movement(multiplayer, false);
        StartCoroutine(local_movement_t);
        CreateMoveArrow();

        if(AI_control.instance.is_fake_match)
        {
            AI_control.instance.fake_movement_t = AI_control.instance.fake_movement();
            AI_control.instance.StartCoroutine(AI_control.instance.fake_movement_t);
        }
    }

    /// <summary>
    /// Shows "Invite Accepted!" for one second, then leaves through the play_multiplayer outro.
    /// </summary>
    public IEnumerator delayed_join_invite()
    {
        PopupControl.Instance.show_loading_splash("Invite Accepted!", 0.87f, Color.white);
        yield return new WaitForSeconds(1f);
        multiplayer_join_game();
    }
    // The higher the score, the shorter the delay between conga steps
    public float get_conga_speed(int score)
    {
        // Straight line through (1, start_congaSpeed) and (end_maxSpeed_zombs, end_congaSpeed):
        // the slope is (0.35 − 0.53) / 24 = −0.0075. For example, score 13 gives 0.53 − 12 ×
        // 0.0075 = 0.44 s per step; at 25 or above it stays at 0.35.
        float end_start_dy = (end_congaSpeed - start_congaSpeed) / (end_maxSpeed_zombs - 1);
        float y_end = score * end_start_dy + start_congaSpeed - end_start_dy;

        // The end value is the smaller one, so it is the lower clamp bound. Scores below 1 cannot
        // rise past 0.53.
        return Mathf.Clamp(y_end, end_congaSpeed, start_congaSpeed);
    }

    /// <summary>
    /// One loop pass is one grid step: move the tail, move the lead, update the spawnable cells,
    /// bite, check for death, send the move, then wait congaSpeed seconds. ignore_initial_dir is
    /// true on a multiplayer respawn, so the direction already chosen is kept instead of the
    /// level's facing.
    /// </summary>
    IEnumerator local_movement(bool multiplayer, bool ignore_initial_dir)
    {
        bool first_step = !ignore_initial_dir;

        maxCamSpeed = start_maxCamSpeed;
        congaSpeed = start_congaSpeed;

        while(true)
        {
            // The tail moves before the lead, so the cells read below already show this step's
            // body.
            local_conga.AdvanceTailZombies();            
            
            // Set the NEW direction
            if(first_step)
            {
                // Set the direction so it faces down first
                input_direction = previous_direction = (CongaLine.direction) TerrainControl.instance.scenicRotation[(int)local_conga.conga_positions[0].x, (int)local_conga.conga_positions[0].z];
                first_step = false;   
            }
            switch(input_direction)
            // now moving on a grid 1x1 square would suffice
            {
                case CongaLine.direction.right  : local_conga.SetLeadPosition(local_conga.conga_positions[0] + new Vector3(1.0f, 0.0f, 0.0f)); break;
                // "up" lowers z and "down" raises z, so up and down here are the opposite of world
                // +z.
                case CongaLine.direction.up     : local_conga.SetLeadPosition(local_conga.conga_positions[0] + new Vector3(0.0f, 0.0f, -1)); break;
                case CongaLine.direction.left   : local_conga.SetLeadPosition(local_conga.conga_positions[0] + new Vector3(-1.0f, 0.0f, 0.0f)); break;
                case CongaLine.direction.down   : local_conga.SetLeadPosition(local_conga.conga_positions[0] + new Vector3(0.0f, 0.0f, 1.0f)); break;
            }

            if(previous_direction != input_direction)
                AudioControl.Instance.Play(AudioControl.Instance.sfx_changedir);
            previous_direction = input_direction;


            // After a move with no new tail zombie, the cell at the end of the tail becomes free
            // for spawning humans.
            if(!local_conga.added_tail_zombie) // don't go here if we just bit someone
            {
                TerrainControl.instance.can_spawn_humanoids_here.Add(new Vector2
                    ((int)local_conga.conga_positions[local_conga.conga_positions.Count - 1].x, 
                    (int)local_conga.conga_positions[local_conga.conga_positions.Count - 1].z));
            }
            
            // If we have step on a humanoid
            bool bite = false;
            // A human object at the lead's cell means a bite.
            if(TerrainControl.instance.human_objects[(int)local_conga.conga_positions[0].x, (int)local_conga.conga_positions[0].z] != null)
            {
                bite = true;

                local_conga.BiteHumanoid(input_direction);
                AudioControl.Instance.Play(AudioControl.Instance.sfx_getHumanoid);
                if(!multiplayer)
                {
                    // Create a humanoid
                    TerrainControl.instance.CreateHumanRandomly();
                    
                    // Increment score by 1, also update
                    anm_get_point.Stop();
                    anm_get_point.Play();
                    text_score.text = "" + local_conga.score;

                    // The goals are checked for an exact match with the score, so each mini brain
                    // lights on the step where the score equals its goal. The "/goal" label then
                    // moves on to the next goal, and is cleared after the third.
                    if(local_conga.score == TerrainControl.instance.level_goals[current_level][0])
                    {
                        mini_brains[0].transform.SetAsLastSibling();
                        mini_brains[0].GetComponent<Animation>().Play();
                        mini_brains[0].GetComponent<Image>().color = Color.white;
                        mini_brains[0].GetComponent<Outline>().enabled = true;
                        mini_brains[0].GetComponent<Animation>().Stop();
                        mini_brains[0].GetComponent<Animation>().Play();
                        
                        SP_goal_text.text = "/" + TerrainControl.instance.level_goals[current_level][1];
                    }
                    else if (local_conga.score == TerrainControl.instance.level_goals[current_level][1])
                    {
                        mini_brains[1].transform.SetAsLastSibling();
                        mini_brains[1].GetComponent<Animation>().Play();
                        mini_brains[1].GetComponent<Image>().color = Color.white;
                        mini_brains[1].GetComponent<Outline>().enabled = true;
                        mini_brains[1].GetComponent<Animation>().Stop();
                        mini_brains[1].GetComponent<Animation>().Play();

                        SP_goal_text.text = "/" + TerrainControl.instance.level_goals[current_level][2];
                    }
                    else if (local_conga.score == TerrainControl.instance.level_goals[current_level][2])
                    {
                        mini_brains[2].transform.SetAsLastSibling();
                        mini_brains[2].GetComponent<Animation>().Play();
                        mini_brains[2].GetComponent<Image>().color = Color.white;
                        mini_brains[2].GetComponent<Outline>().enabled = true;
                        mini_brains[2].GetComponent<Animation>().Stop();
                        mini_brains[2].GetComponent<Animation>().Play();

                        SP_goal_text.text = string.Empty;
                    }
                }
                else // multiplayer
                {
                    // Only a fake match spawns a replacement human locally.
                    if(AI_control.instance.is_fake_match) TerrainControl.instance.CreateHumanRandomly();

                    // Increment score by 1, also update
                    anm_get_point_mp.Stop();
                    anm_get_point_mp.Play();
                    text_score_mp.text = "" +  local_conga.score;
                }

                // update conga speed
                congaSpeed = get_conga_speed(local_conga.score);

                // update maxCamSpeed
                // y = (y2 - y1 / x2 - x1)x + (y1 - y2-y1/x2-x1);
                float end_start_dy = (end_maxCamSpeed - start_maxCamSpeed) / (end_maxSpeed_zombs - 1);
                // Same linear rule as get_conga_speed, slope (2.8 − 1.9) / 24 = 0.0375: score 1
                // gives 1.9 and score 25 gives 2.8, clamped between them.
                float y_end = local_conga.score * end_start_dy + start_maxCamSpeed - end_start_dy;

                maxCamSpeed = Mathf.Clamp(y_end, start_maxCamSpeed, end_maxCamSpeed);
                
                // update camDist

                end_start_dy = (end_camDist - start_camDist) / (end_maxCam_zombs - 1);
                // Camera distance grows over 50 zombies. At 16:9, about 1.11 at score 1 rising to
                // about 1.79 at score 50, and held at end_camDist after that.
                y_end = local_conga.score * end_start_dy + start_camDist - end_start_dy;

                camDist = Mathf.Clamp(y_end, 0f, end_camDist);
            }
            else // remove if nothing to bite...
                TerrainControl.instance.can_spawn_humanoids_here.Remove(new Vector2
                    ((int)local_conga.conga_positions[0].x, (int)local_conga.conga_positions[0].z));


            // If we are dead (killmap or self-eating)
            bool death = TerrainControl.instance.killMap[(int)local_conga.conga_positions[0].x, (int)local_conga.conga_positions[0].z] || 
                test_collide_self_conga(local_conga);

            // In multiplayer, running into the opponent also counts as death.
            if(multiplayer) death = death || Test_collide_other_conga(local_conga, other_conga);
            
            // Send movement update
            if(multiplayer && death == false)
                NetworkInterface.Instance.SendMovement(bite ? (byte)1 : (byte)0);
            
            // A single-player death ends the coroutine after the round-over panel opens. A
            // multiplayer death ends it too, and movement resumes through
            // MP_local_conga_got_back_up.
            if(death)
            {
                if(!multiplayer)
                {
                    AudioControl.Instance.StopMusicSuddenly();
                    local_conga.Die(false);
                    yield return new WaitForSeconds(1f);
                    
                    Singleplayer_RoundOver();
                    yield break;
                }
                else // Multiplayer Death
                {
                    text_score_mp.text = "1";

                    // set temp focus point so the death animation is focused on
                    temp_focus = new GameObject();
                    // Centres the focus on the cell where the lead last was (+0.5 on x and z) and
                    // resets the camera and pace to their starting values.
                    temp_focus.transform.position = new Vector3(local_conga.prevX + 0.5f, 0, local_conga.prevZ + 0.5f);

                    camFocus = temp_focus.transform;
                    congaSpeed = start_congaSpeed;
                    maxCamSpeed = start_maxCamSpeed;
                    camDist = start_camDist;
                    local_conga.Die(true);
                    // Movement code 2 tells the opponent about the death; bites send 1, plain
                    // moves send 0.
                    NetworkInterface.Instance.SendMovement(2);

                    yield break;
                }
            }

            yield return new WaitForSeconds(congaSpeed);
        }
    }

    // called by CongaLine when the last known MP_player is back up
    public void MP_local_conga_got_back_up()
    {
        // destroy the Local_conga if it is still floating around... this would happen if you die, get back up, then you see the round over screen.
        if(mp_game_finished) return;

        // Respawns at the cell where the old conga died, as a new length-1 conga. Passing true to
        // local_movement keeps the player's queued direction instead of the level facing.
        short x = local_conga.prevX;
        short z = local_conga.prevZ;
        Destroy(local_conga);
        Destroy(temp_focus);
        local_conga = new GameObject().AddComponent<CongaLine>();
        local_conga.Init(x, z, PlayerPrefs.GetInt("costume" + PlayerPrefs.GetInt("costume_index_equipped")));

        ResetCam_OnPlay();
        local_movement_t = local_movement(true, true);
        StartCoroutine(local_movement_t);
    }


    /// <summary>
    /// Editor mode places the camera straight off the focal point. Play mode eases toward the focus
    /// and turns taps into directions.
    /// </summary>
    void Update()
    {
        if(CAM_MODE == cam_mode.editor)
        {
            // This is for editor:
            var focal_pt = EditorController.instance.camera_focal_point;
            Camera.main.transform.position = focal_pt    + camOffset * camDist;
        }
        else if(CAM_MODE == cam_mode.play)
        {
            // The conga is never allowed to move back drastically
            if(camFocus != null)
            {
                Vector3 cam_target = camFocus.position    + camOffset * camDist;
                // camVel is passed by ref, so SmoothDamp carries the camera's speed from frame to
                // frame. maxCamSpeed caps how fast it follows.
                Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, cam_target, ref camVel, 0.2f, maxCamSpeed);
            }
            
            if (Input.GetMouseButtonDown(0))
            {
                bool input_ok = true;

                // The tap is converted to 0–1 screen coordinates, and the side furthest from the
                // centre wins. For example, at x 0.9, y 0.6 the values are −0.4, 0.4, 0.1 and
                // −0.1, so right wins. Strict > means ties go to the earlier direction, starting
                // with left.
                float x = Input.mousePosition.x / Screen.width;
                float y = Input.mousePosition.y / Screen.height;

                // determine which direction was the closest
                float r0 = (0.5f - x);
                float r1 = (x - 0.5f);
                float r2 = (y - 0.5f);
                float r3 = (0.5f - y);
                float r_max = r0;
                CongaLine.direction new_direction = CongaLine.direction.left;
                if(r1 > r_max) { r_max = r1; new_direction = CongaLine.direction.right;}
                if(r2 > r_max) { r_max = r2; new_direction = CongaLine.direction.down;}
                if(r3 > r_max) { r_max = r3; new_direction = CongaLine.direction.up;}

                // A conga longer than one cannot reverse onto itself, so a tap opposite
                // previous_direction is dropped. Checking against the last step taken, not the
                // queued turn, also stops two quick taps from chaining into a reversal.
                if(local_conga.conga_positions.Count != 1)
                {
                    // if direction is different, perform input... 
                    // else dont so you cant turn around 180 deg

                    bool increment = true;
                    switch(previous_direction)
                    {
                        case CongaLine.direction.left       : if(new_direction == CongaLine.direction.right) increment = false; break;
                        case CongaLine.direction.right      : if(new_direction == CongaLine.direction.left)  increment = false; break;
                        case CongaLine.direction.up         : if(new_direction == CongaLine.direction.down)  increment = false; break;
                        case CongaLine.direction.down       : if(new_direction == CongaLine.direction.up)    increment = false; break;
                    }
                    if(increment)
                        input_direction = new_direction;
                    else input_ok = false;
                    
                }
                else
                {
                    // A lone lead zombie may turn in any direction, including straight back.
                    input_direction = new_direction;
                }
                
                // Move the arrow
                if(move_arrow != null && input_ok)
                {
                    move_arrow.Stop();
                    move_arrow.Play();

                    switch(input_direction)
                    {
                        case CongaLine.direction.left : move_arrow.transform.rotation = Quaternion.Euler(0, 270, 0);  break;
                        case CongaLine.direction.right: move_arrow.transform.rotation = Quaternion.Euler(0, 90, 0);   break;
                        case CongaLine.direction.up   : move_arrow.transform.rotation = Quaternion.Euler(0, 180, 0);  break;
                        case CongaLine.direction.down : move_arrow.transform.rotation = Quaternion.Euler(0, 0, 0);    break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The arrow is kept on the lead zombie each physics step. The score panels ease toward or away
    /// from their round-over positions depending on lerp_score_to_endPosition.
    /// </summary>
    void FixedUpdate()
    {
        // force move_arrow position 
        if(move_arrow != null && local_conga != null) move_arrow.transform.position = local_conga.conga_objects[0].transform.position;
        
        // Lerp and position green score above head of the 1st zombie ONLY during round over
        if(play_mode_t == play_mode.single_player)
        {
            if(lerp_score_to_endPosition)
            {
                // Each step moves a fixed share of the remaining distance, so the panel slows as
                // it nears the target, while the lower score bits fade toward alpha 0.
                green_score_part.transform.position = Vector3.Lerp(green_score_part.transform.position, singleplayer_roundover_score_endPosition.position, Time.fixedDeltaTime * 2.5f);
                score_lower_bits.alpha = Mathf.Lerp(score_lower_bits.alpha, 0, Time.fixedDeltaTime * 5f);
            }
            else
                green_score_part.transform.localPosition = Vector3.Lerp(green_score_part.transform.localPosition, sp_score_start_position,  Time.fixedDeltaTime * 3f);
        }
        else if(play_mode_t == play_mode.multiplayer)
        {
            if(lerp_score_to_endPosition)
            {
                GUI_score_mp_self.transform.position = Vector3.Lerp(GUI_score_mp_self.transform.position, mp_roundover_score_endPosition_self.position, Time.fixedDeltaTime * 3f);
                GUI_score_mp_self.transform.localScale = Vector3.Lerp(GUI_score_mp_self.transform.localScale, Vector3.one, Time.fixedDeltaTime * 3f);
                GUI_score_mp_other.transform.position = Vector3.Lerp(GUI_score_mp_other.transform.position, mp_roundover_score_endPosition_other.position, Time.fixedDeltaTime * 3f);
                GUI_score_mp_other.transform.localScale = Vector3.Lerp(GUI_score_mp_other.transform.localScale, Vector3.one, Time.fixedDeltaTime * 3f);
            }
            else
            {
                // Multiplayer panels jump straight back to their start positions instead of easing
                // back.
                GUI_score_mp_self.transform.localPosition = mp_score_self_start_position;
                GUI_score_mp_other.transform.localPosition = mp_score_other_start_position;
            }
        }
    }

    /// <summary>
    /// True when the lead's cell (index 0) matches any later body cell. Positions are truncated to
    /// whole cells before comparing.
    /// </summary>
    public bool test_collide_self_conga(CongaLine conga)
    {
        for(int i = 1; i < conga.conga_positions.Count; i++)
        {
            if((int)conga.conga_positions[0].x == (int)conga.conga_positions[i].x)
            {
                if((int)conga.conga_positions[0].z == (int)conga.conga_positions[i].z)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A dead opponent counts only at its last cell (prevX, prevZ). A live one counts at every
    /// cell, including its lead, so a head-on meeting is a death.
    /// </summary>
    public bool Test_collide_other_conga(CongaLine conga, CongaLine other)
    {
        // special collision for dead enemy
        if(other.mp_death)
        {
            return (int)conga.conga_positions[0].x == other.prevX && (int)conga.conga_positions[0].z == other.prevZ;
        }
        for(int i = 0; i < other.conga_positions.Count; i++)
        {
            if((int)conga.conga_positions[0].x == (int)other.conga_positions[i].x)
            {
                if((int)conga.conga_positions[0].z == (int)other.conga_positions[i].z)
                {
                    return true;
                }
            }
        }

        return false;
    }

    Vector3 camVel = Vector3.zero;
    [HideInInspector]public Transform camFocus;
    
    /// <summary>
    /// Aims the camera along the reverse of camOffset, down and toward +z. Because camera targets
    /// sit at focus + camOffset × distance, this faces the focus from any distance.
    /// </summary>
    private void AngleCameraDownwards()
    {
        Camera.main.transform.LookAt(Camera.main.transform.position - camOffset);
    }

    /// <summary>
    /// Jumps the camera to the lead's cell at ground level plus the offset at start_camDist, with
    /// no smoothing.
    /// </summary>
    public void SnapCamToLocalConga()
    {
        Camera.main.transform.position = new Vector3(local_conga.conga_positions[0].x, 0.0f, local_conga.conga_positions[0].z) + camOffset * start_camDist;
    }


    //_____________________________________ TRANSITIONS _________________________________
    public void Play_Outro()
    {
        // Starts the outro. Outro_Complete then acts on whatever outro_context_t the caller set
        // just before.
        AudioControl.Instance.Play(AudioControl.Instance.sfx_transition, 0.7f);
        outro_transition.gameObject.SetActive(true);
        outro_transition.Play();
    }

    public void press_play_singleplayer()
    {
        outro_context_t = outro_context.goto_level_select;
        Play_Outro();
    }
    public void press_multiplayer_from_menu()
    {
        outro_context_t = outro_context.goto_multiplayer_menu;
        Play_Outro();
    }
    public void press_mainmenu_from_a_menu()
    {
        outro_context_t = outro_context.menu_goto_main;
        Play_Outro();
    }

    public void Press_singleplayer_menu()
    {
        AudioControl.Instance.PlayClick();
        ingame_goto_menu();
    }
    public void Press_singleplayer_shop()
    {
        AudioControl.Instance.PlayClick();
        GameControl.Instance.SHOP_BACK_CONTEXT = GameControl.shop_back_context.to_menu;
        outro_context_t = outro_context.ingame_goto_shop;
        Play_Outro();
    }

    /// <summary>
    /// Advances the level index. Going past the last one switches to the finished context; for
    /// example, with 10 levels, moving from index 9 to 10 equals the count.
    /// </summary>
    public void Press_singleplayer_next()
    {
        AudioControl.Instance.PlayClick();
        current_level++;
        if(current_level == TerrainControl.instance.level_names.Count)
        {
            outro_context_t = outro_context.ingame_singleplayer_finished;
        }
        else
        {
            outro_context_t = outro_context.ingame_next_level;
        }
        Play_Outro();
    }

    /// <summary>
    /// Restarts the same level in place, with no scene load and no outro: the round-over UI is
    /// cleared, the round is torn down and started again as a redo, which uses the shorter 1 s
    /// start.
    /// </summary>
    public void Singleplayer_redo_level()
    {
        TryAd();
        AudioControl.Instance.PlayClick();
        AudioControl.Instance.Play(AudioControl.Instance.sfx_level_reset, 0.5f);

        anm_new_highscore.transform.localScale = Vector3.zero;

        singleplayer_round_over_brain_1.Play("brain-disappear");
        singleplayer_round_over_brain_2.Play("brain-disappear");
        singleplayer_round_over_brain_3.Play("brain-disappear");

        singleplayer_round_over_splash.Play("singleplayer-redo-level");
        lerp_score_to_endPosition = false;

        text_score.text = "1";
        score_lower_bits.alpha = 1;

        // in this case no need for plane resize
        Stop_SinglePlayer();
        Start_Singleplayer(true);
    }

    public void ingame_goto_menu()
    {
        outro_context_t = outro_context.ingame_goto_main;
        Play_Outro();
    }

    public void press_costume_shop_in_a_menu()
    {
        outro_context_t = outro_context.menu_goto_shop;
        Play_Outro();
    }

    public void multiplayer_join_game()
    {
        outro_context_t = outro_context.play_multiplayer;
        Play_Outro();
    }

    public void press_mp_continue_after_round()
    {
        AudioControl.Instance.PlayClick();
        AudioControl.Instance.FadeOutMusic();
        outro_context_t = outro_context.ingame_multiplayer_complete;
        Play_Outro();
    }

    //_______________Resize_the_Screen_depending_on_the_enemy_size_and_our_scale________________
    private float oldscale = 0;
    /// <summary>
    /// -1 selects scale 3 for menus; any other value selects 1.44 for rounds. The first call always
    /// applies, because oldscale starts at 0; a call asking for the current scale returns at once.
    /// </summary>
    private void Resize_Screen(int zombs)
    {
        float newscale = 0f;

        if(zombs == -1)
        {
            newscale = 3f;
        }
        else
        {
            newscale = 1.44f;
        }

        if(newscale == oldscale) return;

        // sharpness of the view
        float quality = 340;

        float origRatio = 1.7777778f ;  // iPhone does 16:9 in *landscape* mode i.e. 4.0in 1136:640  3.5in  960:640
        // Base pixel budget of 340 × 340 × 16/9 ≈ 205,511, multiplied by the chosen scale.
        float total = quality * origRatio * quality;

        //resize screen for preload
        total *= newscale;

        float realRatio = (float)Screen.width / (float)Screen.height;
        float area = total * realRatio;
        // The first value is sqrt(total × aspect) and the second is total divided by that, so
        // their product is about total and their ratio is the screen aspect. For example, at scale
        // 3 and 16:9, total ≈ 616,533 gives 1046 and 589.
        int intHeight = (int)Mathf.Sqrt(area);
        int intWidth = (int)(total / intHeight);
        Screen.SetResolution(intHeight, intWidth, true);
        oldscale = newscale;
    }

    void SetRes(float scale)
    {

    }
}
