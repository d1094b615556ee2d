/*
 * Adds six spawner prefabs and extra creature loot through two Harmony hooks. A prefix on the
 * network scene's Awake clones existing nest prefabs under new names, tints them, and appends them
 * to the scene's prefab list. A postfix on drop-list generation fills the same result list in two
 * stages: AddExtras adds counterpart-creature drops the creature's own table lacks, then
 * AddFallback rolls biome-configured items only if the list is still empty. Config values are read
 * on every call, but counterpart drops are cached per prefab name for the rest of the session.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace MonsterMayhemStandalone
{
    [BepInPlugin(GUID, "MonsterMayhem_Standalone", VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string GUID = "talberix.MonsterMayhemStandalone";
        public const string VERSION = "1.0.0";
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> spawnersOn;
        internal static ConfigEntry<bool> lootOn;
        internal static ConfigEntry<string> lootSuffix;
        internal static ConfigEntry<string> lootBases;
        /// <summary>
        /// A biome returned by FindBiome that has no key here gets no fallback loot.
        /// </summary>
        internal static readonly Dictionary<Heightmap.Biome, ConfigEntry<string>> biomeLoot = new Dictionary<Heightmap.Biome, ConfigEntry<string>>();
        /// <summary>
        /// Inactive, persistent parent for the clones; children of an inactive object stay
        /// inactive, so the clones never act as live scene objects and survive scene loads.
        /// </summary>
        private static GameObject holder;
        /// <summary>
        /// Clones by spawner name, so later scene Awakes reuse them instead of instantiating again.
        /// </summary>
        private static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each row holds the new prefab name, the name of the scene prefab to clone, and a colour
        /// multiplied into the clone's material colours.
        /// </summary>
        private static readonly object[][] Spawners =
        {
            new object[] { "PoisonGeyserSpawner_bal",      "Spawner_DraugrPile",      new Color(0.45f, 0.85f, 0.35f) },
            new object[] { "SeekerBroodSpawner_bal",       "Spawner_GreydwarfNest",   new Color(0.65f, 0.45f, 0.85f) },
            new object[] { "SurtlingSpawner_bal",          "Spawner_GreydwarfNest",   new Color(1.0f,  0.45f, 0.20f) },
            new object[] { "DrakeSpawner_bal",             "BonePileSpawner",         new Color(0.75f, 0.90f, 1.00f) },
            new object[] { "DeathsquitoHive_bal",          "Spawner_GreydwarfNest",   new Color(0.95f, 0.80f, 0.40f) },
            new object[] { "RockGolemSpawn_bal",           "BonePileSpawner",         new Color(0.60f, 0.60f, 0.62f) },
        };

        void Awake()
        {
            Log = Logger;
            spawnersOn = Config.Bind("1 - Spawners", "Enabled", true, "Create the 6 spawners Monster Mayhem expects from BAO (cloned from vanilla nests). Restart needed. / Crea los 6 generadores que Monster Mayhem espera de BAO.");
            lootOn = Config.Bind("2 - Loot", "Enabled", true, "Give Balrond creatures the drops of their vanilla counterpart that they lack, and biome materials if they drop nothing. / Botín complementario y de respaldo.");
            lootSuffix = Config.Bind("2 - Loot", "OnlyNamesEndingWith", "_bal", "Only creatures whose prefab name ends with this. Empty = any creature. / Solo criaturas cuyo nombre termina así.");
            lootBases = Config.Bind("2 - Loot", "VanillaCounterpart", "Hog_bal=Boar, BattleHog_bal=Boar, BoarUndead_bal=Boar, Stag_bal=Deer, StagGhost_bal=Deer, NeckBrute_bal=Neck, GreydwarfMoss_bal=Greydwarf, GreydwarfCrusher_bal=Greydwarf_Elite, PolarBear_bal=Bjorn, Frostbjorn_bal=Bjorn, FrostbjornBrown_bal=Bjorn, LeechPrimal_bal=Leech, WolfUndead_bal=Wolf, GiantCrow_bal=Crow, TrollOutcast_bal=Troll, TrollBrute_bal=Troll, TrollDraugr_bal=Troll, TrollUndead_bal=Troll", "BalrondCreature=VanillaCreature, ... Creatures not listed use their name without _bal. / Criatura de Balrond = criatura normal.");
            string biomeLootDescription = "Item:min-max:chance, ... (chance 0-1). Used only when a creature drops nothing. / Solo si la criatura no suelta nada.";
            biomeLoot[Heightmap.Biome.Meadows] = Config.Bind("3 - Biome fallback loot", "Meadows", "LeatherScraps:1-2:1, Feathers:1-2:0.5", biomeLootDescription);
            biomeLoot[Heightmap.Biome.BlackForest] = Config.Bind("3 - Biome fallback loot", "BlackForest", "Resin:1-3:0.8, BoneFragments:1-2:0.6, LeatherScraps:1-2:0.5", biomeLootDescription);
            biomeLoot[Heightmap.Biome.Swamp] = Config.Bind("3 - Biome fallback loot", "Swamp", "Guck:1-2:0.6, Bloodbag:1-1:0.5, BoneFragments:1-2:0.6, Entrails:1-2:0.6", biomeLootDescription);
            biomeLoot[Heightmap.Biome.Mountain] = Config.Bind("3 - Biome fallback loot", "Mountain", "Obsidian:1-2:0.6, Feathers:1-2:0.6, LeatherScraps:1-2:0.5", biomeLootDescription);
            biomeLoot[Heightmap.Biome.Plains] = Config.Bind("3 - Biome fallback loot", "Plains", "Needle:1-3:0.7, LeatherScraps:1-2:0.6, BoneFragments:1-2:0.4", biomeLootDescription);
            biomeLoot[Heightmap.Biome.Mistlands] = Config.Bind("3 - Biome fallback loot", "Mistlands", "Softtissue:1-2:0.6, Carapace:1-1:0.4, BoneFragments:1-2:0.5", biomeLootDescription);
            biomeLoot[Heightmap.Biome.AshLands] = Config.Bind("3 - Biome fallback loot", "Ashlands", "CharredBone:1-2:0.7, Coal:1-3:0.6", biomeLootDescription);
            biomeLoot[Heightmap.Biome.DeepNorth] = Config.Bind("3 - Biome fallback loot", "DeepNorth", "BoneFragments:1-3:0.7, LeatherScraps:1-2:0.6", biomeLootDescription);
            biomeLoot[Heightmap.Biome.Ocean] = Config.Bind("3 - Biome fallback loot", "Ocean", "Chitin:1-2:0.6, BoneFragments:1-2:0.4", biomeLootDescription);

            new Harmony(GUID).PatchAll(typeof(Patches));
        }

        /// <summary>
        /// Linear search by exact name that skips null entries and returns the first match.
        /// </summary>
        private static GameObject Find(List<GameObject> l, string n) { foreach (GameObject g in l) if (g != null && g.name == n) return g; return null; }

        internal static void AddSpawners(List<GameObject> prefabs)
        {
            if (!spawnersOn.Value) return;
            if (holder == null) { holder = new GameObject("MonsterMayhemStandalone_prefabs"); DontDestroyOnLoad(holder); holder.SetActive(false); }
            int ok = 0;
            foreach (object[] sp in Spawners)
            {
                string name = (string)sp[0], src = (string)sp[1];
                // A name already in the scene list is left alone and is not counted in the log
                // total.
                if (Find(prefabs, name) != null) continue;
                GameObject pref;
                // Unity's null check also catches a cached clone that has since been destroyed,
                // which forces a fresh clone.
                if (!made.TryGetValue(name, out pref) || pref == null)
                {
                    GameObject orig = Find(prefabs, src);
                    // A missing source nest only skips that one spawner.
                    if (orig == null) { Log.LogWarning("Base nest " + src + " not found for " + name); continue; }
                    pref = Instantiate(orig, holder.transform);
                    pref.name = name;
                    SpawnArea area = pref.GetComponent<SpawnArea>();
                    // The clone starts with an empty spawn list and no destruction drops, so none
                    // of the source nest's creatures or loot carry over.
                    if (area != null && area.m_prefabs != null) area.m_prefabs.Clear();
                    DropOnDestroyed d = pref.GetComponent<DropOnDestroyed>();
                    if (d != null && d.m_dropWhenDestroyed != null && d.m_dropWhenDestroyed.m_drops != null) d.m_dropWhenDestroyed.m_drops.Clear();
                    Tint(pref, (Color)sp[2]);
                    made[name] = pref;
                }
                // This runs in a prefix, so the list is changed before the scene's own Awake reads
                // it.
                prefabs.Add(pref);
                ok++;
            }
            // The count includes both new and reused clones.
            Log.LogInfo("Spawners added for Monster Mayhem: " + ok);
        }

        private static void Tint(GameObject go, Color c)
        {
            // Passing true also tints renderers on inactive children.
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                // Each material is copied before tinting, so the source nest's shared materials
                // keep their colour; a white base times (0.45, 0.85, 0.35) becomes (0.45, 0.85,
                // 0.35).
                Material[] ms = r.sharedMaterials;
                for (int i = 0; i < ms.Length; i++)
                    if (ms[i] != null) { Material m = new Material(ms[i]); if (m.HasProperty("_Color")) m.color = m.color * c; ms[i] = m; }
                // The getter returns a copy of the array, so the edited array has to be assigned
                // back.
                r.sharedMaterials = ms;
            }
        }

        /// <summary>
        /// A null or empty suffix matches every name, and the match ignores case, so "Hog_BAL"
        /// passes with "_bal".
        /// </summary>
        private static bool Matches(string n) { string s = lootSuffix.Value ?? ""; return s.Length == 0 || n.EndsWith(s, StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Cached per prefab name, including empty results. Edits to the counterpart setting, and
        /// differences between instances of the same prefab, are ignored after a creature's first
        /// lookup.
        /// </summary>
        private static readonly Dictionary<string, List<CharacterDrop.Drop>> extras = new Dictionary<string, List<CharacterDrop.Drop>>();
        private static List<CharacterDrop.Drop> Extras(string n, CharacterDrop cd)
        {
            List<CharacterDrop.Drop> known;
            if (extras.TryGetValue(n, out known)) return known;
            known = new List<CharacterDrop.Drop>();
            extras[n] = known;
            string counterpart = null;
            // Entries are "Name=Counterpart" pairs and the first match wins. For " Hog_bal=Boar",
            // '=' sits at index 8, the trimmed key is "Hog_bal" and the counterpart is "Boar".
            // Entries with no '=' or a leading '=' are skipped.
            foreach (string p in (lootBases.Value ?? "").Split(','))
            {
                int eq = p.IndexOf('=');
                if (eq > 0 && p.Substring(0, eq).Trim().Equals(n, StringComparison.OrdinalIgnoreCase)) { counterpart = p.Substring(eq + 1).Trim(); break; }
            }
            // Unlisted names fall back to dropping the last four characters, so "Neck_bal" becomes
            // "Neck".
            if (counterpart == null && n.EndsWith("_bal", StringComparison.OrdinalIgnoreCase)) counterpart = n.Substring(0, n.Length - 4);
            // The empty list is cached before this lookup, so a missing scene or prefab leaves
            // that creature without extras for the session.
            GameObject vp = counterpart != null && ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(counterpart) : null;
            CharacterDrop vcd = vp != null ? vp.GetComponent<CharacterDrop>() : null;
            if (vcd == null || vcd.m_drops == null) return known;
            HashSet<string> have = new HashSet<string>();
            // Drops are compared by prefab name only, so a counterpart drop of an item the
            // creature already drops is skipped whatever its amounts or chance.
            if (cd.m_drops != null) foreach (CharacterDrop.Drop d in cd.m_drops) if (d != null && d.m_prefab != null) have.Add(d.m_prefab.name);
            foreach (CharacterDrop.Drop d in vcd.m_drops)
                if (d != null && d.m_prefab != null && !have.Contains(d.m_prefab.name)) known.Add(d);
            if (known.Count > 0) Log.LogInfo("Extra loot for " + n + " (from " + counterpart + "): " + string.Join(", ", known.Select(x => x.m_prefab.name).ToArray()));
            return known;
        }

        internal static void AddExtras(CharacterDrop cd, List<KeyValuePair<GameObject, int>> result)
        {
            // A null result list or disabled loot setting skips everything.
            if (!lootOn.Value || cd == null || result == null) return;
            string n = Utils.GetPrefabName(cd.gameObject);
            if (!Matches(n)) return;
            Character ch = cd.GetComponent<Character>();
            if (ch != null && ch.IsBoss()) return;
            foreach (CharacterDrop.Drop d in Extras(n, cd))
            {
                // Random.value lies in 0 to 1, so a chance of 1 always passes.
                if (UnityEngine.Random.value > d.m_chance) continue;
                // The minimum is raised to 1 and the maximum kept no lower than it, and +1 makes
                // the integer Range upper bound inclusive. With min 0 and max 2 this is Range(1,
                // 3), giving 1 or 2. With min 3 and max 1 it is Range(3, 4), always 3.
                int amt = UnityEngine.Random.Range(Mathf.Max(1, d.m_amountMin), Mathf.Max(d.m_amountMin, d.m_amountMax) + 1);
                result.Add(new KeyValuePair<GameObject, int>(d.m_prefab, amt));
            }
        }

        internal static void AddFallback(CharacterDrop cd, List<KeyValuePair<GameObject, int>> result)
        {
            // This runs after AddExtras, so any extra drop rolled there suppresses the fallback.
            if (!lootOn.Value || cd == null || result == null || result.Count > 0) return;
            string n = Utils.GetPrefabName(cd.gameObject);
            if (!Matches(n)) return;
            // If it has a real drop table that failed, or is a boss or a tame, leave the vanilla behaviour alone.
            if (cd.m_drops != null) foreach (CharacterDrop.Drop d in cd.m_drops) if (d != null && d.m_prefab != null) return;
            Character ch = cd.GetComponent<Character>();
            if (ch != null && (ch.IsTamed() || ch.IsBoss())) return;
            // The biome comes from where the dropping creature stands.
            Heightmap.Biome b = Heightmap.FindBiome(cd.transform.position);
            ConfigEntry<string> e;
            if (!biomeLoot.TryGetValue(b, out e)) return;
            // Entries are "Item:min-max:chance". "Resin:1-3:0.8" yields Resin, 1 to 3, at 80%.
            // Unknown item names are skipped silently.
            foreach (string entry in e.Value.Split(','))
            {
                string[] p = entry.Trim().Split(':');
                if (p.Length < 1 || p[0].Length == 0) continue;
                GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(p[0].Trim()) : null;
                if (item == null) continue;
                int min = 1, max = 1; float chance = 1f;
                // A failed TryParse sets the value to 0, which the clamp below turns into 1; a
                // single number such as "2" gives exactly 2.
                if (p.Length > 1) { string[] r = p[1].Split('-'); int.TryParse(r[0], out min); max = min; if (r.Length > 1) int.TryParse(r[1], out max); }
                // The invariant culture keeps "0.5" parsing on comma-decimal systems. A malformed
                // chance becomes 0 and will almost never pass.
                if (p.Length > 2) float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out chance);
                if (UnityEngine.Random.value > chance) continue;
                result.Add(new KeyValuePair<GameObject, int>(item, UnityEngine.Random.Range(Mathf.Max(1, min), Mathf.Max(min, max) + 1)));
            }
            // The list was empty on entry, so this count is exactly the fallback items added.
            if (result.Count > 0) Log.LogInfo("Biome fallback loot for " + n + " (" + b + "): " + result.Count + " items");
        }

        [HarmonyPatch]
        private static class Patches
        {
            /// <summary>
            /// First priority runs this before other prefixes on the same method.
            /// </summary>
            [HarmonyPatch(typeof(ZNetScene), "Awake")]
            [HarmonyPriority(Priority.First)]
            [HarmonyPrefix]
            private static void SceneAwake(ZNetScene __instance)
            {
                // Errors are logged and swallowed so the scene's Awake still runs.
                try { Plugin.AddSpawners(__instance.m_prefabs); }
                catch (Exception ex) { Plugin.Log.LogError("Spawners: " + ex); }
            }

            [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
            [HarmonyPostfix]
            private static void Loot(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                // Order matters: the fallback checks for an empty list, so it must follow the
                // extras.
                try { Plugin.AddExtras(__instance, __result); Plugin.AddFallback(__instance, __result); }
                catch (Exception ex) { Plugin.Log.LogWarning("Loot: " + ex.Message); }
            }
        }
    }
}
