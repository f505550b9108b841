using System;
using System.IO;
using Bola;
using StandIn;
using Vintagestory.API.Common;
using Xunit;

// The mods keep settings in statics and the stand-in game a current data folder: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The stand-in game with both mods built beside the tests.</summary>
    public static class Game
    {
        public static string NewDataFolder() => Directory.CreateTempSubdirectory("mods-data").FullName;

        public static string ModConfigFile(string dataPath, string filename) => Path.Combine(dataPath, "ModConfig", filename);

        /// <summary>Starts the game on the data folder, the settings files written there first where given.</summary>
        public static GameServer Start(string dataPath = null, string bolaConfig = null, string firewoodConfig = null)
        {
            dataPath ??= NewDataFolder();
            Directory.CreateDirectory(Path.Combine(dataPath, "ModConfig"));
            if (bolaConfig != null) File.WriteAllText(ModConfigFile(dataPath, "BolaConfig.json"), bolaConfig);
            if (firewoodConfig != null) File.WriteAllText(ModConfigFile(dataPath, "seasonedfirewood_config.json"), firewoodConfig);
            string modFolder(string project) => Path.Combine(AppContext.BaseDirectory, "../../../..", project, "bin");
            return new GameServer(dataPath, modFolder("001_Bola"), modFolder("002_fseasonedfirewood"));
        }

        /// <summary>A player at the origin facing +Z, with one bola in hand and two more in its inventory.</summary>
        public static ServerPlayer Thrower(GameServer game)
        {
            var player = game.JoinPlayer("thrower");
            var bola = game.World.GetItem(new AssetLocation("bola:bola"));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(bola, 1);
            player.InventoryManager.Slots[5].Itemstack = new ItemStack(bola, 2);
            return player;
        }

        /// <summary>Throws the bola in hand and ticks until it has hit something or the ground.</summary>
        public static void ThrowAndLand(GameServer game, ServerPlayer thrower)
        {
            thrower.UseHeldItem(0.5f);
            for (var tick = 0; tick < 100 && game.World.LoadedEntities.Exists(entity => entity is EntityThrownBola); tick++) game.Tick();
            Assert.DoesNotContain(game.World.LoadedEntities, entity => entity is EntityThrownBola);
        }
    }
}
