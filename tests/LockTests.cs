/*
 * Checks the personal lock on placed chests: which player may open one, what a refused opener
 * sees, and the hover text. Player.m_localPlayer and the admin flag are switched to change who is
 * looking.
 */
using PersonalChestHeeler.Configuration;
using Xunit;

namespace PersonalChestHeeler.Tests
{
    public class LockTests
    {
        [Fact]
        public void OnlyTheOwnerOrABypassingAdminOpensAPersonalChest()
        {
            TestGame.Start();
            Player owner = TestGame.MakePlayer(1, "Ulf");
            Player other = TestGame.MakePlayer(2, "Bjorn");
            Container chest = TestGame.Place("piece_chest_chained_personal", owner).GetComponent<Container>()!;
            Container vanilla = TestGame.Place("piece_chest", owner).GetComponent<Container>()!;
            Player.m_localPlayer = other;

            // A refused opener gets the cannot-open message and the chest is not marked in use,
            // while a vanilla chest by the same owner still opens.
            Assert.False(chest.Interact(other, false, false));
            Assert.Equal("$msg_cantopen", other.m_lastMessage);
            Assert.False(chest.IsInUse());
            Assert.True(vanilla.Interact(other, false, false));

            // Being admin alone is not enough: the chest opens only once AdminBypassesLock is also
            // true.
            ZNet.instance.m_localPlayerIsAdmin = true;
            ModConfig.AdminBypassesLock.Value = false;
            Assert.False(chest.Interact(other, false, false));
            ModConfig.AdminBypassesLock.Value = true;
            Assert.True(chest.Interact(other, false, false));

            ZNet.instance.m_localPlayerIsAdmin = false;
            Container second = TestGame.Place("piece_chest_reinforced_personal", owner).GetComponent<Container>()!;
            Assert.True(second.Interact(owner, false, false));
            Assert.True(second.IsInUse());

            Container third = TestGame.Place("piece_chest_ancient_personal", owner).GetComponent<Container>()!;
            // With the mod switched off, the lock no longer applies and a stranger opens the
            // chest.
            ModConfig.EnableMod.Value = false;
            Assert.True(third.Interact(other, false, false));
        }

        [Fact]
        public void HoverTextNamesTheOwnerAndTheLockStatus()
        {
            TestGame.Start();
            Player owner = TestGame.MakePlayer(1, "Ulf");
            Container chest = TestGame.Place("piece_chest_chained_personal", owner).GetComponent<Container>()!;

            // Owned shows here; once the local player becomes Bjorn, the same chest reads
            // Restricted, and a vanilla chest keeps its own text.
            Assert.Equal("$piece_chest_chained_personal\nOwner: Ulf\nPersonal Lock (Owned)", chest.GetHoverText());
            Player.m_localPlayer = TestGame.MakePlayer(2, "Bjorn");
            Assert.Equal("$piece_chest_chained_personal\nOwner: Ulf\nPersonal Lock (Restricted)", chest.GetHoverText());
            Container vanilla = TestGame.Place("piece_chest", owner).GetComponent<Container>()!;
            Assert.Equal("Container", vanilla.GetHoverText());

            ModConfig.EnableMod.Value = false;
            // A disabled mod drops both added lines and leaves only the name token.
            Assert.Equal("$piece_chest_chained_personal", chest.GetHoverText());
        }
    }
}
