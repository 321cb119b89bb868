using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using PersonalChestHeeler.Localization;
using UnityEngine;

namespace PersonalChestHeeler.Pieces
{
    /// <summary>
    /// Registers the seven personal chest tiers in the hammer once vanilla prefabs are available.
    /// Each tier is a clone of a vanilla chest, set up from its config entries, with the sounds of
    /// ChestAudioEffectManager and a ChestGlowController, and follows its entries when they change.
    /// </summary>
    public static class ChestPieceManager
    {
        // Lock colors, one per tier, after the metal that binds it.
        public static readonly Color ColorChained = new Color(0.85f, 0.5f, 0.25f);
        public static readonly Color ColorBronze = new Color(0.8f, 0.55f, 0.2f);
        public static readonly Color ColorIronbound = new Color(0.6f, 0.65f, 0.72f);
        public static readonly Color ColorSilver = new Color(0.78f, 0.88f, 1f);
        public static readonly Color ColorClockwork = new Color(0.35f, 0.6f, 0.55f);
        public static readonly Color ColorFlametal = new Color(1f, 0.45f, 0.1f);
        public static readonly Color ColorReliquary = new Color(1f, 0.84f, 0.3f);

        private const string PieceTable = "Hammer";

        private static readonly List<ChestTier> _tiers = new List<ChestTier>();

        private sealed class ChestTier
        {
            public string PrefabName = string.Empty;
            public string DonorName = string.Empty;
            public string NameToken = string.Empty;
            public string DescriptionToken = string.Empty;
            public Color Color;
            public ConfigEntry<bool> Enabled = null!;
            public ConfigEntry<int> Width = null!;
            public ConfigEntry<int> Height = null!;
            public ConfigEntry<float> Health = null!;
            public ConfigEntry<string> CraftingStation = null!;
            public ConfigEntry<string> Recipe = null!;
            public GameObject? Prefab;
            public PieceConfig? PieceConfig;
        }

        public static void Initialize()
        {
            // A reloaded plugin calls this again; dropping the earlier subscription keeps one
            // registration per event, and it runs after ChestAudioEffectManager's, so the custom
            // sounds exist by then.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterAllPieces;
            PrefabManager.OnVanillaPrefabsAvailable += RegisterAllPieces;

            // Chests already placed follow the glow settings when the file is reloaded or the
            // server's values arrive.
            ModConfig.EnableMod.SettingChanged += (_, _) => ChestGlowController.RefreshAll();
            ModConfig.EnableChestGlow.SettingChanged += (_, _) => ChestGlowController.RefreshAll();
            ModConfig.ChestGlowIntensity.SettingChanged += (_, _) => ChestGlowController.RefreshAll();
            Plugin.LogDebug("[ChestPieceManager] Subscribed to PrefabManager.OnVanillaPrefabsAvailable.");
        }

        private static void RegisterAllPieces()
        {
            _tiers.Clear();
            // Tier entries are read here, after ModConfig.Initialize has bound them for this run.
            AddTier("piece_chest_chained_personal", "piece_chest_wood", ModLocalization.TokenPieceChestChained, ModLocalization.TokenPieceChestChainedDesc, ColorChained,
                ModConfig.EnableChainedChest, ModConfig.ChainedWidth, ModConfig.ChainedHeight, ModConfig.ChainedHealth, ModConfig.ChainedCraftingStation, ModConfig.ChainedRecipe);
            AddTier("piece_chest_finewood_personal", "piece_chest_private", ModLocalization.TokenPieceChestBronze, ModLocalization.TokenPieceChestBronzeDesc, ColorBronze,
                ModConfig.EnableBronzeChest, ModConfig.BronzeWidth, ModConfig.BronzeHeight, ModConfig.BronzeHealth, ModConfig.BronzeCraftingStation, ModConfig.BronzeRecipe);
            AddTier("piece_chest_reinforced_personal", "piece_chest", ModLocalization.TokenPieceChestIronbound, ModLocalization.TokenPieceChestIronboundDesc, ColorIronbound,
                ModConfig.EnableIronboundChest, ModConfig.IronboundWidth, ModConfig.IronboundHeight, ModConfig.IronboundHealth, ModConfig.IronboundCraftingStation, ModConfig.IronboundRecipe);
            AddTier("piece_chest_dvergr_sm_personal", "piece_chest_blackmetal", ModLocalization.TokenPieceChestSilver, ModLocalization.TokenPieceChestSilverDesc, ColorSilver,
                ModConfig.EnableSilverChest, ModConfig.SilverWidth, ModConfig.SilverHeight, ModConfig.SilverHealth, ModConfig.SilverCraftingStation, ModConfig.SilverRecipe);
            AddTier("piece_chest_dvergr_lg_personal", "piece_chest_blackmetal", ModLocalization.TokenPieceChestClockwork, ModLocalization.TokenPieceChestClockworkDesc, ColorClockwork,
                ModConfig.EnableClockworkChest, ModConfig.ClockworkWidth, ModConfig.ClockworkHeight, ModConfig.ClockworkHealth, ModConfig.ClockworkCraftingStation, ModConfig.ClockworkRecipe);
            AddTier("piece_chest_charred_personal", "piece_chest_blackmetal", ModLocalization.TokenPieceChestFlametal, ModLocalization.TokenPieceChestFlametalDesc, ColorFlametal,
                ModConfig.EnableFlametalChest, ModConfig.FlametalWidth, ModConfig.FlametalHeight, ModConfig.FlametalHealth, ModConfig.FlametalCraftingStation, ModConfig.FlametalRecipe);
            AddTier("piece_chest_ancient_personal", "piece_chest_blackmetal", ModLocalization.TokenPieceChestReliquary, ModLocalization.TokenPieceChestReliquaryDesc, ColorReliquary,
                ModConfig.EnableReliquaryChest, ModConfig.ReliquaryWidth, ModConfig.ReliquaryHeight, ModConfig.ReliquaryHealth, ModConfig.ReliquaryCraftingStation, ModConfig.ReliquaryRecipe);

            foreach (ChestTier tier in _tiers)
            {
                RegisterPiece(tier);
            }

            // PieceCategory is shared, so a change moves every tier.
            ModConfig.PieceCategory.SettingChanged += (_, _) => _tiers.ForEach(ApplySettings);
            Plugin.LogDebug($"[ChestPieceManager] Registered {_tiers.Count} personal chest pieces.");
        }

