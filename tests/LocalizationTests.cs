/*
 * Checks that after start, ModLocalization.Localize returns the registered English text, fills the
 * owner name into its slot, and hands an unknown token back unchanged.
 */
using PersonalChestHeeler.Localization;
using Xunit;

namespace PersonalChestHeeler.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EnglishTextsAreRegisteredAndLocalizeFillsArguments()
        {
            TestGame.Start();

            Assert.Equal("Ancient Morkhalla Reliquary", ModLocalization.Localize(ModLocalization.TokenPieceChestReliquary));
            Assert.Equal("Personal Lock (Restricted)", ModLocalization.Localize(ModLocalization.TokenPromptChestLockedStatus));
            Assert.Equal("Owner: Ulf", ModLocalization.Localize(ModLocalization.TokenPromptChestOwnerStatus, "Ulf"));
            Assert.Equal("$no_such_token", ModLocalization.Localize("$no_such_token"));
        }
    }
}
