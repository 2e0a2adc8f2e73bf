// Stand-in for the archery plug-in: its plug-in class and the step that recovers a shot item,
// which keeps every item it recovers.
using BepInEx;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BetterArchery
{
    [BepInPlugin("ishid4.mods.betterarchery", "BetterArchery", "1.0.0")]
    public class BetterArcheryPlugin : BaseUnityPlugin { }

    public static class RetrieveArrows
    {
        public static readonly List<ItemData> Recovered = new List<ItemData>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Prefix(ItemData ammo)
        {
            Recovered.Add(ammo);
            return true;
        }
    }
}
