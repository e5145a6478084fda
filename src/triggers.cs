/*
 * Parameterless hooks that forward to the GameControl, AudioControl and mp_menu_control
 * singletons: they play chest and match-over sounds, start GameControl coroutines, set a flag and
 * hide splash objects; ShowHighscore does nothing.
 */
using UnityEngine;

public class triggers : MonoBehaviour {
    public void ShowHighscore() {
    }
	public void BlackBarComplete() {
		mp_menu_control.Instance.BlackBarComplete();
	}
    public void LerpScore() {
        GameControl.Instance.lerp_score_to_endPosition = true;
    }
	public void ChestOpen() {
        AudioControl.Instance.Play(AudioControl.Instance.sfx_unlock_chest, 1.0f);
	}
	public void ChestWhoosh() {
        AudioControl.Instance.Play(AudioControl.Instance.sfx_chest_whoosh, 0.6f);
    }
	public void MP_show_humanoids() {
    	// Both round-over humanoids are shrunk to zero scale before being activated and played, so
    	// they do not show at full size at the moment they appear.
    	GameControl.Instance.mp_roundover_zombie_self.gameObject.transform.localScale = Vector3.zero;
    	GameControl.Instance.mp_roundover_zombie_other.gameObject.transform.localScale = Vector3.zero;
    	GameControl.Instance.mp_roundover_zombie_self.gameObject.SetActive(true);
    	GameControl.Instance.mp_roundover_zombie_other.gameObject.SetActive(true);
    	GameControl.Instance.mp_roundover_zombie_self.Play();
    	GameControl.Instance.mp_roundover_zombie_other.Play();
        AudioControl.Instance.Play(AudioControl.Instance.sfx_match_over, 1.0f);
    }
    public void BrainsAppear() {
		// The coroutine is started on GameControl rather than on this component, so it keeps
		// running if this object is disabled or destroyed; CountCoins does the same.
		GameControl.Instance.StartCoroutine(GameControl.Instance.Singleplayer_RoundOver_BrainsAppear());
    }
    public void HideSingleplayerRoundoverSplash() {
    	GameControl.Instance.singleplayer_round_over_splash.gameObject.SetActive(false);
    }
    public void OutroComplete() {
    	GameControl.Instance.Outro_Complete();
    }
    public void ShowScore() {
    	GameControl.Instance.ShowScore();
    }
    public void CountCoins() {
        GameControl.Instance.StartCoroutine(GameControl.Instance.SP_CountCoins());
    }
    public void IntroComplete() {
        GameControl.Instance.intro_transition.gameObject.SetActive(false);
    }
}
