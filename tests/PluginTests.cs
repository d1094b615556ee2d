// One short test a job, through the plug-ins as the loader and the game join them, then the rules
// each job rests on. As in the game, the plug-ins load once a run, so the tests share their state
// and run one at a time.
using BepInEx.Bootstrap;
using MonsterMayhemStandalone;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// The path is relative to the working directory, and the file name comes from the plug-in's
    /// GUID.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/" + Plugin.GUID + ".cfg";
    /// <summary>
    /// "Unknown" is not among the item names the static constructor registers. "Coal:1:0" has
    /// chance 0.
    /// </summary>
    private const string UserMeadows = "LeatherScraps:2:1, Feathers:0-0:1, Resin:3-3:1, Coal:1:0, Unknown:1:1";
    private static readonly string loadLog;
    /// <summary>
    /// The "nowhere" point is far from the only tile set up, at x 0, so no biome setting applies
    /// there.
    /// </summary>
    private static readonly Vector3 meadows = Tile(Heightmap.Biome.Meadows, 0), nowhere = new Vector3(5000, 0, 0);

    // A user's edit is written before the load, so the file must be read for it to count.
    static PluginTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, "[3 - Biome fallback loot]\nMeadows = " + UserMeadows + "\n");
        // The static constructor runs once per run, so the load is captured a single time and kept
        // for the bridge test to search.
        loadLog = Logged(() => Chainloader.LoadPlugins(typeof(Plugin).Assembly));
        Items("LeatherScraps Feathers Resin Coal RawMeat WolfPelt BoneFragments");
    }

    public PluginTests()
    {
        // xUnit builds a new instance for every test, so these lines undo the switches and suffix
        // that earlier tests changed on the shared settings.
        Plugin.spawnersOn.Value = true;
        Plugin.lootOn.Value = true;
        Plugin.lootSuffix.Value = "_bal";
    }

    [Fact]
    public void BridgeRegistersTheOverhaulGuidWithTheLoader()
    {
        // PluginInfos is keyed by GUID, and the overhaul's GUID must map to the bridge instance.
        Assert.IsType<Puente>(Chainloader.PluginInfos["balrond.astafaraios.BalrondAbsoluteOverhaul"]);
        Assert.Contains("BAO bridge active", loadLog);
    }

    [Fact]
    public void ConfigFileHoldsEverySettingWithTheUsersValueInForce()
    {
        // Setting lines are those that are not "#" comments and contain " = ". Section headers
        // never contain " = ", so they drop out. The file was written with one setting, so the
        // remaining twelve must be added on load.
        string[] settings = File.ReadAllLines(ConfigPath).Where(l => !l.StartsWith("#") && l.Contains(" = ")).ToArray();
        Assert.Equal(13, settings.Length);
        Assert.Contains("Meadows = " + UserMeadows, settings);
        Assert.Equal(UserMeadows, Plugin.biomeLoot[Heightmap.Biome.Meadows].Value);
    }

    [Fact]
    public void SpawnersAreClonedFromVanillaNestsTintedAndReused()
    {
        GameObject draugr = Nest("Spawner_DraugrPile"), greydwarf = Nest("Spawner_GreydwarfNest"), bones = Nest("BonePileSpawner");
        GameObject surtling = new GameObject("SurtlingSpawner_bal");
        ZNetScene first = null, second = null;
        // Without the bone pile its two nests are skipped; a nest already there is left alone.
        string log = Logged(() => first = StartScene(draugr, greydwarf, surtling));
        Assert.Contains("Base nest BonePileSpawner not found for DrakeSpawner_bal", log);
        Assert.Contains("Spawners added for Monster Mayhem: 3", log);
        Assert.Same(surtling, first.GetPrefab("SurtlingSpawner_bal"));

        // This scene has all three base nests, so all six clones appear after the three vanilla
        // prefabs. That is why Skip(3) lands on them in creation order.
        log = Logged(() => second = StartScene(draugr, greydwarf, bones));
        Assert.Contains("Spawners added for Monster Mayhem: 6", log);
        Assert.Equal(new[] { "PoisonGeyserSpawner_bal", "SeekerBroodSpawner_bal", "SurtlingSpawner_bal", "DrakeSpawner_bal", "DeathsquitoHive_bal", "RockGolemSpawn_bal" },
            second.m_prefabs.Skip(3).Select(p => p.name));
        // The clone made for the first scene is the same object the second scene receives, not a
        // new copy.
        Assert.Same(first.GetPrefab("PoisonGeyserSpawner_bal"), second.GetPrefab("PoisonGeyserSpawner_bal"));
        GameObject drake = second.GetPrefab("DrakeSpawner_bal");
        Assert.False(drake.activeInHierarchy);
        // The clone's spawn list and drops are emptied while the base keeps its single entry. This
        // holds only because each copy has its own lists.
        Assert.Empty(drake.GetComponent<SpawnArea>().m_prefabs);
        Assert.Empty(drake.GetComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops);
        Assert.Single(bones.GetComponent<SpawnArea>().m_prefabs);
        Assert.Single(bones.GetComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops);
        // The clone is tinted and the base nest keeps plain white.
        Assert.Equal(new Color(0.75f, 0.90f, 1.00f), Tint(drake));
        Assert.Equal(new Color(1f, 1f, 1f), Tint(bones));

        Plugin.spawnersOn.Value = false;
        // With spawners off, the scene holds only the three nests passed in.
        Assert.Equal(3, StartScene(draugr, greydwarf, bones).m_prefabs.Count);
    }

    [Fact]
    public void DyingCreatureGetsTheCounterpartDropsItLacks()
    {
        // The Boar is Hog_bal's counterpart. Hog keeps its own LeatherScraps x3 rather than
        // getting the Boar's x1. It gains RawMeat x2, and Feathers 0–0 comes out as x1. Coal at
        // chance 0 adds nothing.
        StartScene(Creature("Boar", Drop("LeatherScraps", 1, 1, 1f), Drop("RawMeat", 2, 2, 1f), Drop("Feathers", 0, 0, 1f), Drop("Coal", 1, 1, 0f)),
            Creature("Wolf", Drop("WolfPelt", 1, 1, 1f)));
        // Hog_bal's counterpart comes from the setting, Wolf_bal's from its name less "_bal".
        Assert.Equal("LeatherScraps x3, RawMeat x2, Feathers x1", Kill(Creature("Hog_bal", Drop("LeatherScraps", 3, 3, 1f)), meadows));
        Assert.Equal("WolfPelt x1", Kill(Creature("Wolf_bal"), meadows));
    }

    [Fact]
    public void BossesOtherNamesAndTheSwitchOffGetNoExtraLoot()
    {
        StartScene(Creature("Wolf", Drop("WolfPelt", 1, 1, 1f)));
        GameObject boss = Creature("Wolf_bal");
        boss.GetComponent<Character>().m_boss = true;
        // Wolf_bal would get WolfPelt from its counterpart, but as a boss it gets nothing.
        Assert.Equal("", Kill(boss, meadows));
        Plugin.lootSuffix.Value = "_elite";
        // With the suffix "_elite", the name "Wolf_bal" no longer matches.
        Assert.Equal("", Kill(Creature("Wolf_bal"), meadows));
        Plugin.lootSuffix.Value = "_bal";
        Plugin.lootOn.Value = false;
        Assert.Equal("", Kill(Creature("Wolf_bal"), meadows));
    }

    [Fact]
    public void CreatureThatDropsNothingGetsItsBiomesLoot()
    {
        // "2" gives 2, "0-0" is raised to 1, chance 0 and an unknown item give nothing.
        Assert.Equal("LeatherScraps x2, Feathers x1, Resin x3", Kill(Creature("Greyling_bal"), meadows));
    }

    [Fact]
    public void FallbackSkipsDropTablesTamesAndPlacesWithoutASetting()
    {
        GameObject tamed = Creature("Lox_bal");
        tamed.GetComponent<Character>().m_tamed = true;
        // The Deer_bal drop table holds only a chance-0 entry, so it drops nothing, yet it is not
        // given biome loot.
        Assert.Equal("", Kill(Creature("Deer_bal", Drop("Coal", 1, 1, 0f)), meadows));
        Assert.Equal("", Kill(tamed, meadows));
        Assert.Equal("", Kill(Creature("Greyling_bal"), nowhere));
        // An empty suffix matches any creature.
        Plugin.lootSuffix.Value = "";
        Assert.Equal("LeatherScraps x2, Feathers x1, Resin x3", Kill(Creature("Neck"), meadows));
    }

    /// <summary>
    /// The console is restored in finally, so an exception in act cannot leave later output
    /// captured.
    /// </summary>
    private static string Logged(Action act)
    {
        TextWriter was = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { act(); }
        finally { Console.SetOut(was); }
        return log.ToString();
    }

    /// <summary>
    /// The getter returns a copy of the materials array, so reading the first material's colour
    /// here changes nothing.
    /// </summary>
    private static Color Tint(GameObject nest) => nest.GetComponentsInChildren<Renderer>(true)[0].sharedMaterials[0].color;
}
