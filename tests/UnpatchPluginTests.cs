using AmmoVariants;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BetterArchery;
using HarmonyLib;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnpatchAmmoVariantsBA;
using Xunit;

public class UnpatchPluginTests
{
    private static readonly MethodInfo PrefixMethod = AccessTools.Method(typeof(RetrieveArrows), nameof(RetrieveArrows.Prefix));
    private static readonly ItemData ScatterArrow = Item("Scatter arrow", "$ammo_Arrows");
    private static readonly ItemData ScatterBolt = Item("Scatter bolt", "$ammo_bolts");

    // xunit makes a new instance for each test, so each starts with no patches and no plug-ins.
    // Patches are removed by owner: UnpatchAll looks each patch method up again by module and
    // token, which can find another copy of the plug-in's assembly and leave the patch in place.
    public UnpatchPluginTests()
    {
        new Harmony("tests").Unpatch(PrefixMethod, HarmonyPatchType.All, "*");
        Chainloader.PluginInfos.Clear();
    }

    /// <summary>
    /// A prefix returning true lets the original run; it is patched under another owner to show the
    /// unpatch plug-in leaves it alone.
    /// </summary>
    public static bool Recovery() => true;

    private static ItemData Item(string name, string ammoType) => new ItemData { m_shared = { m_name = name, m_ammoType = ammoType } };

    // A fresh copy of the plug-in's assembly each time, so that its static fields start empty.
    private static void StartUnpatchPlugin() =>
        Chainloader.Load(new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(UnpatchPlugin).Assembly.Location).GetType(typeof(UnpatchPlugin).FullName));

    /// <summary>
    /// The ammo plug-in's Awake binds the pellet entries and adds its prefix before the callback
    /// edits them and before the unpatch plug-in starts.
    /// </summary>
    private static ConfigFile StartAll(Action<ConfigFile> beforeStart = null)
    {
        Chainloader.Load(typeof(BetterArcheryPlugin), typeof(AmmoVariantsPlugin));
        var config = Chainloader.PluginInfos["com.onononoki.ammovariants"].Instance.Config;
        beforeStart?.Invoke(config);
        StartUnpatchPlugin();
        return config;
    }

    private static void SetPellets(ConfigFile config, int crossbow, int bow)
    {
        ((ConfigEntry<int>)config[new ConfigDefinition("Scatter", "Pellets")]).Value = crossbow;
        ((ConfigEntry<int>)config[new ConfigDefinition("Scatter", "Bow pellets")]).Value = bow;
    }

    /// <summary>
    /// A prefix returning false skips the original's Add, so the recorded fraction is the recovery
    /// rate: 10 pellets should give about 400 of 4000, or 0.1.
    /// </summary>
    private static double Recovered(ItemData item)
    {
        RetrieveArrows.Recovered.Clear();
        for (var i = 0; i < 4000; i++) RetrieveArrows.Prefix(item);
        return RetrieveArrows.Recovered.Count / 4000.0;
    }

    private static void AssertRates(int crossbow, int bow)
    {
        // Rate times pellets must be within 30% of 1; with 10 pellets that allows 280 to 520
        // recoveries of 4000.
        Assert.InRange(Recovered(ScatterBolt) * crossbow, 0.7, 1.3);
        Assert.InRange(Recovered(ScatterArrow) * bow, 0.7, 1.3);
    }

    /// <summary>
    /// Every prefix now on the step, whatever its owner.
    /// </summary>
    private static MethodInfo[] Prefixes() => Harmony.GetPatchInfo(PrefixMethod).Prefixes.Select(p => p.PatchMethod).ToArray();

    [Fact]
    public void StartRemovesOnlyTheRecoveryBlock()
    {
        new Harmony("tests.other").Patch(PrefixMethod, prefix: new HarmonyMethod(typeof(UnpatchPluginTests), nameof(Recovery)));
        StartAll();
        Assert.DoesNotContain(Prefixes(), m => m.DeclaringType == typeof(AmmoCompatibility));
        Assert.Contains(Prefixes(), m => m.DeclaringType == typeof(UnpatchPluginTests));
    }

    [Fact]
    public void ScatterRecoveryFollowsEachWeaponsPellets()
    {
        StartAll(config => SetPellets(config, 10, 4));
        AssertRates(10, 4);
        // Ammo that is not scatter is recovered every time.
        Assert.Equal(1.0, Recovered(Item("Wood arrow", "$ammo_arrows")));
    }

    [Fact]
    public void PelletChangesAfterStartApplyAndOneOrLessFallsBack()
    {
        var config = StartAll();
        SetPellets(config, 3, 2);
        AssertRates(3, 2);
        // Changes after start still take effect, and counts of 1 or less fall back to the
        // defaults.
        SetPellets(config, 0, 1);
        AssertRates(14, 5);
    }

    [Fact]
    public void MissingPelletEntriesFallBack()
    {
        // Clearing the config removes the entries the ammo plug-in bound.
        StartAll(config => config.Clear());
        AssertRates(14, 5);
    }

    [Fact]
    public void WithoutTheArcheryPluginStartChangesNothing()
    {
        // Without the archery plug-in, the ammo plug-in's prefix must stay the only one.
        Chainloader.Load(typeof(AmmoVariantsPlugin));
        StartUnpatchPlugin();
        Assert.Equal(typeof(AmmoCompatibility), Assert.Single(Prefixes()).DeclaringType);
    }
}
