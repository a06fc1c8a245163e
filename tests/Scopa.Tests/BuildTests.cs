/*
 * Checks that a Move and an Invite keep each field through their JSON round trips, and that
 * BetterPrefs values, including a long, a DateTime and a toggled bool, read back as set.
 */
using System;
using UnityEngine;
using Xunit;

namespace Scopa.Tests
{
    public class BuildTests : EngineTest
    {
        [Fact]
        public void A_move_survives_its_JSON_round_trip()
        {
            Move sent = new Move(7, Move.Type.PLAY_CARD, "alice", "[26,6,20]", "bob");

            Move got = Move.FromJson(sent.JSON.ToString());

            Assert.Equal(7, got.id);
            Assert.Equal(Move.Type.PLAY_CARD, got.type);
            Assert.Equal("alice", got.sender_id);
            Assert.Equal("[26,6,20]", got.move);
            Assert.Equal("bob", got.next);
        }

        [Fact]
        public void An_invite_survives_its_JSON_round_trip()
        {
            Invite sent = new Invite("alice", "bob", "Alice", "http://pic", 4, true, true);

            Assert.True(Invite.TryParseInvite(sent.ToJSON(), out Invite got));

            Assert.Equal("alice", got.fromID);
            Assert.Equal("bob", got.toID);
            Assert.Equal("Alice", got.name);
            Assert.Equal("http://pic", got.picURL);
            Assert.Equal(4, got.numberOfPlayers);
            Assert.True(got.friends);
            Assert.True(got.scopone);
        }

        [Fact]
        public void Prefs_survive_a_reload_of_the_PlayerPrefs_file()
        {
            DateTime when = new DateTime(2026, 12, 24, 18, 30, 0);
            BetterPrefs.SetInt("AILevel", 2);
            BetterPrefs.SetBool("SoundEffects", false);
            BetterPrefs.SetString("Deck", "Napoletane");
            // This value is far above int.MaxValue (2147483647), so the check shows the long is
            // not narrowed to 32 bits.
            BetterPrefs.SetLong("popupNataleOpen", 3000000000000000000L);
            BetterPrefs.SetDateTime("LastRatePopup", when, true);

            // Reload rereads the PlayerPrefs file, so the values below must have been written
            // there, not just held in memory.
            PlayerPrefs.Reload();

            Assert.Equal(2, BetterPrefs.GetInt("AILevel", 1));
            Assert.False(BetterPrefs.GetBool("SoundEffects", true));
            Assert.Equal("Napoletane", BetterPrefs.GetString("Deck", "x"));
            Assert.Equal(3000000000000000000L, BetterPrefs.GetLong("popupNataleOpen"));
            Assert.Equal(when, BetterPrefs.GetDateTime("LastRatePopup"));
        }

        [Fact]
        public void A_toggle_flips_the_default_that_its_button_shows()
        {
            // The key is unset here, so the read gives its default, true; after ToggleBool with
            // false the same read gives false, so a value has been stored.
            Assert.True(BetterPrefs.GetBool("SoundEffects", true));

            BetterPrefs.ToggleBool("SoundEffects", false);

            Assert.False(BetterPrefs.GetBool("SoundEffects", true));
        }
    }
}
