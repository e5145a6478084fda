/*
 * Builds each scene's objects in code. Register maps scene names to builder methods, and
 * Persistent builds the GameControl object with its eight scripts and the whole in-game GUI. One
 * method per scene then lays out that scene's camera and controller. The helpers make named
 * objects under a parent, Text labels, prefabs and Animations with evented clips, and Fill gives
 * every inspector field still empty a placeholder named after the field. Each builder sets by hand
 * the references it needs and calls Fill last, so Fill only covers what is left. Host.Start calls
 * Register and builds Persistent before loading "Menu".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// What the game's scene files would hold: objects, components, their references, prefabs and animation clips.
// Art, models and sounds are blank placeholders; a field left empty gets one named after it, as a child of its owner.
public static class Scenes
{
    /// <summary>
    /// Host.Start calls this before Engine.Build and before the first scene load. The keys are
    /// scene names with their spaces, and the dictionary matches them exactly and case-sensitively.
    /// </summary>
    public static void Register()
    {
        Engine.scenes = new Dictionary<string, Action>
        {
            ["Menu"] = Menu,
            ["Level Select"] = LevelSelect,
            ["Play"] = Play,
            ["Costumes"] = Costumes,
            ["Multiplayer Menu"] = MultiplayerMenu,
            ["Editor"] = Editor,
        };
    }

    // ______________________________ helpers ______________________________

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        // With no parent the object stays at the root. With active false it starts switched off,
        // and Host.Show then skips every Text under it until the game turns it on, because Show
        // checks activeInHierarchy.
        var go = new GameObject(name);
        go.transform.parent = parent?.transform;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Each call makes a fresh object carrying just that one component, so every component built
    /// this way sits on its own child and shares its name.
    /// </summary>
    static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
        => Obj(name, parent, active).AddComponent<T>();

    static Text Label(string name, GameObject parent, string text = "")
    {
        // Host.Show lists a Text only when its text is non-empty, so a label left at "" stays out
        // of the listing until the game writes to it. text_score starts at "1" but shows only once
        // GUI_Score is active.
        var t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>
    /// Makes a blank object and hands it to Engine.Prefab; the caller stores whatever Engine.Prefab
    /// returns.
    /// </summary>
    static GameObject Prefab(string name) => Engine.Prefab(new GameObject(name));

    /// <summary>A clip of that length; events alternate a time and the function it calls.</summary>
    static Animation Clip(Animation anm, string name, float length, params object[] events)
    {
        // Events come in pairs of a float time and a function name. The loop steps by two and
        // unboxes with (float), so an odd count or a double literal would throw. For example,
        // "coin-count-appear" has length 0.6, with 0.1f, "ShowScore", 0.5f, "CountCoins":
        // ShowScore fires at 0.1 s and CountCoins at 0.5 s.
        var clip = new AnimationClip { length = length };
        for (int i = 0; i < events.Length; i += 2)
            clip.AddEvent(new AnimationEvent { time = (float)events[i], functionName = (string)events[i + 1] });
        anm.AddClip(clip, name);
        // A triggers component is added once per object and only for clips that have events, so
        // the eventless "bubble" and "blobble" clips add none.
        if (events.Length > 0 && anm.GetComponent<triggers>() == null) anm.gameObject.AddComponent<triggers>();
        // Returning the same Animation lets calls nest, which is how one object gets two clips, as
        // singleplayer_round_over_splash and black_bar do.
        return anm;
    }

    /// <summary>Gives every empty field of the script that the inspector shows a blank placeholder.</summary>
    static void Fill(Component owner)
    {
        // Only public instance fields without HideInInspector whose type derives from
        // UnityEngine.Object count. Arrays, lists, colours and strings are skipped, so builders
        // set those by hand, as with gc.humanoids and terrain.level_names.
        foreach (var f in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.IsDefined(typeof(HideInInspector)) || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
            // A field the builder already set is kept, which is why each builder calls Fill only
            // after its own assignments.
            if ((UnityEngine.Object)f.GetValue(owner) != null) continue;
            object value;
            // GameObject, Transform and Component fields each get a new child of the owner named
            // after the field, with the component added to it. Other asset types, such as
            // AudioClip or Texture2D, are constructed bare, which needs a public parameterless
            // constructor.
            if (f.FieldType == typeof(GameObject)) value = Obj(f.Name, owner.gameObject);
            else if (f.FieldType == typeof(Transform)) value = Obj(f.Name, owner.gameObject).transform;
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) value = Obj(f.Name, owner.gameObject).AddComponent(f.FieldType);
            else value = Activator.CreateInstance(f.FieldType);
            ((UnityEngine.Object)value).name = f.Name;
            f.SetValue(owner, value);
        }
    }

    /// <summary>
    /// Builds the array by index from 0. Callers add 1 in names, so the three mini brains are
    /// mini_brain1 to mini_brain3.
    /// </summary>
    static T[] Many<T>(int n, Func<int, T> make)
    {
        var a = new T[n];
        for (int i = 0; i < n; i++) a[i] = make(i);
        return a;
    }

    /// <summary>
    /// Every scene builder starts with this. The "MainCamera" tag is what Unity's Camera.main looks
    /// for.
    /// </summary>
    static void MainCamera()
    {
        var cam = Obj("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().orthographicSize = 2.25f;
        cam.transform.position = new Vector3(0, 3, -5);
    }

    // A costume's model: a blank placeholder with its name on it.
    static GameObject Model(string name)
    {
        // The Text child named "costume" makes each spawned model visible to Host.Show. An active
        // Zombie instance lists as "costume: Zombie".
        var go = new GameObject(name);
        Label("costume", go, name);
        return Engine.Prefab(go);
    }

    // ______________________________ the persistent object ______________________________

    static readonly (string name, GameControl.humanoid_type type)[] costumes =
    {
        ("Zombie", GameControl.humanoid_type.regular), ("Nurse", GameControl.humanoid_type.regular),
        ("Cop", GameControl.humanoid_type.regular), ("Farmer", GameControl.humanoid_type.regular),
        ("Chef", GameControl.humanoid_type.regular), ("Clown", GameControl.humanoid_type.regular),
        ("Tourist", GameControl.humanoid_type.regular_shitty), ("Jogger", GameControl.humanoid_type.regular_shitty),
        ("Mailman", GameControl.humanoid_type.regular_shitty), ("Banker", GameControl.humanoid_type.regular_shitty),
        ("Janitor", GameControl.humanoid_type.regular_shitty),
        ("Astronaut", GameControl.humanoid_type.premium), ("Pirate", GameControl.humanoid_type.premium),
        ("Vampire", GameControl.humanoid_type.premium),
    };

    /// <summary>
    /// Host.Start builds this once through Engine.Build, before "Menu" loads. Every GUI piece hangs
    /// under GUI_cam. The panels created inactive stay hidden until game code switches them on: the
    /// score, the round-over splashes, the multiplayer scores, how-to-play, the transitions and the
    /// popups.
    /// </summary>
    public static void Persistent()
    {
        var root = Obj("GameControl");
        var gc = root.AddComponent<GameControl>();
        var terrain = root.AddComponent<TerrainControl>();
        var audio = root.AddComponent<AudioControl>();
        var popups = root.AddComponent<PopupControl>();
        var iap = root.AddComponent<iap_control>();
        root.AddComponent<NetworkBackend>();
        root.AddComponent<NetworkInterface>();
        root.AddComponent<AI_control>();

        // gc.humanoids keeps the order of costumes, so a costume number is an index into it.
        // Indices 0 to 5 are regular, 6 to 10 regular_shitty and 11 to 13 premium. CongaLine.Init
        // reads its costume argument as such an index, and AI_control draws only from 0 to 10.
        gc.humanoids = Array.ConvertAll(costumes, c => new GameControl.humanoid_define
            { name = c.name, prefab = Model(c.name), tex_infected = new Texture2D { name = c.name }, type = c.type });
        gc.bite_particle = Prefab("bite_particle");
        gc.death_particle = Prefab("death_particle");
        gc.prefab_move_arrow = Prefab("move_arrow");
        gc.prefab_move_arrow.AddComponent<Animation>();
        gc.col_new_highscore = new Color(0.4f, 1, 0.4f);
        gc.col_old_highscore = new Color(0.8f, 0.8f, 0.8f);

        // Parent of all GUI objects below. Its Camera is left untagged, unlike each scene's Main
        // Camera.
        var gui = gc.GUI_cam = Obj("GUI_cam");
        gui.AddComponent<Camera>();

        // the score during a single-player round
        gc.GUI_Score = Obj("GUI_Score", gui, false);
        gc.green_score_part = Obj("green_score_part", gc.GUI_Score);
        gc.text_score = Label("text_score", gc.green_score_part, "1");
        gc.score_lower_bits = Add<CanvasGroup>("score_lower_bits", gc.GUI_Score);
        gc.SP_goal_text = Label("SP_goal_text", gc.score_lower_bits.gameObject);
        // Three grey mini brains, each with a disabled Outline. brains_goal_nums below also holds
        // three labels, matching the three numbers in each terrain.level_goals entry.
        gc.mini_brains = Many(3, i =>
        {
            var brain = Obj("mini_brain" + (i + 1), gc.score_lower_bits.gameObject);
            brain.AddComponent<Image>().color = Color.grey;
            brain.AddComponent<Outline>().enabled = false;
            brain.AddComponent<Animation>();
            return brain;
        });
        gc.anm_get_point = Add<Animation>("anm_get_point", gc.GUI_Score);
        gc.singleplayer_round_start = Add<Animation>("singleplayer_round_start", gc.GUI_Score);
        var round_start = gc.singleplayer_round_start.gameObject;
        gc.singleplayer_round_start_level_num = Label("singleplayer_round_start_level_num", round_start);
        gc.singleplayer_round_start_level_name = Label("singleplayer_round_start_level_name", round_start);
        gc.brains_goal_nums = Many(3, i => Label("brains_goal_num" + (i + 1), round_start));

        // the single-player round-over panel
        gc.singleplayer_round_over_splash = Clip(Clip(Add<Animation>("singleplayer_round_over_splash", gui, false),
            "singleplayer-round-end", 1.0f, 0.3f, "LerpScore", 0.8f, "BrainsAppear"),
            "singleplayer-redo-level", 0.4f, 0.4f, "HideSingleplayerRoundoverSplash");
        // The splash starts inactive and holds two clips. "singleplayer-round-end" calls LerpScore
        // at 0.3 s and BrainsAppear at 0.8 s of its 1.0 s. "singleplayer-redo-level" calls
        // HideSingleplayerRoundoverSplash at its 0.4 s end.
        var splash = gc.singleplayer_round_over_splash.gameObject;
        gc.singleplayer_round_over_brain_1 = Add<Animation>("singleplayer_round_over_brain_1", splash);
        gc.singleplayer_round_over_brain_2 = Add<Animation>("singleplayer_round_over_brain_2", splash);
        gc.singleplayer_round_over_brain_3 = Add<Animation>("singleplayer_round_over_brain_3", splash);
        gc.singleplayer_round_over_coins = Clip(Add<Animation>("singleplayer_round_over_coins", splash, false),
            "coin-count-appear", 0.6f, 0.1f, "ShowScore", 0.5f, "CountCoins");
        gc.text_roundover_coins = Label("text_roundover_coins", splash);
        gc.anm_new_highscore = Add<Animation>("anm_new_highscore", splash);
        gc.new_highscore = Label("new_highscore", gc.anm_new_highscore.gameObject);
        gc.singleplayer_roundover_score_endPosition = Obj("singleplayer_roundover_score_endPosition", splash).transform;

        // multiplayer
        gc.GUI_score_mp_self = Obj("GUI_score_mp_self", gui, false);
        gc.text_score_mp = Label("text_score_mp", gc.GUI_score_mp_self);
        gc.ingame_username_self = Label("ingame_username_self", gc.GUI_score_mp_self);
        gc.anm_get_point_mp = Add<Animation>("anm_get_point_mp", gc.GUI_score_mp_self);
        gc.GUI_score_mp_other = Obj("GUI_score_mp_other", gui, false);
        gc.text_score_mp_other = Label("text_score_mp_other", gc.GUI_score_mp_other);
        gc.ingame_username_other = Label("ingame_username_other", gc.GUI_score_mp_other);
        gc.anm_get_point_mp_other = Add<Animation>("anm_get_point_mp_other", gc.GUI_score_mp_other);
        // mp_time_remaining is itself a Text created inactive, so Host.Show skips it until it is
        // switched on.
        gc.mp_time_remaining = Add<Text>("mp_time_remaining", gui, false);
        gc.anm_mp_countdown = Add<Animation>("anm_mp_countdown", gui);
        gc.text_mp_countdown = Label("text_mp_countdown", gc.anm_mp_countdown.gameObject);
        gc.mp_round_start_text = Label("mp_round_start_text", gc.anm_mp_countdown.gameObject);
        // One 1.0 s clip calls MP_show_humanoids at 0.4 s, then LerpScore at 0.8 s. The panel
        // starts inactive, as do both round-over zombies under it.
        gc.anm_mp_round_over = Clip(Add<Animation>("anm_mp_round_over", gui, false),
            "mp-round-over", 1.0f, 0.4f, "MP_show_humanoids", 0.8f, "LerpScore");
        var round_over = gc.anm_mp_round_over.gameObject;
        gc.text_mp_winner = Label("text_mp_winner", round_over);
        gc.mp_roundover_zombie_self = Add<Animation>("mp_roundover_zombie_self", round_over, false);
        gc.mp_roundover_zombie_other = Add<Animation>("mp_roundover_zombie_other", round_over, false);
        gc.roundend_costume_self = Obj("roundend_costume_self", gc.mp_roundover_zombie_self.gameObject);
        gc.roundend_costume_other = Obj("roundend_costume_other", gc.mp_roundover_zombie_other.gameObject);
        gc.mp_roundover_score_endPosition_self = Obj("mp_roundover_score_endPosition_self", round_over).transform;
        gc.mp_roundover_score_endPosition_other = Obj("mp_roundover_score_endPosition_other", round_over).transform;

        // how to play
        gc.how_to_play_obj = Obj("how_to_play_obj", gui, false);
        gc.how_to_play_image = Add<Image>("how_to_play_image", gc.how_to_play_obj);
        gc.how_to_play_text = Label("how_to_play_text", gc.how_to_play_obj);
        gc.how_to_play_next_button_text = Label("how_to_play_next_button_text", gc.how_to_play_obj, "Next");
        // The sprites and the messages both hold three entries. Of the panel's texts, only the
        // Next label has text at build time.
        gc.how_to_play_images = Many(3, i => new Sprite { name = "how_to_play_" + (i + 1) });
        gc.how_to_play_messages = new[]
        {
            "Tap the left, right, top or bottom of the screen to turn your conga line.",
            "Walk into humans to bite them: each one joins your line.",
            "Keep off the walls and out of your own line!",
        };

        // transitions
        gc.outro_transition = Clip(Add<Animation>("outro_transition", gui, false), "outro", 0.6f, 0.6f, "OutroComplete");
        // Each transition clip has one event at its own end time, 0.6 s of 0.6 s, so OutroComplete
        // and IntroComplete fire as the clip finishes.
        gc.intro_transition = Clip(Add<Animation>("intro_transition", gui, false), "intro", 0.6f, 0.6f, "IntroComplete");
        // Runs after every hand-set field, so only gc's remaining inspector fields get
        // placeholders.
        Fill(gc);

        // the levels
        terrain.level_filePaths = new List<string> { "level1", "level2", "level3" };
        // The three lists line up by index, and each goal array rises. For example, entry 1 is
        // "level2", named "Crossroads", with goals 8, 14 and 20.
        terrain.level_names = new List<string> { "Graveyard", "Crossroads", "Mall" };
        terrain.level_goals = new List<int[]> { new[] { 5, 10, 15 }, new[] { 8, 14, 20 }, new[] { 10, 18, 26 } };
        // Human models reuse Model, so a placed human shows in Host.Show as "costume: human_man"
        // and the like.
        terrain.prefab_humans = new[] { Model("human_man"), Model("human_woman"), Model("human_kid") };

        // popups
        popups.popup = Obj("popup", gui, false);
        popups.popup_text = Label("popup_text", popups.popup);
        popups.loading_splash = Obj("loading_splash", gui, false);
        popups.loading_splash_image = Add<Image>("loading_splash_image", popups.loading_splash);
        popups.loading_splash_text = Label("loading_splash_text", popups.loading_splash);

        // Filling these last gives AudioControl its sfx_source and music_source as child objects
        // holding an AudioSource, and gives every AudioClip field a blank clip. AudioControl.Play
        // and PlayMusic use these sources.
        Fill(terrain);
        Fill(audio);
        Fill(popups);
        Fill(iap);
    }

    // ______________________________ the scenes ______________________________

    static void Menu()
    {
        MainCamera();
        // The menu needs only its camera and a MenuController whose inspector fields Fill creates.
        Fill(Obj("Menu").AddComponent<MenuController>());
    }

    static void LevelSelect()
    {
        MainCamera();
        var level_select = Obj("Level Select").AddComponent<LevelSelectControl>();
        level_select.canvas = Obj("canvas").transform;
        level_select.text_brains_collected = Label("text_brains_collected", level_select.canvas.gameObject);

        // The level button prefab gets a CanvasGroup, an Animation with eventless "bubble" and
        // "blobble" clips, and a LevelItem. Its child named "GameObject" holds the "number" label
        // and brain1 to brain3, each a grey Image with a disabled Outline.
        var button = Prefab("level_button");
        button.AddComponent<CanvasGroup>();
        Clip(Clip(button.AddComponent<Animation>(), "bubble", 0.3f), "blobble", 0.3f);
        button.AddComponent<LevelItem>();
        var face = Obj("GameObject", button);
        Label("number", face);
        for (int j = 1; j <= 3; j++)
        {
            var brain = Obj("brain" + j, face);
            brain.AddComponent<Image>().color = Color.grey;
            brain.AddComponent<Outline>().enabled = false;
        }
        level_select.prefab_level_button = Engine.Prefab(button);
        Fill(level_select);
    }

    static void Play()
    {
        MainCamera();
        // The Play scene gets only the camera and a snow_scr object; nothing else is built here.
        Obj("snow").AddComponent<snow_scr>();
    }

    static void Costumes()
    {
        MainCamera();
        var shop = Obj("Costumes").AddComponent<shop_controller>();
        shop.col_page_unavailable = Color.grey;
        // Nine slots each of costume objects and unknown-costume objects.
        shop.costume_objs = Many(9, i => Obj("costume" + i, shop.gameObject));
        shop.unknown_costume_objs = Many(9, i =>
        {
            var unknown = Obj("unknown" + i, shop.gameObject);
            // Unknown slots are dark grey meshes.
            unknown.AddComponent<MeshRenderer>().material.color = new Color(0.2f, 0.2f, 0.2f);
            return unknown;
        });
        // Both sets share one 3 by 3 grid, with x = i % 3 - 1 and z = 1 - i / 3 by integer
        // division. So i = 0 sits at (-1, 0, 1), i = 4 at the centre and i = 8 at (1, 0, -1).
        for (int i = 0; i < 9; i++)
            shop.costume_objs[i].transform.position = shop.unknown_costume_objs[i].transform.position = new Vector3(i % 3 - 1, 0, 1 - i / 3);
        // The field holds the label's GameObject, not the Text. It starts with "wearing", so
        // Host.Show lists it as "wearing_text: wearing".
        shop.wearing_text = Label("wearing_text", shop.gameObject, "wearing").gameObject;
        // "chest-open" calls ChestWhoosh at 0.1 s and ChestOpen at 0.7 s of its 1.2 s.
        // costume_unlock sits under the inactive chest, so it stays hidden with it.
        shop.regular_chest = Clip(Add<Animation>("regular_chest", shop.gameObject, false), "chest-open", 1.2f, 0.1f, "ChestWhoosh", 0.7f, "ChestOpen");
        shop.costume_unlock = Obj("costume_unlock", shop.regular_chest.gameObject);
        Fill(shop);
    }

    static void MultiplayerMenu()
    {
        MainCamera();
        var mp = Obj("Multiplayer Menu").AddComponent<mp_menu_control>();
        var root = mp.gameObject;
        // Ten rank sprites named "rank 1" to "rank 10", and three loading bubbles.
        mp.rank_images = Many(10, i => new Sprite { name = "rank " + (i + 1) });
        mp.loading_bubbles = Many(3, i => Add<Animation>("loading_bubble" + (i + 1), root));

        mp.username_overhead = Obj("username_overhead", root);
        mp.text_username = Label("text_username", mp.username_overhead);
        mp.text_my_level = Label("text_my_level", mp.username_overhead);
        mp.mp_rank_self = Add<Image>("mp_rank_self", mp.username_overhead);

        mp.player_other_overhead = Obj("player_other_overhead", root, false);
        mp.text_username_other = Label("text_username_other", mp.player_other_overhead);
        mp.text_other_level = Label("text_other_level", mp.player_other_overhead);
        mp.mp_rank_other = Add<Image>("mp_rank_other", mp.player_other_overhead);

        mp.exp_bar = Obj("exp_bar", root);
        // The CanvasGroups sit on exp_bar and coin_count themselves rather than on children, so
        // each group covers its whole bar.
        mp.alpha_progress_bar = mp.exp_bar.AddComponent<CanvasGroup>();
        mp.progress_bar_gold = Add<Image>("progress_bar_gold", mp.exp_bar);
        mp.text_level_percentage = Label("text_level_percentage", mp.exp_bar);
        mp.coin_count = Obj("coin_count", root);
        mp.alpha_coin_count = mp.coin_count.AddComponent<CanvasGroup>();
        mp.text_coins = Label("text_coins", mp.coin_count);

        // Of the three button groups, only MP_buttons starts active.
        mp.MP_buttons = Add<CanvasGroup>("MP_buttons", root);
        mp.MP_buttons_waiting = Add<CanvasGroup>("MP_buttons_waiting", root, false);
        mp.MP_buttons_found = Add<CanvasGroup>("MP_buttons_found", root, false);
        mp.text_countdown = Label("text_countdown", mp.MP_buttons_found.gameObject);

        mp.new_username_window = Obj("new_username_window", root, false);
        mp.new_username_window_header = Label("new_username_window_header", mp.new_username_window);
        // input_username is a plain Text, which is what Host's type command writes into. "type
        // mp_menu_control.input_username name" sets its text.
        mp.input_username = Label("input_username", mp.new_username_window);

        mp.round_end = Obj("round_end", root, false);
        // Two clips of 0.8 s, each calling BlackBarComplete at its end.
        mp.black_bar = Clip(Clip(Add<Animation>("black_bar", root),
            "mp-round-end-black-bar", 0.8f, 0.8f, "BlackBarComplete"),
            "mp-round-end-black-bar 1", 0.8f, 0.8f, "BlackBarComplete");
        mp.exp_text = Label("exp_text", mp.black_bar.gameObject);
        mp.camera_waiting_for_match_position = Obj("camera_waiting_for_match_position", root).transform;
        mp.camera_waiting_for_match_position.position = new Vector3(1, 3, -5);
        mp.camera_round_over_position = Obj("camera_round_over_position", root).transform;
        mp.camera_round_over_position.position = new Vector3(0, 2.5f, -4);
        Fill(mp);
        // Must follow Fill, which creates shadow_other; the object then starts hidden.
        mp.shadow_other.gameObject.SetActive(false);
    }

    static void Editor()
    {
        MainCamera();
        // EditorController is not passed to Fill, so its inspector fields keep their own defaults.
        Obj("Editor").AddComponent<EditorController>();
    }
}
