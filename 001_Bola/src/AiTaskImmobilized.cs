/*
 * An AI task that starts and keeps running only while the entity's BehaviorImmobilized reports
 * Bolaed equal to 1. It returns false when that behavior is absent, and StartExecute only defers
 * to the base task.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Bola
{
    internal class AiTaskImmobilized : AiTaskBase
    {
        public AiTaskImmobilized(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            var behavior = entity?.GetBehavior<BehaviorImmobilized>();
            if (behavior == null)
            {
                return false;
            }
            if (behavior.Bolaed == 1)
            {
                return true;
            }
            return false;
        }

        public override void StartExecute()
        {
            base.StartExecute();
        }

        /// <summary>
        /// Repeats the start check every tick, so the task ends on the first tick after the
        /// behavior resets Bolaed to 0.
        /// </summary>
        public override bool ContinueExecute(float dt)
        {
            var behavior = entity?.GetBehavior<BehaviorImmobilized>();
            if (behavior == null)
            {
                return false;
            }
            if (behavior.Bolaed == 1)
            {
                return true;
            }
            return false;
        }
    }
}
