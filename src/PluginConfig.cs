/*
 * The plug-in's settings. FastWindow splits its columns by these section names and labels rows by
 * these keys, so both must stay as written.
 */
using BepInEx.Configuration;
using System.Collections.Generic;

namespace QuavaVex.FastNFurious
{
    internal static class PluginConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> SmeltMultiplier, ChemicalMultiplier, RefineMultiplier, AssembleMultiplier, ParticleMultiplier, LabMultiplier,
            EjectorMultiplier, SiloMultiplier, MiningMultiplier, SorterMultiplier, TurretMultiplier, BeltMultiplier;
        internal static ConfigEntry<double> FractionateMultiplier, DeuteriumChancePercent, GammaMultiplier, DrawMultiplier,
            GeneratorWindMultiplier, GeneratorSolarMultiplier, GeneratorGeothermalMultiplier, GeneratorThermalMultiplier,
            GeneratorFusionMultiplier, GeneratorArtificialStarMultiplier, GeneratorExchangerMultiplier;
        /// <summary>
        /// Every entry in the order bound, which is the order the window lays them out in.
        /// </summary>
        internal static readonly List<ConfigEntryBase> All = new List<ConfigEntryBase>();
        internal static void Bind(ConfigFile config)
        {
            All.Clear();
            var factor = new AcceptableValueRange<int>(1, 100);
            var fraction = new AcceptableValueRange<double>(.1, 100);
            ConfigEntry<T> Add<T>(string section, string key, T value, AcceptableValueBase values, string description)
            {
                var entry = config.Bind(section, key, value, new ConfigDescription(description, values));
                All.Add(entry);
                return entry;
            }
            Enabled = Add("0. General", "enabled", true, null, "Turns every multiplier on or off.");
            SmeltMultiplier = Add("1. Factory", "smeltMultiplier", 1, factor, "Smelter output and speed.");
            ChemicalMultiplier = Add("1. Factory", "chemicalMultiplier", 1, factor, "Chemical plant output and speed.");
            RefineMultiplier = Add("1. Factory", "refineMultiplier", 1, factor, "Refinery output and speed.");
            AssembleMultiplier = Add("1. Factory", "assembleMultiplier", 1, factor, "Assembler output and speed.");
            ParticleMultiplier = Add("1. Factory", "particleMultiplier", 1, factor, "Particle collider output and speed.");
            LabMultiplier = Add("1. Factory", "labMultiplier", 1, factor, "Matrix lab output and research speed.");
            FractionateMultiplier = Add("1. Factory", "fractionateMultiplier", 1.0, fraction, "Fractionator power.");
            DeuteriumChancePercent = Add("1. Factory", "deuteriumChancePercent", 0.0, new AcceptableValueRange<double>(0, 100), "Fractionator deuterium chance in percent; 0 keeps the recipe's.");
            EjectorMultiplier = Add("1. Factory", "ejectorMultiplier", 1, factor, "EM rail ejector speed.");
            SiloMultiplier = Add("1. Factory", "siloMultiplier", 1, factor, "Launching silo speed.");
            GammaMultiplier = Add("1. Factory", "gammaMultiplier", 1.0, fraction, "Ray receiver output.");
            MiningMultiplier = Add("1. Factory", "miningMultiplier", 1, factor, "Miner speed.");
            SorterMultiplier = Add("1. Factory", "sorterMultiplier", 1, factor, "Sorter speed.");
            TurretMultiplier = Add("1. Factory", "turretMultiplier", 1, factor, "Turret fire rate.");
            BeltMultiplier = Add("1. Factory", "beltMultiplier", 1, new AcceptableValueList<int>(1, 2, 4), "Belt speed.");
            DrawMultiplier = Add("1. Factory", "drawMultipler", 1.0, fraction, "Power draw of the sped-up buildings.");
            GeneratorWindMultiplier = Add("2. Generator", "generatorWindMultiplier", 1.0, fraction, "Wind turbine output.");
            GeneratorSolarMultiplier = Add("2. Generator", "generatorSolarMultiplier", 1.0, fraction, "Solar panel output.");
            GeneratorGeothermalMultiplier = Add("2. Generator", "generatorGeothermalMultiplier", 1.0, fraction, "Geothermal plant output.");
            GeneratorThermalMultiplier = Add("2. Generator", "generatorThermalMultiplier", 1.0, fraction, "Thermal plant output.");
            GeneratorFusionMultiplier = Add("2. Generator", "generatorFusionMultiplier", 1.0, fraction, "Fusion plant output.");
            GeneratorArtificialStarMultiplier = Add("2. Generator", "generatorArtificialStarMultiplier", 1.0, fraction, "Artificial star output.");
            GeneratorExchangerMultiplier = Add("2. Generator", "generatorExchangerMultiplier", 1.0, fraction, "Energy exchanger output.");
        }
    }
}
