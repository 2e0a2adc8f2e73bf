/*
 * Swaps one recovery rule for a chance-based one by patching another add-on's static retrieval
 * Prefix method at startup. Start finds that method by reflection, removes the prefix named
 * Recovery declared on AmmoCompatibility, and attaches LimitScatterRecovery in its place. It also
 * stores the kind-lookup method, the Scatter enum value and two integer settings in static fields.
 * LimitScatterRecovery reads those fields on each call, and IsBowArrow caches its field handles on
 * first use.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;


namespace UnpatchAmmoVariantsBA
{
    [BepInPlugin("com.solsavik.unpatchammovariantsba", "Unpatch AmmoVariants BA Recovery", "1.0.0")]
    [BepInDependency("ishid4.mods.betterarchery", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.onononoki.ammovariants", BepInDependency.DependencyFlags.HardDependency)]
    public class UnpatchPlugin : BaseUnityPlugin
    {
        private static MethodInfo _kindOfMethod;
        /// <summary>
        /// Kept as an int because the kind returned by reflection is cast to int before comparing;
        /// it stays 0 when the enum type is not found.
        /// </summary>
        private static int _scatterKindValue;
        private static ConfigEntry<int> _crossbowPelletsConfig;
        private static ConfigEntry<int> _bowPelletsConfig;
        private static FieldInfo _sharedField;
        private static FieldInfo _ammoTypeField;

        private void Start()
        {
            // Without the archery plugin there is no method to patch, so startup stops here and
            // nothing is changed.
            if (!Chainloader.PluginInfos.TryGetValue("ishid4.mods.betterarchery", out var baInfo)) return;
            var retrieveArrowsType = baInfo.Instance.GetType().Assembly.GetType("BetterArchery.RetrieveArrows");
            var prefixMethod = retrieveArrowsType?.GetMethod("Prefix", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (prefixMethod == null) return;

            var itemsType = AccessTools.TypeByName("AmmoVariants.Items");
            var ammoKindType = AccessTools.TypeByName("AmmoVariants.Items+AmmoKind");
            if (itemsType != null && ammoKindType != null)
            {
                _kindOfMethod = AccessTools.Method(itemsType, "KindOf");
                // Enum.Parse throws if the enum has no member named exactly Scatter.
                _scatterKindValue = (int)Enum.Parse(ammoKindType, "Scatter");
            }

            // Link to AmmoVariants in-game config
            if (Chainloader.PluginInfos.TryGetValue("com.onononoki.ammovariants", out var avInfo))
            {
                // Walks every setting of the other add-on; only int entries in a section named
                // Scatter (any letter case) are linked. The live entries are kept, so later
                // in-game changes are seen.
                foreach (var kvp in avInfo.Instance.Config)
                {
                    if (string.Equals(kvp.Key.Section, "Scatter", StringComparison.OrdinalIgnoreCase))
                    {
                        if (kvp.Value is ConfigEntry<int> intConfig)
                        {
                            if (string.Equals(kvp.Key.Key, "Pellets", StringComparison.OrdinalIgnoreCase))
                            {
                                _crossbowPelletsConfig = intConfig;
                                Logger.LogInfo($"Linked Crossbow Scatter Pellets = {intConfig.Value}");
                            }
                            else if (string.Equals(kvp.Key.Key, "Bow pellets", StringComparison.OrdinalIgnoreCase))
                            {
                                _bowPelletsConfig = intConfig;
                                Logger.LogInfo($"Linked Bow Scatter Pellets = {intConfig.Value}");
                            }
                        }
                    }
                }
            }

            // GetPatchInfo gives null when the method has no patches, hence the null checks below.
            var info = Harmony.GetPatchInfo(prefixMethod);
            var harmony = new Harmony("com.custom.unpatchammovariantsba");

            // Unpatch AmmoCompatibility.Recovery (only)
            if (info?.Prefixes != null)
            {
                foreach (var patch in info.Prefixes)
                {
                    if (patch.PatchMethod.Name == "Recovery")
                    {
                        if (patch.PatchMethod.DeclaringType?.Name == "AmmoCompatibility")
                        {
                            // Only that one patch method is removed; other prefixes on the same
                            // method stay.
                            harmony.Unpatch(prefixMethod, patch.PatchMethod);
                            Logger.LogInfo("Removed AmmoVariants BetterArchery recovery block.");
                        }
                    }
                }
            }

            // Apply recovery limiting
            if (_kindOfMethod != null)
            {
                // Skipped when KindOf was not found, since the limiter could not tell scatter ammo
                // apart.
                harmony.Patch(prefixMethod,
                    prefix: new HarmonyMethod(typeof(UnpatchPlugin), nameof(LimitScatterRecovery)));
            }
        }

        /// <summary>
        /// Returning true lets the patched Prefix run normally; returning false skips it and forces
        /// its result to true.
        /// </summary>
        private static bool LimitScatterRecovery(object ammo, ref bool __result)
        {
            if (ammo == null || _kindOfMethod == null) return true;
            var kind = (int)_kindOfMethod.Invoke(null, new[] { ammo });
            if (kind != _scatterKindValue) return true;

            int maxRecovery;
            if (IsBowArrow(ammo))
            {
                // A missing setting or a value of 1 or less falls back to 5, which gives a
                // threshold of 1/5 = 0.2.
                maxRecovery = (_bowPelletsConfig != null && _bowPelletsConfig.Value > 1) ? _bowPelletsConfig.Value : 5;
            }
            else
            {
                maxRecovery = (_crossbowPelletsConfig != null && _crossbowPelletsConfig.Value > 1) ? _crossbowPelletsConfig.Value : 14;
            }

            // With 14 pellets the threshold is about 0.071, so roughly 93% of rolls skip the
            // original Prefix and only about 7% let it run.
            if (UnityEngine.Random.value > (1f / maxRecovery))
            {
                __result = true;
                return false;
            }

            return true;
        }

        private static bool IsBowArrow(object itemData)
        {
            // Each handle is looked up from the first item seen and reused on every later call.
            if (_sharedField == null) _sharedField = AccessTools.Field(itemData.GetType(), "m_shared");
            var shared = _sharedField?.GetValue(itemData);
            if (shared == null) return false;
            if (_ammoTypeField == null) _ammoTypeField = AccessTools.Field(shared.GetType(), "m_ammoType");
            var ammoType = _ammoTypeField?.GetValue(shared) as string;
            // A case-insensitive match on "arrow" anywhere in the ammo type. A missing or null
            // value counts as not a bow, so the crossbow pellet count is used.
            return ammoType != null && ammoType.IndexOf("arrow", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
