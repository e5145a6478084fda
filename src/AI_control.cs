/*
 * A singleton that stands in for a multiplayer opponent. generate_fake_competitor picks the
 * opponent's name, level and costume. fake_movement, run as a coroutine, plays
 * GameControl.other_conga one step per wait. Each step picks a direction with choose_direction and
 * moves the line with AdvanceTailZombies and then SetLeadPosition. It then handles a bite or a
 * death and respawns the line where it fell. choose_direction steers by tile distance toward the
 * nearest human and skips tiles that is_safe rejects.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// singleton: the competitor of a multiplayer match when the server finds nobody
public class AI_control : MonoBehaviour
{
    public static AI_control instance;

    [Serializable]
    public struct fake_competitor
    {
        public string name;
        public short level;
        public int costume;
    }

    [HideInInspector]public bool is_fake_match;
    [HideInInspector]public fake_competitor curr_fake_competitor;
    [HideInInspector]public IEnumerator fake_movement_t;

    public string[] fake_names = { "BrainLover", "Shambles", "MrGroan", "NightWalker", "RottenRon", "GraveDigger", "Moaner", "DeadTed" };

    void Awake()
    {
        instance = this;
    }

    // a name, a level near the player's and a costume that is not premium
    public void generate_fake_competitor()
    {
        curr_fake_competitor.name = fake_names[UnityEngine.Random.Range(0, fake_names.Length)];

        int my_level = (int)mp_menu_control.get_player_level(PlayerPrefs.GetInt("mp-games"));
        // Random.Range with ints excludes its top, so the offset runs from -2 to 2. At player
        // level 1 that gives 1 to 3 after the clamp.
        curr_fake_competitor.level = (short)Mathf.Clamp(my_level + UnityEngine.Random.Range(-2, 3), 1, int.MaxValue);

        List<int> costumes = new List<int>();
        for(int i = 0; i < GameControl.Instance.humanoids.Length; i++)
            if(GameControl.Instance.humanoids[i].type != GameControl.humanoid_type.premium) costumes.Add(i);
        // Only regular and regular_shitty costumes qualify, which with the costumes in Scenes
        // means indices 0 to 10. At least one must exist, or the index throws.
        curr_fake_competitor.costume = costumes[UnityEngine.Random.Range(0, costumes.Count)];
    }

    static Vector3 step(CongaLine.direction dir)
    {
        switch(dir)
        {
            case CongaLine.direction.right: return new Vector3(1, 0, 0);
            case CongaLine.direction.up   : return new Vector3(0, 0, -1);
            case CongaLine.direction.left : return new Vector3(-1, 0, 0);
            default                       : return new Vector3(0, 0, 1);
        }
    }

    // Drives GameControl.other_conga as local_movement drives the local line
    public IEnumerator fake_movement()
    {
        GameControl gc = GameControl.Instance;
        TerrainControl terrain = TerrainControl.instance;
        CongaLine.direction dir = (CongaLine.direction)terrain.scenicRotation[(int)gc.other_conga.conga_positions[0].x, (int)gc.other_conga.conga_positions[0].z];

        while(true)
        {
            CongaLine conga = gc.other_conga;
            dir = choose_direction(conga, gc.local_conga, dir);

            conga.AdvanceTailZombies();
            conga.SetLeadPosition(conga.conga_positions[0] + step(dir));
            // Without a bite, the last entry is now the old tail tile, just vacated, so it becomes
            // spawnable again. After a bite the new zombie stands there instead.
            if(!conga.added_tail_zombie)
            {
                Vector3 tail = conga.conga_positions[conga.conga_positions.Count - 1];
                terrain.can_spawn_humanoids_here.Add(new Vector2((int)tail.x, (int)tail.z));
            }

            int x = (int)conga.conga_positions[0].x;
            int z = (int)conga.conga_positions[0].z;
            // Calling Stop before Play restarts the point animation even while it is still
            // running.
            if(terrain.human_objects[x, z] != null)
            {
                conga.BiteHumanoid(dir);
                terrain.CreateHumanRandomly();
                gc.anm_get_point_mp_other.Stop();
                gc.anm_get_point_mp_other.Play();
                gc.text_score_mp_other.text = "" + conga.score;
            }
            else terrain.can_spawn_humanoids_here.Remove(new Vector2(x, z));

            if(terrain.killMap[x, z] || gc.test_collide_self_conga(conga) || gc.Test_collide_other_conga(conga, gc.local_conga))
            {
                gc.text_score_mp_other.text = "1";
                conga.Die(true);
                yield return new WaitForSeconds(CongaLine.time_dead_mp);

                // get back up where it fell
                gc.other_conga = new GameObject().AddComponent<CongaLine>();
                // The new line starts at prevX, prevZ, the tile the dead head came from, with the
                // same costume. The old component is destroyed only after that, and continue skips
                // the step wait.
                gc.other_conga.Init(conga.prevX, conga.prevZ, curr_fake_competitor.costume);
                Destroy(conga);
                continue;
            }

            yield return new WaitForSeconds(gc.get_conga_speed(conga.score));
        }
    }

    // The direction of the next step: one that does not kill the line, toward the nearest human.
    CongaLine.direction choose_direction(CongaLine conga, CongaLine other, CongaLine.direction current)
    {
        Vector3 head = conga.conga_positions[0];
        Vector3 target = head;
        float nearest = Mathf.Infinity;
        foreach(GameObject human in TerrainControl.instance.list_human_objects)
        {
            Vector3 tile = new Vector3((int)human.transform.position.x, 0, (int)human.transform.position.z);
            float d = distance(head, tile);
            if(d < nearest) { nearest = d; target = tile; }
        }

        // With no humans, target stays at the head, so all safe moves tie and the current
        // direction is kept if it is safe. If no move is safe, the current direction is returned
        // anyway.
        CongaLine.direction best = current;
        float best_distance = Mathf.Infinity;
        for(int i = 0; i < 4; i++)
        {
            // the current direction first, so that it wins a tie
            CongaLine.direction dir = (CongaLine.direction)(((int)current + i) % 4);
            // Example: with current up (1), the order is up, left, down, right, and the strict <
            // keeps the earlier direction on a tie.
            Vector3 next = head + step(dir);
            if(!is_safe(next, conga, other)) continue;
            float d = distance(next, target);
            if(d < best_distance) { best_distance = d; best = dir; }
        }
        return best;
    }

    static float distance(Vector3 a, Vector3 b)
    {
        // Tile distance along x and z only, since y is unused.
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.z - b.z);
    }

    bool is_safe(Vector3 tile, CongaLine conga, CongaLine other)
    {
        int x = (int)tile.x;
        int z = (int)tile.z;
        // The line's own positions include the tile it just left, so this check rejects stepping
        // back onto it.
        if(TerrainControl.instance.killMap[x, z] || conga.conga_positions.Contains(tile)) return false;
        if(other == null) return true;
        // A dead opponent lies on its prev tile, so only that tile is blocked while it is down.
        if(other.mp_death) return x != other.prevX || z != other.prevZ;
        return !other.conga_positions.Contains(tile);
    }
}
