// Stand-in of the game's content: the AI task registry and the taskai, rideable and ropetieable behaviors, each only as much as the mods call.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    public static class AiTaskRegistry
    {
        public static readonly Dictionary<string, Type> TaskTypes = new();
        public static void Register<T>(string code) where T : AiTaskBase => TaskTypes[code] = typeof(T);
    }

    /// <summary>
    /// Runs the AI tasks of its "aitasks" config whose codes are registered: when none runs, the
    /// highest-priority one whose ShouldExecute is true starts, and runs while ContinueExecute is true.
    /// </summary>
    public class EntityBehaviorTaskAI(Entity entity) : EntityBehavior(entity)
    {
        public List<AiTaskBase> Tasks = new();
        public AiTaskBase ActiveTask;

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            foreach (var task in attributes["aitasks"].Token ?? new JArray())
            {
                if (AiTaskRegistry.TaskTypes.TryGetValue((string)task["code"], out var type))
                    Tasks.Add((AiTaskBase)Activator.CreateInstance(type, entity, new JsonObject(task), attributes));
            }
            Tasks = Tasks.OrderByDescending(task => task.Priority).ToList();
        }

        public override void OnGameTick(float deltaTime)
        {
            if (ActiveTask != null && !ActiveTask.ContinueExecute(deltaTime)) ActiveTask = null;
            if (ActiveTask != null) return;
            ActiveTask = Tasks.FirstOrDefault(task => task.ShouldExecute());
            ActiveTask?.StartExecute();
        }

        public override string PropertyName() => "taskai";
    }

    public class Seat(EntityBehaviorSeatable mountSupplier) : IMountableSeat
    {
        public Entity Passenger { get; set; }
        public EntityBehaviorSeatable MountSupplier => mountSupplier;
    }

    /// <summary>One seat.</summary>
    public class EntityBehaviorSeatable : EntityBehavior
    {
        public IMountableSeat[] Seats;
        public Entity OnEntity => entity;

        public EntityBehaviorSeatable(Entity entity) : base(entity)
        {
            Seats = [new Seat(this)];
        }

        public override string PropertyName() => "seatable";
    }

    public class EntityBehaviorRideable(Entity entity) : EntityBehaviorSeatable(entity)
    {
        public void UnmnountPassengers()
        {
            foreach (var seat in Seats) (seat.Passenger as EntityAgent)?.TryUnmount();
        }

        public override string PropertyName() => "rideable";
    }

    public class EntityBehaviorRopeTieable(Entity entity) : EntityBehavior(entity)
    {
        /// <summary>The ropes tied to the entity, none when empty.</summary>
        public ValueAttribute<int[]> ClothIds;

        public override string PropertyName() => "ropetieable";
    }
}
