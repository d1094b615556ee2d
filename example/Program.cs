// Loads the plug-ins as the loader does, then plays the game's part and prints what the plug-ins
// made of it.
using BepInEx.Bootstrap;
using MonsterMayhemStandalone;
using System;
using System.Linq;
using UnityEngine;
using static Host;

// Runs one staged session without the game. It loads the plug-ins from the assembly that holds
// Plugin, registers item names and builds creature prefabs with their drop tables. It then starts
// a scene from three vanilla nests and the creatures, and lists the "_bal" nests found in that
// scene. Finally it kills each creature at a chosen point and prints what dropped.
Chainloader.LoadPlugins(typeof(Plugin).Assembly);
// The keys are the GUIDs the loader registered, so the bridge's second GUID shows here alongside
// the plug-in's own.
Console.WriteLine("Plug-ins loaded: " + string.Join(", ", Chainloader.PluginInfos.Keys));

Items("LeatherScraps Feathers Resin BoneFragments Guck Bloodbag Entrails Obsidian Needle Softtissue Carapace CharredBone Coal Chitin RawMeat TrophyBoar WolfPelt WolfFang");
GameObject boar = Creature("Boar", Drop("LeatherScraps", 1, 1, 1f), Drop("RawMeat", 1, 2, 1f), Drop("TrophyBoar", 1, 1, 0.15f));
GameObject hog = Creature("Hog_bal", Drop("LeatherScraps", 2, 2, 1f)), wolf = Creature("Wolf_bal"), greyling = Creature("Greyling_bal");
GameObject troll = Creature("Troll_bal"), lox = Creature("Lox_bal");
// The boss and tamed flags exercise cases that the tests show are left out of the extra loot.
troll.GetComponent<Character>().m_boss = true;
lox.GetComponent<Character>().m_tamed = true;
Vector3 meadows = Tile(Heightmap.Biome.Meadows, 0), swamp = Tile(Heightmap.Biome.Swamp, 100), nowhere = new Vector3(1000, 0, 1000);

Console.WriteLine("Scene starts:");
ZNetScene scene = StartScene(Nest("Spawner_DraugrPile"), Nest("Spawner_GreydwarfNest"), Nest("BonePileSpawner"), boar,
    Creature("Wolf", Drop("WolfPelt", 1, 1, 1f), Drop("WolfFang", 1, 2, 0.5f)), hog, wolf, greyling, troll, lox);
// Only nests carry a SpawnArea, so the "_bal" creatures in the same list are passed over.
foreach (GameObject nest in scene.m_prefabs.Where(p => p.name.EndsWith("_bal") && p.GetComponent<SpawnArea>() != null))
{
    // Inactive children must be included: a cloned nest is inactive, so without true the array
    // would be empty and [0] would throw.
    Renderer model = nest.GetComponentsInChildren<Renderer>(true)[0];
    Console.WriteLine("  " + nest.name + ": model " + model.gameObject.name + ", tint " + model.sharedMaterials[0].color + ", spawns " + nest.GetComponent<SpawnArea>().m_prefabs.Count);
}

Console.WriteLine("Creatures die:");
Print("Hog_bal", hog, meadows);
Print("Wolf_bal", wolf, meadows);
Print("Greyling_bal", greyling, swamp);
// This point lies off both tiles, and the tests show that a creature killed in such a place gets
// no biome loot.
Print("Greyling_bal", greyling, nowhere);
Print("Troll_bal (boss)", troll, swamp);
Print("Lox_bal (tamed)", lox, swamp);
Print("Boar", boar, meadows);

void Print(string label, GameObject prefab, Vector3 at)
{
    string drops = Kill(prefab, at);
    // Kill gives an empty string when nothing dropped, which is printed as "nothing".
    Console.WriteLine("  " + label + " in " + Heightmap.FindBiome(at) + ": " + (drops.Length == 0 ? "nothing" : drops));
}
