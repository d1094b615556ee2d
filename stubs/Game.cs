// Stand-in for the game's own classes that src/ calls: the game can't be had here. Each holds the
// plain data and lookups that the plug-in reads, in the global namespace as in the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();

    // Harmony patches this method, so it is never inlined.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject g in m_prefabs) named[g.name] = g;
    }

    public GameObject GetPrefab(string name) => named.TryGetValue(name, out GameObject g) ? g : null;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(g => g.name == name);
}

public class CharacterDrop : MonoBehaviour
{
    [System.Serializable]
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
    }

    public List<Drop> m_drops = new List<Drop>();

    // Each drop passes its chance, then gets an amount from min to max. Harmony patches this
    // method, so it is never inlined.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> list = new List<KeyValuePair<GameObject, int>>();
        foreach (Drop d in m_drops)
            if (Random.value <= d.m_chance) list.Add(new KeyValuePair<GameObject, int>(d.m_prefab, Random.Range(d.m_amountMin, d.m_amountMax + 1)));
        return list;
    }
}

public class Character : MonoBehaviour
{
    public bool m_boss;
    public bool m_tamed;

    public bool IsBoss() => m_boss;

    public bool IsTamed() => m_tamed;
}

// A terrain tile: a square of m_width around its position, all of one biome.
public class Heightmap : MonoBehaviour
{
    public enum Biome { None, Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean }

    private static readonly List<Heightmap> tiles = new List<Heightmap>();
    public Biome m_biome;
    public float m_width = 64f;

    private void Awake() => tiles.Add(this);

    public static Biome FindBiome(Vector3 point)
    {
        foreach (Heightmap h in tiles)
        {
            Vector3 c = h.transform.position;
            if (System.Math.Abs(point.x - c.x) <= h.m_width / 2 && System.Math.Abs(point.z - c.z) <= h.m_width / 2) return h.m_biome;
        }
        return Biome.None;
    }
}

public class SpawnArea : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

[System.Serializable]
public class DropTable
{
    public List<GameObject> m_drops = new List<GameObject>();
}

public static class Utils
{
    // An instance's name is its prefab's name with "(Clone)" after it.
    public static string GetPrefabName(GameObject go)
    {
        int i = go.name.IndexOf("(Clone)");
        return i < 0 ? go.name : go.name.Substring(0, i);
    }
}
