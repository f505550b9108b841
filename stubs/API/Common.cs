// Stand-in of the game's common API: only the types and members the mods call, and what the host needs to run them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using StandIn;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Vintagestory.API.Common
{
    public class ModInfo
    {
        public string ModID;
        public string Name;
    }

    public class Mod
    {
        public ModInfo Info;
    }

    public abstract class ModSystem
    {
        public Mod Mod;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsLoaded(ICoreAPI api) { }
        public virtual void AssetsFinalize(ICoreAPI api) { }
    }

    public enum EnumAppSide { Server, Client }

    public static class EnumAppSideExtensions
    {
        public static bool IsServer(this EnumAppSide side) => side == EnumAppSide.Server;
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        ModLoader ModLoader { get; }
        Logger Logger { get; }
        EventAPI Event { get; }
        IAssetManager Assets { get; }
        IWorldAccessor World { get; }
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T config, string filename);
        void RegisterItemClass(string className, Type itemType) => World.ClassRegistry.ItemClasses[className] = itemType;
        void RegisterEntity(string className, Type entityType) => World.ClassRegistry.EntityClasses[className] = entityType;
        void RegisterEntityBehaviorClass(string className, Type behaviorType) => World.ClassRegistry.BehaviorClasses[className] = behaviorType;
    }

    public class ModLoader
    {
        public readonly List<ModSystem> Systems = new();
        /// <summary>
        /// The withInheritance argument is ignored in this stub, which always matches subclasses of
        /// T too; in the game, passing false asks for the exact type only.
        /// </summary>
        public T GetModSystem<T>(bool withInheritance = true) where T : ModSystem => Systems.OfType<T>().FirstOrDefault();
    }

    public class Logger
    {
        public readonly List<string> Lines = new();

        /// <summary>
        /// In this stub, lines only go into the in-memory Lines list; the game's logger writes them
        /// to its log files.
        /// </summary>
        private void Log(string level, string message) => Lines.Add($"[{level}] {message}");

        public void Debug(string message) => Log("Debug", message);
        public void Event(string message) => Log("Event", message);
        public void Notification(string message) => Log("Notification", message);
        public void Warning(string message) => Log("Warning", message);
        public void Error(string message) => Log("Error", message);
    }

    public class EventAPI
    {
        public event Action<IServerPlayer> PlayerJoin;
        public readonly List<Action<float>> Callbacks = new();

        /// <summary>The host runs every registered callback on the next tick.</summary>
        public long RegisterCallback(Action<float> onTimePassed, int millisecondDelay)
        {
            // In this stub the delay is ignored and the returned id is just the list's count; the
            // game calls the handler once the given milliseconds have passed.
            Callbacks.Add(onTimePassed);
            return Callbacks.Count;
        }

        public void TriggerPlayerJoin(IServerPlayer player) => PlayerJoin?.Invoke(player);
    }

    public interface IAsset
    {
        byte[] Data { get; set; }
    }

    public class Asset : IAsset
    {
        public byte[] Data { get; set; }
    }

    public interface IAssetManager
    {
        IAsset TryGet(string path, bool loadAsset = true);
    }

    /// <summary>Every asset by "domain:path".</summary>
    public class AssetManager : Dictionary<string, IAsset>, IAssetManager
    {
        public IAsset TryGet(string path, bool loadAsset = true) => this.GetValueOrDefault(path);
    }

    public record AssetLocation(string Domain, string Path)
    {
        public AssetLocation(string code) : this(code.Contains(':') ? code.Split(':')[0] : "game", code.Split(':')[^1]) { }
        public override string ToString() => Domain + ":" + Path;
    }

    public interface IWorldAccessor
    {
        ICoreAPI Api { get; }
        Logger Logger { get; }
        ClassRegistry ClassRegistry { get; }
        Random Rand { get; }
        List<CollectibleObject> Collectibles { get; }
        List<Entity> LoadedEntities { get; }
        IPlayer PlayerByUid(string playerUid);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32);
        EntityProperties GetEntityType(AssetLocation entityCode);
        Item GetItem(AssetLocation itemCode);
        void SpawnEntity(Entity entity);
        void DespawnEntity(Entity entity, EntityDespawnData despawn);
        void SpawnItemEntity(ItemStack itemstack, Vec3d position);
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        EntityPlayer Entity { get; }
        PlayerInventoryManager InventoryManager { get; }
    }

    public class PlayerInventoryManager
    {
        /// <summary>The first slot is the active hotbar slot.</summary>
        public readonly List<ItemSlot> Slots = Enumerable.Range(0, 10).Select(_ => new ItemSlot()).ToList();
        public ItemSlot ActiveHotbarSlot => Slots[0];
    }

    public class ItemStack(CollectibleObject collectible, int stackSize = 1)
    {
        public CollectibleObject Collectible = collectible;
        public int StackSize = stackSize;
    }

    public class ItemSlot
    {
        public ItemStack Itemstack;
        public bool Empty => Itemstack == null;

        public ItemStack TakeOut(int quantity)
        {
            var taken = new ItemStack(Itemstack.Collectible, Math.Min(quantity, Itemstack.StackSize));
            Itemstack.StackSize -= taken.StackSize;
            if (Itemstack.StackSize <= 0) Itemstack = null;
            return taken;
        }

        /// <summary>
        /// Does nothing in this stub; in the game it flags the slot as changed so its contents are
        /// sent to the players who see it.
        /// </summary>
        public void MarkDirty() { }
    }

    public class CombustibleProperties
    {
        public int BurnTemperature;
        public float BurnDuration;
    }

    public class NatFloat
    {
        public float avg;
        public float var;
    }

    public class JsonItemStack
    {
        public AssetLocation Code;
    }

    public class TransitionableProperties
    {
        public NatFloat TransitionHours;
        public JsonItemStack TransitionedStack;
    }

    public class CollectibleObject
    {
        public AssetLocation Code;
        public JsonObject Attributes;
        public int MaxStackSize = 64;
        public CombustibleProperties CombustibleProps;
        public TransitionableProperties[] TransitionableProps;

        public virtual void OnLoaded(ICoreAPI api) { }
        public virtual string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity byEntity) => null;
        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling) { }
        public virtual bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) => false;
        public virtual bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason) => true;
        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) { }
        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo) { }
        public virtual WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot) => [];

        /// <summary>Moves the first matching stack of a player's inventory into an emptied slot.</summary>
        public void RefillSlotIfEmpty(ItemSlot slot, EntityAgent byEntity, Func<ItemStack, bool> matcher)
        {
            if (!slot.Empty || byEntity is not EntityPlayer entityPlayer) return;
            var from = byEntity.World.PlayerByUid(entityPlayer.PlayerUID).InventoryManager.Slots.FirstOrDefault(s => !s.Empty && matcher(s.Itemstack));
            if (from != null) slot.Itemstack = from.TakeOut(from.Itemstack.StackSize);
        }
    }

    public class Item : CollectibleObject { }

    public class BlockSelection { }
    public class EntitySelection { }
    public enum EnumHandHandling { NotHandled, Handled, PreventDefaultAction }
    public enum EnumItemUseCancelReason { ReleasedMouse, ChangeSlot }
    public enum EnumMouseButton { Left, Right }
    public enum EnumDamageSource { Player, Entity }
    public enum EnumChatType { Notification }

    public class WorldInteraction
    {
        public string ActionLangCode;
        public EnumMouseButton MouseButton;
    }

    public class DamageSource
    {
        public EnumDamageSource Source;
        public Entity SourceEntity;
        public Entity CauseEntity;
    }

    public class EntityControls
    {
        public bool TriesToMove, LeftMouseDown, Sneak;
    }

    public interface IMountableSeat
    {
        Entity Passenger { get; set; }
        EntityBehaviorSeatable MountSupplier { get; }
    }

    public class EntityAgent : Entity
    {
        public EntityControls Controls = new();
        public IMountableSeat MountedOn;
        public Vec3d LocalEyePos = new(0, 1.5, 0);

        /// <summary>
        /// Seats without any check and returns nothing in this stub; the game's TryMount can refuse
        /// a seat and returns whether the mount succeeded.
        /// </summary>
        public void TryMount(IMountableSeat seat)
        {
            seat.Passenger = this;
            MountedOn = seat;
        }

        public void TryUnmount()
        {
            if (MountedOn != null) MountedOn.Passenger = null;
            MountedOn = null;
        }

        /// <summary>
        /// Both do nothing in this stub, unlike the game, which plays or stops the named animation
        /// on the entity.
        /// </summary>
        public void StartAnimation(string code) { }
        public void StopAnimation(string code) { }
    }

    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
    }

    public interface INetworkChannel
    {
        void RegisterMessageType(Type type);
    }

    /// <summary>An AI task of a creature's taskai behavior, made from its config's code and priority.</summary>
    public abstract class AiTaskBase(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
    {
        public EntityAgent entity = entity;
        public string Code = (string)taskConfig["code"].Token;
        public float Priority = taskConfig["priority"].AsFloat();

        public abstract bool ShouldExecute();
        public virtual void StartExecute() { }
        public virtual bool ContinueExecute(float dt) => false;
    }
}
