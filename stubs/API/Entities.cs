// Stand-in of the game's entities: only the members the mods call, and what the host needs to run them.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public class EntityProperties
    {
        public AssetLocation Code;
        public string Class;
        public float KnockbackResistance;
        /// <summary>Each behavior's config: its code and attributes.</summary>
        public JArray Behaviors = new();
    }

    public class EntityDespawnData { }

    public class EntityStats : Dictionary<string, Dictionary<string, float>>
    {
        /// <summary>
        /// The persistent flag is ignored in this stub; the game uses it to decide whether the
        /// value is saved with the entity.
        /// </summary>
        public void Set(string category, string code, float value, bool persistent)
        {
            TryAdd(category, new());
            this[category][code] = value;
        }
    }

    public class EntityPos
    {
        public double X, Y, Z;
        public float Pitch, Yaw;
        public Vec3d Motion = new();

        public Vec3d XYZ => new(X, Y, Z);

        public double SquareDistanceTo(double x, double y, double z) => (X - x) * (X - x) + (Y - y) * (Y - y) + (Z - z) * (Z - z);

        public void SetPosWithDimension(Vec3d pos)
        {
            X = pos.X; Y = pos.Y; Z = pos.Z;
        }

        public EntityPos BehindCopy(double offset)
        {
            var copy = new EntityPos();
            copy.SetFrom(this);
            copy.SetPosWithDimension(XYZ.AheadCopy(-offset, 0, Yaw));
            return copy;
        }

        public void SetFrom(EntityPos other)
        {
            SetPosWithDimension(other.XYZ);
            Pitch = other.Pitch;
            Yaw = other.Yaw;
            Motion.Set(other.Motion);
        }
    }

    public class Entity
    {
        public IWorldAccessor World;
        public EntityProperties Properties;
        public AssetLocation Code => Properties.Code;
        public ITreeAttribute Attributes = new TreeAttribute();
        public ITreeAttribute WatchedAttributes = new TreeAttribute();
        public EntityStats Stats = new();
        public List<EntityBehavior> Behaviors = new();
        public EntityPos ServerPos = new(), Pos = new();
        /// <summary>
        /// Always the server position in this stub; in the game the client side gets Pos instead.
        /// </summary>
        public EntityPos SidedPos => ServerPos;
        /// <summary>Set by the host: OnGround by its flat ground, FeetInLiquid by whoever places the entity.</summary>
        public bool OnGround, FeetInLiquid, CollidedHorizontally;
        /// <summary>
        /// Health is a plain field here; in the game it is kept by the health behavior, and Alive
        /// follows a watched dead flag.
        /// </summary>
        public float Health = 20;
        public bool Alive => Health > 0;

        public T GetBehavior<T>() where T : EntityBehavior => Behaviors.OfType<T>().FirstOrDefault();

        public virtual void OnGameTick(float dt)
        {
            foreach (var behavior in Behaviors) behavior.OnGameTick(dt);
        }

        /// <summary>Each behavior may change the damage before it lowers the health.</summary>
        public virtual bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            if (!Alive) return false;
            foreach (var behavior in Behaviors) behavior.OnEntityReceiveDamage(damageSource, ref damage);
            Health -= damage;
            return damage > 0;
        }

        public string GetInfoText()
        {
            var infotext = new StringBuilder();
            foreach (var behavior in Behaviors) behavior.GetInfoText(infotext);
            return infotext.ToString();
        }
    }

    public abstract class EntityBehavior(Entity entity)
    {
        public Entity entity = entity;
        public virtual void Initialize(EntityProperties properties, JsonObject attributes) { }
        public virtual void OnGameTick(float deltaTime) { }
        public virtual void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) { }
        public virtual void OnEntityDespawn(EntityDespawnData despawn) { }
        public abstract string PropertyName();
        public virtual void GetInfoText(StringBuilder infotext) { }
    }
}
