using Bola;
using StandIn;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class HoldTests
    {
        /// <summary>
        /// Ticks in one second, so that second times n is n seconds of game time.
        /// </summary>
        private const int second = GameServer.TicksPerSecond;

        /// <summary>
        /// The tests treat a count of 1 as held and 0 as free.
        /// </summary>
        private static int Bolaed(Entity entity) => entity.GetBehavior<BehaviorImmobilized>().Bolaed;

        /// <summary>A bola thrown at the entity spawned 3 blocks ahead has hit it, and it has been held for one tick.</summary>
        private static Entity HitAndHold(GameServer game, string code)
        {
            var thrower = Thrower(game);
            var target = game.Spawn(code, 3);
            ThrowAndLand(game, thrower);
            // This extra tick lets the hold take effect after the landing, which is why the first
            // info text shows 19 seconds rather than 20.
            game.Tick();
            return target;
        }

        /// <summary>A player joined 3 blocks ahead, riding the mount.</summary>
        private static ServerPlayer Rider(GameServer game, string playerUid, Entity mount)
        {
            var rider = game.JoinPlayer(playerUid);
            // Z 3 puts the rider in the throw path from the origin, whatever distance the mount
            // was spawned at.
            rider.Entity.ServerPos.Z = 3;
            rider.Entity.TryMount(mount.GetBehavior<EntityBehaviorRideable>().Seats[0]);
            return rider;
        }

        [Fact]
        public void HeldCreatureIsFrozenCountsDownAndIsFreedWithItsValuesRestored()
        {
            var game = Start();
            var creature = HitAndHold(game, "game:creature");
            // While held, the walk speed modifier under key bola.bola is -1 and knockback
            // resistance is 10.
            Assert.Equal((-1f, 10f), (creature.Stats["walkspeed"]["bola.bola"], creature.Properties.KnockbackResistance));
            Assert.Equal("Tangled in a bola: 19 seconds left", creature.GetInfoText().Trim());
            game.Tick(second);
            Assert.Equal("Tangled in a bola: 18 seconds left", creature.GetInfoText().Trim());
            // Counting from the landing, 1 + second + 19·second − 2 = 20·second − 1 ticks have
            // passed, so the creature is still held. The next tick reaches the 20-second mark and
            // frees it.
            game.Tick(19 * second - 2);
            Assert.Equal(1, Bolaed(creature));
            game.Tick();
            Assert.Equal(0, Bolaed(creature));
            // On release, the modifier drops to 0 and knockback resistance returns to 0.5.
            Assert.Equal((0f, 0.5f), (creature.Stats["walkspeed"]["bola.bola"], creature.Properties.KnockbackResistance));
        }

        [Fact]
        public void HeldCreatureWithFeetInLiquidIsFreedAfterAThird()
        {
            var game = Start();
            var creature = HitAndHold(game, "game:creature");
            creature.FeetInLiquid = true;
            // After 1 + 6·second ticks with feet in liquid the creature is still held. It is free
            // within the seventh second, about a third of the 20-second hold.
            game.Tick(6 * second);
            Assert.Equal(1, Bolaed(creature));
            game.Tick(second);
            Assert.Equal(0, Bolaed(creature));
        }

        [Fact]
        public void RopeTiedCreatureIsHeldLongerWithItsGenerationRaisedAndRestored()
        {
            var game = Start();
            var thrower = Thrower(game);
            // The mount starts at generation 1; the cloth ids set on the rope-tieable behavior
            // mark it as tied.
            var mount = game.Spawn("game:mount", 3, entity => entity.WatchedAttributes.SetInt("generation", 1));
            mount.GetBehavior<EntityBehaviorRopeTieable>().ClothIds = new ValueAttribute<int[]>([7]);
            ThrowAndLand(game, thrower);
            // At 79 seconds the tied mount is still held with its generation raised to 2. One more
            // second reaches 80 and frees it, and its generation drops back to 1.
            game.Tick(79 * second);
            Assert.Equal((1, 2), (Bolaed(mount), mount.WatchedAttributes.GetInt("generation")));
            Assert.StartsWith("Tangled in a bola and tied", mount.GetInfoText());
            game.Tick(second);
            Assert.Equal((0, 1), (Bolaed(mount), mount.WatchedAttributes.GetInt("generation")));
        }

        [Fact]
        public void RiderOfAHeldMountIsToldAndUnmounted()
        {
            var game = Start();
            var thrower = Thrower(game);
            var rider = Rider(game, "rider", game.Spawn("game:mount", 3));
            ThrowAndLand(game, thrower);
            // A single tick after the landing is enough for the rider to be unmounted and told.
            game.Tick();
            Assert.Null(rider.Entity.MountedOn);
            Assert.Contains("Your mount is tangled in a bola.", rider.IngameErrors);
        }

        [Fact]
        public void HeldPlayerIsToldUnmountedAndStrugglesFreeEarlier()
        {
            var game = Start();
            var thrower = Thrower(game);
            // The mount is spawned at 10 but the rider stands at 3, so the bola hits the player.
            var target = Rider(game, "target", game.Spawn("game:mount", 10));
            ThrowAndLand(game, thrower);
            // The controls are set before the tick, so moving and clicking add their own messages
            // after the hit message, in the order asserted.
            target.Entity.Controls.TriesToMove = target.Entity.Controls.LeftMouseDown = true;
            game.Tick();
            Assert.Equal(new[] { "You are tangled in a bola!", "You are tangled in a bola and cannot move for 20 more seconds.", "You cannot ride while tangled in a bola." }, target.IngameErrors);
            Assert.Equal([(GlobalConstants.DamageLogChatGroup, "You are tangled in a bola!")], target.Messages);
            Assert.Null(target.Entity.MountedOn);
            // The player is free within 8 seconds of a 20-second hold, because struggling
            // shortened it.
            game.Tick(8 * second);
            Assert.Equal(0, Bolaed(target.Entity));
        }

        [Fact]
        public void ThreeSneakingEmptyHandedHitsFreeAHeldPlayerWithoutDamage()
        {
            var game = Start();
            var target = HitAndHold(game, "game:player");
            var helper = game.JoinPlayer("helper");
            helper.Entity.Controls.Sneak = true;
            // Health is taken after the hold so the three helper hits can be checked to cost
            // nothing.
            var health = target.Health;
            for (var hit = 0; hit < 3; hit++)
                target.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Player, SourceEntity = helper.Entity, CauseEntity = helper.Entity }, 2);
            Assert.Equal(health, target.Health);
            // The player is freed on the tick after the third hit, not during the hits.
            game.Tick();
            Assert.Equal(0, Bolaed(target));
        }

        [Fact]
        public void ImmobilizedTaskRunsWhileTheCreatureIsHeld()
        {
            var game = Start();
            var creature = HitAndHold(game, "game:creature");
            var ai = creature.GetBehavior<EntityBehaviorTaskAI>();
            // While the creature is held, the active AI task is the bola's; 20 seconds later no
            // task is active.
            Assert.Equal("bola.immobilizedcommand", ai.ActiveTask.Code);
            game.Tick(20 * second);
            Assert.Null(ai.ActiveTask);
        }
    }
}
