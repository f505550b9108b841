// The start: the stand-in game with both mods, and one short session played as a player would.
using System;
using System.IO;
using System.Text;
using Bola;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using Vintagestory.API.Common;

var data = args.Length > 0 ? args[0] : "data";
// Four levels up from the build output folder, such as example/bin/Debug/<framework>/, is the
// folder holding each mod project. The host reads modinfo.json and the dlls from that project's
// bin folder.
string ModFolder(string project) => Path.Combine(AppContext.BaseDirectory, "../../../..", project, "bin");
var game = new GameServer(data, ModFolder("001_Bola"), ModFolder("002_fseasonedfirewood"));
// The constructor has already run every mod's startup steps, so these are the log lines they
// wrote, server first.
game.Api.Logger.Lines.ForEach(line => Console.WriteLine("server " + line));
game.ClientApi.Logger.Lines.ForEach(line => Console.WriteLine("client " + line));
Console.WriteLine("Settings files are in " + Path.GetFullPath(Path.Combine(data, "ModConfig")));

var player = game.JoinPlayer("player");
string BolaSettings(CoreAPI side) => JsonConvert.SerializeObject(side.ModLoader.GetModSystem<BolaModSystem>().Config);
Console.WriteLine("Server's BolaConfig: " + BolaSettings(game.Api));
// This is read after JoinPlayer, which raises PlayerJoin on the server, and the host delivers
// packets at once, so what the mods send to a joining client is already in place.
Console.WriteLine("Client's BolaConfig after the join: " + BolaSettings(game.ClientApi));

game.Tick();
foreach (var code in new[] { "fseasonedfirewood:fpreparedfirewood", "fseasonedfirewood:fseasonedfirewood", "game:firewood", "game:agedfirewood" })
{
    var item = game.World.GetItem(new AssetLocation(code));
    // Only the first transition is shown; the null-conditional leaves it null for an item that has
    // none.
    var transition = item.TransitionableProps?[0];
    Console.WriteLine($"{code}: burns at {item.CombustibleProps.BurnTemperature} degrees for {item.CombustibleProps.BurnDuration}"
        + (transition == null ? ", no transition" : $", becomes {transition.TransitionedStack.Code} in {transition.TransitionHours.avg} hours"));
}
var firewood = game.World.GetItem(new AssetLocation("game:firewood")).Attributes;
Console.WriteLine($"game:firewood firepitConstructable: {firewood["firepitConstructable"].Token}, isClayOvenFuel: {firewood["isClayOvenFuel"].Token}");
// The host's patches were applied to these bytes before loading, so fuels added by a mod's patch
// appear here.
var kiln = JObject.Parse(Encoding.UTF8.GetString(game.Api.Assets["game:blocktypes/wood/pitkiln.json"].Data));
Console.WriteLine("Pit kiln fuel: " + string.Join(", ", kiln.SelectTokens("attributes.buildMats.fuel[*].code")));

var bola = game.World.GetItem(new AssetLocation("bola:bola"));
player.InventoryManager.Slots[0].Itemstack = new ItemStack(bola, 1);
player.InventoryManager.Slots[1].Itemstack = new ItemStack(bola, 1);
var creature = game.Spawn("game:creature", 3);
Console.WriteLine("The player throws a bola at a creature 3 blocks ahead");
player.UseHeldItem(0.5f);
while (game.World.LoadedEntities.Exists(entity => entity is EntityThrownBola)) game.Tick();
var hold = creature.WatchedAttributes.GetTreeAttribute("bola");
Console.WriteLine($"Creature hit: health {creature.Health}, held: {hold.GetInt("immobilized") == 1}");
// Each pass advances one game second (16 ticks) and prints the creature's info text, so the number
// of lines printed counts the seconds it was held.
while (hold.GetInt("immobilized") == 1)
{
    Console.WriteLine(creature.GetInfoText().Trim());
    game.Tick(GameServer.TicksPerSecond);
}
Console.WriteLine("The creature is free");
