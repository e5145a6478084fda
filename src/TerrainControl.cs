using UnityEngine;
using System.Collections.Generic;
using System.Text;

// singleton: the level list, the map of the level being played and its humans
public class TerrainControl : MonoBehaviour
{
    public static TerrainControl instance;

    public List<string> level_filePaths = new List<string>();
    public List<string> level_names = new List<string>();
    // the scores for 1, 2 and 3 brains
    public List<int[]> level_goals = new List<int[]>();

    public GameObject[] prefab_humans;
    public int n_humans = 4;

    [HideInInspector]public bool[,] killMap;
    [HideInInspector]public byte[,] scenicRotation;
    [HideInInspector]public GameObject[,] human_objects;
    [HideInInspector]public List<GameObject> list_human_objects = new List<GameObject>();
    [HideInInspector]public List<Vector2> can_spawn_humanoids_here = new List<Vector2>();
    [HideInInspector]public short spawnX;
    [HideInInspector]public short spawnZ;
    // [0] is the second player's spawn
    [HideInInspector]public List<Vector2> mp_spawns = new List<Vector2>();

    void Awake()
    {
        instance = this;
    }

    // A level file is a grid, one line a row, one character a tile; its top line is the far end (highest z).
    // '#' kill tile, '.' ground; E N W S the spawn facing east (+x), north (+z), west or south,
    // e n w s the second player's spawn.
    public void LoadMap(byte[] bytes, bool clear_humans)
    {
        if(clear_humans) ClearHumans();

        string[] rows = Encoding.UTF8.GetString(bytes).Replace("\r", "").Trim('\n').Split('\n');
        int width = 0;
        foreach(string row in rows) width = Mathf.Clamp(row.Length, width, int.MaxValue);
        int height = rows.Length;

        killMap = new bool[width, height];
        scenicRotation = new byte[width, height];
        human_objects = new GameObject[width, height];
        mp_spawns.Clear();

        for(int z = 0; z < height; z++)
        {
            string row = rows[height - 1 - z];
            for(int x = 0; x < width; x++)
            {
                char c = x < row.Length ? row[x] : '#';
                killMap[x, z] = c == '#';

                int dir = "ESWN".IndexOf(c);
                if(dir != -1)
                {
                    spawnX = (short)x;
                    spawnZ = (short)z;
                    scenicRotation[x, z] = (byte)dir;
                }
                dir = "eswn".IndexOf(c);
                if(dir != -1)
                {
                    mp_spawns.Add(new Vector2(x, z));
                    scenicRotation[x, z] = (byte)dir;
                }
            }
        }
        ResetFreeTiles();
    }

    // a fresh set of humans for a round
    public void GenerateHumans()
    {
        ClearHumans();
        ResetFreeTiles();
        for(int i = 0; i < n_humans; i++) CreateHumanRandomly();
    }

    // every tile that is not a kill tile, nor under a conga line
    void ResetFreeTiles()
    {
        can_spawn_humanoids_here.Clear();
        for(int x = 0; x < killMap.GetLength(0); x++)
            for(int z = 0; z < killMap.GetLength(1); z++)
                if(!killMap[x, z] && !OnConga(GameControl.Instance.local_conga, x, z) && !OnConga(GameControl.Instance.other_conga, x, z))
                    can_spawn_humanoids_here.Add(new Vector2(x, z));
    }

    bool OnConga(CongaLine conga, int x, int z)
    {
        return conga != null && conga.conga_positions.Contains(new Vector3(x, 0, z));
    }

    void ClearHumans()
    {
        foreach(GameObject human in list_human_objects) Destroy(human);
        list_human_objects.Clear();
        if(human_objects != null) System.Array.Clear(human_objects, 0, human_objects.Length);
    }

    public void CreateHumanRandomly()
    {
        if(can_spawn_humanoids_here.Count == 0) return;

        Vector2 tile = can_spawn_humanoids_here[Random.Range(0, can_spawn_humanoids_here.Count)];
        CreateHumanAt((short)tile.x, (short)tile.y, Random.Range(0, prefab_humans.Length));
    }

    public void CreateHumanAt(short x, short z, int type)
    {
        GameObject human = Instantiate(prefab_humans[type]);
        human.transform.position = new Vector3(x + 0.5f, 0, z + 0.5f);
        human_objects[x, z] = human;
        list_human_objects.Add(human);
        can_spawn_humanoids_here.Remove(new Vector2(x, z));
    }
}
