/*
 * Holds an entity in place while a bola immobilization is active, keeping its state in a synced
 * "bola" tree of watched attributes. Initialize creates that tree with defaults. While Bolaed is
 * above zero, the server-side tick captures the pre-immobilization values once, freezes walking
 * and knockback, ejects riders, applies rope-tied timing and counts time until release restores
 * everything. Incoming damage feeds the same timer: sneaking, empty-handed players cut time and
 * count untie hits, and other hits record the attacker, who is credited with a zero-damage hit at
 * release. The info text reads the synced timer to show the remaining seconds.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Bola
{
    internal class BehaviorImmobilized : EntityBehavior
    {
        /// <summary>
        /// Knockback resistance from before immobilization, restored on release because the tick
        /// overwrites the property with 10.
        /// </summary>
        private float kbresist;
        /// <summary>
        /// Last entity to damage this one outside of untie hits; used on release to attribute a
        /// zero-damage hit.
        /// </summary>
        public Entity? attacker;
        private IPlayer? player;
        private EntityAgent? playeragent;
        /// <summary>
        /// Set within a single damage call when that hit was an untie attempt, so the hit does not
        /// replace attacker; cleared at the end of the same call.
        /// </summary>
        private bool unbolaingByPlayer;
        public bool wasRoped;
        /// <summary>
        /// Limits the damage-log chat message to one per immobilization; reset on release.
        /// </summary>
        public bool playerDamageLogOnce;

        /// <summary>
        /// True once the first immobilized tick has captured knockback resistance and generation,
        /// so later ticks do not capture the values this behavior has already overwritten.
        /// </summary>
        public bool GenerationGrabbedOnce
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetBool("generationgrabbedonce", false);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetBool("generationgrabbedonce", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }

        /// <summary>
        /// Seconds added per tick while an immobilized player holds left mouse with an empty active
        /// slot.
        /// </summary>
        private readonly float playerUntieSpeed = 0.1f;
        /// <summary>
        /// Seconds added to AccumulatedTime for each untie hit from a sneaking, empty-handed
        /// player.
        /// </summary>
        private readonly float creatureUntieSpeed = 3;
        /// <summary>
        /// The entity's generation attribute from before immobilization, written back on release
        /// for rope-tieable entities.
        /// </summary>
        private int GenerationBeforeBolaed
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetInt("generationbeforebolaed", 0);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetInt("generationbeforebolaed", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }
        /// <summary>
        /// Generation written onto rope-tieable entities while immobilized: 2 normally, 5 once
        /// CheckIfTrappable matches.
        /// </summary>
        private int generationToSetOnBolaed = 2;
        /// <summary>
        /// Total seconds the immobilization lasts; starts at the config's immobilizationTime and is
        /// switched to tiedImmobilizationTime while roped.
        /// </summary>
        public float BolaedDuration
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetFloat("bolaedduration", 0);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetFloat("bolaedduration", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }
        /// <summary>
        /// Nonzero while immobilized; the tick and the damage handler act on any value above 0,
        /// while the AI task requires exactly 1.
        /// </summary>
        public int Bolaed
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetInt("immobilized", 0);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetInt("immobilized", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }
        /// <summary>
        /// Seconds counted toward BolaedDuration; ticks, player struggling and hits all add to it,
        /// and it returns to 0 on release.
        /// </summary>
        public float AccumulatedTime
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetFloat("accumulatedtime", 0);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetFloat("accumulatedtime", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }
        /// <summary>
        /// Untie hits that end immobilization at once: the third sneaking, empty-hand hit sets
        /// AccumulatedTime to BolaedDuration.
        /// </summary>
        private readonly int hitsToUntie = 3;
        private int hitsDelivered;

        private bool IsRoped
        {
            get
            {
                return entity.WatchedAttributes.GetTreeAttribute("bola").GetBool("isroped", false);
            }
            set
            {
                entity.WatchedAttributes.GetTreeAttribute("bola").SetBool("isroped", value);
                entity.WatchedAttributes.MarkPathDirty("bola");
            }
        }
        public BehaviorImmobilized(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            kbresist = properties.KnockbackResistance;
            // Defaults are only written when the tree is missing, so an existing tree keeps its
            // state.
            var tree = entity.WatchedAttributes.GetTreeAttribute("bola");
            if (tree == null)
            {
                BolaConfig? bolaConfig = entity.World.Api.ModLoader.GetModSystem<BolaModSystem>(true).Config;
                // The tree must be attached before the property setters below run, because each
                // setter looks the tree up by name.
                entity.WatchedAttributes.SetAttribute("bola", tree = new TreeAttribute());
                GenerationBeforeBolaed = entity.WatchedAttributes.GetInt("generation", 0);
                BolaedDuration = bolaConfig!.immobilizationTime;
                Bolaed = 0;
                AccumulatedTime = 0;
                IsRoped = false;
                CheckIfTrappable();
            }

            // Do nothing if not a player
            if (entity is not EntityPlayer)
            {
                return;
            }

            // Player references are cached only for player entities; the tick's player input
            // checks require both to be non-null.
            player = entity.World.PlayerByUid(((EntityPlayer)entity).PlayerUID);
            playeragent = entity as EntityAgent;
        }
        /// <summary>
        /// Raises the bolaed generation to 5 when the entity code contains "baby", or when a
        /// positive trapChance is found either inside a "trappable" tree or as a direct attribute.
        /// </summary>
        private void CheckIfTrappable()
        {
            var trappable = entity.Attributes.GetTreeAttribute("trappable");
            bool hasTrapChance = false;
            if (trappable != null
             && trappable.TryGetFloat("trapChance") is float chance
             && chance > 0)
            {
                hasTrapChance = true;
            }
            if (entity.Attributes.GetAttribute("trapChance") is IAttribute iAtt
             && iAtt.GetValue() is float val
             && val > 0)
            {
                hasTrapChance = true;
            }
            if (entity.Code.Path.Contains("baby") || hasTrapChance)
            {
                generationToSetOnBolaed = 5;
            }
        }
        public override void OnGameTick(float deltaTime)
        {
            // Do nothing if it's client-side!
            if (entity.World is IClientWorldAccessor)
            {
                return;
            }

            // All state changes happen on the server and reach clients through the watched
            // attributes.
            if (Bolaed > 0)
            {
                // First immobilized tick only: capture the values this method is about to
                // overwrite, so that release can restore them.
                if (!GenerationGrabbedOnce)
                {
                    kbresist = entity.Properties.KnockbackResistance;
                    GenerationBeforeBolaed = entity.WatchedAttributes.GetInt("generation", 0);
                    GenerationGrabbedOnce = true;
                }

                // Reapplied on every immobilized tick; the captured kbresist is restored on
                // release.
                entity.Properties.KnockbackResistance = 10;
                if (entity is EntityPlayer entityPlayer)
                {
                    // Repeated on each tick until AccumulatedTime reaches 1, so the initial notice
                    // covers roughly the first second.
                    if (AccumulatedTime < 1)
                    {
                        (entity.World.PlayerByUid(entityPlayer.PlayerUID) as IServerPlayer)?.SendIngameError("errorCode", Lang.Get("bola:code-ingameerror-bolaed-initial"));
                    }
                    if (!playerDamageLogOnce)
                    {
                        (entity.World.PlayerByUid(entityPlayer.PlayerUID) as IServerPlayer)?.SendMessage(GlobalConstants.DamageLogChatGroup, Lang.Get("bola:code-ingameerror-bolaed-initial"), EnumChatType.Notification, null);
                        playerDamageLogOnce = true;
                    }
                    if (player is not null && playeragent is not null)
                    {
                        if (playeragent.Controls.TriesToMove)
                        {
                            (entity.World.PlayerByUid(entityPlayer.PlayerUID) as IServerPlayer)?.SendIngameError("errorCode", Lang.Get("bola:code-ingameerror-bolaed-movement",
                            Math.Clamp((int)(BolaedDuration - AccumulatedTime), 0, BolaedDuration)));
                        }
                        // A mounted player is dismounted on every tick that they remain mounted.
                        if (playeragent.MountedOn is not null)
                        {
                            (entity.World.PlayerByUid(entityPlayer.PlayerUID) as IServerPlayer)?.SendIngameError("errorCode", Lang.Get("bola:code-ingameerror-bolaed-mountingplayer"));
                            playeragent.TryUnmount();
                        }
                        // Struggling adds 0.1 s per tick on top of deltaTime, so a player frees
                        // themselves faster than waiting.
                        if (player.InventoryManager.ActiveHotbarSlot.Empty && playeragent.Controls.LeftMouseDown)
                        {
                            AccumulatedTime += playerUntieSpeed;
                        }
                    }
                }
                // Freeze them in place
                entity.Stats.Set("walkspeed", "bola.bola", -1, false);

                // If it's a mountable creature, eject the passenger, since they can still control their mount otherwise
                if (entity.GetBehavior<EntityBehaviorRideable>() is not null)
                {
                    // Only passengers that are players receive the message, and every passenger is
                    // then unmounted.
                    foreach (IMountableSeat seat in entity.GetBehavior<EntityBehaviorRideable>().Seats)
                    {
                        if (seat is not null)
                        {
                            if (seat.Passenger is EntityPlayer passengerPlayer)
                            {
                                (entity.World.PlayerByUid(passengerPlayer.PlayerUID) as IServerPlayer)?.SendIngameError("errorCode", Lang.Get("bola:code-ingameerror-bolaed-mountingcreature"));
                            }
                        }
                    }
                    entity.GetBehavior<EntityBehaviorRideable>()?.UnmnountPassengers();
                }

                // Check if we're rope tieable, and if we are, make sure that we've got the correct behaviors
                RopeTieableHandling();
                
                // Start counting time
                AccumulatedTime += deltaTime;

                // Reset back to normal
                if (AccumulatedTime >= BolaedDuration || (entity.FeetInLiquid && AccumulatedTime >= BolaedDuration / 3))
                {
                    // Release: restore knockback and walking, restore generation for rope-tieable
                    // entities, reload the base duration from config and clear every
                    // per-immobilization flag. In liquid, release comes at a third of the
                    // duration, so 20 s becomes about 6.7 s and 80 s about 26.7 s.
                    entity.Properties.KnockbackResistance = kbresist;
                    entity.Stats.Set("walkspeed", "bola.bola", 0, false);
                    if (entity.GetBehavior<EntityBehaviorRopeTieable>() is not null)
                    {
                        entity.WatchedAttributes.SetInt("generation", GenerationBeforeBolaed);
                    }
                    BolaConfig? bolaConfig = entity.World.Api.ModLoader.GetModSystem<BolaModSystem>(true).Config;
                    BolaedDuration = bolaConfig!.immobilizationTime;
                    IsRoped = false;
                    wasRoped = false;
                    playerDamageLogOnce = false;
                    GenerationGrabbedOnce = false;
                    hitsDelivered = 0;
                    // Bolaed is cleared before the zero-damage hit below, so the nested
                    // OnEntityReceiveDamage call skips its immobilized branch and adds no time.
                    Bolaed = 0;
                    AccumulatedTime = 0;
                    // If the attacker doesn't exist or the entity is a player, return us early
                    if (attacker == null || entity is EntityPlayer)
                    {
                        return;
                    }
                    else
                    {
                        // A squared distance under 25 means the attacker is within 5 blocks; the
                        // entity then receives a zero-damage hit credited to them.
                        if (entity.ServerPos.SquareDistanceTo(attacker.ServerPos.X, attacker.ServerPos.Y, attacker.ServerPos.Z) < 25)
                        {
                            entity.ReceiveDamage(new DamageSource()
                            {
                                Source = attacker is EntityPlayer ? EnumDamageSource.Player : EnumDamageSource.Entity,
                                CauseEntity = attacker
                            }, 0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Player damage during immobilization counts as an untie attempt when the player sneaks
        /// with an empty active slot: the damage is zeroed, 3 s are added and the hit counts toward
        /// hitsToUntie.
        /// </summary>
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            if (damageSource.SourceEntity is EntityPlayer && Bolaed > 0)
            {
                var byEntity = (EntityAgent)damageSource.SourceEntity;
                var plr = damageSource.SourceEntity.World.PlayerByUid(((EntityPlayer)damageSource.SourceEntity).PlayerUID);
                if (byEntity.Controls.Sneak && plr.InventoryManager.ActiveHotbarSlot.Empty)
                {
                    damage = 0;
                    AccumulatedTime += creatureUntieSpeed; // Add 3 seconds of time off for every attack delivered
                    unbolaingByPlayer = true;
                    hitsDelivered++;
                }
            }
            base.OnEntityReceiveDamage(damageSource, ref damage);
            // Untie hits leave attacker unchanged; any other hit records its cause entity, or its
            // source entity when no cause is given.
            if (!unbolaingByPlayer)
            {
                // If no attacker then use sourse entity (example fall)
                if (damageSource.CauseEntity == null)
                {
                    attacker = damageSource.SourceEntity;
                }
                else
                {
                    attacker = damageSource.CauseEntity;
                }
            }
            unbolaingByPlayer = false;
            // Every hit during immobilization adds 0.3 s, untie or not, so an untie hit adds 3.3 s
            // in total.
            if (Bolaed > 0)
            {
                AccumulatedTime += 0.3f;
                // Setting the full duration makes the next tick release the entity.
                if (hitsDelivered >= hitsToUntie)
                {
                    AccumulatedTime = BolaedDuration;
                }
            }
        }
        /// <summary>
        /// Runs every immobilized tick for rope-tieable entities only: it overwrites generation
        /// with the bolaed value and switches to the tied duration when cloth ids are present.
        /// </summary>
        private void RopeTieableHandling()
        {
            if (entity.GetBehavior<EntityBehaviorRopeTieable>() is null)
            {
                return;
            }
            CheckIfTrappable();
            entity.WatchedAttributes.SetInt("generation", generationToSetOnBolaed);
            BolaConfig? bolaConfig = entity.World.Api.ModLoader.GetModSystem<BolaModSystem>(true).Config;
            // Roped means the rope-tieable behavior holds at least one cloth id.
            IsRoped = (entity.GetBehavior<EntityBehaviorRopeTieable>().ClothIds is not null && entity.GetBehavior<EntityBehaviorRopeTieable>().ClothIds.value.Length != 0);
            // If roped, set time to the longer duration
            if (IsRoped)
            {
                BolaedDuration = bolaConfig!.tiedImmobilizationTime;
                wasRoped = true;
                // A roped entity that is colliding horizontally is lifted by 1.5 blocks.
                if (entity.CollidedHorizontally)
                {
                    entity.SidedPos.Y += 1.5;
                }
            }
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            base.OnEntityDespawn(despawn);
        }
        public override string PropertyName() => "bola.immobilizable";
        /// <summary>
        /// Shows nothing for dead entities; otherwise it shows the remaining whole seconds, with
        /// separate wording for roped and plain immobilization.
        /// </summary>
        public override void GetInfoText(StringBuilder infotext)
        {
            if (!entity.Alive)
            {
                return;
            }
            if (Bolaed > 0)
            {
                if (IsRoped)
                {
                    infotext.AppendLine(Lang.Get("bola:code-infotext-immobilizedroped", (int)(BolaedDuration - AccumulatedTime)));
                }
                else
                {
                    infotext.AppendLine(Lang.Get("bola:code-infotext-immobilized", (int)(BolaedDuration - AccumulatedTime)));
                }
            }
        }
    }
}
