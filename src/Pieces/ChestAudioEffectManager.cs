/*
 * Builds chest sound-effect prefabs once Jotunn reports that vanilla prefabs are available, and
 * assembles effect lists from them on request. Initialize only hooks RegisterAllCustomAudioPrefabs
 * to that event. The handler fills five static magic-layer fields and, through CreateTierPrefabs
 * and CreateAmbientOverlayPrefab, the _customSfxPrefabs dictionary. Every prefab is built by
 * CreateCustomSfxPrefab. Each Get*Effects method reads that shared state: the tier's own prefab if
 * one is registered, otherwise vanilla effects from a donor chest or a native sfx prefab, then
 * (for open and close) the tier's ambient overlay, then the magic layer. Calls made before the
 * handler has run get only the fallbacks.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace PersonalChestHeeler.Pieces
{
    /// <summary>
    /// Generates and caches custom sound effect prefabs for Chained, Fine Wood, Reinforced,
    /// Dvergr Small, Dvergr Large, Charred, and Ancient chests once vanilla prefabs are available.
    /// Clones a base audio prefab (sfx_chest_open), destroys its children,
    /// and injects clips resolved via Jotunn's PrefabManager.Cache.
    /// </summary>
    public static class ChestAudioEffectManager
    {
        /// <summary>
        /// Set before the subscription and never reset, so the event handler is attached at most
        /// once however often Initialize is called.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Keyed "{tierKey}_{kind}", where kind is build, hit, destroy, open, close or amb. The key
        /// has no "sfx_pch_" prefix even though the prefab name does. Only successfully created
        /// prefabs are stored, so a missing key is what makes a getter fall back to vanilla sounds.
        /// </summary>
        private static readonly Dictionary<string, GameObject> _customSfxPrefabs = new Dictionary<string, GameObject>();

        // Shared magic sound layers appended to every chest's effects.
        private static GameObject? _sfxGlobalMagicBuild;
        /// <summary>
        /// Each of these stays null if none of its clips resolve; the matching getter then simply
        /// leaves the magic layer out.
        /// </summary>
        private static GameObject? _sfxGlobalMagicHit;
        private static GameObject? _sfxGlobalMagicDestroy;
        private static GameObject? _sfxGlobalMagicOpen;
        private static GameObject? _sfxGlobalMagicClose;

        /// <summary>
        /// Selects the volume multiplier in CreateCustomSfxPrefab: Base 1.25, Ambient 0.85, Magic
        /// 0.10.
        /// </summary>
        private enum SfxCategory
        {
            Base,
            Ambient,
            Magic
        }

        /// <summary>
        /// Does no audio work itself; prefabs exist only after Jotunn raises
        /// OnVanillaPrefabsAvailable.
        /// </summary>
        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            PrefabManager.OnVanillaPrefabsAvailable += RegisterAllCustomAudioPrefabs;
            Plugin.LogDebug("[AudioEffectManager] Subscribed to PrefabManager.OnVanillaPrefabsAvailable.");
        }

        /// <summary>
        /// Runs as the event handler. Magic layers are created first, then each tier's prefabs. The
        /// keys registered here must match the tierPrefabName strings later passed to the getters,
        /// for example "piece_chest_chained_personal".
        /// </summary>
        private static void RegisterAllCustomAudioPrefabs()
        {
            try
            {
                // Create the shared magic sound layers first.
                _sfxGlobalMagicBuild = CreateCustomSfxPrefab("sfx_pch_magic_build", new[]
                {
                    "Magic_CrystalBlast7"
                }, 1.0f, 1.0f, SfxCategory.Magic);

                // Worked example: a baseline of 0.85 times the Magic multiplier 0.10 gives 0.085,
                // so the hit layer's volume varies between 0.08075 and 0.08925.
                _sfxGlobalMagicHit = CreateCustomSfxPrefab("sfx_pch_magic_hit", new[]
                {
                    "magic_spell_electro_23"
                }, 0.85f, 1.0f, SfxCategory.Magic);

                _sfxGlobalMagicDestroy = CreateCustomSfxPrefab("sfx_pch_magic_destroy", new[]
                {
                    "Magic_Spell16"
                }, 1.0f, 1.0f, SfxCategory.Magic);

                _sfxGlobalMagicOpen = CreateCustomSfxPrefab("sfx_pch_magic_open", new[]
                {
                    "Magic_EnergyRingPass8"
                }, 0.90f, 1.0f, SfxCategory.Magic);

                _sfxGlobalMagicClose = CreateCustomSfxPrefab("sfx_pch_magic_close", new[]
                {
                    "Magic_Poof3"
                }, 0.90f, 1.0f, SfxCategory.Magic);

                // 1. Chained Chest
                CreateTierPrefabs("piece_chest_chained_personal", new[]
                {
                    "UI_Build_Wood_01", "UI_Build_Wood_02", "UI_Build_Wood_03", "UI_Build_Wood_04", "UI_Build_Wood_05"
                }, new[]
                {
                    "Enemy_TrainingDummy_Melee_Attack_Heavy_Impact_01", "Enemy_TrainingDummy_Melee_Attack_Heavy_Impact_02",
                    "Enemy_TrainingDummy_Melee_Attack_Heavy_Impact_03", "Enemy_TrainingDummy_Melee_Attack_Heavy_Impact_04",
                    "Enemy_TrainingDummy_Melee_Attack_Light_Impact_01", "Enemy_TrainingDummy_Melee_Attack_Light_Impact_02",
                    "Enemy_TrainingDummy_Melee_Attack_Light_Impact_03", "Enemy_TrainingDummy_Melee_Attack_Light_Impact_04"
                }, new[]
                {
                    "UI_Build_Wood_Break_M_01", "UI_Build_Wood_Break_M_02", "UI_Build_Wood_Break_M_03", "UI_Build_Wood_Break_M_04"
                }, new[]
                {
                    "Enemy_TrainingDummy_Idle_01", "Enemy_TrainingDummy_Idle_02", "Enemy_TrainingDummy_Idle_03",
                    "Enemy_TrainingDummy_Idle_04", "Enemy_TrainingDummy_Idle_05"
                }, new[]
                {
                    "Enemy_TrainingDummy_Idle_06", "Enemy_TrainingDummy_Idle_07", "Enemy_TrainingDummy_Idle_08",
                    "Enemy_TrainingDummy_Idle_09", "Enemy_TrainingDummy_Idle_10"
                }, new[]
                {
                    "Enemy_FrozenKing_PunchAOE_Chain_End_03"
                }, 1.0f, 1.0f, 1.0f);

                // 2. Fine Wood Chest & 3. Reinforced Chest (ambient overlay only)
                CreateAmbientOverlayPrefab("piece_chest_finewood_personal", new[]
                {
                    "Obliterator_Lever_Pull"
                }, 1.0f);
                // Fine Wood and Reinforced register only an "_amb" entry. Their build, hit,
                // destroy, open and close lookups therefore fall back to vanilla donor sounds,
                // while open and close still gain this overlay and the magic layer.
                CreateAmbientOverlayPrefab("piece_chest_reinforced_personal", new[]
                {
                    "Obliterator_Lever_Pull"
                }, 1.0f);

                // 4. Dvergr Small Chest
                CreateTierPrefabs("piece_chest_dvergr_sm_personal", new[]
                {
                    "Weapons_ArbalestCrossbow_Shot_01", "Weapons_ArbalestCrossbow_Shot_02", "Weapons_ArbalestCrossbow_Shot_03",
                    "Weapons_ArbalestCrossbow_Shot_04", "Weapons_ArbalestCrossbow_Shot_05", "Weapons_ArbalestCrossbow_Shot_06"
                }, new[]
                {
                    "Branch_Hit_01", "Branch_Hit_02", "Branch_Hit_03", "Branch_Hit_04"
                }, new[]
                {
                    "UI_Build_TreasureChest_Break_01", "UI_Build_TreasureChest_Break_02", "UI_Build_TreasureChest_Break_03",
                    "UI_Build_TreasureChest_Break_04"
                }, new[]
                {
                    "Objects_Gate_Darkwood_Open_01", "Objects_Gate_Darkwood_Open_02", "Objects_Gate_Darkwood_Open_03"
                }, new[]
                {
                    "Objects_StoneOven_Door_Close_01", "Objects_StoneOven_Door_Close_02", "Objects_StoneOven_Door_Close_03"
                }, new[]
                {
                    "Items_Trap_Open"
                }, 1.0f, 1.25f, 1.0f);

                // 5. Dvergr Large Chest
                CreateTierPrefabs("piece_chest_dvergr_lg_personal", new[]
                {
                    "Battering_Ram_Piston_Impact_01", "Battering_Ram_Piston_Impact_02", "Battering_Ram_Piston_Impact_03",
                    "Battering_Ram_Piston_Impact_04", "Battering_Ram_Piston_Impact_05", "Battering_Ram_Piston_Impact_06"
                }, new[]
                {
                    "Player_Block_MetalShield_M_01", "Player_Block_MetalShield_M_02", "Player_Block_MetalShield_M_03",
                    "Player_Block_MetalShield_Overlay_A_M_01", "Player_Block_MetalShield_Overlay_A_M_02",
                    "Player_Block_MetalShield_Overlay_A_M_03"
                }, new[]
                {
                    "UI_Build_TreasureChest_Break_01", "UI_Build_TreasureChest_Break_02", "UI_Build_TreasureChest_Break_03",
                    "UI_Build_TreasureChest_Break_04"
                }, new[]
                {
                    "Siege_Catapult_Legs_Up_02", "Siege_Catapult_Legs_Up_03"
                }, new[]
                {
                    "Enemy_TrainingDummy_Heavy_Attack_01", "Enemy_TrainingDummy_Heavy_Attack_02",
                    "Enemy_TrainingDummy_Heavy_Attack_03", "Enemy_TrainingDummy_Heavy_Attack_04"
                }, new[]
                {
                    "Items_Trap_Open"
                }, 1.0f, 1.5f, 1.5f);

                // 6. Charred Chest
                CreateTierPrefabs("piece_chest_charred_personal", new[]
                {
                    "Enemy_CharredArcher_BowRelease_01", "Enemy_CharredArcher_BowRelease_02", "Enemy_CharredArcher_BowRelease_03",
                    "Enemy_CharredArcher_BowRelease_04", "Enemy_CharredArcher_BowRelease_05"
                }, new[]
                {
                    "Enemy_Father_Fissure_Pillar_01", "Enemy_Father_Fissure_Pillar_02", "Enemy_Father_Fissure_Pillar_03",
                    "Enemy_Father_Fissure_Pillar_04", "Enemy_Father_Fissure_Pillar_05"
                }, new[]
                {
                    "LavaBomb_Rocks_01", "LavaBomb_Rocks_02", "LavaBomb_Rocks_03",
                    "LavaBomb_Rocks_04", "LavaBomb_Rocks_05", "LavaBomb_Rocks_06"
                }, new[]
                {
                    "Enemy_CharredArcher_BowDraw_01", "Enemy_CharredArcher_BowDraw_02", "Enemy_CharredArcher_BowDraw_03",
                    "Enemy_CharredArcher_BowDraw_04", "Enemy_CharredArcher_BowDraw_05"
                }, new[]
                {
                    "Enemy_Firetroll_Attack_Club_SwingDown_01", "Enemy_Firetroll_Attack_Club_SwingDown_02",
                    "Enemy_Firetroll_Attack_Club_SwingDown_03", "Enemy_Firetroll_Attack_Club_SwingDown_04"
                }, new[]
                {
                    "Enemy_Father_FireWall_FireBurst_05"
                }, 0.80f, 0.75f, 0.75f);

                // 7. Ancient Chest
                CreateTierPrefabs("piece_chest_ancient_personal", new[]
                {
                    "Weapons_IronSledge_Impact_S_01", "Weapons_IronSledge_Impact_S_02", "Weapons_IronSledge_Impact_S_03"
                }, new[]
                {
                    "Player_Weapons_Ice_Hit_01", "Player_Weapons_Ice_Hit_02", "Player_Weapons_Ice_Hit_03",
                    "Player_Weapons_Ice_Hit_04", "Player_Weapons_Ice_Hit_05"
                }, new[]
                {
                    "Smash_HugeRockRip1", "Smash_HugeRockRip2"
                }, new[]
                {
                    "Enemy_FrozenKing_Tendril_Grow_01", "Enemy_FrozenKing_Tendril_Grow_02", "Enemy_FrozenKing_Tendril_Grow_03",
                    "Enemy_FrozenKing_Tendril_Grow_04"
                }, new[]
                {
                    "Battering_Ram_Piston_Impact_Rock_01", "Battering_Ram_Piston_Impact_Rock_03", "Battering_Ram_Piston_Impact_Rock_04",
                    "Battering_Ram_Piston_Impact_Rock_05"
                }, new[]
                {
                    "Scrape_Stone_Loop"
                }, 0.55f, 1.25f, 1.10f);

                // This line is reached even when individual prefabs failed, because
                // CreateCustomSfxPrefab logs those failures and returns null instead of throwing.
                Plugin.LogDebug("[AudioEffectManager] Successfully created and registered all custom chest SFX prefabs via Jotunn.");
            }
            catch (Exception ex)
            {
                // An exception that reaches this point skips every registration after the failing
                // call; prefabs created before it stay registered.
                Plugin.Log.LogError($"[AudioEffectManager] Failed to register custom audio prefabs: {ex}");
            }
        }

        /// <summary>
        /// Creates all tiered custom SFX prefabs for a chest tier from its distinct clip arrays:
        /// Build, Hit, Destroy, Open, Close, and Ambient Overlay layer.
        /// </summary>
        private static void CreateTierPrefabs(string tierKey,
            string[] buildClips,
            string[] hitClips,
            string[] destroyClips,
            string[] openClips,
            string[] closeClips,
            string[] ambientOverlayClips,
            float ambientBaseline = 1.0f,
            float openPitch = 1.0f,
            float closePitch = 1.0f)
        {
            // All six prefabs are created before any is stored. Build, hit and destroy are fixed
            // at volume 1.0 and pitch 1.0. Only open and close take the tier's pitch, and only the
            // ambient layer takes ambientBaseline.
            GameObject? placeSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_build", buildClips, 1.0f, 1.0f, SfxCategory.Base);
            GameObject? hitSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_hit", hitClips, 1.0f, 1.0f, SfxCategory.Base);
            GameObject? destroySfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_destroy", destroyClips, 1.0f, 1.0f, SfxCategory.Base);
            GameObject? openSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_open", openClips, 1.0f, openPitch, SfxCategory.Base);
            GameObject? closeSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_close", closeClips, 1.0f, closePitch, SfxCategory.Base);
            // The ambient layer uses the Ambient multiplier. For example, the Ancient chest's
            // baseline of 0.55 times 0.85 gives 0.4675.
            GameObject? ambSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_amb", ambientOverlayClips, ambientBaseline, 1.0f, SfxCategory.Ambient);

            // Unity's GameObject truthiness treats null as false, so a failed creation leaves no
            // key. Assignment through the indexer overwrites an existing key, so running
            // registration again replaces entries rather than throwing.
            if (placeSfx)
            {
                _customSfxPrefabs[$"{tierKey}_build"] = placeSfx;
            }

            if (hitSfx)
            {
                _customSfxPrefabs[$"{tierKey}_hit"] = hitSfx;
            }

            if (destroySfx)
            {
                _customSfxPrefabs[$"{tierKey}_destroy"] = destroySfx;
            }

            if (openSfx)
            {
                _customSfxPrefabs[$"{tierKey}_open"] = openSfx;
            }

            if (closeSfx)
            {
                _customSfxPrefabs[$"{tierKey}_close"] = closeSfx;
            }

            if (ambSfx)
            {
                _customSfxPrefabs[$"{tierKey}_amb"] = ambSfx;
            }
        }

        /// <summary>
        /// Registers only the tier's "_amb" entry, with the same naming and key scheme as
        /// CreateTierPrefabs.
        /// </summary>
        private static void CreateAmbientOverlayPrefab(string tierKey, string[] ambientClips, float baseline)
        {
            GameObject? ambSfx = CreateCustomSfxPrefab($"sfx_pch_{tierKey}_amb", ambientClips, baseline, 1.0f, SfxCategory.Ambient);
            if (ambSfx)
            {
                _customSfxPrefabs[$"{tierKey}_amb"] = ambSfx;
            }
        }

        /// <summary>
        /// Clones the vanilla audio prefab sfx_chest_open, destroys its children,
        /// and injects the clips resolved via Jotunn's PrefabManager.Cache.
        /// Volumes are scaled by sound category:
        /// Base: 1.25f / Ambient: 0.85f / Magic: 0.10f.
        /// </summary>
        private static GameObject? CreateCustomSfxPrefab(string customName, string[] clipNames, float baselineVolume, float pitch, SfxCategory category)
        {
            try
            {
                var clips = new List<AudioClip>();
                // Starting at 1.5 means the timeout calculation treats every clip set as at least
                // 1.5 seconds long, even when all its clips are shorter.
                float maxClipLength = 1.5f;

                foreach (string clipName in clipNames)
                {
                    // Blank names are skipped without a warning. Other names are trimmed before
                    // lookup, but the warning below prints the untrimmed name.
                    if (string.IsNullOrWhiteSpace(clipName))
                    {
                        continue;
                    }

                    // A missing clip only produces a warning. The prefab is still built from
                    // whatever did resolve, so a partially resolved list yields a smaller clip
                    // pool.
                    AudioClip? clip = PrefabManager.Cache.GetPrefab<AudioClip>(clipName.Trim());
                    if (clip != null)
                    {
                        clips.Add(clip);
                        if (clip.length > maxClipLength)
                        {
                            maxClipLength = clip.length;
                        }
                    }
                    else
                    {
                        Plugin.Log.LogWarning($"[AudioEffectManager] Failed to find AudioClip '{clipName}' via Jotunn Cache.");
                    }
                }

                // Returning null, here as on a failed clone or an exception, is how callers know
                // not to register this prefab.
                if (clips.Count == 0)
                {
                    Plugin.Log.LogError($"[AudioEffectManager] No audio clips resolved for custom SFX '{customName}'.");
                    return null;
                }

                // Clone the vanilla audio donor prefab
                GameObject? customPrefab = PrefabManager.Instance.CreateClonedPrefab(customName, "sfx_chest_open");
                if (!customPrefab)
                {
                    Plugin.Log.LogError($"[AudioEffectManager] Failed to clone 'sfx_chest_open' for '{customName}'.");
                    return null;
                }

                // Destroy donor children so it plays custom clips ONLY
                for (int i = customPrefab.transform.childCount - 1; i >= 0; i--)
                {
                    // Iterating from the last child keeps the remaining indices valid.
                    // Object.Destroy only takes effect at the end of the frame, so the children
                    // still exist while this loop runs.
                    UnityEngine.Object.Destroy(customPrefab.transform.GetChild(i).gameObject);
                }

                // Reuse the donor ZSFX component, or add one if missing.
                ZSFX? sfxComp = customPrefab.GetComponent<ZSFX>();
                // The category multiplier and the jitter ranges below are applied to this
                // component, whether it came from the donor or was added here.
                if (!sfxComp)
                {
                    sfxComp = customPrefab.AddComponent<ZSFX>();
                }

                // Volume multiplier per sound category
                float categoryMultiplier = category switch
                {
                    SfxCategory.Base => 1.25f,
                    SfxCategory.Ambient => 0.85f,
                    SfxCategory.Magic => 0.10f,
                    _ => 1.0f
                };

                // Worked example: a Base baseline of 1.0 becomes 1.25, giving a volume range of
                // 1.1875 to 1.3125. A Magic baseline of 1.0 becomes 0.10.
                float finalBaselineVolume = baselineVolume * categoryMultiplier;

                sfxComp.m_audioClips = clips.ToArray();
                // Applies ±5% volume and ±3% pitch jitter around the chosen values. For example,
                // an open pitch of 1.25 gives a pitch range of 1.2125 to 1.2875.
                sfxComp.m_minVol = finalBaselineVolume * 0.95f;
                sfxComp.m_maxVol = finalBaselineVolume * 1.05f;
                sfxComp.m_minPitch = pitch * 0.97f;
                sfxComp.m_maxPitch = pitch * 1.03f;
                // Playing on awake means that spawning the effect prefab starts the sound without
                // any further call.
                sfxComp.m_playOnAwake = true;

                // The timeout is adjusted only if the cloned donor carries a TimedDestruction
                // component; none is added here.
                TimedDestruction? timer = customPrefab.GetComponent<TimedDestruction>();
                if (timer)
                {
                    // The timeout is the longest clip divided by pitch, plus 0.6 s, with a floor
                    // of 2.5 s; pitch is clamped to at least 0.1 so the division stays bounded.
                    // Example: a 4.0 s clip at pitch 1.25 gives 3.2 + 0.6 = 3.8 s. The 1.5 s
                    // default at pitch 1.5 gives 1.6 s, which rises to the 2.5 s floor.
                    timer.m_timeout = Mathf.Max(2.5f, (maxClipLength / Mathf.Max(0.1f, pitch)) + 0.6f);
                    timer.m_triggerOnAwake = true;
                }

                // Logs the baseline before the category multiplier is applied, not the final
                // volume.
                Plugin.LogDebug($"[AudioEffectManager] Created custom SFX prefab '{customName}' with {clips.Count} clip(s) (Pitch: {pitch:F2}, Baseline: {baselineVolume:F2}).");
                return customPrefab;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[AudioEffectManager] Exception creating SFX prefab '{customName}': {ex}");
                return null;
            }
        }

        /// <summary>
        /// Tries "piece_chest_private" first, then "piece_chest", and returns null if neither
        /// prefab exists or carries T. Each getter fallback calls it again, since nothing is
        /// cached.
        /// </summary>
        private static T? GetDonorComponent<T>() where T : Component
        {
            GameObject? privatePrefab = PrefabManager.Instance.GetPrefab("piece_chest_private");
            // The out variable declared here is reused by the second lookup below.
            if (privatePrefab && privatePrefab.TryGetComponent(out T comp))
            {
                return comp;
            }

            GameObject? regularPrefab = PrefabManager.Instance.GetPrefab("piece_chest");
            if (regularPrefab && regularPrefab.TryGetComponent(out comp))
            {
                return comp;
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on every call. It holds the tier's build prefab if registered,
        /// otherwise the donor Piece's place effects, then the magic build layer. The result can be
        /// an empty array if neither source is available.
        /// </summary>
        public static EffectList GetPlaceEffects(string tierPrefabName)
        {
            var effects = new List<EffectList.EffectData>();

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_build", out GameObject buildSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = buildSfx, m_enabled = true });
            }
            else
            {
                Piece? donorPiece = GetDonorComponent<Piece>();
                if (donorPiece)
                {
                    // Donor entries with a missing prefab are dropped, so the returned list holds
                    // only entries that reference a prefab.
                    foreach (EffectList.EffectData effect in donorPiece.m_placeEffect.m_effectPrefabs)
                    {
                        if (effect.m_prefab)
                        {
                            effects.Add(effect);
                        }
                    }
                }
            }

            // Append the shared magic layer
            if (_sfxGlobalMagicBuild)
            {
                effects.Add(new EffectList.EffectData { m_prefab = _sfxGlobalMagicBuild, m_enabled = true });
            }

            // A new EffectList is built on every call, so callers never share the array.
            return new EffectList { m_effectPrefabs = effects.ToArray() };
        }

        /// <summary>
        /// Follows the same pattern as GetPlaceEffects, but falls back to the donor WearNTear's hit
        /// effects.
        /// </summary>
        public static EffectList GetHitEffects(string tierPrefabName)
        {
            var effects = new List<EffectList.EffectData>();

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_hit", out GameObject hitSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = hitSfx, m_enabled = true });
            }
            else
            {
                WearNTear? donorWnt = GetDonorComponent<WearNTear>();
                if (donorWnt)
                {
                    foreach (EffectList.EffectData effect in donorWnt.m_hitEffect.m_effectPrefabs)
                    {
                        if (effect.m_prefab)
                        {
                            effects.Add(effect);
                        }
                    }
                }
            }

            // Append the shared magic layer
            if (_sfxGlobalMagicHit)
            {
                effects.Add(new EffectList.EffectData { m_prefab = _sfxGlobalMagicHit, m_enabled = true });
            }

            return new EffectList { m_effectPrefabs = effects.ToArray() };
        }

        /// <summary>
        /// Follows the same pattern, but falls back to the donor WearNTear's destroyed effects.
        /// </summary>
        public static EffectList GetDestroyEffects(string tierPrefabName)
        {
            var effects = new List<EffectList.EffectData>();

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_destroy", out GameObject destroySfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = destroySfx, m_enabled = true });
            }
            else
            {
                WearNTear? donorWnt = GetDonorComponent<WearNTear>();
                if (donorWnt)
                {
                    foreach (EffectList.EffectData effect in donorWnt.m_destroyedEffect.m_effectPrefabs)
                    {
                        if (effect.m_prefab)
                        {
                            effects.Add(effect);
                        }
                    }
                }
            }

            // Append the shared magic layer
            if (_sfxGlobalMagicDestroy)
            {
                effects.Add(new EffectList.EffectData { m_prefab = _sfxGlobalMagicDestroy, m_enabled = true });
            }

            return new EffectList { m_effectPrefabs = effects.ToArray() };
        }

        /// <summary>
        /// Order is base open sound, then ambient overlay, then magic layer. Without a tier entry,
        /// the base sound is the native sfx_chest_open prefab rather than effects from a donor
        /// component.
        /// </summary>
        public static EffectList GetOpenEffects(string tierPrefabName)
        {
            var effects = new List<EffectList.EffectData>();

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_open", out GameObject openSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = openSfx, m_enabled = true });
            }
            else
            {
                // Fallback to native opening prefab donor
                GameObject? nativeFallback = PrefabManager.Instance.GetPrefab("sfx_chest_open");
                if (nativeFallback)
                {
                    effects.Add(new EffectList.EffectData { m_prefab = nativeFallback, m_enabled = true });
                }
            }

            // This lookup is independent of the open lookup above, so a tier with only an "_amb"
            // entry still gets its overlay. The same ambient prefab is reused by GetCloseEffects.
            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_amb", out GameObject ambSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = ambSfx, m_enabled = true });
            }

            // Append the shared magic layer
            if (_sfxGlobalMagicOpen)
            {
                effects.Add(new EffectList.EffectData { m_prefab = _sfxGlobalMagicOpen, m_enabled = true });
            }

            return new EffectList { m_effectPrefabs = effects.ToArray() };
        }

        /// <summary>
        /// Mirrors GetOpenEffects, with the native sfx_chest_close prefab as the fallback.
        /// </summary>
        public static EffectList GetCloseEffects(string tierPrefabName)
        {
            var effects = new List<EffectList.EffectData>();

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_close", out GameObject closeSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = closeSfx, m_enabled = true });
            }
            else
            {
                // Fallback to native closing prefab donor
                GameObject? nativeFallback = PrefabManager.Instance.GetPrefab("sfx_chest_close");
                if (nativeFallback)
                {
                    effects.Add(new EffectList.EffectData { m_prefab = nativeFallback, m_enabled = true });
                }
            }

            if (_customSfxPrefabs.TryGetValue(tierPrefabName + "_amb", out GameObject ambSfx))
            {
                effects.Add(new EffectList.EffectData { m_prefab = ambSfx, m_enabled = true });
            }

            // Append the shared magic layer
            if (_sfxGlobalMagicClose)
            {
                effects.Add(new EffectList.EffectData { m_prefab = _sfxGlobalMagicClose, m_enabled = true });
            }

            return new EffectList { m_effectPrefabs = effects.ToArray() };
        }
    }
}
