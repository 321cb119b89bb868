/*
 * Compares a normal start with a headless one run with -nographics. The normal start logs its load
 * line, translates the tokens, registers the sound prefabs and installs Harmony patches under
 * Plugin.ModGUID. The headless one still writes the config and offers seven pieces, but skips the
 * rest.
 */
using System.Linq;
using HarmonyLib;
using Host;
using Jotunn.Managers;
using PersonalChestHeeler.Localization;
using Xunit;
using Object = UnityEngine.Object;

namespace PersonalChestHeeler.Tests
{
    public class StartTests
    {
        [Fact]
        public void ClientStartRegistersEverythingAndOnDestroyUnpatches()
        {
            // Assigned inside the lambda so the test can later destroy the plugin's game object.
            BepInEx.BaseUnityPlugin plugin = null!;
            string output = TestGame.Output(() => plugin = TestGame.Start());

            Assert.Contains("PersonalChestHeeler v1.2.1 loaded successfully.", output);
            Assert.Equal(7, GameHost.HammerPieces().Count());
            Assert.Equal("Chained Lockbox", LocalizationManager.Instance.GetLocalization().TryTranslate(ModLocalization.TokenPieceChestChained));
            Assert.True(PrefabManager.Instance.GetPrefab("sfx_pch_piece_chest_chained_personal_open"));
            Assert.True(Harmony.HasAnyPatches(Plugin.ModGUID));

            // Destroying the plugin's game object must remove every patch it installed.
            Object.Destroy(plugin.gameObject);
            Assert.False(Harmony.HasAnyPatches(Plugin.ModGUID));
        }

        [Fact]
        public void HeadlessStartRegistersOnlyConfigAndPieces()
        {
            string output = TestGame.Output(() => TestGame.Start("", "-nographics"));

            Assert.True(System.IO.File.Exists(TestGame.ConfigPath));
            Assert.Equal(7, GameHost.HammerPieces().Count());
            Assert.Equal(ModLocalization.TokenPieceChestChained, LocalizationManager.Instance.GetLocalization().TryTranslate(ModLocalization.TokenPieceChestChained));
            Assert.False(Harmony.HasAnyPatches(Plugin.ModGUID));
            Assert.DoesNotContain("loaded successfully", output);
        }
    }
}
