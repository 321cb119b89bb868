/*
 * Entry point of the BepInEx plugin. Awake publishes the static Instance and Log, loads
 * configuration and starts a file watcher. On a headless server it then initializes only the chest
 * pieces. Otherwise it also sets up localization and chest audio and applies every Harmony patch
 * in the assembly.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using PersonalChestHeeler.Localization;
using PersonalChestHeeler.Pieces;
using UnityEngine;

namespace PersonalChestHeeler
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("_shudnal.ConditionalConfigSync")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGUID = "brimetix.PersonalChestHeeler";
        public const string ModName = "PersonalChestHeeler";
        public const string ModVersion = "1.2.1";

        internal static Plugin Instance { get; private set; } = null!;
        internal static ManualLogSource Log { get; private set; } = null!;

        private Harmony? _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            ModConfig.Initialize(Config);

            // Watch the config file and reload it when it changes at runtime.
            _ = new ConfigFileWatcher(Config, 1000L);

            // On a dedicated server, no sound prefabs are registered and no Harmony patches are
            // applied.
            if (GUIManager.IsHeadless())
            {
                ChestPieceManager.Initialize();
                return;
            }

            ModLocalization.Initialize();
            ChestAudioEffectManager.Initialize();
            ChestPieceManager.Initialize();

            _harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), ModGUID);

            Log.LogInfo($"{ModName} v{ModVersion} loaded successfully.");
        }

        private void OnDestroy()
        {
            // _harmony stays null on the headless path, hence the null-conditional call.
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Reads ModConfig.EnableDebugLogs on every call, so it relies on ModConfig.Initialize
        /// having run first in Awake.
        /// </summary>
        internal static void LogDebug(string message)
        {
            if (ModConfig.EnableDebugLogs.Value)
            {
                Log.LogInfo($"[DEBUG] {message}");
            }
        }
    }
}
