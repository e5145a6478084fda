/*
 * Builds one level button per entry in TerrainControl's level list and shows how many of three
 * brains each level's saved score earns. The brain count for a level also decides whether the next
 * level is open, both for dimming its button and for letting a click launch it. The buttons then
 * pop in one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelSelectControl : MonoBehaviour {

	public static LevelSelectControl instance;

	public Text text_brains_collected;

	public Transform canvas;
	
	public GameObject prefab_level_button;
	
	public Animation back_button;
	
	private int w_spacing = 90;
	
	private int h_spacing = 90;
	
	public List<GameObject> level_buttons = new List<GameObject>();
		
	void Awake()
	{
		instance = this;
	}
	
	void Start () 
	{
		int total_brains_collected = 0;
	
		for (int i=0; i<TerrainControl.instance.level_names.Count; i++)
		{
			GameObject go = Instantiate(prefab_level_button);
			go.transform.parent = canvas;
			go.transform.localScale = Vector3.zero;
			// Column is i % 3 and row is i / 3; with a spacing of 90, index 4 sits at x = -90 + 90
			// = 0 and y = 175 - 90 = 85.
			go.transform.localPosition = new Vector2(-w_spacing + (i % 3) * (w_spacing), 175 - h_spacing * (i / 3) );
			go.transform.localRotation = Quaternion.identity;
			go.transform.Find("GameObject").Find("number").GetComponent<Text>().text = (i+1) + "";
			
			if (i!=0)
			{
				// Dims a button whose previous level has no brains, the same rule ClickLevelButton
				// uses to block launching it.
				if (n_brains_unlocked(i-1)==0)
					go.GetComponent<CanvasGroup>().alpha = 0.4f;
			}
			
			
			int n_brains = n_brains_unlocked(i);
			total_brains_collected += n_brains;
			for (int j=0; j<n_brains; j++)
			{
				go.transform.Find("GameObject").Find("brain" + (j+1)).GetComponent<Image>().color = Color.white;
				go.transform.Find("GameObject").Find("brain" + (j+1)).GetComponent<Outline>().enabled = true;
			}
			
			go.GetComponent<LevelItem>().index = i;
			
			level_buttons.Add(go);
		}
		
		// Shows the total out of three brains per level, for example 7 /30 with ten levels.
		text_brains_collected.text = total_brains_collected + "<size=25><color=#999999> /" + TerrainControl.instance.level_names.Count*3 + "</color></size>";
		
		StartCoroutine(bubble_level_buttons());
	}
	
	IEnumerator bubble_level_buttons()
	{
		yield return new WaitForSeconds(0.1f);
		for (int i=0; i<level_buttons.Count; i++)
		{
			level_buttons[i].GetComponent<Animation>().Play();
			yield return new WaitForSeconds(0.02f);
		}
	}
	
	public void ClickLevelButton(int index)
	{
		level_buttons[index].GetComponent<Animation>().Play("blobble");
	
		// Level 0 is always playable; any other level needs at least one brain on the level before
		// it.
		if (index != 0)
		{
			if (n_brains_unlocked(index-1) != 0)
				GameControl.Instance.Singleplayer_launch_level(index);
		}
		else
		{
			GameControl.Instance.Singleplayer_launch_level(0);
		}
	}
	
	/// <summary>
	/// Goals are checked in order, so a score below goal 0 returns 0 even if it reaches a later
	/// goal.
	/// </summary>
	int n_brains_unlocked(int level)
	{
		int my_score = PlayerPrefs.GetInt("score"+level);
		
		{
			if (my_score >= TerrainControl.instance.level_goals[level][0])
			{
				if (my_score >= TerrainControl.instance.level_goals[level][1])
				{
					if (my_score >= TerrainControl.instance.level_goals[level][2])
					{
						return 3;
					}
					else
					{
						return 2;
					}
				}
				else
				{
					return 1; 
				}
			}
			else
			{
				return 0;
			}
		}
	}
	
	public void ClickBack()
	{
		AudioControl.Instance.PlayClick();
			
		back_button.Play();
		
		GameControl.Instance.press_mainmenu_from_a_menu();
	}
}
