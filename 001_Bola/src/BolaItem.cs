/*
 * A throwable bola item. Holding right mouse starts an aiming animation and sound, and releasing
 * after at least 0.35 s spawns a bola projectile that carries the thrower, this item's damage and
 * one item taken from the slot. The aiming and aimingCancel entity attributes tie the
 * held-interaction callbacks together: a cancel for any reason other than releasing the mouse sets
 * aimingCancel, which stops the step loop and makes the stop handler do nothing. The launch
 * velocity combines the look direction with the thrower's motion and any mount's motion.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Bola
{
    internal class BolaItem : Item
    {
        float damage;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Damage from the item's JSON attributes, 0.1 if absent; it is passed to each
            // projectile and shown in the item info.
            damage = Attributes["damage"].AsFloat(0.1f);
        }
        public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity)
        {
            // No default third-person use animation; the aiming and throw animations are started
            // manually.
            return null;
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // aimingCancel is cleared at every new start, so an earlier cancellation does not
            // block this throw.
            byEntity.Attributes.SetInt("aiming", 1);
            byEntity.Attributes.SetInt("aimingCancel", 0);

            byEntity.StartAnimation("slingaimbalearic");

            IPlayer byPlayer = null;
            if (byEntity is EntityPlayer)
            {
                byPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
            }

            byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/bow-draw"), byEntity, byPlayer, false, 8);

            handling = EnumHandHandling.PreventDefaultAction;
        }
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity.Attributes.GetInt("aimingCancel", 0) == 1) return false;

            return true;
        }
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.StopAnimation("slingaimbalearic");

            // Releasing the mouse is a normal end rather than a cancel, so OnHeldInteractStop
            // still throws.
            if (cancelReason != EnumItemUseCancelReason.ReleasedMouse)
            {
                byEntity.Attributes.SetInt("aimingCancel", 1);
            }

            return true;
        }
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity.Attributes.GetInt("aimingCancel", 0) == 1) return;

            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.StopAnimation("slingaimbalearic");

            // Releases shorter than 0.35 s throw nothing and keep the item in the slot.
            if (secondsUsed < 0.35f) return;

            ItemStack projectileStack = slot.TakeOut(1);
            slot.MarkDirty();

            IPlayer byPlayer = null;
            if (byEntity is EntityPlayer)
            {
                byPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
            }

            byEntity.World.PlaySoundAt(new AssetLocation("game:sounds/player/throw"), byEntity, byPlayer, false, 8);
            byEntity.World.PlaySoundAt(new AssetLocation("bola:sounds/throw"), byEntity, byPlayer, true, 32);

            EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("bola:thrownbola"));
            Entity entity = byEntity.World.ClassRegistry.CreateEntity(type);
            ((EntityThrownBola)entity).FiredBy = byEntity;
            ((EntityThrownBola)entity).Damage = damage;
            ((EntityThrownBola)entity).ProjectileStack = projectileStack;

            // Spread shrinks as accuracy rises: aimingAccuracy 0.6 gives acc 0.4, so a random
            // pitch of 1 becomes 1 × 0.4 × 0.75 = 0.3.
            float acc = 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0);
            double rndpitch = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1) * acc * 0.75;
            double rndyaw = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1) * acc * 0.75;

            // Distancing hack to work around the visual bug where you can shoot yourself
            float distancing = 1.5f;
            Vec3d velocity = byEntity.ServerPos.Motion * distancing;

            float mountDistancing = 1.5f;
            // Stays zero unless the thrower is mounted on something backed by an entity, whose
            // motion is then added scaled by 1.5.
            Vec3d mountMotion = new Vec3d(0, 0, 0);

            if (byEntity.MountedOn != null)
            {
                var mountEntity = byEntity.MountedOn.MountSupplier?.OnEntity;
                if (mountEntity != null)
                {
                    mountMotion = mountEntity.ServerPos.Motion * mountDistancing;
                }
            }

            Vec3d pos = byEntity.ServerPos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);

            // A point one block along the view, so aheadPos - pos is a unit look vector, which is
            // halved to give the throw speed.
            Vec3d aheadPos = pos.AheadCopy(1, byEntity.ServerPos.Pitch + rndpitch, byEntity.ServerPos.Yaw + rndyaw);
            Vec3d velocityToAdd = (aheadPos - pos) * 0.5 + velocity + mountMotion;
            
            // The projectile spawns 0.21 behind the thrower at eye height; Pos is copied from
            // ServerPos before spawning so both start out equal.
            entity.ServerPos.SetPosWithDimension(byEntity.ServerPos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y, 0));
            entity.ServerPos.Motion.Set(velocityToAdd);

            entity.Pos.SetFrom(entity.ServerPos);
            entity.World = byEntity.World;

            byEntity.World.SpawnEntity(entity);

            byEntity.StartAnimation("throw");

            if (byEntity is EntityPlayer)
            {
                // Players get the emptied slot refilled from another bola stack, if they have one.
                RefillSlotIfEmpty(slot, byEntity, (itemstack) => itemstack.Collectible is BolaItem);
            }
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            dsc.AppendLine(Lang.Get("{0} blunt damage when thrown", damage));
        }
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // Puts a right-mouse throw hint ahead of the base item's hints.
            return ArrayExtensions.Append(new WorldInteraction[]
                {
                    new WorldInteraction
                    {
                        ActionLangCode = "heldhelp-throw",
                        MouseButton = EnumMouseButton.Right,
                    }
                }, base.GetHeldInteractionHelp(inSlot));
        }
    }
}
