/*
 * Keeps this object turned 90 degrees about x and, whenever a local conga exists, seven units
 * above its first position.
 */
using UnityEngine;

public class snow_scr : MonoBehaviour {
	void Start () {
        Debug.Log("SNOW OBJ");
        transform.rotation = Quaternion.Euler(90, 0, 0);
        Snap();
	}

    void Snap() {
        if (GameControl.Instance.local_conga != null)
            transform.position = GameControl.Instance.local_conga.conga_positions[0] + Vector3.up * 7.0f ;
    }	

	void FixedUpdate () {
        Snap();
	}
}
