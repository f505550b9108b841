/*
 * Settings for immobilization durations, bola stack size and rope-return chances, serialized with
 * protobuf field numbers so the server can send them to clients. The field initializers match the
 * DefaultValue attributes, and the copy constructor copies every field from an existing config.
 */
using System.ComponentModel;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Bola
{
    [ProtoContract]
    public class BolaConfig
    {
        /// <summary>
        /// Seconds an untied entity stays immobilized; BehaviorImmobilized reloads it on each
        /// release.
        /// </summary>
        [ProtoMember(1)]
        [DefaultValue(20)]
        public float immobilizationTime = 20f;
        /// <summary>
        /// Seconds used instead while the entity is roped.
        /// </summary>
        [ProtoMember(2)]
        [DefaultValue(80)]
        public float tiedImmobilizationTime = 80f;
        /// <summary>
        /// Applied as the bola item's max stack size; a value of 0 falls back to 2 in
        /// BolaModSystem.
        /// </summary>
        [ProtoMember(3)]
        [DefaultValue(2)]
        public int maxStackSize = 2;
        [ProtoMember(4)]
        [DefaultValue(0.25f)]
        public float chanceReturnRopeOnHitGround = 0.25f;
        [ProtoMember(5)]
        [DefaultValue(0.5f)]
        public float chanceReturnFourRopeOnHitGround = 0.5f;
        [ProtoMember(6)]
        [DefaultValue(0.33f)]
        public float chanceReturnTwoRopeOnHitNotBolaeable = 0.33f;
        [ProtoMember(7)]
        [DefaultValue(0.0f)]
        public float chanceReturnRopeOnHit;
        [ProtoMember(8)]
        [DefaultValue(0)]
        public int returnRopesOnHitAmount;
        public BolaConfig() { }
        /// <summary>
        /// Takes every value from previousConfig, which is dereferenced without a null check.
        /// </summary>
        public BolaConfig(BolaConfig? previousConfig)
        {
            immobilizationTime = previousConfig!.immobilizationTime;
            tiedImmobilizationTime = previousConfig.tiedImmobilizationTime;
            maxStackSize = previousConfig.maxStackSize;
            chanceReturnRopeOnHitGround = previousConfig.chanceReturnRopeOnHitGround;
            chanceReturnFourRopeOnHitGround = previousConfig.chanceReturnFourRopeOnHitGround;
            chanceReturnTwoRopeOnHitNotBolaeable = previousConfig.chanceReturnTwoRopeOnHitNotBolaeable;
            chanceReturnRopeOnHit = previousConfig.chanceReturnRopeOnHit;
            returnRopesOnHitAmount = previousConfig.returnRopesOnHitAmount;
        }
    }
}
