/*
 * Each tick it reads the shared BolaModSystem Config and walks the loaded entities in list order,
 * skipping itself, its thrower and dead ones. The first one in reach takes Damage and gets its
 * BehaviorImmobilized flag set if it has that behavior. The config's chances then decide how many
 * ropes drop before the bola despawns. FiredBy and Damage are only read here, so they need values
 * before the first tick.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Bola
{
    /// <summary>
    /// A bola in flight. After each move it hits the first living entity within reach, or drops
    /// ropes where it touches the ground; either way it is then gone.
    /// </summary>
    public class EntityThrownBola : Entity
    {
        public Entity FiredBy;
        public float Damage;
        public ItemStack ProjectileStack;
        /// <summary>
        /// Reach is 1.5 blocks, compared squared so no root is needed: a target 1 block across and
        /// 1 up gives 2, under 2.25, so it is hit.
        /// </summary>
        private const double reachSquared = 1.5 * 1.5;

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            BolaConfig config = World.Api.ModLoader.GetModSystem<BolaModSystem>(true).Config;
            foreach (Entity target in World.LoadedEntities)
            {
                if (target == this || target == FiredBy || !target.Alive
                 || ServerPos.SquareDistanceTo(target.ServerPos.X, target.ServerPos.Y, target.ServerPos.Z) > reachSquared)
                {
                    continue;
                }
                target.ReceiveDamage(new DamageSource()
                {
                    Source = FiredBy is EntityPlayer ? EnumDamageSource.Player : EnumDamageSource.Entity,
                    SourceEntity = this,
                    CauseEntity = FiredBy
                }, Damage);
                if (target.GetBehavior<BehaviorImmobilized>() is BehaviorImmobilized immobilized)
                {
                    immobilized.Bolaed = 1;
                    if (World.Rand.NextDouble() < config.chanceReturnRopeOnHit) DropRopes(config.returnRopesOnHitAmount);
                }
                else if (World.Rand.NextDouble() < config.chanceReturnTwoRopeOnHitNotBolaeable)
                {
                    DropRopes(2);
                }
                // The return ends the tick at the first hit, so one bola affects one target even
                // when several are in reach.
                World.DespawnEntity(this, new EntityDespawnData());
                return;
            }
            if (OnGround)
            {
                if (World.Rand.NextDouble() < config.chanceReturnRopeOnHitGround)
                {
                    // Two rolls are made here. With chances of 0.5 and 0.25, a landing drops
                    // nothing half the time, 1 rope 3 times in 8, and 4 ropes 1 time in 8.
                    DropRopes(World.Rand.NextDouble() < config.chanceReturnFourRopeOnHitGround ? 4 : 1);
                }
                World.DespawnEntity(this, new EntityDespawnData());
            }
        }

        private void DropRopes(int amount)
        {
            World.SpawnItemEntity(new ItemStack(World.GetItem(new AssetLocation("game:rope")), amount), ServerPos.XYZ);
        }
    }
}
