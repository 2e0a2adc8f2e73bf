// Loads the archery and ammo plug-ins and then UnpatchPlugin, as the mod loader does, sets the
// crossbow and bow pellet counts from the optional arguments, and prints how many of 700 shots
// of each kind the archery plug-in recovers.
using AmmoVariants;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BetterArchery;
using System;
using UnpatchAmmoVariantsBA;

Chainloader.Load(typeof(BetterArcheryPlugin), typeof(AmmoVariantsPlugin));
var config = Chainloader.PluginInfos["com.onononoki.ammovariants"].Instance.Config;
string[] keys = { "Pellets", "Bow pellets" };
for (var i = 0; i < args.Length; i++) ((ConfigEntry<int>)config[new ConfigDefinition("Scatter", keys[i])]).Value = int.Parse(args[i]);
Chainloader.Load(typeof(UnpatchPlugin));

foreach (var (name, ammoType) in new[] { ("Scatter arrow", "$ammo_arrows"), ("Scatter bolt", "$ammo_bolts"), ("Wood arrow", "$ammo_arrows") })
{
    var item = new ItemData { m_shared = { m_name = name, m_ammoType = ammoType } };
    RetrieveArrows.Recovered.Clear();
    for (var i = 0; i < 700; i++) RetrieveArrows.Prefix(item);
    Console.WriteLine($"{name}: {RetrieveArrows.Recovered.Count} of 700 recovered");
}
