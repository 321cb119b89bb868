/*
 * Checks the chest pieces that start registers: what the hammer offers, how recipe and station
 * entries are read, which sounds a placed chest carries, and how its lock glow follows the glow
 * and mod switches. Requirements and Names turn pieces and effect lists into strings that compare
 * directly with config text and prefab names.
 */
using System.Linq;
using Host;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using PersonalChestHeeler.Pieces;
using UnityEngine;
using Xunit;

namespace PersonalChestHeeler.Tests
{
    public class PieceTests
    {
        /// <summary>
        /// Joins each requirement as item:amount in order, the same form as the recipe entries; a
        /// requirement without an item would throw.
        /// </summary>
        private static string Requirements(Piece piece) => string.Join(",", piece.m_resources.Select(r => $"{r.m_resItem!.name}:{r.m_amount}"));

        private static string[] Names(EffectList effects) => effects.m_effectPrefabs.Select(effect => effect.m_prefab!.name).ToArray();

        [Fact]
        public void TheHammerHoldsTheSevenTiersAsConfigured()
        {
            TestGame.Start();
            Piece[] pieces = GameHost.HammerPieces().ToArray();

            Assert.Equal(7, pieces.Length);
            Assert.All(pieces, piece => Assert.Equal("Personal Chests", piece.m_category));
            Piece chained = pieces.Single(piece => piece.name == "piece_chest_chained_personal");
            Assert.Equal("$piece_chest_chained_personal", chained.m_name);
            Assert.Equal("$piece_chest_chained_personal_desc", chained.m_description);
            Assert.Equal("$piece_chest_chained_personal", chained.GetComponent<Container>()!.m_name);
            Assert.Equal(3, chained.GetComponent<Container>()!.m_width);
            Assert.Equal(2, chained.GetComponent<Container>()!.m_height);
            Assert.Equal(250f, chained.GetComponent<WearNTear>()!.m_health);
            Assert.Equal("piece_workbench", chained.m_craftingStation!.name);
            Assert.Equal("Wood:8,Tin:1,Copper:1,Resin:4,GreydwarfEye:1", Requirements(chained));
        }

        [Fact]
        public void BadRecipeEntriesAreSkippedEmptyStationIsNoneAndDisabledTiersAreNotOffered()
        {
            // Four recipe parts are bad in different ways: no amount, a zero amount, an unknown
            // item, and an amount that is not a number. Each must be dropped and named in the log,
            // leaving Wood:8 and GreydwarfEye:1.
            string output = TestGame.Output(() => TestGame.Start(
                "[2 - Chest.Chained]\nChained Chest Recipe = Wood:8,Tin,Copper:0,Unobtainium:2,Resin:x,GreydwarfEye:1\nChained Chest Crafting Station = \n\n" +
                "[3 - Chest.FineWood]\nFine Wood Chest Enabled = false\n"));

            Piece chained = PieceManager.Instance.GetPiece("piece_chest_chained_personal")!.Piece;
            Assert.Equal("Wood:8,GreydwarfEye:1", Requirements(chained));
            Assert.Contains("'Tin'", output);
            Assert.Contains("'Copper:0'", output);
            Assert.Contains("'Unobtainium'", output);
            Assert.Contains("'Resin:x'", output);
            // An empty station entry leaves the piece with no crafting station.
            Assert.False(chained.m_craftingStation);
            Assert.Equal(6, GameHost.HammerPieces().Count());
            Assert.DoesNotContain(GameHost.HammerPieces(), piece => piece.name == "piece_chest_finewood_personal");

            // The count rising from six to seven shows the bronze tier was not offered before, and
            // that the hammer list follows the enable entry at once.
            ModConfig.EnableBronzeChest.Value = true;
            Assert.Equal(7, GameHost.HammerPieces().Count());
        }

