// Stand-in for Jotunn: its managers for prefabs, texts and pieces, as far as the plugin uses them.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }

        public string Item { get; set; }
        public int Amount { get; set; }
    }

    public class PieceConfig
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Enabled { get; set; } = true;
        public string PieceTable { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        /// <summary>A crafting station's prefab name; empty for none.</summary>
        public string CraftingStation { get; set; } = string.Empty;
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();

        /// <summary>Writes this config onto the prefab's Piece, resolving station and items by name.</summary>
        public void Apply(GameObject prefab)
        {
            Piece piece = prefab.GetComponent<Piece>()!;
            piece.m_name = Name;
            piece.m_description = Description;
            piece.m_enabled = Enabled;
            piece.m_category = Category;
            piece.m_craftingStation = string.IsNullOrEmpty(CraftingStation)
                ? null
                : Managers.PrefabManager.Instance.GetPrefab(CraftingStation)?.GetComponent<CraftingStation>();
            // Items resolve at once through ObjectDB.instance here; Jotunn puts in mock references
            // that it swaps for the real items once the game's ObjectDB is loaded.
            piece.m_resources = Requirements.Select(requirement => new Piece.Requirement
            {
                m_resItem = ObjectDB.instance.GetItemPrefab(requirement.Item)?.GetComponent<ItemDrop>(),
                m_amount = requirement.Amount
            }).ToArray();
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            // fixReference is ignored here; Jotunn uses it to replace mock references on the
            // prefab with the game's real prefabs.
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>()!;
            PieceTable = pieceConfig.PieceTable;
            pieceConfig.Apply(piecePrefab);
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(ref string language, Dictionary<string, string> tokenValue)
        {
            if (!_languages.TryGetValue(language, out Dictionary<string, string>? table))
            {
                _languages[language] = table = new Dictionary<string, string>();
            }
            foreach (KeyValuePair<string, string> pair in tokenValue)
            {
                table[pair.Key] = pair.Value;
            }
        }

        /// <summary>The token's text in the game's language (English), or the token itself.</summary>
        public string TryTranslate(string token) =>
            _languages.TryGetValue("English", out Dictionary<string, string>? table) && table.TryGetValue(token, out string? text) ? text : token;
    }
}

namespace Jotunn.Managers
{
    public static class GUIManager
    {
        /// <summary>Set by the host: true when the game was started with -nographics.</summary>
        internal static bool Headless { get; set; }

        public static bool IsHeadless() => Headless;
    }

    public class PrefabManager
    {
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private GameObject _container = null!;

        public static PrefabManager Instance { get; private set; } = new PrefabManager();

        /// <summary>Raised once the game's prefabs are loaded; subscribers stay for the process.</summary>
        public static event Action? OnVanillaPrefabsAvailable;

        /// <summary>A prefab registered here, else one of the game's by name.</summary>
        public GameObject? GetPrefab(string name) =>
            _prefabs.TryGetValue(name, out GameObject? prefab) && prefab ? prefab : Cache.GetPrefab<GameObject>(name);

        /// <summary>Copies a prefab under a new name. The copy is held inactive, so nothing on it wakes.</summary>
        public GameObject? CreateClonedPrefab(string name, string baseName)
        {
            GameObject? original = GetPrefab(baseName);
            if (!original)
            {
                return null;
            }
            if (!_container)
            {
                _container = new GameObject("_JotunnPrefabContainer");
                _container.SetActive(false);
            }
            GameObject clone = Object.Instantiate(original!, _container.transform, false);
            clone.name = name;
            _prefabs[name] = clone;
            return clone;
        }

        internal static void Reset() => Instance = new PrefabManager();

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public static class Cache
        {
            public static T? GetPrefab<T>(string name) where T : Object =>
                Object.FindObjectsOfTypeAll<T>().FirstOrDefault(obj => obj.name == name);
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization _localization = new CustomLocalization();

        public static LocalizationManager Instance { get; private set; } = new LocalizationManager();

        public CustomLocalization GetLocalization() => _localization;

        internal static void Reset() => Instance = new LocalizationManager();
    }

    public class PieceManager
    {
        private readonly List<CustomPiece> _pieces = new List<CustomPiece>();

        public static PieceManager Instance { get; private set; } = new PieceManager();

        public IReadOnlyList<CustomPiece> Pieces => _pieces;

        public bool AddPiece(CustomPiece customPiece)
        {
            // Every piece is accepted with true here; Jotunn returns false and logs a warning for
            // a piece it already holds.
            _pieces.Add(customPiece);
            return true;
        }

        public CustomPiece? GetPiece(string pieceName) => _pieces.FirstOrDefault(piece => piece.PiecePrefab.name == pieceName);

        internal static void Reset() => Instance = new PieceManager();
    }
}
