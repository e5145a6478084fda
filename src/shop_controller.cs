/*
 * Runs the costume shop: basic crates are paid for with saved coins, premium crates through an
 * in-app purchase, and each crate draws a random costume the player does not own yet. Owned
 * costumes are a PlayerPrefs list in which key "costume"+i holds a humanoid index for each i below
 * "n_costumes_unlocked". The equipped costume is saved as a position in that list. Each opening
 * appends to the list and plays the chest animation, and Press_Okay_Chest then jumps to the last
 * page. set_current_page rebuilds the nine-slot view and ends in set_wearing_icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public class shop_controller : MonoBehaviour {
    public static shop_controller instance;
    /// <summary>
    /// Position in the saved unlocked list, not a humanoid index; slot s of page p is position
    /// p*9+s.
    /// </summary>
    int costume_index_equipped; 
    /// <summary>
    /// Price of a basic crate; also written into the button label in Start.
    /// </summary>
    public static int coins_per_chest = 350;
    /// <summary>
    /// The costume model currently on display; each opening copies its local transform to the new
    /// model and then replaces it.
    /// </summary>
    public GameObject costume_unlock;
    public GameObject glow;
    public Color col_page_unavailable;
    int page_number; //0, 1, 2..
    int n_costumes_unlocked;
    Vector3 wearing_text_localPos;
    public GameObject wearing_text;
    /// <summary>
    /// Offset from the first slot anchor to the glow, so the glow keeps the same relative placement
    /// when moved to any slot.
    /// </summary>
    Vector3 diff_glow;

    /// <summary>
    /// Nine slot anchors, hidden in Start and read only for their positions and scale.
    /// </summary>
    public GameObject[] costume_objs;
    /// <summary>
    /// Models spawned for the current page; all are destroyed on every page rebuild.
    /// </summary>
    List<GameObject> costumes = new List<GameObject>();
    Color unknown_costume_col;
    float costume_scale;
    /// <summary>
    /// Per-slot placeholders; owned slots are made nearly transparent, and the wearing text is
    /// parented to the equipped one.
    /// </summary>
    public GameObject[] unknown_costume_objs;

	public Image prev_button;
    public Image next_button;
    public Text coin_count;
    public Text text_coins_per_chest;
        
    public Animation back_button;
    public Animation regular_chest;

    List<int> premium_costumes = new List<int>();
    /// <summary>
    /// Premium crates still to open after the current reveal; a purchase sets it to 1, so one
    /// purchase reveals up to two premium costumes.
    /// </summary>
    int premiums_remaining;
    void Start() {
        instance = this;
        text_coins_per_chest.text = "<color=#ffffff>open basic crate</color>\n(" + coins_per_chest + " coins)";

        //save default values so we can restore them when switching between pages.
        wearing_text_localPos = wearing_text.transform.localPosition;
        // Only the x component is kept; spawned costumes get this as a uniform scale.
        costume_scale = costume_objs[0].transform.localScale.x;
        unknown_costume_col = unknown_costume_objs[0].GetComponent<MeshRenderer>().material.color;

        diff_glow = glow.transform.position - costume_objs[0].transform.position;

        foreach (GameObject go in costume_objs) go.SetActive(false);

        // Both default to 0 when the keys are missing, so a fresh save starts with no costumes and
        // list position 0 equipped.
        n_costumes_unlocked = PlayerPrefs.GetInt("n_costumes_unlocked");
        costume_index_equipped = PlayerPrefs.GetInt("costume_index_equipped");

        coin_count.text = PlayerPrefs.GetInt("coins") + " <color=#ffffff>coins</color>";

        set_current_page();

    }

    //------------------------CHEST BUTTONS------------------------
    public void Press_Premium_Chest() {
        PopupControl.Instance.show_loading_splash("Processing", 0.85f, Color.white);
        iap_control.instance.BuyRareChest();
    }
    public void buy_premiums_succeed() {
        premiums_remaining = 1;
        open_premium();
    }
    void open_premium() {

        //create list of potential costume indexes
        List<int> costume_indexes = new List<int>();
        for (int i = 0; i < GameControl.Instance.humanoids.Length; i++) {
            if (GameControl.Instance.humanoids[i].type == GameControl.humanoid_type.premium) {
                costume_indexes.Add(i);
            }
        }
        //for all costumes, look to see if you already have it unlocked.  If so, remove it at list.
        for (int i = 0; i < PlayerPrefs.GetInt("n_costumes_unlocked"); i++) {
            int costume_index = PlayerPrefs.GetInt("costume" + i);
            if (costume_indexes.Contains(costume_index)) {
                costume_indexes.Remove(costume_index);
            }
        }
        //if we don't have any new chest available, return message.
        if (costume_indexes.Count == 0) {
            PopupControl.Instance.show_popup(PopupControl.popup_context.no_more_premium_costumes, string.Empty);
            return;
        }
        // Integer Random.Range excludes the upper bound, so every remaining candidate can be
        // drawn.
        int random = costume_indexes[Random.Range(0, costume_indexes.Count)];
        // Appends the pick at the end of the saved list: with 4 owned it writes key costume4 and
        // the count becomes 5.
        PlayerPrefs.SetInt("costume" + n_costumes_unlocked, random);
        n_costumes_unlocked++;
        PlayerPrefs.SetInt("n_costumes_unlocked", n_costumes_unlocked);

        //open new crate.
        GameObject next_costume = Instantiate(GameControl.Instance.humanoids[random].prefab);
        next_costume.transform.parent = costume_unlock.transform.parent;
        next_costume.transform.localPosition = costume_unlock.transform.localPosition;
        next_costume.transform.localRotation = costume_unlock.transform.localRotation;
        next_costume.transform.localScale = costume_unlock.transform.localScale;
        Destroy(costume_unlock);
        costume_unlock = next_costume;
        regular_chest.gameObject.SetActive(true);
        regular_chest.Play();
    }
    public void Press_Regular_Chest() {
        //Collect the candidate costumes for a basic crate.
        List<int> costume_indexes = new List<int>();
        int n_unlocked = PlayerPrefs.GetInt("n_costumes_unlocked");
        for (int i = 0; i < GameControl.Instance.humanoids.Length; i++) {
            //Include all regular costume the first time.
            if (n_unlocked <= 3) {
                if (GameControl.Instance.humanoids[i].type == GameControl.humanoid_type.regular) {
                    costume_indexes.Add(i);
                }
            }
            //Afterwards, include all costumes except premium.  
            else {
                if (GameControl.Instance.humanoids[i].type != GameControl.humanoid_type.premium) {
                    costume_indexes.Add(i);
                }
            }
        }
        //for all costumes, look to see if you already have it unlocked.  If so, remove it from the list.
        for (int i = 0; i < n_unlocked; i++) {
            int costume_index = PlayerPrefs.GetInt("costume" + i);
            if (costume_indexes.Contains(costume_index)) {
                costume_indexes.Remove(costume_index);
            }
        }
        //if we don't have any new chest available, return message.
        if (costume_indexes.Count == 0) {
            PopupControl.Instance.show_popup(PopupControl.popup_context.no_more_free_costumes, string.Empty);
            return;
        }

        // The pool is checked before the coins, so a sold-out pool shows its popup without
        // charging anything.
        int coins = PlayerPrefs.GetInt("coins");
        // Exactly 350 coins is enough; the label is refreshed from the saved value after the
        // deduction.
        if (coins >= coins_per_chest) {

            PlayerPrefs.SetInt("coins", coins - coins_per_chest);
            coin_count.text = PlayerPrefs.GetInt("coins") + " <color=#ffffff>coins</color>";

            int random = costume_indexes[Random.Range(0, costume_indexes.Count)];
            PlayerPrefs.SetInt("costume" + n_costumes_unlocked, random);
            n_costumes_unlocked++;
            PlayerPrefs.SetInt("n_costumes_unlocked", n_costumes_unlocked);

            GameObject next_costume = Instantiate(GameControl.Instance.humanoids[random].prefab);
            next_costume.transform.parent = costume_unlock.transform.parent;
            next_costume.transform.localPosition = costume_unlock.transform.localPosition;
            next_costume.transform.localRotation = costume_unlock.transform.localRotation;
            next_costume.transform.localScale = costume_unlock.transform.localScale;
            Destroy(costume_unlock);
            costume_unlock = next_costume;
            regular_chest.gameObject.SetActive(true);
            regular_chest.Play();
        }


        else {
            PopupControl.Instance.show_popup(PopupControl.popup_context.not_enough_coins, string.Empty);
            return;
        }
    }
    public void Press_Okay_Chest() {
        AudioControl.Instance.PlayClick();

        // Page of the newest entry: with 10 owned, 9/9 gives page 1; with 9 owned, 8/9 truncates
        // to page 0; with 0 owned, -0.11 truncates toward zero, also page 0.
        page_number = (int)((n_costumes_unlocked - 1) / 9.0f); //go to the last page
        set_current_page();
        // After the first crate of a purchase, this opens the second; otherwise the chest is
        // hidden.
        if (premiums_remaining != 0) {
            premiums_remaining--;
            open_premium();
        }

        else regular_chest.gameObject.SetActive(false);
    }


    //---------------------COSTUME BUTTONS-----------------------
    public void press_next_page() {
        // A next page exists only if at least one owned costume lies past this page: with 9 owned
        // on page 0, 10 > 9 blocks it, while 10 owned lets it through. set_current_page greys the
        // button by the same test.
        if ((page_number + 1) * 9 + 1 > n_costumes_unlocked) {
            return;
        }
        AudioControl.Instance.PlayClick();
        page_number++;
        set_current_page();
    }
    public void press_prev_page() {
        if (page_number == 0) {
            return;
        }
        AudioControl.Instance.PlayClick();
        page_number--;
        set_current_page();
    }
    public void pressed_costume(int index) {
        // Taps on empty slots are ignored, because the list position page*9+index must be below
        // the owned count.
        if (index + page_number * 9 >= n_costumes_unlocked) {
            return;
        }
        AudioControl.Instance.PlayRandPitch(AudioControl.Instance.sfx_equip_costume, 1.0f);
        costume_index_equipped = index + page_number * 9;
        PlayerPrefs.SetInt("costume_index_equipped", costume_index_equipped);
        set_wearing_icon();
    }

    void Update() {
        //check for touch input.
        if (Input.GetMouseButtonDown(0)) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The ray reaches 20 units, and a costume collider must carry the "costume" tag and a
            // name that int.Parse reads as its slot number on the page.
            if (Physics.Raycast(ray, out hit, 20)) {
                if (hit.collider.tag == "costume") {
                    int index = int.Parse(hit.collider.name);
                    pressed_costume(index);
                }
            }
        }
    }

    void set_wearing_icon() {
        //show glow/ text for those you are wearing.
        wearing_text.SetActive(false);
        glow.SetActive(false);
        // Both are hidden first and shown again only if the equipped position falls on this page.
        for (int i = 0; i < 9; i++) {
            if (i + page_number * 9 == costume_index_equipped) {
                glow.SetActive(true);
                wearing_text.SetActive(true);
                // Reparenting and reapplying the saved local position keeps the text at the same
                // offset under every slot.
                wearing_text.transform.parent = unknown_costume_objs[i].transform;
                wearing_text.transform.localPosition = wearing_text_localPos;
                glow.transform.position = costume_objs[i].transform.position + diff_glow;
            }
        }
    }
    void set_current_page() {
        //Destroy all previous humanoids.
        foreach (GameObject go in costumes) Destroy(go);
        costumes.Clear();

        //Instantiate the costumes for the page we are looking at.
        for (int i = 0; i < 9; i++) {
            // A missing key yields -1 and leaves the slot empty, as on a partly filled last page.
            int index = PlayerPrefs.GetInt("costume" + (page_number*9 + i),-1);
            if (index != -1) {
                GameObject costume = Instantiate(GameControl.Instance.humanoids[index].prefab);
                costume.transform.localScale = costume_scale * Vector3.one;
                costume.transform.position = costume_objs[i].transform.position;
                costumes.Add(costume);
            }
        }
        set_wearing_icon();
        //Show the unknown placeholders only for slots that are still locked.
        for (int i = 0; i < 9; i++) {
            // Locked slots get back the original placeholder color, while owned slots get white at
            // 0.01 alpha, which all but hides the placeholder behind the spawned costume.
            bool visible = i + page_number * 9 >= n_costumes_unlocked;
            if (visible) {
                unknown_costume_objs[i].GetComponent<MeshRenderer>().material.color = unknown_costume_col;
            }
            else unknown_costume_objs[i].GetComponent<MeshRenderer>().material.color = new Color (1,1,1,0.01f);

        }

        //set next button / prev button grey if necessary.
        if (page_number == 0) prev_button.color = col_page_unavailable;
        else prev_button.color = Color.white;
        if ((page_number + 1) * 9 + 1 > n_costumes_unlocked) next_button.color = col_page_unavailable;
        else next_button.color = Color.white;
    }

    //---------------------BACK BUTTON-----------------------
    public void press_back() {
        AudioControl.Instance.PlayClick();
        back_button.Play();
        
        // Only the two handled contexts move to another screen; the click and back animation play
        // in any case.
        switch (GameControl.Instance.SHOP_BACK_CONTEXT) {
            case GameControl.shop_back_context.to_menu:
                GameControl.Instance.press_mainmenu_from_a_menu();
                break;
            case GameControl.shop_back_context.to_multiplayer:
                GameControl.Instance.press_multiplayer_from_menu();
                break;
        }
    }
}
