/*
 * Checks how both mods read and write their settings files in the data folder. The cases cover
 * defaults written when a file is missing, values read when it is present, broken or cleared files
 * giving defaults, and a joining client taking the server's bola settings. Within a case the same
 * data folder is passed to each Start, so the second game sees the file the first one wrote.
 */
using System.IO;
using Bola;
using fseasonedfirewood;
using Newtonsoft.Json;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void BolaConfigIsWrittenWithDefaultsWhenMissingAndReadWhenPresent()
        {
            var data = NewDataFolder();
            Start(data);
            var written = JsonConvert.DeserializeObject<BolaConfig>(File.ReadAllText(ModConfigFile(data, "BolaConfig.json")));
            // Comparing the serialized JSON makes every field count, not object identity.
            Assert.Equal(JsonConvert.SerializeObject(new BolaConfig()), JsonConvert.SerializeObject(written));

            var game = Start(data, bolaConfig: "{ \"immobilizationTime\": 7, \"maxStackSize\": 4 }");
            var config = game.Api.ModLoader.GetModSystem<BolaModSystem>().Config;
            // The file names only two fields, so tiedImmobilizationTime keeps its 80.
            Assert.Equal((7f, 4, 80f), (config.immobilizationTime, config.maxStackSize, config.tiedImmobilizationTime));
        }

        [Fact]
        public void BolaConfigThatIsNotJsonIsLoggedAndReplacedByDefaults()
        {
            var data = NewDataFolder();
            var game = Start(data, bolaConfig: "not json {");
            // The logged error names the settings file.
            Assert.Contains(game.Api.Logger.Lines, line => line.StartsWith("[Error]") && line.Contains("BolaConfig.json"));
            Assert.Equal(20f, game.Api.ModLoader.GetModSystem<BolaModSystem>().Config.immobilizationTime);
            // The broken file is also overwritten on disk with the defaults.
            Assert.Equal(20f, JsonConvert.DeserializeObject<BolaConfig>(File.ReadAllText(ModConfigFile(data, "BolaConfig.json"))).immobilizationTime);
        }

        [Fact]
        public void JoiningClientGetsTheServersBolaConfig()
        {
            var data = NewDataFolder();
            // The client reads its settings from its own Client folder, whose file holds 5 and 9;
            // before any join it reports 5.
            var client = Path.Combine(data, "Client");
            Directory.CreateDirectory(Path.Combine(client, "ModConfig"));
            File.WriteAllText(ModConfigFile(client, "BolaConfig.json"), "{ \"immobilizationTime\": 5, \"maxStackSize\": 9 }");
            var game = Start(data, bolaConfig: "{ \"immobilizationTime\": 12, \"maxStackSize\": 0, \"chanceReturnRopeOnHit\": 0.5 }");
            var clientConfig = game.ClientApi.ModLoader.GetModSystem<BolaModSystem>();
            Assert.Equal(5f, clientConfig.Config.immobilizationTime);

            game.JoinPlayer("player");

            // After the join the client's settings match the server's field for field, including
            // maxStackSize 0 and chance 0.5, overriding the client's own file.
            Assert.Equal(JsonConvert.SerializeObject(game.Api.ModLoader.GetModSystem<BolaModSystem>().Config), JsonConvert.SerializeObject(clientConfig.Config));
            Assert.Equal((12f, 0, 0.5f), (clientConfig.Config.immobilizationTime, clientConfig.Config.maxStackSize, clientConfig.Config.chanceReturnRopeOnHit));
        }

        [Fact]
        public void FirewoodConfigIsWrittenWithDefaultsWhenMissingAndReadWhenPresent()
        {
            var data = NewDataFolder();
            Start(data);
            var written = File.ReadAllText(ModConfigFile(data, "seasonedfirewood_config.json"));
            Assert.Equal(JsonConvert.SerializeObject(new FirewoodConfig()), JsonConvert.SerializeObject(JsonConvert.DeserializeObject<FirewoodConfig>(written)));

            Start(data, firewoodConfig: "{ \"PreparedFirewoodCuringHours\": 12 }");
            // The firewood settings sit in a static field; only the named field changes, and burn
            // temperature keeps 500.
            Assert.Equal((12, 500), (ModSystemFirewoodConfigurable.Config.PreparedFirewoodCuringHours, ModSystemFirewoodConfigurable.Config.SeasonedFirewoodBurnTemperature));
        }

        [Fact]
        public void FirewoodConfigThatIsNotJsonOrIsClearedGivesDefaults()
        {
            var game = Start(firewoodConfig: "{ broken");
            Assert.Contains(game.Api.Logger.Lines, line => line.StartsWith("[Error] [SeasonedFirewood] Error loading config"));
            // 96 curing hours is the default value.
            Assert.Equal(96, ModSystemFirewoodConfigurable.Config.PreparedFirewoodCuringHours);

            // Both an empty file and a JSON null are expected to give the defaults too.
            foreach (var cleared in new[] { "", "null" })
            {
                Start(firewoodConfig: cleared);
                Assert.Equal(96, ModSystemFirewoodConfigurable.Config.PreparedFirewoodCuringHours);
            }
        }
    }
}
