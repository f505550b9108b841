// Stand-in of the game's host: it loads the mods from their folders and runs them on one server
// and one remote client, in the order a game starts and runs them, and no more. No rendering,
// sound, real physics or real AI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace StandIn
{
    public class ClassRegistry
    {
        public readonly Dictionary<string, Type> ItemClasses = new();
        public readonly Dictionary<string, Type> EntityClasses = new() { ["EntityAgent"] = typeof(EntityAgent), ["EntityPlayer"] = typeof(EntityPlayer) };
        public readonly Dictionary<string, Type> BehaviorClasses = new()
        {
            ["taskai"] = typeof(EntityBehaviorTaskAI),
            ["rideable"] = typeof(EntityBehaviorRideable),
            ["ropetieable"] = typeof(EntityBehaviorRopeTieable),
        };

        public Entity CreateEntity(EntityProperties properties)
        {
            var entity = (Entity)Activator.CreateInstance(EntityClasses[properties.Class]);
            entity.Properties = properties;
            return entity;
        }
    }

    public class World(ICoreAPI api) : IWorldAccessor
    {
        /// <summary>Blocks per tick that each tick takes off an entity's vertical motion.</summary>
        public const double Gravity = 0.04;
        public ICoreAPI Api => api;
        public Logger Logger => api.Logger;
        public ClassRegistry ClassRegistry { get; } = new();
        public Random Rand { get; } = new();
        public List<CollectibleObject> Collectibles { get; } = new();
        public List<Entity> LoadedEntities { get; } = new();
        public readonly Dictionary<AssetLocation, EntityProperties> EntityTypes = new();
        public readonly List<ServerPlayer> Players = new();
        public readonly List<(ItemStack Stack, Vec3d Position)> DroppedItems = new();

        public IPlayer PlayerByUid(string playerUid) => Players.FirstOrDefault(player => player.PlayerUID == playerUid);
        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32) { }
        public EntityProperties GetEntityType(AssetLocation entityCode) => EntityTypes.GetValueOrDefault(entityCode);
        public Item GetItem(AssetLocation itemCode) => Collectibles.OfType<Item>().FirstOrDefault(item => item.Code == itemCode);
        public void SpawnItemEntity(ItemStack itemstack, Vec3d position) => DroppedItems.Add((itemstack, position));

        /// <summary>Gives the entity the behaviors of its type whose codes are registered.</summary>
        public void SpawnEntity(Entity entity)
        {
            entity.World = this;
            foreach (var config in entity.Properties.Behaviors)
            {
                if (!ClassRegistry.BehaviorClasses.TryGetValue((string)config["code"], out var type)) continue;
                var behavior = (EntityBehavior)Activator.CreateInstance(type, entity);
                behavior.Initialize(entity.Properties, new JsonObject(config));
                entity.Behaviors.Add(behavior);
            }
            LoadedEntities.Add(entity);
        }

        public void DespawnEntity(Entity entity, EntityDespawnData despawn)
        {
            LoadedEntities.Remove(entity);
            foreach (var behavior in entity.Behaviors) behavior.OnEntityDespawn(despawn);
        }

        /// <summary>Runs the registered callbacks, then moves each entity by its motion under gravity over flat ground at height 0, and ticks it.</summary>
        public void Tick(float dt)
        {
            var callbacks = api.Event.Callbacks.ToList();
            api.Event.Callbacks.Clear();
            foreach (var callback in callbacks) callback(dt);
            foreach (var entity in LoadedEntities.ToList())
            {
                var pos = entity.ServerPos;
                pos.Motion.Y -= Gravity;
                pos.SetPosWithDimension(pos.XYZ + pos.Motion);
                entity.OnGround = pos.Y <= 0;
                if (entity.OnGround)
                {
                    pos.Y = 0;
                    pos.Motion.Set(0, 0, 0);
                }
                entity.Pos.SetFrom(pos);
                entity.OnGameTick(dt);
            }
        }
    }

    public class ClientWorld(ICoreAPI api) : World(api), IClientWorldAccessor { }

    public abstract class CoreAPI : ICoreAPI
    {
        protected CoreAPI(EnumAppSide side, string dataPath)
        {
            Side = side;
            DataPath = dataPath;
            World = side.IsServer() ? new World(this) : new ClientWorld(this);
            Directory.CreateDirectory(Path.Combine(dataPath, "ModConfig"));
        }

        public EnumAppSide Side { get; }
        public string DataPath { get; }
        public ModLoader ModLoader { get; } = new();
        public Logger Logger { get; } = new();
        public EventAPI Event { get; } = new();
        public AssetManager Assets { get; } = new();
        IAssetManager ICoreAPI.Assets => Assets;
        public World World { get; }
        IWorldAccessor ICoreAPI.World => World;
        public NetworkAPI Network { get; } = new();

        private string ConfigPath(string filename) => Path.Combine(DataPath, "ModConfig", filename);

        /// <summary>The settings in the file, or the default when there is none; a file that is not valid JSON throws.</summary>
        public T LoadModConfig<T>(string filename) =>
            File.Exists(ConfigPath(filename)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(ConfigPath(filename))) : default;

        public void StoreModConfig<T>(T config, string filename) =>
            File.WriteAllText(ConfigPath(filename), JsonConvert.SerializeObject(config, Formatting.Indented));
    }

    public class ServerAPI(string dataPath) : CoreAPI(EnumAppSide.Server, dataPath), ICoreServerAPI { }

    public class ClientAPI(string dataPath) : CoreAPI(EnumAppSide.Client, dataPath), ICoreClientAPI { }

    public class NetworkAPI
    {
        public readonly Dictionary<string, NetworkChannel> Channels = new();
        public NetworkChannel RegisterChannel(string channelName) => Channels[channelName] = new NetworkChannel(channelName);
    }

    /// <summary>
    /// A channel of either side. A packet sent on the server's is serialized with protobuf-net and
    /// handed, decoded, to the handler of the player's client channel of the same name.
    /// </summary>
    public class NetworkChannel(string channelName) : IServerNetworkChannel, IClientNetworkChannel
    {
        private readonly Dictionary<Type, Action<Stream>> handlers = new();

        public void RegisterMessageType(Type type) { }

        public void SetMessageHandler<T>(Action<T> handler) => handlers[typeof(T)] = stream => handler(Serializer.Deserialize<T>(stream));

        public void SendPacket<T>(T message, params IServerPlayer[] players)
        {
            foreach (ServerPlayer player in players)
            {
                using var stream = new MemoryStream();
                Serializer.Serialize(stream, message);
                stream.Position = 0;
                player.Client.Network.Channels[channelName].handlers[typeof(T)](stream);
            }
        }
    }

    public class ServerPlayer(string playerUid, ClientAPI client) : IServerPlayer
    {
        public string PlayerUID => playerUid;
        /// <summary>The remote client the player plays on.</summary>
        public ClientAPI Client => client;
        public EntityPlayer Entity { get; set; }
        public PlayerInventoryManager InventoryManager { get; } = new();
        public readonly List<string> IngameErrors = new();
        public readonly List<(int GroupId, string Message)> Messages = new();

        public void SendIngameError(string code, string message = null) => IngameErrors.Add(message);
        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null) => Messages.Add((groupId, message));

        /// <summary>Right mouse button held for the given seconds with the active hotbar item, then let go or cancelled otherwise.</summary>
        public void UseHeldItem(float secondsUsed, EnumItemUseCancelReason cancelReason = EnumItemUseCancelReason.ReleasedMouse)
        {
            var slot = InventoryManager.ActiveHotbarSlot;
            var collectible = slot.Itemstack.Collectible;
            var handling = EnumHandHandling.NotHandled;
            // The stand-in's players aim steadily: no random pitch or yaw is added to a throw.
            Entity.Attributes.SetFloat("aimingAccuracy", 1);
            collectible.OnHeldInteractStart(slot, Entity, null, null, true, ref handling);
            collectible.OnHeldInteractStep(secondsUsed, slot, Entity, null, null);
            if (collectible.OnHeldInteractCancel(secondsUsed, slot, Entity, null, null, cancelReason))
                collectible.OnHeldInteractStop(secondsUsed, slot, Entity, null, null);
        }
    }

    /// <summary>
    /// The stand-in game: one server whose data folder is the given one, and one remote client
    /// whose data folder is its "Client" subfolder, both running the mods of the given folders.
    /// </summary>
    public class GameServer
    {
        public const int TicksPerSecond = 16;
        public const float TickSeconds = 1f / TicksPerSecond;
        public readonly ServerAPI Api;
        public readonly ClientAPI ClientApi;
        public World World => Api.World;
        /// <summary>The client's mods start first, so what the mods keep in statics is the server's, as in its own process.</summary>
        private readonly CoreAPI[] sides;

        public GameServer(string dataPath, params string[] modFolders)
        {
            Api = new ServerAPI(dataPath);
            ClientApi = new ClientAPI(Path.Combine(dataPath, "Client"));
            sides = [ClientApi, Api];
            foreach (var folder in modFolders)
            {
                var info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(folder, "modinfo.json")));
                var types = Directory.GetFiles(folder, "*.dll").SelectMany(dll => LoadAssembly(dll).GetTypes())
                    .Where(type => type.IsSubclassOf(typeof(ModSystem)) && !type.IsAbstract).ToList();
                foreach (var side in sides)
                {
                    foreach (var type in types)
                    {
                        var system = (ModSystem)Activator.CreateInstance(type);
                        system.Mod = new Mod { Info = info };
                        side.ModLoader.Systems.Add(system);
                    }
                }
            }
            RunOnEachSide(system => system.StartPre);
            RunOnEachSide(system => system.Start);
            ReadAssets(Path.Combine(AppContext.BaseDirectory, "assets"));
            foreach (var folder in modFolders) ReadAssets(Path.Combine(folder, "assets"));
            ApplyPatches();
            SetSide(Api);
            foreach (var system in Api.ModLoader.Systems) system.AssetsLoaded(Api);
            LoadAssets();
            RunOnEachSide(system => system.AssetsFinalize);
        }

        /// <summary>One the host already has, such as the game's own or one a test is built with, is not loaded again.</summary>
        private static Assembly LoadAssembly(string dll)
        {
            try { return Assembly.Load(Path.GetFileNameWithoutExtension(dll)); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(dll); }
        }

        private static void SetSide(CoreAPI side) => GamePaths.DataPath = side.DataPath;

        private void RunOnEachSide(Func<ModSystem, Action<ICoreAPI>> step)
        {
            foreach (var side in sides)
            {
                SetSide(side);
                foreach (var system in side.ModLoader.Systems) step(system)(side);
            }
        }

        private void ReadAssets(string assetsFolder)
        {
            foreach (var file in Directory.GetFiles(assetsFolder, "*", SearchOption.AllDirectories))
            {
                var path = Path.GetRelativePath(assetsFolder, file).Replace('\\', '/');
                Api.Assets[path[..path.IndexOf('/')] + ":" + path[(path.IndexOf('/') + 1)..]] = new Asset { Data = File.ReadAllBytes(file) };
            }
        }

        private JToken Json(string key) => JToken.Parse(Encoding.UTF8.GetString(Api.Assets[key].Data), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });

        /// <summary>The "add" operation of the patches: a JSON pointer whose last part is a property, an index to insert at, or "-" to append.</summary>
        private void ApplyPatches()
        {
            foreach (var key in Api.Assets.Keys.Where(key => key.Contains(":patches/")).ToList())
            {
                foreach (var patch in Json(key).Where(patch => (string)patch["op"] == "add"))
                {
                    var file = (string)patch["file"];
                    var root = Json(file);
                    var parts = ((string)patch["path"]).Split('/')[1..];
                    var parent = parts[..^1].Aggregate(root, (token, part) => token[token is JArray ? (object)int.Parse(part) : part]);
                    if (parent is not JArray array) parent[parts[^1]] = patch["value"];
                    else if (parts[^1] == "-") array.Add(patch["value"]);
                    else array.Insert(int.Parse(parts[^1]), patch["value"]);
                    Api.Assets[file].Data = Encoding.UTF8.GetBytes(root.ToString());
                }
            }
        }

        /// <summary>Items, entity types and lang entries from the server's assets.</summary>
        private void LoadAssets()
        {
            foreach (var key in Api.Assets.Keys)
            {
                var domain = key[..key.IndexOf(':')];
                var path = key[(key.IndexOf(':') + 1)..];
                if (path.StartsWith("itemtypes/")) LoadItem(domain, (JObject)Json(key));
                if (path.StartsWith("entities/"))
                {
                    var json = Json(key);
                    var properties = new EntityProperties
                    {
                        Code = new AssetLocation(domain, (string)json["code"]),
                        Class = (string)json["class"],
                        KnockbackResistance = (float?)json["knockbackResistance"] ?? 0,
                        Behaviors = json["behaviors"] as JArray ?? new(),
                    };
                    World.EntityTypes[properties.Code] = properties;
                }
                if (path == "lang/en.json")
                {
                    foreach (var (langKey, text) in (JObject)Json(key)) Lang.Entries[domain == "game" ? langKey : domain + ":" + langKey] = (string)text;
                }
            }
        }

        /// <summary>Its transitions are those of the "transitionablePropsByType" entry named by its code, else its "transitionableProps".</summary>
        private void LoadItem(string domain, JObject json)
        {
            var code = (string)json["code"];
            var item = (Item)Activator.CreateInstance(World.ClassRegistry.ItemClasses.GetValueOrDefault((string)json["class"] ?? "", typeof(Item)));
            item.Code = new AssetLocation(domain, code);
            item.Attributes = new JsonObject(json["attributes"]);
            item.MaxStackSize = (int?)json["maxstacksize"] ?? item.MaxStackSize;
            item.CombustibleProps = json["combustibleProps"]?.ToObject<CombustibleProperties>();
            item.TransitionableProps = (json["transitionablePropsByType"]?[code] ?? json["transitionableProps"])?.Select(transition => new TransitionableProperties
            {
                TransitionHours = transition["transitionHours"].ToObject<NatFloat>(),
                TransitionedStack = new JsonItemStack { Code = new AssetLocation((string)transition["transitionedStack"]["code"]) },
            }).ToArray();
            World.Collectibles.Add(item);
            item.OnLoaded(Api);
        }

        public void Tick(int count = 1)
        {
            for (var i = 0; i < count; i++) World.Tick(TickSeconds);
        }

        /// <summary>Creates an entity of the type and spawns it the given blocks ahead of the origin, after the setup.</summary>
        public Entity Spawn(string code, double z, Action<Entity> setup = null)
        {
            var entity = World.ClassRegistry.CreateEntity(World.GetEntityType(new AssetLocation(code)));
            entity.ServerPos.Z = z;
            setup?.Invoke(entity);
            World.SpawnEntity(entity);
            return entity;
        }

        /// <summary>A player of the remote client joins: its entity is spawned at the origin and PlayerJoin raised.</summary>
        public ServerPlayer JoinPlayer(string playerUid)
        {
            var player = new ServerPlayer(playerUid, ClientApi);
            World.Players.Add(player);
            player.Entity = (EntityPlayer)Spawn("game:player", 0, entity => ((EntityPlayer)entity).PlayerUID = playerUid);
            Api.Event.TriggerPlayerJoin(player);
            return player;
        }
    }
}