        private static void AddTier(string prefabName, string donorName, string nameToken, string descriptionToken, Color color,
            ConfigEntry<bool> enabled, ConfigEntry<int> width, ConfigEntry<int> height, ConfigEntry<float> health,
            ConfigEntry<string> craftingStation, ConfigEntry<string> recipe)
        {
            _tiers.Add(new ChestTier
            {
                PrefabName = prefabName,
                DonorName = donorName,
                NameToken = nameToken,
                DescriptionToken = descriptionToken,
                Color = color,
                Enabled = enabled,
                Width = width,
                Height = height,
                Health = health,
                CraftingStation = craftingStation,
                Recipe = recipe
            });
        }

        private static void RegisterPiece(ChestTier tier)
        {
            GameObject? prefab = PrefabManager.Instance.CreateClonedPrefab(tier.PrefabName, tier.DonorName);
            if (!prefab)
            {
                Plugin.Log.LogError($"[ChestPieceManager] Failed to clone '{tier.DonorName}' for '{tier.PrefabName}'.");
                return;
            }
            tier.Prefab = prefab;

            // Headless servers never initialize the audio manager, so these are the donor's or
            // native effects there.
            prefab.GetComponent<Piece>().m_placeEffect = ChestAudioEffectManager.GetPlaceEffects(tier.PrefabName);
            WearNTear wearNTear = prefab.GetComponent<WearNTear>();
            wearNTear.m_hitEffect = ChestAudioEffectManager.GetHitEffects(tier.PrefabName);
            wearNTear.m_destroyedEffect = ChestAudioEffectManager.GetDestroyEffects(tier.PrefabName);
            Container container = prefab.GetComponent<Container>();
            container.m_name = tier.NameToken;
            container.m_openEffects = ChestAudioEffectManager.GetOpenEffects(tier.PrefabName);
            container.m_closeEffects = ChestAudioEffectManager.GetCloseEffects(tier.PrefabName);

            // The prefab is held inactive, so the controller only wakes on a placed chest.
            prefab.AddComponent<ChestGlowController>().Configure(tier.PrefabName, tier.Color);

            tier.PieceConfig = new PieceConfig
            {
                Name = tier.NameToken,
                Description = tier.DescriptionToken,
                PieceTable = PieceTable
            };
            ApplySettings(tier);
            PieceManager.Instance.AddPiece(new CustomPiece(prefab, true, tier.PieceConfig));

            // Chests placed after a change get the new values; a disabled tier leaves the hammer.
            EventHandler apply = (_, _) => ApplySettings(tier);
            tier.Enabled.SettingChanged += apply;
            tier.Width.SettingChanged += apply;
            tier.Height.SettingChanged += apply;
            tier.Health.SettingChanged += apply;
            tier.CraftingStation.SettingChanged += apply;
            tier.Recipe.SettingChanged += apply;
        }

        /// <summary>
        /// Writes the tier's current entries onto its prefab and piece. An empty crafting station
        /// means the piece needs none.
        /// </summary>
        private static void ApplySettings(ChestTier tier)
        {
            if (!tier.Prefab || tier.PieceConfig == null)
            {
                return;
            }

            Container container = tier.Prefab.GetComponent<Container>();
            container.m_width = tier.Width.Value;
            container.m_height = tier.Height.Value;
            tier.Prefab.GetComponent<WearNTear>().m_health = tier.Health.Value;

            tier.PieceConfig.Enabled = tier.Enabled.Value;
            tier.PieceConfig.Category = ModConfig.PieceCategory.Value;
            tier.PieceConfig.CraftingStation = tier.CraftingStation.Value;
            tier.PieceConfig.Requirements = ParseRequirements(tier.PrefabName, tier.Recipe.Value);
            tier.PieceConfig.Apply(tier.Prefab);
        }

        /// <summary>
        /// Parses "Item:Amount,Item:Amount". An entry that is malformed, has an amount under 1 or
        /// names no item in ObjectDB is skipped with a warning; the others stand.
        /// </summary>
        private static RequirementConfig[] ParseRequirements(string prefabName, string recipe)
        {
            var requirements = new List<RequirementConfig>();
            foreach (string entry in recipe.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = entry.Split(':');
                if (parts.Length != 2 || !int.TryParse(parts[1].Trim(), out int amount) || amount < 1)
                {
                    Plugin.Log.LogWarning($"[ChestPieceManager] Skipping malformed recipe entry '{entry}' for '{prefabName}'.");
                    continue;
                }

                string item = parts[0].Trim();
                if (!ObjectDB.instance.GetItemPrefab(item))
                {
                    Plugin.Log.LogWarning($"[ChestPieceManager] Skipping unknown item '{item}' in recipe for '{prefabName}'.");
                    continue;
                }
                requirements.Add(new RequirementConfig(item, amount));
            }
            return requirements.ToArray();
        }
    }
}
