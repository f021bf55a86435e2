// Jobs 6 and 21 in a room: the host publishes its roll and its tricks, the guest applies them once.
using System.Linq;
using BrutalREPO.Core;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace BrutalREPO.Tests
{
    public class RoomSyncTests
    {
        /// <summary>
        /// Each test runs in this one room and starts as host.
        /// </summary>
        private readonly Room _room = new Room();

        public RoomSyncTests()
        {
            Game.Begin();
            PhotonNetwork.CurrentRoom = _room;
            PhotonNetwork.IsMasterClient = true;
        }

        private static int Strength => StatsManager.instance.playerUpgradeStrength.TryGetValue(PlayerAvatar.instance.steamID, out var level) ? level : 0;

        /// <summary>
        /// Writing these four keys is what the guest's room update reacts to.
        /// </summary>
        private void PublishRoll(string ids, int seq, int nameSeed) =>
            _room.SetCustomProperties(new Hashtable { ["ChaosEventIds"] = ids, ["ChaosStealVictim"] = "", ["ChaosRollSeq"] = seq, ["ChaosNameSeed"] = nameSeed });

        [Fact]
        public void RoomSync_TheHostPublishesItsRollAndTheGuestEndsWithTheSameEvents()
        {
            var rollBefore = EventState.RollId;
            Game.EnterLevel("karma");
            var props = _room.CustomProperties;
            Assert.Equal("karma", props["ChaosEventIds"]);
            Assert.Equal("", props["ChaosStealVictim"]);
            Assert.Equal(EventState.NameSeed, props["ChaosNameSeed"]);
            // The host also receives its own property write; the roll counter rises by one, not
            // two.
            Assert.Equal(rollBefore + 1, EventState.RollId); // its own echo is not applied again
            var seq = (int)props["ChaosRollSeq"];
            var hostSeed = EventState.NameSeed;

            // The guest entering the level reads the room.
            PhotonNetwork.IsMasterClient = false;
            // Clearing the events makes the guest's level entry rebuild them from the room alone.
            EventState.SetActive(null);
            var strength = Strength;
            Game.EnterLevel();
            Assert.Equal(new[] { "karma" }, Game.ActiveIds);
            Assert.Equal(hostSeed, EventState.NameSeed);
            // The guest also gets karma's roll effect on its own player.
            Assert.Equal(strength + 1, Strength);

            // Already in the level, the guest gets the host's next roll through the room's update.
            PublishRoll("haste,loves", seq + 1, 1234);
            Assert.Equal(new[] { "haste", "loves" }, Game.ActiveIds);
            Assert.Equal(1234, EventState.NameSeed);
            // The new roll gives no strength, so the count stays at its level after karma.
            Assert.Equal(strength + 1, Strength);
        }

        [Fact]
        public void RoomSync_TheSameRollNumberIsIgnoredAndUnknownIdsSkipped()
        {
            Game.EnterLevel("nothing");
            var seq = (int)_room.CustomProperties["ChaosRollSeq"];
            PhotonNetwork.IsMasterClient = false;
            PublishRoll("fresh_start,no_such_event", seq + 10, 5);
            // The unknown id is dropped and the known ones are kept.
            Assert.Equal(new[] { "fresh_start" }, Game.ActiveIds);
            var roll = EventState.RollId;
            // Fresh_start would reset this health if the next roll were applied, so 40 shows it
            // was not.
            PlayerAvatar.instance.playerHealth.health = 40;
            PublishRoll("karma", seq + 10, 6);
            Assert.Equal(new[] { "fresh_start" }, Game.ActiveIds);
            Assert.Equal(roll, EventState.RollId);
            Assert.Equal(40, PlayerAvatar.instance.playerHealth.health);

            // The host leaves and this player takes over: its roll does not reuse the number last applied.
            PublishRoll("haste", seq + 1, 7);
            PhotonNetwork.IsMasterClient = true;
            Game.EnterLevel("karma");
            PhotonNetwork.IsMasterClient = false;
            EventState.SetActive(null);
            Game.EnterLevel();
            Assert.Equal(new[] { "karma" }, Game.ActiveIds);

            // In another room the same number is that room's host's roll.
            PhotonNetwork.CurrentRoom = new Room();
            // Numbers are tracked per room, so seq + 10 counts as new here.
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { ["ChaosEventIds"] = "karma", ["ChaosRollSeq"] = seq + 10 });
            Assert.Equal(new[] { "karma" }, Game.ActiveIds);
        }

        [Fact]
        public void TrickOrTreat_TheGuestAppliesTheHostsTrickWithTheSameStrengthOnce()
        {
            var health = PlayerAvatar.instance.playerHealth;
            var controller = PlayerController.instance;
            Game.EnterLevel("trick_or_treat");
            health.health = 60;
            // 31 s passes the 30 s interval, so the host has drawn and published one trick.
            Engine.Run(31f, 0.5f);
            var trick = new Hashtable();
            foreach (var key in new[] { "ChaosTrickSeq", "ChaosTrickEffect", "ChaosTrickSeed" }) trick[key] = _room.CustomProperties[key];
            var hostResult = (health.health, controller.overrideSpeedMultiplier);

            // The process turns guest: the same trick reaches its own player through the room.
            PhotonNetwork.IsMasterClient = false;
            health.health = 60;
            Engine.Run(21f, 0.5f);
            _room.SetCustomProperties(trick);
            Engine.Step(0.5f);
            // The guest must end with the same health and speed the host's own draw produced.
            Assert.Equal(hostResult, (health.health, controller.overrideSpeedMultiplier));

            // A sequence number already applied does nothing; nor does a trick while trick_or_treat is not active.
            health.health = 60;
            // The same trick number again must leave health untouched.
            _room.SetCustomProperties(trick);
            Assert.Equal(60, health.health);
            PublishRoll("nothing", 9000, 1);
            var hurt = new Hashtable { ["ChaosTrickSeq"] = (int)trick["ChaosTrickSeq"] + 1, ["ChaosTrickEffect"] = (int)TrickOrTreat.Effect.Hurt, ["ChaosTrickSeed"] = 1 };
            // With trick_or_treat no longer active, even a new number is ignored.
            _room.SetCustomProperties(hurt);
            Assert.Equal(60, health.health);

            // This player takes over as host: its trick does not reuse the number last seen.
            PhotonNetwork.IsMasterClient = true;
            Game.EnterLevel("trick_or_treat");
            Engine.Run(31f, 0.5f);
            foreach (var key in trick.Keys.ToList()) trick[key] = _room.CustomProperties[key];
            PhotonNetwork.IsMasterClient = false;
            Game.TakeOutput();
            // The trick this player drew as host has a number above the one last seen, so it
            // applies.
            _room.SetCustomProperties(trick);
            Assert.Matches("Trick!|Treat!", Game.TakeOutput());
            health.health = 60;

            // In another room the same number is that room's host's trick.
            PhotonNetwork.CurrentRoom = new Room();
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable { ["ChaosEventIds"] = "trick_or_treat", ["ChaosRollSeq"] = 9000 });
            // In a fresh room the hurt trick counts as new and lowers health.
            PhotonNetwork.CurrentRoom.SetCustomProperties(hurt);
            Assert.True(health.health < 60);
        }
    }
}
