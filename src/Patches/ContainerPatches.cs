using HarmonyLib;
using PersonalChestHeeler.Configuration;
using PersonalChestHeeler.Localization;
using PersonalChestHeeler.Pieces;

namespace PersonalChestHeeler.Patches
{
    /// <summary>
    /// The personal lock: a placed personal chest opens only for the player who placed it, or for
    /// an admin while AdminBypassesLock is on, and its hover text names the owner. Vanilla chests
    /// carry no ChestGlowController and are left alone.
    /// </summary>
    [HarmonyPatch]
    internal static class ContainerPatches
    {
        /// <summary>
        /// Where the placing player's name is stored on the chest's ZDO, so every player sees it.
        /// </summary>
        private const string CreatorNameKey = "pch_creator_name";

        private static bool IsPersonalChest(UnityEngine.Component component)
        {
            return component.GetComponent<ChestGlowController>();
        }

        private static bool IsOwner(Container chest, Player? player)
        {
            Piece? piece = chest.GetComponent<Piece>();
            return player && piece && piece.GetCreator() == player.GetPlayerID();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
        private static void RecordCreatorName(Piece __instance)
        {
            // The name is kept even with EnableMod off, so switching it on later still shows it.
            if (IsPersonalChest(__instance) && Player.m_localPlayer)
            {
                __instance.GetComponent<ZNetView>()?.GetZDO()?.Set(CreatorNameKey, Player.m_localPlayer.GetPlayerName());
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
        private static bool Interact(Container __instance, Humanoid character, ref bool __result)
        {
            // With EnableMod off, or for a vanilla chest, the game's own interaction runs.
            if (!ModConfig.EnableMod.Value || !IsPersonalChest(__instance))
            {
                return true;
            }

            bool isOwner = IsOwner(__instance, character as Player);
            // AdminBypassesLock is synced, so the server's value decides.
            bool adminPasses = ModConfig.AdminBypassesLock.Value && ZNet.instance && ZNet.instance.LocalPlayerIsAdminOrHost();
            if (isOwner || adminPasses)
            {
                return true;
            }

            character.Message(MessageHud.MessageType.Center, "$msg_cantopen");
            __result = false;
            return false;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
        private static void GetHoverText(Container __instance, ref string __result)
        {
            if (!ModConfig.EnableMod.Value || !IsPersonalChest(__instance))
            {
                return;
            }

            string ownerName = __instance.GetComponent<ZNetView>()?.GetZDO()?.GetString(CreatorNameKey) ?? string.Empty;
            bool isOwner = IsOwner(__instance, Player.m_localPlayer);
            __result += "\n" + ModLocalization.Localize(ModLocalization.TokenPromptChestOwnerStatus, ownerName)
                + "\n" + ModLocalization.Localize(isOwner ? ModLocalization.TokenPromptChestOwnedStatus : ModLocalization.TokenPromptChestLockedStatus);
        }
    }
}
