using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BepInEx;
using Host;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The host's world is one per process, as the game's is, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PersonalChestHeeler.Tests
{
    /// <summary>Starts the plugin as the example does, in a new game folder, and plays the game's part.</summary>
    internal static class TestGame
    {
        /// <summary>Starts with the config file holding the given text, if any, beforehand.</summary>
        public static BaseUnityPlugin Start(string config = "", params string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pch-tests", Guid.NewGuid().ToString("N"));
            string configFolder = Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config")).FullName;
            if (config.Length > 0)
            {
                File.WriteAllText(Path.Combine(configFolder, Plugin.ModGUID + ".cfg"), config);
            }
            return GameHost.Start(typeof(Plugin).Assembly, folder, args);
        }

        /// <summary>What the plugin and the stand-ins print while the action runs.</summary>
        public static string Output(Action action)
        {
            var writer = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        public static string ConfigPath => ModConfig.EnableMod.ConfigFile.ConfigFilePath;

        public static Player MakePlayer(long id, string name)
        {
            Player player = new GameObject(name).AddComponent<Player>();
            player.m_playerID = id;
            player.m_playerName = name;
            return player;
        }

        /// <summary>Places a piece as the game does for the local player: an instance, then its creator.</summary>
        public static GameObject Place(string prefabName, Player player)
        {
            Player.m_localPlayer = player;
            GameObject placed = Object.Instantiate(PrefabManager.Instance.GetPrefab(prefabName)!);
            placed.GetComponent<Piece>()!.SetCreator(player.GetPlayerID());
            return placed;
        }

        public static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
