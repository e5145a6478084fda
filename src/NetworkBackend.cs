/*
 * Connects to the master server through GameServer and sets up the multiplayer menu from the
 * callback. A failure hides the loading splash and reports it. A success opens the username window
 * when no username is saved, or the main menu otherwise, and then tries the intro.
 * isConnectedToMaster mirrors the last answer and is cleared on disconnect.
 */
using UnityEngine;
using UnityEngine.Networking;

// singleton: the connection to the game's master server
public class NetworkBackend : MonoBehaviour
{
    public static NetworkBackend Instance;

    [HideInInspector]public bool isConnectedToMaster;

    void Awake()
    {
        Instance = this;
    }

    public void do_connect_to_master()
    {
        GameServer.Connect(on_connect_to_master);
    }

    void on_connect_to_master(bool connected)
    {
        isConnectedToMaster = connected;
        mp_menu_control menu = mp_menu_control.Instance;
        if(!connected)
        {
            PopupControl.Instance.hide_loading_splash();
            menu.fail_connect_to_master_server();
            return;
        }

        // An unset PlayerPrefs key reads as the empty string, so a first run lands in this branch.
        if(PlayerPrefs.GetString("username") == string.Empty)
        {
            // a new player picks a username first
            menu.input_context_t = mp_menu_control.input_context.new_username;
            menu.input_username.text = string.Empty;
            menu.new_username_window_header.text = "Choose your username:";
            menu.new_username_window.SetActive(true);
            menu.EnableMainElements(false);
        }
        else menu.set_main_menu();

        menu.try_show_intro();
    }

    public void Do_DisconnectFromMaster()
    {
        GameServer.Disconnect();
        isConnectedToMaster = false;
    }
}
