using BepInEx;
using BepInEx.Bootstrap;

namespace Packer
{
    /// <summary>
    /// The plug-in the loader starts. It records which optional plug-ins are present, so the menu
    /// and the networking only offer what can run.
    /// </summary>
    [BepInPlugin("Taldatia-Packers.MapGenerator", "Map Generator", "1.0.0")]
    public class MapGeneratorPlugin : BaseUnityPlugin
    {
        public const string H3MPGUID = "VIP.TommySoucy.H3MP";
        public const string SupplyRaidGUID = "Packer.SupplyRaid";

        public static bool SupplyRaid = false;
        // Take and Hold and Survival have no setup yet, so they stay off.
        public static bool TakeAndHold = false;
        public static bool Survival = false;
        public static bool H3MP = false;

        private void Awake()
        {
            H3MP = Chainloader.PluginInfos.ContainsKey(H3MPGUID);
            SupplyRaid = Chainloader.PluginInfos.ContainsKey(SupplyRaidGUID);
        }
    }
}
