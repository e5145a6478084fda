/*
 * Shows one message popup at a time, chosen by a context, and a tinted loading splash. show_popup
 * stores the context, fills the text from message and opens the popup. press_ok closes it and then
 * uses the stored context: after the last single-player level it leaves the level, and after a
 * failed server connection it returns to the main menu. Every other context just closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

// singleton: the message popup and the loading splash
public class PopupControl : MonoBehaviour
{
    public static PopupControl Instance;

    public enum popup_context
    {
        buy_noads,
        singleplayer_gameover,
        no_more_premium_costumes,
        no_more_free_costumes,
        not_enough_coins,
        username_too_short,
        username_taken,
        failed_connect_to_master,
        purchase_failed,
        player_not_online,
    }
    /// <summary>
    /// Kept from the last show_popup so press_ok knows which follow-up, if any, to run; a later
    /// show_popup overwrites it.
    /// </summary>
    popup_context popup_context_t;

    public GameObject popup;
    public Text popup_text;
    public GameObject loading_splash;
    public Image loading_splash_image;
    public Text loading_splash_text;

    [HideInInspector]public bool popup_showing;

    void Awake()
    {
        Instance = this;
    }

    string message(popup_context context)
    {
        switch(context)
        {
            case popup_context.buy_noads:                return "Thank you! Ads are removed.";
            case popup_context.singleplayer_gameover:    return "You have finished every level!";
            case popup_context.no_more_premium_costumes: return "You have every premium costume already.";
            case popup_context.no_more_free_costumes:    return "You have every costume a basic crate holds.";
            case popup_context.not_enough_coins:         return "Not enough coins.";
            case popup_context.username_too_short:       return "Your username needs at least 3 letters.";
            case popup_context.username_taken:           return "The username {0} is taken.";
            case popup_context.failed_connect_to_master: return "Could not connect to the server.";
            case popup_context.purchase_failed:          return "The purchase failed.";
            case popup_context.player_not_online:        return "{0} is not online.";
        }
        // Reached only by a value outside the listed contexts, which then shows an empty message.
        return string.Empty;
    }

    public void show_popup(popup_context context, string s = "")
    {
        popup_context_t = context;
        // string.Format puts s in place of {0}: username_taken with s = "abc" gives "The username
        // abc is taken.", and messages without {0} ignore s.
        popup_text.text = string.Format(message(context), s);
        popup.SetActive(true);
        popup_showing = true;
    }

    public void hide_popup()
    {
        popup.SetActive(false);
        popup_showing = false;
    }

    // the popup's OK button
    public void press_ok()
    {
        AudioControl.Instance.PlayClick();
        // The popup is closed first, and the stored context then picks the follow-up.
        hide_popup();

        if(popup_context_t == popup_context.singleplayer_gameover)
            GameControl.Instance.ingame_goto_menu();
        else if(popup_context_t == popup_context.failed_connect_to_master)
            GameControl.Instance.press_mainmenu_from_a_menu();
    }

    public void show_loading_splash(string text, float alpha, Color col)
    {
        loading_splash_text.text = text;
        // col is a copy of the struct, so the caller's colour keeps its alpha; white with alpha
        // 0.5 gives a half-transparent splash.
        col.a = alpha;
        loading_splash_image.color = col;
        loading_splash.SetActive(true);
    }

    public void hide_loading_splash()
    {
        loading_splash.SetActive(false);
    }
}
