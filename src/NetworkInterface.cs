/*
 * Relays the game's online actions to GameServer and turns its answers into popups, multiplayer
 * menu changes and in-game texts. Its one object is reached through Instance, which Awake sets.
 * Server answers arrive later as callbacks, so each callback first hides the loading splash that
 * the menu showed. When a round ends, game_end sets the winner text, pays coins and counts the
 * game in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

// singleton: what the game sends to and hears from the online server
public class NetworkInterface : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until this object has woken, and a later instance replaces an
    /// earlier one.
    /// </summary>
    public static NetworkInterface Instance;

    [HideInInspector]public string mp_level = string.Empty;
    [HideInInspector]public int mp_spawnID;
    [HideInInspector]public int competitor_costume;
    [HideInInspector]public List<Vector2> mp_humanoid_spawns = new List<Vector2>();
    /// <summary>
    /// Overwritten by each game_end, so it holds only the latest round's payout.
    /// </summary>
    [HideInInspector]public int coins_just_earned;

    /// <summary>
    /// Example: mine 5, other 3 pays 5 * 2 + 25 = 35 coins; mine 2 against 4, or a draw at 2, pays
    /// only 2 * 2 = 4.
    /// </summary>
    public int coins_per_point = 2;
    public int coins_per_win = 25;

    // message codes; movement is 0 step, 1 bite, 2 death
    const byte msg_ready = 3;

    void Awake()
    {
        Instance = this;
    }

    public void Request_Username(string name)
    {
        // The splash is hidden before the branch, so a refusal and an acceptance both clear it; a
        // refused name leaves the username window open under the popup.
        GameServer.RequestUsername(name, accepted =>
        {
            PopupControl.Instance.hide_loading_splash();
            if(!accepted)
            {
                PopupControl.Instance.show_popup(PopupControl.popup_context.username_taken, name);
                return;
            }
            // The name is saved before the window closes, and set_mp_user_data later reads it back
            // from PlayerPrefs.
            PlayerPrefs.SetString("username", name);
            mp_menu_control.Instance.new_username_window.SetActive(false);
            mp_menu_control.Instance.set_main_menu();
        });
    }

    public void StartMatchmaking()
    {
        GameServer.StartMatchmaking();
    }

    public void CancelMatchmaking()
    {
        GameServer.CancelMatchmaking();
    }

    // the competitor's costume and name
    public void set_mp_user_data(int costume, string name)
    {
        competitor_costume = costume;
        // The own name comes from PlayerPrefs, so it is empty if no username was ever accepted.
        GameControl.Instance.ingame_username_self.text = PlayerPrefs.GetString("username");
        GameControl.Instance.ingame_username_other.text = name;
    }

    public void SendReady()
    {
        GameServer.Send(new byte[] { msg_ready });
    }

    public void SendMovement(byte movement)
    {
        // Against the AI competitor nothing is sent, so AI_control.instance must exist before any
        // movement.
        if(!AI_control.instance.is_fake_match) GameServer.Send(new byte[] { movement });
    }

    public void game_end(short mine, short other)
    {
        // The round is ended before the texts and rewards are set.
        GameControl.Instance.Multiplayer_End_Round();

        if(mine > other) GameControl.Instance.text_mp_winner.text = "You win!";
        else if(mine < other) GameControl.Instance.text_mp_winner.text = GameControl.Instance.ingame_username_other.text + " wins!";
        else GameControl.Instance.text_mp_winner.text = "Draw!";

        // Only a strict win adds the bonus; a loss or a draw earns points alone.
        coins_just_earned = mine * coins_per_point + (mine > other ? coins_per_win : 0);
        PlayerPrefs.SetInt("coins", PlayerPrefs.GetInt("coins") + coins_just_earned);
        PlayerPrefs.SetInt("mp-games", PlayerPrefs.GetInt("mp-games") + 1);
    }

    public void SendInvite(string name)
    {
        GameServer.SendInvite(name, reached =>
        {
            // Cleared whether or not the invite reached anyone.
            GameControl.Instance.on_send_invite = false;
            PopupControl.Instance.hide_loading_splash();
            if(!reached) PopupControl.Instance.show_popup(PopupControl.popup_context.player_not_online, name);
        });
    }

    public void AcceptInvite()
    {
        GameServer.AcceptInvite();
    }

    public void OnDisconnectFromMasterServer()
    {
        // The flag is cleared before the popup, so code reacting to the popup already sees the
        // backend as disconnected.
        NetworkBackend.Instance.isConnectedToMaster = false;
        PopupControl.Instance.show_popup(PopupControl.popup_context.failed_connect_to_master, string.Empty);
    }
}