        [Fact]
        public void APlacedChestCarriesItsTiersSounds()
        {
            TestGame.Start();
            GameObject chained = TestGame.Place("piece_chest_chained_personal", TestGame.MakePlayer(1, "Ulf"));

            EffectList open = chained.GetComponent<Container>()!.m_openEffects;
            // Open effects come in order: the tier's own open sound, its ambient overlay, then the
            // shared magic sound.
            Assert.Equal(new[] { "sfx_pch_piece_chest_chained_personal_open", "sfx_pch_piece_chest_chained_personal_amb", "sfx_pch_magic_open" }, Names(open));
            ZSFX sfx = open.m_effectPrefabs[0].m_prefab!.GetComponent<ZSFX>()!;
            Assert.Equal(Enumerable.Range(1, 5).Select(n => $"Enemy_TrainingDummy_Idle_0{n}"), sfx.m_audioClips.Select(clip => clip.name));
            // Volume spans 1.25 minus and plus 5% (1.1875 to 1.3125) and pitch spans 1 minus and
            // plus 0.03; the last argument compares to four decimal places.
            Assert.Equal(1.1875f, sfx.m_minVol, 4);
            Assert.Equal(1.3125f, sfx.m_maxVol, 4);
            Assert.Equal(0.97f, sfx.m_minPitch, 4);
            Assert.Equal(1.03f, sfx.m_maxPitch, 4);
            Assert.Equal(2.5f, sfx.GetComponent<TimedDestruction>()!.m_timeout);
            Assert.Equal(0, sfx.transform.childCount);
            Assert.Equal(new[] { "sfx_pch_piece_chest_chained_personal_destroy", "sfx_pch_magic_destroy" }, Names(chained.GetComponent<WearNTear>()!.m_destroyedEffect));

            // The ancient tier's ambient loop runs 4 s, so its timer runs 4 / 1.0 + 0.6 s.
            GameObject ancientAmbient = PrefabManager.Instance.GetPrefab("sfx_pch_piece_chest_ancient_personal_amb")!;
            Assert.Equal(4.6f, ancientAmbient.GetComponent<TimedDestruction>()!.m_timeout, 4);
            // The lowest ancient ambient volume is a product of three factors; 0.95 is the same
            // lower factor that turns the chained sound's 1.25 into 1.1875.
            Assert.Equal(0.55f * 0.85f * 0.95f, ancientAmbient.GetComponent<ZSFX>()!.m_minVol, 4);

            // Fine wood has only an ambient overlay: the rest is the donor's or the native sound.
            GameObject finewood = TestGame.Place("piece_chest_finewood_personal", TestGame.MakePlayer(1, "Ulf"));
            Assert.Equal(new[] { "sfx_chest_open", "sfx_pch_piece_chest_finewood_personal_amb", "sfx_pch_magic_open" }, Names(finewood.GetComponent<Container>()!.m_openEffects));
            Assert.Equal(new[] { "sfx_build_hammer_wood", "sfx_pch_magic_build" }, Names(finewood.GetComponent<Piece>()!.m_placeEffect));
            Assert.Equal(new[] { "sfx_wood_hit", "sfx_pch_magic_hit" }, Names(finewood.GetComponent<WearNTear>()!.m_hitEffect));
        }

        [Fact]
        public void APlacedChestGlowsInItsTiersColourAndFollowsTheSettings()
        {
            TestGame.Start();
            GameObject chest = TestGame.Place("piece_chest_chained_personal", TestGame.MakePlayer(1, "Ulf"));
            Transform lockRoot = chest.transform.Find("LockRoot")!;
            Light light = lockRoot.GetComponent<Light>()!;
            GameObject gem = lockRoot.Find("LockGem")!.gameObject;
            ParticleSystem flare = lockRoot.Find("LockFlare")!.GetComponent<ParticleSystem>()!;
            Material gemMaterial = gem.GetComponent<MeshRenderer>()!.sharedMaterial!;

            Assert.Equal(new Vector3(0f, 0.743f, 0.596f), lockRoot.localPosition);
            Assert.Equal(ChestPieceManager.ColorChained, light.color);
            // At the default glow of 1, the light runs at 1.6 and the gem's emission is the tier
            // colour times 2.2.
            Assert.Equal(1.6f, light.intensity);
            Assert.True(light.enabled && gem.activeSelf && flare.isPlaying);
            Assert.Equal(ChestPieceManager.ColorChained * 2.2f, gemMaterial.GetColor("_EmissionColor"));
            // The gem's material must be its own copy, not the mist torch prefab's shared one, so
            // changing its emission leaves the torch alone.
            Assert.NotSame(gemMaterial, PrefabManager.Instance.GetPrefab("piece_groundtorch_mist")!.GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterial);
            Assert.Single(chest.GetComponentsInChildren<Light>(true));
            Assert.Null(gem.GetComponent<Collider>());

            // Halving the glow halves the light (1.6 × 0.5 = 0.8) and sets the flare's start alpha
            // to 0.4.
            ModConfig.ChestGlowIntensity.Value = 0.5f;
            Assert.Equal(0.8f, light.intensity);
            Assert.Equal(0.4f, flare.main.startColor.color.a, 4);

            // Glow off must disable the light, hide the gem, stop the flare and turn the gem's
            // emission keyword off.
            ModConfig.EnableChestGlow.Value = false;
            Assert.False(light.enabled || gem.activeSelf || flare.isPlaying);
            Assert.False(gemMaterial.IsKeywordEnabled("_EMISSION"));

            // Glow back on restores the light, but the mod switch overrides it and puts everything
            // out again.
            ModConfig.EnableChestGlow.Value = true;
            Assert.True(light.enabled);
            ModConfig.EnableMod.Value = false;
            Assert.False(light.enabled || gem.activeSelf || flare.isPlaying);
        }
    }
}
