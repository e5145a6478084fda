using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// A conga line of zombies on the tile map. conga_positions holds the tile of each zombie ([0] the head)
// and, once the line has moved, last the tile it left on its latest step.
public class CongaLine : MonoBehaviour
{
    public enum direction
    {
        right = 0,  // x + 1
        up    = 1,  // z - 1
        left  = 2,  // x - 1
        down  = 3,  // z + 1
    }

    // seconds a line lies dead in multiplayer before it gets back up
    public const float time_dead_mp = 3f;

    [HideInInspector]public List<Vector3> conga_positions = new List<Vector3>();
    [HideInInspector]public List<GameObject> conga_objects = new List<GameObject>();
    [HideInInspector]public int score;
    [HideInInspector]public short prevX;
    [HideInInspector]public short prevZ;
    [HideInInspector]public bool added_tail_zombie;
    [HideInInspector]public bool mp_death;

    // the human bitten on the last step, who joins the line on the next one
    GameObject bitten;

    public void Init(short x, short z, int costume)
    {
        score = 1;
        prevX = x;
        prevZ = z;
        conga_positions.Add(new Vector3(x, 0, z));

        GameObject head = Instantiate(GameControl.Instance.humanoids[costume].prefab);
        head.transform.position = TileCenter(conga_positions[0]);
        conga_objects.Add(head);
    }

    static Vector3 TileCenter(Vector3 tile)
    {
        return tile + new Vector3(0.5f, 0, 0.5f);
    }

    // Each tail zombie moves to the tile of the one in front; after a bite the line grows at its old tail tile.
    public void AdvanceTailZombies()
    {
        // on the first step, the tile left starts as the tail's own
        if(conga_positions.Count == conga_objects.Count)
            conga_positions.Add(conga_positions[conga_positions.Count - 1]);

        added_tail_zombie = bitten != null;
        if(added_tail_zombie)
        {
            conga_positions.Add(conga_positions[conga_positions.Count - 1]);
            conga_objects.Add(bitten);
            bitten = null;
        }

        for(int i = conga_positions.Count - 1; i > 0; i--)
            conga_positions[i] = conga_positions[i - 1];

        for(int i = 1; i < conga_objects.Count; i++)
            conga_objects[i].transform.position = TileCenter(conga_positions[i]);
    }

    public void SetLeadPosition(Vector3 position)
    {
        prevX = (short)conga_positions[0].x;
        prevZ = (short)conga_positions[0].z;
        conga_positions[0] = position;
        conga_objects[0].transform.position = TileCenter(position);
    }

    public void BiteHumanoid(direction dir)
    {
        int x = (int)conga_positions[0].x;
        int z = (int)conga_positions[0].z;
        bitten = TerrainControl.instance.human_objects[x, z];
        TerrainControl.instance.human_objects[x, z] = null;
        TerrainControl.instance.list_human_objects.Remove(bitten);

        // the bitten human turns to follow the line
        bitten.transform.rotation = Quaternion.Euler(0, new float[] { 90, 180, 270, 0 }[(int)dir], 0);
        Instantiate(GameControl.Instance.bite_particle).transform.position = TileCenter(conga_positions[0]);
        score++;
    }

    public void Die(bool multiplayer)
    {
        Instantiate(GameControl.Instance.death_particle).transform.position = TileCenter(conga_positions[0]);
        if(!multiplayer) return;

        // the line lies on the tile it came from
        mp_death = true;
        conga_objects[0].transform.position = TileCenter(new Vector3(prevX, 0, prevZ));
        StartCoroutine(get_back_up());
    }

    IEnumerator get_back_up()
    {
        yield return new WaitForSeconds(time_dead_mp);
        // the AI gets its own line back up
        if(GameControl.Instance.local_conga == this) GameControl.Instance.MP_local_conga_got_back_up();
    }

    void OnDestroy()
    {
        foreach(GameObject zombie in conga_objects) Destroy(zombie);
        if(bitten != null) Destroy(bitten);
    }
}
