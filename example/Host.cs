// The game's part that the example and the tests play: its items, vanilla prefabs and terrain, the
// start of its scene and the deaths of its creatures.
using System.Linq;
using UnityEngine;

public static class Host
{
    public static ObjectDB Items(string names)
    {
        ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        foreach (string item in names.Split(' ')) db.m_items.Add(new GameObject(item));
        return db;
    }

    // The prefab list is filled before ZNetScene wakes, as when the game loads its scene.
    public static ZNetScene StartScene(params GameObject[] prefabs)
    {
        GameObject go = new GameObject("_NetScene");
        go.SetActive(false);
        ZNetScene scene = go.AddComponent<ZNetScene>();
        scene.m_prefabs.AddRange(prefabs);
        go.SetActive(true);
        return scene;
    }

    // A vanilla nest: a spawn list, a drop table, and a model with a white material.
    public static GameObject Nest(string name)
    {
        GameObject nest = new GameObject(name);
        nest.AddComponent<SpawnArea>().m_prefabs.Add(new GameObject("Skeleton"));
        nest.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(ObjectDB.instance.GetItemPrefab("BoneFragments"));
        GameObject model = new GameObject(name + "_model");
        model.transform.parent = nest.transform;
        model.AddComponent<Renderer>().sharedMaterials = new[] { new Material { color = new Color(1f, 1f, 1f) } };
        return nest;
    }

    public static CharacterDrop.Drop Drop(string item, int min, int max, float chance) =>
        new CharacterDrop.Drop { m_prefab = ObjectDB.instance.GetItemPrefab(item), m_amountMin = min, m_amountMax = max, m_chance = chance };

    public static GameObject Creature(string name, params CharacterDrop.Drop[] drops)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<CharacterDrop>().m_drops.AddRange(drops);
        go.AddComponent<Character>();
        return go;
    }

    public static Vector3 Tile(Heightmap.Biome biome, float x)
    {
        Heightmap tile = new GameObject(biome + " tile").AddComponent<Heightmap>();
        tile.m_biome = biome;
        tile.transform.position = new Vector3(x, 0, 0);
        return tile.transform.position;
    }

    // The dying creature is an instance of its prefab, placed where it dies.
    public static string Kill(GameObject prefab, Vector3 at)
    {
        GameObject body = Object.Instantiate(prefab, null);
        body.transform.position = at;
        return string.Join(", ", body.GetComponent<CharacterDrop>().GenerateDropList().Select(d => d.Key.name + " x" + d.Value));
    }
}
