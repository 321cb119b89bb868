/*
 * Checks the plugin's configuration end to end. Each test calls TestGame.Start, sometimes with
 * starting text for the config file, and then checks the file at TestGame.ConfigPath, the
 * ModConfig entries, the sync map or the registered chest prefab. The last test edits the file on
 * disk and polls with TestGame.WaitFor, because the reload is not immediate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using UnityEngine;
using Xunit;

namespace PersonalChestHeeler.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Reads the Order of the entry's first description tag; it throws if that tag is not a
        /// ConfigurationManagerAttributes or its Order is unset.
        /// </summary>
        private static int Order(ConfigEntryBase entry) => ((ConfigurationManagerAttributes)entry.Description.Tags[0]).Order!.Value;

        [Fact]
        public void DefaultsAreWrittenWithSectionsRangesAndOrder()
        {
            TestGame.Start();
            string file = File.ReadAllText(TestGame.ConfigPath);

            Assert.Contains("[1 - General]", file);
            // Matching with \n inside the string checks that the range comment sits on the line
            // directly above the key, and that the default is written as 1.
            Assert.Contains("# Acceptable value range: From 0 to 3\nChestGlowIntensity = 1\n", file);
            Assert.Contains("[2 - Chest.Chained]", file);
            Assert.Contains("Chained Chest Recipe = Wood:8,Tin:1,Copper:1,Resin:4,GreydwarfEye:1\n", file);
            Assert.Contains("# Acceptable value range: From 50 to 50000\nAncient Chest Health = 25000\n", file);
            Assert.Equal(100, Order(ModConfig.EnableChainedChest));
            // Only the relation is fixed here: height must get a larger Order number than width.
            Assert.True(Order(ModConfig.ChainedHeight) > Order(ModConfig.ChainedWidth));
            Assert.Equal(50, Order(ModConfig.ReliquaryRecipe));
        }

        [Fact]
        public void ValuesInTheFileAreLoadedAndClamped()
        {
            // Every value but the category is outside its range: intensity 5 must clamp to 3, the
            // top of 0 to 3; width 0 to 1; and health 60000 to 50000.
            TestGame.Start("[1 - General]\nChestGlowIntensity = 5\nPieceCategory = Misc\n\n[2 - Chest.Chained]\nChained Chest Inventory Width = 0\nChained Chest Health = 60000\n");

            Assert.Equal(3f, ModConfig.ChestGlowIntensity.Value);
            Assert.Equal("Misc", ModConfig.PieceCategory.Value);
            Assert.Equal(1, ModConfig.ChainedWidth.Value);
            Assert.Equal(50000f, ModConfig.ChainedHealth.Value);
        }

        [Fact]
        public void ServerValuesReplaceSyncedEntriesOnlyAndReachThePiece()
        {
            TestGame.Start();
            var entries = ModConfig.ConfigSync.Entries;
            // False in Entries marks an entry kept local; the debug switch is not listed at all,
            // and 45 entries are synced.
            Assert.False(entries[ModConfig.EnableChestGlow]);
            Assert.False(entries[ModConfig.ChestGlowIntensity]);
            Assert.DoesNotContain(ModConfig.EnableDebugLogs, entries.Keys);
            Assert.Equal(45, entries.Count(entry => entry.Value));

            // Only the two synced values may land: the lock flag turns false and width 5 reaches
            // the prefab's Container, while intensity 0.2 and the debug switch keep their local
            // values.
            ModConfig.ConfigSync.ReceiveServerValues(new Dictionary<ConfigDefinition, string>
            {
                [ModConfig.AdminBypassesLock.Definition] = "false",
                [ModConfig.ChainedWidth.Definition] = "5",
                [ModConfig.ChestGlowIntensity.Definition] = "0.2",
                [ModConfig.EnableDebugLogs.Definition] = "true"
            });

            Assert.False(ModConfig.AdminBypassesLock.Value);
            Assert.Equal(5, PieceManager.Instance.GetPiece("piece_chest_chained_personal")!.PiecePrefab.GetComponent<Container>()!.m_width);
            Assert.Equal(1f, ModConfig.ChestGlowIntensity.Value);
            Assert.False(ModConfig.EnableDebugLogs.Value);
        }

        [Fact]
        public void DebugLinesAreWrittenOnlyWithEnableDebugLogs()
        {
            // Output returns what was written while its action ran, so each start's log is judged
            // on its own.
            string on = TestGame.Output(() => TestGame.Start("[1 - General]\nEnableDebugLogs = true\n"));
            string off = TestGame.Output(() => TestGame.Start());

            Assert.Contains("[DEBUG] Configuration initialized and bound with ConditionalConfigSync.", on);
            Assert.DoesNotContain("[DEBUG]", off);
        }

        [Fact]
        public void RecipeEntriesAreDrawnAsTextFieldsThatWriteBack()
        {
            TestGame.Start();
            ConfigEntry<string>[] recipes =
            {
                ModConfig.ChainedRecipe, ModConfig.BronzeRecipe, ModConfig.IronboundRecipe, ModConfig.SilverRecipe,
                ModConfig.ClockworkRecipe, ModConfig.FlametalRecipe, ModConfig.ReliquaryRecipe
            };
            Assert.All(recipes, recipe => Assert.Equal(RecipeConfigDrawer.Draw, ((ConfigurationManagerAttributes)recipe.Description.Tags[0]).CustomDrawer));

            var draw = ((ConfigurationManagerAttributes)ModConfig.ChainedRecipe.Description.Tags[0]).CustomDrawer!;
            // With no Typed text, the field hands back the current value, so a bare draw leaves
            // the recipe unchanged; then Wood:2 is handed in once and written back.
            draw(ModConfig.ChainedRecipe);
            Assert.Equal("Wood:8,Tin:1,Copper:1,Resin:4,GreydwarfEye:1", ModConfig.ChainedRecipe.Value);

            GUILayout.Typed = "Wood:2";
            draw(ModConfig.ChainedRecipe);
            Assert.Equal("Wood:2", ModConfig.ChainedRecipe.Value);
        }

        [Fact]
        public void AnEditOnDiskIsReloadedAfterTheDelayAndApplied()
        {
            TestGame.Start();
            Player owner = TestGame.MakePlayer(1, "Ulf");
            Light light = TestGame.Place("piece_chest_chained_personal", owner).GetComponentsInChildren<Light>()[0];
            GameObject piece = PieceManager.Instance.GetPiece("piece_chest_chained_personal")!.PiecePrefab;

            string file = File.ReadAllText(TestGame.ConfigPath)
                .Replace("AdminBypassesLock = true", "AdminBypassesLock = false")
                .Replace("ChestGlowIntensity = 1", "ChestGlowIntensity = 0.5")
                .Replace("Chained Chest Inventory Width = 3", "Chained Chest Inventory Width = 5")
                .Replace("Chained Chest Recipe = Wood:8,Tin:1,Copper:1,Resin:4,GreydwarfEye:1", "Chained Chest Recipe = Wood:2");
            File.WriteAllText(TestGame.ConfigPath, file);
            // The change on disk is not read at once, so the old value still holds here.
            Assert.True(ModConfig.AdminBypassesLock.Value);

            // 0.5 times the light's base intensity of 1.6 gives 0.8, and the recipe shrinks to a
            // single requirement.
            TestGame.WaitFor(() => !ModConfig.AdminBypassesLock.Value && light.intensity == 0.8f
                && piece.GetComponent<Container>()!.m_width == 5 && piece.GetComponent<Piece>()!.m_resources.Length == 1);
            Assert.Equal(2, piece.GetComponent<Piece>()!.m_resources[0].m_amount);
        }
    }
}
