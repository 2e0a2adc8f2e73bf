// Stand-in for the ammo plug-in: its scatter pellet settings, the kind of an item, and the Harmony
// prefix it puts on the archery plug-in's recovery step to block recovery of scatter ammo.
using BepInEx;
using BetterArchery;
using HarmonyLib;
using System;

namespace AmmoVariants
{
    [BepInPlugin("com.onononoki.ammovariants", "AmmoVariants", "1.0.0")]
    public class AmmoVariantsPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("Scatter", "Pellets", 14);
            Config.Bind("Scatter", "Bow pellets", 5);
            new Harmony("com.onononoki.ammovariants").Patch(AccessTools.Method(typeof(RetrieveArrows), nameof(RetrieveArrows.Prefix)),
                prefix: new HarmonyMethod(typeof(AmmoCompatibility), nameof(AmmoCompatibility.Recovery)));
        }
    }

    public static class Items
    {
        public enum AmmoKind { Normal, Scatter }

        public static AmmoKind KindOf(ItemData item) =>
            item.m_shared.m_name.Contains("scatter", StringComparison.OrdinalIgnoreCase) ? AmmoKind.Scatter : AmmoKind.Normal;
    }

    public static class AmmoCompatibility
    {
        public static bool Recovery(ItemData ammo, ref bool __result)
        {
            if (Items.KindOf(ammo) != Items.AmmoKind.Scatter) return true;
            __result = true;
            return false;
        }
    }
}
