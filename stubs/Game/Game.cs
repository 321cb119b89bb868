// Stand-in for the game's own classes that the plugin and its patches touch: plain data and
// plain behaviour, no networking, inventory or UI. The game's classes live in the global namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = Array.Empty<AudioClip>();
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
    public bool m_playOnAwake = true;
}

public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake;
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();

    public class EffectData
    {
        public GameObject? m_prefab;
        public bool m_enabled = true;
    }
}

public class ItemDrop : MonoBehaviour
{
}

public class CraftingStation : MonoBehaviour
{
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance = null!;

    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject? GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

/// <summary>A networked object's data: here a plain key-value store on the placed object.</summary>
public class ZDO
{
    private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

    public void Set(string name, string value) => _strings[name] = value;

    public string GetString(string name, string defaultValue = "") => _strings.TryGetValue(name, out string? value) ? value : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    private ZDO? m_zdo;

    private void Awake() => m_zdo = new ZDO();

    public ZDO? GetZDO() => m_zdo;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance = null!;

    public bool m_localPlayerIsAdmin;

    private void Awake() => instance = this;

    /// <summary>
    /// A field the host sets; the game checks whether it runs as server or the local player is on
    /// the admin list.
    /// </summary>
    public bool LocalPlayerIsAdminOrHost() => m_localPlayerIsAdmin;
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class Humanoid : MonoBehaviour
{
    public string m_lastMessage = string.Empty;

    public void Message(MessageHud.MessageType type, string msg) => m_lastMessage = msg;
}

public class Player : Humanoid
{
    public static Player? m_localPlayer;

    public long m_playerID;
    public string m_playerName = string.Empty;

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;
}

// The methods that Harmony patches are kept out of line so that a patch reaches every caller.
public class Piece : MonoBehaviour
{
    public string m_name = string.Empty;
    public string m_description = string.Empty;
    public bool m_enabled = true;
    public string m_category = string.Empty;
    public CraftingStation? m_craftingStation;
    public Requirement[] m_resources = Array.Empty<Requirement>();
    public EffectList m_placeEffect = new EffectList();
    private long m_creator;

    /// <summary>
    /// Stored only in the field here; the game also writes the creator to the object's ZDO.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid) => m_creator = uid;

    public long GetCreator() => m_creator;

    public class Requirement
    {
        public ItemDrop? m_resItem;
        public int m_amount = 1;
    }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();
    private bool m_inUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => m_name;

    /// <summary>Opens the container for the character; holding the key does nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        // Every call that is not a hold is granted and marks the chest in use; the game's chest
        // first checks privacy, ward access and whether another player has it open.
        if (hold)
        {
            return false;
        }
        m_inUse = true;
        return true;
    }

    public bool IsInUse() => m_inUse;
}
