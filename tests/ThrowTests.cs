using System.Linq;
using System.Text;
using Bola;
using Vintagestory.API.Common;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class ThrowTests
    {
        [Fact]
        public void BolaStackSizeFollowsTheSettingsAndZeroMeansTwo()
        {
            var bola = new AssetLocation("bola:bola");
            Assert.Equal(5, Start(bolaConfig: "{ \"maxStackSize\": 5 }").World.GetItem(bola).MaxStackSize);
            // A setting of 0 does not give a stack size of 0; the item is expected to stack to 2.
            Assert.Equal(2, Start(bolaConfig: "{ \"maxStackSize\": 0 }").World.GetItem(bola).MaxStackSize);
        }

        [Fact]
        public void HoldingLongEnoughThrowsOneBolaAndRefillsTheSlot()
        {
            var game = Start();
            var thrower = Thrower(game);
            // A 0.5 hold is long enough to throw, making a thrown bola worth 1.5 damage that
            // records the thrower.
            thrower.UseHeldItem(0.5f);
            var thrown = Assert.Single(game.World.LoadedEntities.OfType<EntityThrownBola>());
            Assert.Equal(("bola:thrownbola", 1.5f, thrower.Entity), (thrown.Code.ToString(), thrown.Damage, thrown.FiredBy));
            // The hand held 1, which was thrown, and slot 5 held 2, which moved into the hand and
            // left slot 5 empty.
            Assert.Equal(2, thrower.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize);
            Assert.True(thrower.InventoryManager.Slots[5].Empty);
        }

        [Fact]
        public void ShortHoldOrCancelThrowsNothing()
        {
            var game = Start();
            var thrower = Thrower(game);
            thrower.UseHeldItem(0.2f);
            // The first hold is too short; the second is long enough but cancelled by a slot
            // change. Neither throws, so the hand keeps its 1.
            thrower.UseHeldItem(0.5f, EnumItemUseCancelReason.ChangeSlot);
            Assert.Empty(game.World.LoadedEntities.OfType<EntityThrownBola>());
            Assert.Equal(1, thrower.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize);
        }

        [Fact]
        public void ItemShowsItsThrownDamageAndThrowHelp()
        {
            var game = Start();
            var slot = Thrower(game).InventoryManager.ActiveHotbarSlot;
            var info = new StringBuilder();
            slot.Itemstack.Collectible.GetHeldItemInfo(slot, info, game.World, false);
            Assert.Equal("1.5 blunt damage when thrown", info.ToString().Trim());
            Assert.Equal("heldhelp-throw", slot.Itemstack.Collectible.GetHeldInteractionHelp(slot).Single().ActionLangCode);
        }

        [Fact]
        public void BolaHittingACreatureWithTheBehaviorDamagesAndHoldsIt()
        {
            var game = Start(bolaConfig: "{ \"chanceReturnRopeOnHit\": 1, \"returnRopesOnHitAmount\": 3 }");
            var creature = game.Spawn("game:creature", 3);
            ThrowAndLand(game, Thrower(game));
            // The creature is left at 18.5 after the 1.5-damage hit and is held.
            Assert.Equal(18.5f, creature.Health);
            Assert.Equal(1, creature.GetBehavior<BehaviorImmobilized>().Bolaed);
            // A chance of 1 with an amount of 3 yields exactly one dropped stack of three
            // game:rope.
            Assert.Equal(("game:rope", 3), game.World.DroppedItems.Select(drop => (drop.Stack.Collectible.Code.ToString(), drop.Stack.StackSize)).Single());
        }

        [Fact]
        public void BolaHittingAnEntityWithoutTheBehaviorOnlyDamagesIt()
        {
            // The chance meant for entities without the behavior is forced to 1, giving a single
            // drop of 2.
            var game = Start(bolaConfig: "{ \"chanceReturnTwoRopeOnHitNotBolaeable\": 1 }");
            var critter = game.Spawn("game:critter", 3);
            ThrowAndLand(game, Thrower(game));
            Assert.Equal(18.5f, critter.Health);
            Assert.Null(critter.GetBehavior<BehaviorImmobilized>());
            Assert.Equal(2, game.World.DroppedItems.Single().Stack.StackSize);
        }

        [Fact]
        public void BolaHittingTheGroundDropsRopesByTheChances()
        {
            // With both ground chances at 1 the drop is one stack of 4, and the thrower's health
            // stays at 20.
            var game = Start(bolaConfig: "{ \"chanceReturnRopeOnHitGround\": 1, \"chanceReturnFourRopeOnHitGround\": 1 }");
            var thrower = Thrower(game);
            ThrowAndLand(game, thrower);
            Assert.Equal(4, game.World.DroppedItems.Single().Stack.StackSize);
            Assert.Equal(20f, thrower.Entity.Health);

            // A ground chance of 0 drops nothing.
            game = Start(bolaConfig: "{ \"chanceReturnRopeOnHitGround\": 0 }");
            ThrowAndLand(game, Thrower(game));
            Assert.Empty(game.World.DroppedItems);
        }
    }
}
