using BepInEx;

namespace MonsterMayhemStandalone
{
    // This mod makes Monster Mayhem run on its own.
    [BepInPlugin("balrond.astafaraios.BalrondAbsoluteOverhaul", "MonsterMayhem_Standalone bridge (not BAO)", "0.0.1")]
    public class Puente : BaseUnityPlugin
    {
        /// <summary>
        /// Only a log line runs here; registering the overhaul's GUID is what satisfies mods that
        /// depend on it.
        /// </summary>
        void Awake()
        {
            Logger.LogInfo("MonsterMayhem_Standalone: BAO bridge active. Monster Mayhem runs without Balrond Absolute Overhaul. Remove this mod if you install the real BAO.");
        }
    }
}
