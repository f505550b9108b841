using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using StandIn;
using Vintagestory.API.Common;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class FirewoodTests
    {
        /// <summary>
        /// Looks the item up in the world on every call, so a later removal or change to the world
        /// is seen.
        /// </summary>
        private static Item Item(GameServer game, string code) => game.World.GetItem(new AssetLocation(code));

        /// <summary>
        /// Decodes the pit kiln block asset as UTF-8 JSON and returns the code of each entry under
        /// attributes.buildMats.fuel, in order. It reads the asset as currently held, so it sees
        /// any patches mod systems made to it.
        /// </summary>
        private static string[] KilnFuel(GameServer game) =>
            JObject.Parse(Encoding.UTF8.GetString(game.Api.Assets["game:blocktypes/wood/pitkiln.json"].Data))
                .SelectTokens("attributes.buildMats.fuel[*].code").Select(code => (string)code).ToArray();

        [Fact]
        public void PreparedFirewoodCuresToSeasonedInTheConfiguredHours()
        {
            // Single fails the test unless there is exactly one transition.
            var transition = Item(Start(firewoodConfig: "{ \"PreparedFirewoodCuringHours\": 30 }"), "fseasonedfirewood:fpreparedfirewood").TransitionableProps.Single();
            Assert.Equal(30, transition.TransitionHours.avg);
            Assert.Equal("fseasonedfirewood:fseasonedfirewood", transition.TransitionedStack.Code.ToString());
        }

        [Fact]
        public void SeasonedFirewoodAgesOnlyWhenEnabled()
        {
            var transition = Item(Start(firewoodConfig: "{ \"EnableSeasonedToAgedTransition\": true, \"SeasonedToAgedCuringHours\": 150 }"), "fseasonedfirewood:fseasonedfirewood").TransitionableProps.Single();
            Assert.Equal(150, transition.TransitionHours.avg);
            Assert.Equal("game:agedfirewood", transition.TransitionedStack.Code.ToString());

            // With the transition disabled, the item has no transitionable properties at all:
            // null, not an empty list.
            Assert.Null(Item(Start(firewoodConfig: "{ \"EnableSeasonedToAgedTransition\": false }"), "fseasonedfirewood:fseasonedfirewood").TransitionableProps);
        }

        [Fact]
        public void PitKilnTakesSeasonedAndAgedFirewoodOnce()
        {
            var game = Start();
            // The game's own firewood stays first, followed by seasoned and then aged firewood.
            Assert.Equal(new[] { "game:firewood", "fseasonedfirewood:fseasonedfirewood", "game:agedfirewood" }, KilnFuel(game));

            // Running AssetsLoaded again on every mod system repeats the load pass; the length
            // check then expects no fuel entries to be appended twice.
            foreach (var system in game.Api.ModLoader.Systems) system.AssetsLoaded(game.Api);
            Assert.Equal(3, KilnFuel(game).Length);
        }

        [Fact]
        public void BurnPropertiesAndRawFirewoodFlagsFollowTheSettingsAndAMissingItemIsSkipped()
        {
            var game = Start(firewoodConfig: "{ \"SeasonedFirewoodBurnTemperature\": 550, \"SeasonedFirewoodBurnDuration\": 170, \"RawFirewoodBurnTemperature\": 650, \"RawFirewoodBurnDuration\": 20, "
                + "\"RawFirewoodCanStartFirepit\": false, \"RawFirewoodCanBeOvenFuel\": true, \"AgedFirewoodBurnTemperature\": 750, \"AgedFirewoodBurnDuration\": 180 }");
            (int, float) burn(string code) => (Item(game, code).CombustibleProps.BurnTemperature, Item(game, code).CombustibleProps.BurnDuration);
            // The burn values are asserted only after a tick.
            game.Tick();
            // Prepared firewood is expected at 300 and 10, values that no setting in this case
            // names.
            Assert.Equal((300, 10f), burn("fseasonedfirewood:fpreparedfirewood"));
            Assert.Equal((550, 170f), burn("fseasonedfirewood:fseasonedfirewood"));
            Assert.Equal((650, 20f), burn("game:firewood"));
            Assert.Equal((750, 180f), burn("game:agedfirewood"));
            var attributes = Item(game, "game:firewood").Attributes;
            Assert.Equal((false, true), ((bool)attributes["firepitConstructable"].Token, (bool)attributes["isClayOvenFuel"].Token));

            // This second game uses default settings and removes the seasoned item before the
            // first tick. The expected error line names the missing code, and raw firewood still
            // receives its values (700, 24).
            game = Start();
            game.World.Collectibles.Remove(Item(game, "fseasonedfirewood:fseasonedfirewood"));
            game.Tick();
            Assert.Contains("[Error] [SeasonedFirewood] Item 'fseasonedfirewood:fseasonedfirewood' not found!", game.Api.Logger.Lines);
            Assert.Equal((700, 24f), burn("game:firewood"));
        }

        [Fact]
        public void LegacyAgedFirewoodTransitionIsPointedAtTheGamesAgedFirewood()
        {
            var game = Start(firewoodConfig: "{ \"EnableSeasonedToAgedTransition\": true }");
            var transition = Item(game, "fseasonedfirewood:fseasonedfirewood").TransitionableProps.Single();
            // Points the transition at the old fseasonedfirewood:agedfirewood code; the tick is
            // expected to rewrite it to the game domain.
            transition.TransitionedStack.Code = new AssetLocation("fseasonedfirewood:agedfirewood");
            game.Tick();
            Assert.Equal(new AssetLocation("game", "agedfirewood"), transition.TransitionedStack.Code);
        }
    }
}
