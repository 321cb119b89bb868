// The game's content that the plugin looks up, laid out by the host at each start: items and
// crafting stations, the vanilla chests, their sounds, the mist torch and the audio clips.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    internal static class GameContent
    {
        private static readonly string[] Items =
        {
            "Wood", "Tin", "Copper", "Resin", "GreydwarfEye", "RoundLog", "Bronze", "Ooze", "WitheredBone", "Ectoplasm",
            "ElderBark", "Iron", "Guck", "WolfFang", "SurtlingCore", "FineWood", "Silver", "Tar", "LinenThread", "WolfClaw",
            "YggdrasilWood", "BlackMetal", "Sap", "MechanicalSpring", "Eitr", "Blackwood", "FlametalNew", "CharcoalResin",
            "CeramicPlate", "Wisp", "Grausten", "Gold", "OozeMork", "Frostwood", "MemorialCoal"
        };

        private static readonly string[] Stations = { "piece_workbench", "forge", "piece_artisanstation", "blackforge", "piece_magetable" };

        private static readonly string[] Chests = { "piece_chest_wood", "piece_chest_private", "piece_chest", "piece_chest_blackmetal" };

        // "Name_0{1-4}" stands for Name_01 to Name_04.
        private static readonly string[] Clips =
        {
            "Magic_CrystalBlast7", "magic_spell_electro_23", "Magic_Spell16", "Magic_EnergyRingPass8", "Magic_Poof3",
            "UI_Build_Wood_0{1-5}", "Enemy_TrainingDummy_Melee_Attack_Heavy_Impact_0{1-4}",
            "Enemy_TrainingDummy_Melee_Attack_Light_Impact_0{1-4}", "UI_Build_Wood_Break_M_0{1-4}",
            "Enemy_TrainingDummy_Idle_0{1-9}", "Enemy_TrainingDummy_Idle_10", "Enemy_FrozenKing_PunchAOE_Chain_End_03",
            "Obliterator_Lever_Pull", "Weapons_ArbalestCrossbow_Shot_0{1-6}", "Branch_Hit_0{1-4}",
            "UI_Build_TreasureChest_Break_0{1-4}", "Objects_Gate_Darkwood_Open_0{1-3}", "Objects_StoneOven_Door_Close_0{1-3}",
            "Items_Trap_Open", "Battering_Ram_Piston_Impact_0{1-6}", "Player_Block_MetalShield_M_0{1-3}",
            "Player_Block_MetalShield_Overlay_A_M_0{1-3}", "Siege_Catapult_Legs_Up_0{2-3}", "Enemy_TrainingDummy_Heavy_Attack_0{1-4}",
            "Enemy_CharredArcher_BowRelease_0{1-5}", "Enemy_Father_Fissure_Pillar_0{1-5}", "LavaBomb_Rocks_0{1-6}",
            "Enemy_CharredArcher_BowDraw_0{1-5}", "Enemy_Firetroll_Attack_Club_SwingDown_0{1-4}", "Enemy_Father_FireWall_FireBurst_05",
            "Weapons_IronSledge_Impact_S_0{1-3}", "Player_Weapons_Ice_Hit_0{1-5}", "Smash_HugeRockRip{1-2}",
            "Enemy_FrozenKing_Tendril_Grow_0{1-4}", "Battering_Ram_Piston_Impact_Rock_0{1-5}", "Scrape_Stone_Loop", "Chest_Open_01", "Chest_Close_01"
        };

        /// <summary>
        /// Each clip gets a fixed length, 4 seconds for a loop and 1.2 for the rest, while the
        /// game's clips have their recorded lengths.
        /// </summary>
        public static void Lay()
        {
            var prefabs = new GameObject("_GamePrefabs");
            prefabs.SetActive(false);

            // A loop clip runs longer than the one-shot sounds.
            Dictionary<string, AudioClip> clips = Clips.SelectMany(Expand)
                .ToDictionary(clip => clip, clip => new AudioClip { name = clip, length = clip.EndsWith("_Loop") ? 4f : 1.2f });

            var game = new GameObject("_GameMain");
            ObjectDB db = game.AddComponent<ObjectDB>();
            game.AddComponent<ZNet>();
            db.m_items = Items.Select(item => Prefab(prefabs, item, typeof(ItemDrop))).ToList();
            foreach (string station in Stations)
            {
                Prefab(prefabs, station, typeof(CraftingStation));
            }

            GameObject open = Sfx(prefabs, "sfx_chest_open", clips["Chest_Open_01"]);
            GameObject close = Sfx(prefabs, "sfx_chest_close", clips["Chest_Close_01"]);
            GameObject build = Sfx(prefabs, "sfx_build_hammer_wood", clips["UI_Build_Wood_01"]);
            GameObject hit = Sfx(prefabs, "sfx_wood_hit", clips["Branch_Hit_01"]);
            GameObject destroyed = Sfx(prefabs, "sfx_wood_destroyed", clips["UI_Build_Wood_Break_M_01"]);
            foreach (string name in Chests)
            {
                GameObject chest = Prefab(prefabs, name, typeof(ZNetView), typeof(Piece), typeof(WearNTear), typeof(Container));
                chest.GetComponent<Piece>()!.m_placeEffect = Effects(build);
                chest.GetComponent<WearNTear>()!.m_hitEffect = Effects(hit);
                chest.GetComponent<WearNTear>()!.m_destroyedEffect = Effects(destroyed);
                chest.GetComponent<Container>()!.m_openEffects = Effects(open);
                chest.GetComponent<Container>()!.m_closeEffects = Effects(close);
            }

            GameObject torch = Prefab(prefabs, "piece_groundtorch_mist");
            GameObject enabled = Prefab(torch, "_enabled");
            GameObject ball = Prefab(enabled, "demister_ball (1)", typeof(MeshRenderer));
            ball.GetComponent<MeshRenderer>()!.sharedMaterial = new Material { name = "demister_ball" };
            Prefab(enabled, "flare", typeof(ParticleSystem), typeof(Light), typeof(AudioSource));
        }

        private static IEnumerable<string> Expand(string pattern)
        {
            int open = pattern.IndexOf('{');
            if (open < 0)
            {
                return new[] { pattern };
            }
            string[] range = pattern.Substring(open + 1, pattern.Length - open - 2).Split('-');
            return Enumerable.Range(int.Parse(range[0]), int.Parse(range[1]) - int.Parse(range[0]) + 1)
                .Select(n => pattern.Substring(0, open) + n);
        }

        private static GameObject Prefab(GameObject parent, string name, params System.Type[] components)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(parent.transform, false);
            foreach (System.Type component in components)
            {
                prefab.AddComponent(component);
            }
            return prefab;
        }

        // A one-shot sound: ZSFX with its clip, a timer, and the audio source on a child.
        private static GameObject Sfx(GameObject parent, string name, AudioClip clip)
        {
            GameObject sfx = Prefab(parent, name, typeof(ZSFX), typeof(TimedDestruction));
            sfx.GetComponent<ZSFX>()!.m_audioClips = new[] { clip };
            Prefab(sfx, "audio", typeof(AudioSource));
            return sfx;
        }

        private static EffectList Effects(GameObject prefab) =>
            new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = prefab } } };
    }
}
