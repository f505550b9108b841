/*
 * Loads the bola configuration and registers this mod's item, projectile entity, behavior and AI
 * task classes. The server's config takes precedence: it is sent to each joining player over the
 * "Bola" channel, and the client replaces its locally loaded config when it arrives. After assets
 * finalize, the server applies the configured max stack size to the bola item.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Bola
{
    public class BolaModSystem : ModSystem
    {
        public BolaConfig Config { get; protected set; }
        public INetworkChannel channel;
        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);
            ModConfig.ReadConfig(api);
            // Load BolaConfig.json
            Config = api.LoadModConfig<BolaConfig>("BolaConfig.json") ?? new BolaConfig();
            // Save BolaConfig.json
            api.StoreModConfig(Config, "BolaConfig.json");
            // Both sides register the same message type on the same channel name, so the packet
            // sent on join can be decoded by the client.
            if (api is ICoreServerAPI sapi)
            {
                var serverChannel = sapi.Network.RegisterChannel("Bola");
                serverChannel.RegisterMessageType(typeof(BolaConfig));
                channel = serverChannel;
                // If a player joins send them the data
                sapi.Event.PlayerJoin += OnPlayerJoin;
            }
            if (api is ICoreClientAPI capi)
            {
                var clientChannel = capi.Network.RegisterChannel("Bola");
                clientChannel.RegisterMessageType(typeof(BolaConfig));
                clientChannel.SetMessageHandler<BolaConfig>(OnConfigReceived);
                channel = clientChannel;
            }
            api.World.Logger.Event("Bola started");
        }
        /// <summary>
        /// What to do when the client receives the BolaConfig from the server
        /// </summary>
        /// <param name="config"></param>
        public void OnConfigReceived(BolaConfig config)
        {
            Config = config;
        }
        /// <summary>
        /// What to do when a player joins the server
        /// </summary>
        /// <param name="byPlayer"></param>
        public void OnPlayerJoin(IServerPlayer byPlayer)
        {
            // Send the data over to the player
            ((IServerNetworkChannel)channel)?.SendPacket(Config, byPlayer);
        }
        /// <summary>
        /// Each registered class name is the mod id followed by a suffix.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            api.RegisterItemClass(Mod.Info.ModID + ".bolaitem", typeof(BolaItem));
            api.RegisterEntity(Mod.Info.ModID + ".thrownbola", typeof(EntityThrownBola));
            api.RegisterEntityBehaviorClass(Mod.Info.ModID + ".immobilizable", typeof(BehaviorImmobilized));
            // Register the AI task
            AiTaskRegistry.Register<AiTaskImmobilized>(Mod.Info.ModID + ".immobilizedcommand");
        }

        public override void AssetsFinalize(ICoreAPI api)
        {
            // Runs on the server only and stops after the first collectible whose code is
            // bola:bola.
            if (api.Side.IsServer())
            {
                foreach (var collectible in api.World.Collectibles)
                {
                    if (collectible is not null && collectible.Code.Domain == "bola" && collectible.Code.Path == "bola")
                    {
                        // A configured 0 falls back to a stack size of 2.
                        if (Config.maxStackSize != 0)
                        {
                            collectible.MaxStackSize = Config.maxStackSize;
                        }
                        else
                        {
                            collectible.MaxStackSize = 2;
                        }
                        break;
                    }
                }
            }
        }
    }
}
