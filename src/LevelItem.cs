/*
 * Passes this button's level index to the level select click handler.
 */
using UnityEngine;

public class LevelItem : MonoBehaviour {

	public int index;

	public void Click()
	{
		LevelSelectControl.instance.ClickLevelButton (index);
	}
}
