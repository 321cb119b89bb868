/*
 * Declares the mod's settings: a general section and one section per chest tier, each tier holding
 * an enable flag, health, inventory height and width, crafting station and recipe string.
 * Initialize must run once before any entry is read, because every static ConfigEntry field stays
 * null until it assigns it. It builds the ConfigSync instance first and only then binds entries,
 * since BindSynced registers each new entry with that instance. Client-side entries go through
 * BindClient instead, and two of them are then registered with the sync object separately. Both
 * helpers attach a ConfigurationManagerAttributes object that carries display order and an
 * optional custom drawer.
 */
using BepInEx.Configuration;
using ConditionalConfigSync;
using System;

namespace PersonalChestHeeler.Configuration
{
    /// <summary>
    /// Custom Configuration Manager attribute mapper.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Configuration Manager matches these properties by name when it finds an instance of this
        /// class among an entry's description tags. The nullable types let an unset property mean
        /// no override. ModConfig only fills in Order and CustomDrawer.
        /// </summary>
        public string? DispName { get; set; }
        public bool? IsAdvanced { get; set; }
        public int? Order { get; set; }
        public bool? Browsable { get; set; }
        public bool? ReadOnly { get; set; }
        /// <summary>
        /// When non-null, this replaces the default editor for the entry. ModConfig passes
        /// RecipeConfigDrawer.Draw for each of the seven recipe entries and null for all others.
        /// </summary>
        public Action<BepInEx.Configuration.ConfigEntryBase>? CustomDrawer { get; set; }
    }

    /// <summary>
    /// Manages configuration parameters, syncing, and Configuration Manager reflection attributes.
    /// </summary>
    public static class ModConfig
    {
        /// <summary>
        /// This is assigned at the start of Initialize. BindSynced dereferences it, so binding a
        /// synced entry before that assignment would throw a NullReferenceException. The null! only
        /// silences the nullable warning.
        /// </summary>
        public static ConfigSync ConfigSync = null!;

        // General Configs
        public static ConfigEntry<bool> EnableMod = null!;
        public static ConfigEntry<bool> AdminBypassesLock = null!;
        public static ConfigEntry<string> PieceCategory = null!;
        public static ConfigEntry<bool> EnableChestGlow = null!;
        /// <summary>
        /// This value is clamped to 0–3 by the range given at bind time.
        /// </summary>
        public static ConfigEntry<float> ChestGlowIntensity = null!;
        public static ConfigEntry<bool> EnableDebugLogs = null!;

        // Chest 1: Chained
        public static ConfigEntry<bool> EnableChainedChest = null!;
        /// <summary>
        /// Width and height together size the chest grid. The defaults here, 3 columns by 2 rows,
        /// give 6 cells, and the 1–10 ranges cap any tier at 10 by 10, which is 100 cells.
        /// </summary>
        public static ConfigEntry<int> ChainedWidth = null!;
        public static ConfigEntry<int> ChainedHeight = null!;
        /// <summary>
        /// The recipe is held as raw text and nothing here checks it. The default holds five
        /// comma-separated ItemPrefab:Amount pairs, starting with Wood:8.
        /// </summary>
        public static ConfigEntry<string> ChainedRecipe = null!;
        /// <summary>
        /// No range restricts crafting-station strings, so an empty string or any other text is
        /// stored as entered.
        /// </summary>
        public static ConfigEntry<string> ChainedCraftingStation = null!;
        /// <summary>
        /// This is a float clamped to 50–50000, the range shared by every tier's health entry.
        /// </summary>
        public static ConfigEntry<float> ChainedHealth = null!;

        // Chest 2: Bronze Trussed
        public static ConfigEntry<bool> EnableBronzeChest = null!;
        /// <summary>
        /// The default grid is 4 columns by 3 rows, which is 12 cells.
        /// </summary>
        public static ConfigEntry<int> BronzeWidth = null!;
        public static ConfigEntry<int> BronzeHeight = null!;
        public static ConfigEntry<string> BronzeRecipe = null!;
        public static ConfigEntry<string> BronzeCraftingStation = null!;
        public static ConfigEntry<float> BronzeHealth = null!;

        // Chest 3: Ironbound Strongbox
        public static ConfigEntry<bool> EnableIronboundChest = null!;
        /// <summary>
        /// The default grid is 6 columns by 3 rows, which is 18 cells.
        /// </summary>
        public static ConfigEntry<int> IronboundWidth = null!;
        public static ConfigEntry<int> IronboundHeight = null!;
        public static ConfigEntry<string> IronboundRecipe = null!;
        public static ConfigEntry<string> IronboundCraftingStation = null!;
        public static ConfigEntry<float> IronboundHealth = null!;

        // Chest 4: Silver Coffer
        public static ConfigEntry<bool> EnableSilverChest = null!;
        /// <summary>
        /// The default grid is 6 columns by 4 rows, which is 24 cells.
        /// </summary>
        public static ConfigEntry<int> SilverWidth = null!;
        public static ConfigEntry<int> SilverHeight = null!;
        public static ConfigEntry<string> SilverRecipe = null!;
        public static ConfigEntry<string> SilverCraftingStation = null!;
        public static ConfigEntry<float> SilverHealth = null!;

        // Chest 5: Clockwork Vault
        public static ConfigEntry<bool> EnableClockworkChest = null!;
        /// <summary>
        /// The default grid is 6 columns by 5 rows, which is 30 cells.
        /// </summary>
        public static ConfigEntry<int> ClockworkWidth = null!;
        public static ConfigEntry<int> ClockworkHeight = null!;
        public static ConfigEntry<string> ClockworkRecipe = null!;
        public static ConfigEntry<string> ClockworkCraftingStation = null!;
        public static ConfigEntry<float> ClockworkHealth = null!;

        // Chest 6: Charred Safehold
        public static ConfigEntry<bool> EnableFlametalChest = null!;
        /// <summary>
        /// The default grid is 6 columns by 6 rows, which is 36 cells.
        /// </summary>
        public static ConfigEntry<int> FlametalWidth = null!;
        public static ConfigEntry<int> FlametalHeight = null!;
        public static ConfigEntry<string> FlametalRecipe = null!;
        public static ConfigEntry<string> FlametalCraftingStation = null!;
        public static ConfigEntry<float> FlametalHealth = null!;

        // Chest 7: Ancient Reliquary
        public static ConfigEntry<bool> EnableReliquaryChest = null!;
        /// <summary>
        /// The default grid is 7 columns by 6 rows, which is 42 cells, the largest default of the
        /// seven tiers.
        /// </summary>
        public static ConfigEntry<int> ReliquaryWidth = null!;
        public static ConfigEntry<int> ReliquaryHeight = null!;
        public static ConfigEntry<string> ReliquaryRecipe = null!;
        public static ConfigEntry<string> ReliquaryCraftingStation = null!;
        public static ConfigEntry<float> ReliquaryHealth = null!;

        /// <summary>
        /// Binds config entries to ConditionalConfigSync with Configuration Manager attributes.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            // Current and minimum required version are both set to Plugin.ModVersion, and
            // ModRequired is set. This tells the sync layer that peers need this mod at this same
            // version.
            ConfigSync = new ConfigSync(Plugin.ModGUID)
            {
                DisplayName = Plugin.ModName,
                CurrentVersion = Plugin.ModVersion,
                MinimumRequiredVersion = Plugin.ModVersion,
                ModRequired = true
            };

            // General
            EnableMod = BindSynced(config, "1 - General", "EnableMod", true,
                "Master switch to enable or disable the functionality of this mod.", 100);
            // Each BindSynced call returns the bound entry, which has already been registered with
            // ConfigSync.
            AdminBypassesLock = BindSynced(config, "1 - General", "AdminBypassesLock", true,
                "If true, server administrators bypass personal chest ownership and lock restrictions.", 90);
            PieceCategory = BindSynced(config, "1 - General", "PieceCategory", "Personal Chests",
                "Hammer build menu category name for all personal chests. Supports custom names or vanilla categories (Furniture, Misc, etc.).", 85);
            // BindClient does not register the entry with ConfigSync. The call two lines down
            // registers it explicitly with false as the second argument, as is done again for
            // ChestGlowIntensity.
            EnableChestGlow = BindClient(config, "1 - General", "EnableChestGlow", true,
                "Enables subtle emissive material glow and lock point-light indicator on personal chests.", 80);
            ConfigSync.AddConfigEntry(EnableChestGlow, false); // Client visual - allow individual adjustment
            // The default is 1.0 with a 0–3 range, so an edited value of 5 would be clamped to 3
            // by BepInEx.
            ChestGlowIntensity = BindClient(config, "1 - General", "ChestGlowIntensity", 1.0f,
                "Intensity multiplier for personal chest emissive glow and lock point lights (0.0 - 3.0).", 70,
                new AcceptableValueRange<float>(0f, 3f));
            ConfigSync.AddConfigEntry(ChestGlowIntensity, false); // Client visual - allow individual adjustment
            // This entry is never passed to ConfigSync, so the sync object does not know about it
            // and each machine keeps its own value.
            EnableDebugLogs = BindClient(config, "1 - General", "EnableDebugLogs", false,
                "Enables verbose diagnostic logging in the BepInEx console.", 60);

            // Chest 1: Chained Lockbox
            EnableChainedChest = BindSynced(config, "2 - Chest.Chained", "Chained Chest Enabled", true,
                "Enable Tier 1 Chained Lockbox (Wood/Tin/Copper/Resin/Greydwarf Eye).", 100);
            // Entries within a section get Order 100 down to 50. This fixes the enable flag first
            // and the recipe last in Configuration Manager, whatever the order of these calls
            // (health is bound before height here).
            ChainedHealth = BindSynced(config, "2 - Chest.Chained", "Chained Chest Health", 250f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            // Height (rows) is bound before width (columns). Both are ints clamped to 1–10.
            ChainedHeight = BindSynced(config, "2 - Chest.Chained", "Chained Chest Inventory Height", 2,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            ChainedWidth = BindSynced(config, "2 - Chest.Chained", "Chained Chest Inventory Width", 3,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            ChainedCraftingStation = BindSynced(config, "2 - Chest.Chained", "Chained Chest Crafting Station", "piece_workbench",
                "Required crafting station (e.g. piece_workbench, forge, or empty string for hammer only).", 60);
            // acceptableValues is passed as null, so no value restriction applies and the custom
            // drawer supplies the editor. The text is stored as entered.
            ChainedRecipe = BindSynced(config, "2 - Chest.Chained", "Chained Chest Recipe", "Wood:8,Tin:1,Copper:1,Resin:4,GreydwarfEye:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 2: Bronze Trussed Chest
            EnableBronzeChest = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Enabled", true,
                "Enable Tier 2 Bronze Trussed Chest (Core Wood/Bronze/Ooze/Withered Bone/Ectoplasm).", 100);
            // The section and key strings, for example "3 - Chest.FineWood", are what BepInEx uses
            // to store the value in the config file. Changing one leaves the old saved value
            // unread and the default returns.
            BronzeHealth = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Health", 1000f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            BronzeHeight = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Inventory Height", 3,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            BronzeWidth = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Inventory Width", 4,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            BronzeCraftingStation = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Crafting Station", "forge",
                "Required crafting station (e.g. piece_workbench, forge, or empty string for hammer only).", 60);
            BronzeRecipe = BindSynced(config, "3 - Chest.FineWood", "Fine Wood Chest Recipe", "RoundLog:12,Bronze:4,Ooze:4,WitheredBone:2,Ectoplasm:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 3: Ironbound Strongbox
            EnableIronboundChest = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Enabled", true,
                "Enable Tier 3 Ironbound Strongbox (Ancient Bark/Iron/Guck/Wolf Fang/Surtling Core).", 100);
            // The leading number in each section name keeps the sections in tier order when they
            // are sorted by name.
            IronboundHealth = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Health", 1500f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            IronboundHeight = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Inventory Height", 3,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            IronboundWidth = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Inventory Width", 6,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            IronboundCraftingStation = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Crafting Station", "forge",
                "Required crafting station (e.g. piece_workbench, forge, or empty string for hammer only).", 60);
            // As in every tier, the recipe is bound last with the lowest Order, 50, and the custom
            // recipe drawer.
            IronboundRecipe = BindSynced(config, "4 - Chest.Reinforced", "Reinforced Chest Recipe", "ElderBark:16,Iron:6,Guck:4,WolfFang:4,SurtlingCore:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 4: Ornate Silver Coffer
            EnableSilverChest = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Enabled", true,
                "Enable Tier 4 Ornate Silver Coffer (Fine Wood/Silver/Tar/Linen Thread/Fenris Claw).", 100);
            SilverHealth = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Health", 2500f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            SilverHeight = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Inventory Height", 4,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            SilverWidth = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Inventory Width", 6,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            // The default station differs per tier: piece_workbench, forge, forge,
            // piece_artisanstation, blackforge, blackforge, piece_magetable.
            SilverCraftingStation = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Crafting Station", "piece_artisanstation",
                "Required crafting station (e.g. piece_artisanstation, blackforge, or empty string for hammer only).", 60);
            SilverRecipe = BindSynced(config, "5 - Chest.SmallDvergr", "Small Dvergr Chest Recipe", "FineWood:20,Silver:8,Tar:4,LinenThread:8,WolfClaw:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 5: Dvergr Clockwork Vault
            EnableClockworkChest = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Enabled", true,
                "Enable Tier 5 Dvergr Clockwork Vault (Yggdrasil Wood/Black Metal/Sap/Mechanical Springs/Refined Eitr).", 100);
            ClockworkHealth = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Health", 4000f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            ClockworkHeight = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Inventory Height", 5,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            ClockworkWidth = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Inventory Width", 6,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            ClockworkCraftingStation = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Crafting Station", "blackforge",
                "Required crafting station (e.g. blackforge, forge, or empty string for hammer only).", 60);
            ClockworkRecipe = BindSynced(config, "6 - Chest.LargeDvergr", "Large Dvergr Chest Recipe", "YggdrasilWood:24,BlackMetal:10,Sap:4,MechanicalSpring:2,Eitr:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 6: Charred Flametal Safehold
            EnableFlametalChest = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Enabled", true,
                "Enable Tier 6 Charred Flametal Safehold (Ashwood/Flametal/Charcoal Resin/Ceramic Plates/Wisp).", 100);
            // Default health rises by tier: 250, 1000, 1500, 2500, 4000, 10000 and 25000. All of
            // these lie inside the shared 50–50000 range.
            FlametalHealth = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Health", 10000f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            FlametalHeight = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Inventory Height", 6,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            FlametalWidth = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Inventory Width", 6,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            FlametalCraftingStation = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Crafting Station", "blackforge",
                "Required crafting station (e.g. blackforge, piece_magetable, or empty string for hammer only).", 60);
            FlametalRecipe = BindSynced(config, "7 - Chest.CharredFortress", "Charred Fortress Chest Recipe", "Blackwood:28,FlametalNew:12,CharcoalResin:4,CeramicPlate:2,Wisp:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // Chest 7: Ancient Morkhalla Reliquary
            EnableReliquaryChest = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Enabled", true,
                "Enable Tier 7 Ancient Morkhalla Reliquary (Grausten/Gold/Ooze Mork/Frostwood/Memorial Coal).", 100);
            ReliquaryHealth = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Health", 25000f,
                "Chest structural health points (50.0 - 50000.0).", 90,
                new AcceptableValueRange<float>(50f, 50000f));
            ReliquaryHeight = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Inventory Height", 6,
                "Inventory grid row height (1 - 10).", 80,
                new AcceptableValueRange<int>(1, 10));
            ReliquaryWidth = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Inventory Width", 7,
                "Inventory grid column width (1 - 10).", 70,
                new AcceptableValueRange<int>(1, 10));
            ReliquaryCraftingStation = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Crafting Station", "piece_magetable",
                "Required crafting station (e.g. piece_magetable, blackforge, or empty string for hammer only).", 60);
            ReliquaryRecipe = BindSynced(config, "8 - Chest.AncientMorkhalla", "Ancient Chest Recipe", "Grausten:32,Gold:14,OozeMork:4,Frostwood:8,MemorialCoal:1",
                "Crafting recipe string formatted as ItemPrefab:Amount,... parsed against ObjectDB.", 50,
                null, RecipeConfigDrawer.Draw);

            // This runs after the last bind, so reaching it means every field above has been
            // assigned.
            Plugin.LogDebug("Configuration initialized and bound with ConditionalConfigSync.");
        }

        /// <summary>
        /// Binds a synchronized config entry with custom drawer and adds it to ConditionalConfigSync.
        /// </summary>
        private static ConfigEntry<T> BindSynced<T>(ConfigFile config, string section, string key, T defaultValue, string description, int order, AcceptableValueBase? acceptableValues = null, Action<BepInEx.Configuration.ConfigEntryBase>? customDrawer = null)
        {
            // A fresh attributes object is made per entry. Only Order and the optional drawer are
            // set, and the other display options are left null.
            ConfigurationManagerAttributes attributes = new ConfigurationManagerAttributes
            {
                Order = order,
                CustomDrawer = customDrawer
            };
            // The attributes object travels as a tag on the description, where Configuration
            // Manager looks for it. A null acceptableValues means no range is applied.
            ConfigDescription configDescription = new ConfigDescription(description, acceptableValues, attributes);
            // Bind loads any value already saved under this section and key, otherwise it uses the
            // default. Binding the same section and key again returns the same entry.
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, configDescription);
            // This uses the overload without the second flag, unlike the explicit false passed for
            // the two glow entries in Initialize.
            ConfigSync.AddConfigEntry(entry);
            return entry;
        }

        /// <summary>
        /// Binds a client-only config entry with custom drawer.
        /// </summary>
        private static ConfigEntry<T> BindClient<T>(ConfigFile config, string section, string key, T defaultValue, string description, int order, AcceptableValueBase? acceptableValues = null, Action<BepInEx.Configuration.ConfigEntryBase>? customDrawer = null)
        {
            ConfigurationManagerAttributes attributes = new ConfigurationManagerAttributes
            {
                Order = order,
                CustomDrawer = customDrawer
            };
            ConfigDescription configDescription = new ConfigDescription(description, acceptableValues, attributes);
            // It returns without touching ConfigSync, so each caller decides whether and how to
            // register the entry.
            return config.Bind(section, key, defaultValue, configDescription);
        }
    }
}
