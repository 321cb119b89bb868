/*
 * Holds the localization tokens for the personal chest pieces and their hover prompts, and
 * registers English text for each through Jotunn's localization manager. Initialize fills the
 * English table, and Localize reads from the same localization object to look a token up and
 * optionally format it. Because the dictionary keys below are the same constants callers pass in,
 * a token's English text and its lookup key cannot drift apart.
 */
using Jotunn.Managers;
using Jotunn.Entities;
using System.Collections.Generic;

namespace PersonalChestHeeler.Localization
{
    /// <summary>
    /// Provides localization tokens and registers the default English localizations as a fallback.
    /// </summary>
    public static class ModLocalization
    {
        /// <summary>
        /// The $ prefix marks these strings as localization tokens. The token text need not match
        /// the constant's name, and changing a token string also changes the key registered in
        /// Initialize.
        /// </summary>
        public const string TokenPieceChestChained              = "$piece_chest_chained_personal";
        public const string TokenPieceChestChainedDesc         = "$piece_chest_chained_personal_desc";
        public const string TokenPieceChestBronze               = "$piece_chest_finewood_personal";
        public const string TokenPieceChestBronzeDesc          = "$piece_chest_finewood_personal_desc";
        public const string TokenPieceChestIronbound            = "$piece_chest_reinforced_personal";
        public const string TokenPieceChestIronboundDesc       = "$piece_chest_reinforced_personal_desc";
        public const string TokenPieceChestSilver               = "$piece_chest_dvergr_sm_personal";
        public const string TokenPieceChestSilverDesc          = "$piece_chest_dvergr_sm_personal_desc";
        public const string TokenPieceChestClockwork            = "$piece_chest_dvergr_lg_personal";
        public const string TokenPieceChestClockworkDesc       = "$piece_chest_dvergr_lg_personal_desc";
        public const string TokenPieceChestFlametal             = "$piece_chest_charred_personal";
        public const string TokenPieceChestFlametalDesc        = "$piece_chest_charred_personal_desc";
        public const string TokenPieceChestReliquary            = "$piece_chest_ancient_personal";
        public const string TokenPieceChestReliquaryDesc       = "$piece_chest_ancient_personal_desc";

        // Hover-text interaction prompt tokens (object inspector overlay).
        public const string TokenPromptChestOwnerStatus         = "$prompt_chest_owner_status";
        /// <summary>
        /// Of the three prompt texts, only the owner status contains a {0} placeholder for Localize
        /// to fill. These two lock texts take no arguments.
        /// </summary>
        public const string TokenPromptChestLockedStatus        = "$prompt_chest_locked_status";
        public const string TokenPromptChestOwnedStatus         = "$prompt_chest_owned_status";

        /// <summary>
        /// Registers default English localization strings.
        /// </summary>
        public static void Initialize()
        {
            // This is the same localization object that Localize later queries.
            var loc = LocalizationManager.Instance.GetLocalization();
            string english = "English";
            // AddTranslation takes the language name by ref, so a local variable is used instead
            // of a literal.
            loc.AddTranslation(ref english, new Dictionary<string, string>
            {
                { TokenPieceChestChained, "Chained Lockbox" },
                { TokenPieceChestChainedDesc, "A rustic lockbox hewn from raw timber, sealed with pine resin and locked behind primitive copper and tin latches with a watchful Greydwarf eye." },
                { TokenPieceChestBronze, "Bronze Trussed Chest" },
                { TokenPieceChestBronzeDesc, "A sturdy chest built from split core wood logs and trussed with forged bronze bands, caulked with swamp ooze, pegged with carved bone tumblers, and chilled by an ethereal ectoplasm ward." },
                { TokenPieceChestIronbound, "Ironbound Strongbox" },
                { TokenPieceChestIronboundDesc, "A heavy strongbox crafted from rot-resistant ancient bark and reinforced with wrought iron bands, sealed with glowing guck, locked behind serrated wolf-fang catches, and stoked by a smoldering surtling core." },
                { TokenPieceChestSilver, "Ornate Silver Coffer" },
                { TokenPieceChestSilverDesc, "An ornate coffer crafted from polished fine wood and chased with silver bands, weather-sealed in dark tar, cushioned with woven linen, and snapped shut with a spring-loaded wolf claw catch." },
                { TokenPieceChestClockwork, "Dvergr Clockwork Vault" },
                { TokenPieceChestClockworkDesc, "A complex mechanical vault built from sacred Yggdrasil timber and armored in black metal, preserved in tree sap, driven by clockwork springs, and energized by pulsing eitr." },
                { TokenPieceChestFlametal, "Charred Flametal Safehold" },
                { TokenPieceChestFlametalDesc, "A scorching safehold framed with dense blackwood beams and plated in forged flametal, insulated by ceramic tiles, sealed with charcoal resin, and guided by a trapped wisp." },
                { TokenPieceChestReliquary, "Ancient Morkhalla Reliquary" },
                { TokenPieceChestReliquaryDesc, "A monumental reliquary sculpted from heavy Grausten slabs and glacial frostwood, inlaid with gleaming gold, mortared with caustic Morkhalla bile, and consecrated around an ancient memorial coal." }
                ,
                { TokenPromptChestOwnerStatus, "Owner: {0}" },
                { TokenPromptChestLockedStatus, "Personal Lock (Restricted)" },
                { TokenPromptChestOwnedStatus, "Personal Lock (Owned)" }
            });
            Plugin.LogDebug("[ModLocalization] Default English localizations registered.");
        }

        /// <summary>
        /// Resolves a localized string token, applying optional format arguments.
        /// </summary>
        public static string Localize(string token, params string[] arguments)
        {
            // TryTranslate looks the token up in the localization object that Initialize filled.
            string localized = LocalizationManager.Instance.GetLocalization().TryTranslate(token);
            // A null array only arises when a caller passes null explicitly for the params
            // parameter. Both null and empty skip formatting, so any braces in the text are
            // returned unchanged.
            if (arguments != null && arguments.Length > 0)
            {
                // The string[] is passed whole to string.Format's params object[] parameter, so
                // each element fills one placeholder. With "Owner: {0}" and one argument naming a
                // player, {0} becomes that name. A text with more placeholders than arguments
                // makes string.Format throw a FormatException.
                localized = string.Format(localized, arguments);
            }
            return localized;
        }
    }
}
