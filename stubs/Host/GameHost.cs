// The host's part, written once for the example and the tests: what the game and BepInEx do to
// start the plugin. It clears the world, lays out the game's content, adds the plugin the way
// BepInEx does and raises Jotunn's OnVanillaPrefabsAvailable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class GameHost
    {
        /// <summary>Starts the game in gameFolder with the plugin of pluginAssembly; "-nographics" starts a headless server.</summary>
        public static BaseUnityPlugin Start(Assembly pluginAssembly, string gameFolder, params string[] args)
        {
            Object.DestroyAll();
            Player.m_localPlayer = null;
            PrefabManager.Reset();
            LocalizationManager.Reset();
            PieceManager.Reset();
            GUIManager.Headless = args.Contains("-nographics");
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            GameContent.Lay();

            Type pluginType = pluginAssembly.GetTypes().Single(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin)));
            var plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
            PrefabManager.RaiseVanillaPrefabsAvailable();
            return plugin;
        }

        /// <summary>The pieces that the hammer offers: those added for it that are enabled.</summary>
        public static IEnumerable<Piece> HammerPieces() =>
            PieceManager.Instance.Pieces.Where(piece => piece.PieceTable == "Hammer" && piece.Piece.m_enabled).Select(piece => piece.Piece);
    }
}
