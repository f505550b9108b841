/*
 * Applies a JSON config to firewood items in two phases that both read the static Config. At asset
 * load, raw JSON assets are edited in memory through patchJsonFile: the prepared firewood curing
 * hours, the seasoned firewood transition (retargeted to aged firewood or deleted) and the pit
 * kiln fuel list. Start loads the config and schedules a callback that acts on the registered item
 * objects instead of JSON. That callback overwrites burn temperature and duration, sets raw
 * firewood attribute flags, and repoints legacy aged firewood transition targets.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace fseasonedfirewood
{
    public class ModSystemFirewoodConfigurable : ModSystem
    {
        /// <summary>
        /// Shared static settings, replaced on every LoadConfig call and read by both the asset
        /// patches and the runtime overrides.
        /// </summary>
        public static FirewoodConfig Config;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            LoadConfig(api);

            // A zero-delay callback runs on a later tick rather than inline, so the item lookups
            // below run after Start has returned. Inside it, the combustible overrides run before
            // the migration.
            api.Event.RegisterCallback(dt =>
            {
                api.Logger.Debug("[SeasonedFirewood] Performing final firewood override");
                overrideCombustibleProps(api);
                MigrateLegacySeasonedFirewood(api);
            }, 0);


            api.Logger.Event("[SeasonedFirewood] Mod started");

        }

        /// <summary>
        /// Both patches change only the in-memory asset data, never the files on disk.
        /// </summary>
        public override void AssetsLoaded(ICoreAPI api)
        {
            patchTransitionTimes(api);
            PatchPitkilnFuel(api);
        }

        /// <summary>
        /// Reads seasonedfirewood_config.json from the game's mod config folder. A missing file is
        /// created holding the defaults. A read or parse failure logs the error and falls back to
        /// defaults without rewriting the file.
        /// </summary>
        private void LoadConfig(ICoreAPI api)
        {
            string configPath = Path.Combine(GamePaths.ModConfig, "seasonedfirewood_config.json");

            if (!File.Exists(configPath))
            {
                Config = new FirewoodConfig();
                string defaultJson = JsonConvert.SerializeObject(Config, Formatting.Indented);
                File.WriteAllText(configPath, defaultJson);
                api.Logger.Debug("[SeasonedFirewood] Created default config file: seasonedfirewood_config.json");
            }
            else
            {
                try
                {
                    string json = File.ReadAllText(configPath);
                    // Missing keys keep the class defaults; an empty file or one holding only
                    // "null" gives the defaults.
                    Config = JsonConvert.DeserializeObject<FirewoodConfig>(json) ?? new FirewoodConfig();
                    api.Logger.Event("[SeasonedFirewood] Loaded config from file.");
                }
                catch (Exception e)
                {
                    api.Logger.Error("[SeasonedFirewood] Error loading config: " + e.Message);
                    Config = new FirewoodConfig();
                }
            }
        }


        private void patchTransitionTimes(ICoreAPI api)
        {
            PatchPreparedFirewood(api);
            PatchSeasonedFirewood(api);
        }

        /// <summary>
        /// Only the average curing hours of the first prepared-firewood transition entry change. If
        /// that path is absent, the token stays as loaded, but the asset is still re-serialized.
        /// </summary>
        private void PatchPreparedFirewood(ICoreAPI api)
        {
            patchJsonFile(api.Assets, api,
                "fseasonedfirewood:itemtypes/resource/firewood-prepared.json",
                json =>
                {
                    var hoursToken = json.SelectToken("transitionablePropsByType.fpreparedfirewood[0].transitionHours.avg");
                    if (hoursToken != null) hoursToken.Replace(Config.PreparedFirewoodCuringHours);
                });
        }

        private void PatchSeasonedFirewood(ICoreAPI api)
        {
            patchJsonFile(api.Assets, api,
                "fseasonedfirewood:itemtypes/resource/firewood-seasoned.json",
                json =>
                {
                    // When enabled, the first transition entry gets the configured hours and its
                    // output becomes game:agedfirewood. When disabled, the whole fseasonedfirewood
                    // entry is deleted so the item has no transition at all.
                    if (Config.EnableSeasonedToAgedTransition)
                    {
                        var hoursToken = json.SelectToken("transitionablePropsByType.fseasonedfirewood[0].transitionHours.avg");
                        if (hoursToken != null) hoursToken.Replace(Config.SeasonedToAgedCuringHours);
                        var resultToken = json.SelectToken("transitionablePropsByType.fseasonedfirewood[0].transitionedStack.code");
                        if (resultToken != null) resultToken.Replace("game:agedfirewood");
                        api.Logger.Event($"[SeasonedFirewood] Curing to AGED enabled: {Config.SeasonedToAgedCuringHours} hours");
                    }
                    else
                    {
                        // The as-cast yields null when the key is missing or holds a non-object,
                        // which skips the removal.
                        var transitionables = json["transitionablePropsByType"] as JObject;
                        if (transitionables != null && transitionables.ContainsKey("fseasonedfirewood"))
                        {
                            transitionables.Remove("fseasonedfirewood");
                            api.Logger.Debug("[SeasonedFirewood] Removed fseasonedfirewood from transitionablePropsByType.");
                        }
                    }
                });
        }

        /// <summary>
        /// Prepared firewood gets fixed values of 300 and 10, while every other grade takes its
        /// values from Config. Missing items, or items without CombustibleProps, are logged and
        /// skipped inside ApplyFireProps, so one absent item does not stop the rest.
        /// </summary>
        private void overrideCombustibleProps(ICoreAPI api)
        {
            ApplyFireProps(api, "fseasonedfirewood", "fpreparedfirewood", 300, 10);
            ApplyFireProps(api, "fseasonedfirewood", "fseasonedfirewood", Config.SeasonedFirewoodBurnTemperature, Config.SeasonedFirewoodBurnDuration);
            ApplyFireProps(api, "game", "firewood", Config.RawFirewoodBurnTemperature, Config.RawFirewoodBurnDuration);
            var item = api.World.GetItem(new AssetLocation("game", "firewood"));
            if (item != null)
            {
                // Raw firewood may have no attributes object; an empty one is created so the two
                // flags can be written.
                if (item.Attributes == null || item.Attributes.Token == null)
                {
                    item.Attributes = new JsonObject(new JObject());
                }

                var attr = item.Attributes.Token as JObject;
                // Writing the config booleans overrides whatever the item JSON set, whether true
                // or false.
                attr["firepitConstructable"] = Config.RawFirewoodCanStartFirepit;
                attr["isClayOvenFuel"] = Config.RawFirewoodCanBeOvenFuel;
                api.Logger.Event($"[SeasonedFirewood] Patched game:firewood attributes runtime: firepit={Config.RawFirewoodCanStartFirepit}, oven={Config.RawFirewoodCanBeOvenFuel}");
            }
            else
            {
                api.Logger.Warning("[SeasonedFirewood] game:firewood not found when applying runtime attribute patch!");
            }

            ApplyFireProps(api, "game", "agedfirewood", Config.AgedFirewoodBurnTemperature, Config.AgedFirewoodBurnDuration);
        }

        /// <summary>
        /// Only temperature and duration are overwritten on the item's existing CombustibleProps;
        /// every other combustible field keeps its loaded value.
        /// </summary>
        private void ApplyFireProps(ICoreAPI api, string domain, string path, int temp, int duration)
        {
            var loc = new AssetLocation(domain, path);
            api.Logger.Debug($"[SeasonedFirewood] Attempting to patch: {loc}");

            var item = api.World.GetItem(loc);
            if (item == null)
            {
                api.Logger.Error($"[SeasonedFirewood] Item '{domain}:{path}' not found!");
                return;
            }

            if (item.CombustibleProps == null)
            {
                api.Logger.Warning($"[SeasonedFirewood] Item '{domain}:{path}' has no CombustibleProps!");
                return;
            }

            item.CombustibleProps.BurnTemperature = temp;
            item.CombustibleProps.BurnDuration = duration;

            api.Logger.Debug($"[SeasonedFirewood] Overridden '{domain}:{path}': temp={temp}, dur={duration}");
        }

        private void PatchPitkilnFuel(ICoreAPI api)
        {
            patchJsonFile(api.Assets, api, "game:blocktypes/wood/pitkiln.json", json =>
            {
                // Only a JSON array at attributes.buildMats.fuel is accepted; anything else aborts
                // this patch with a warning and leaves the list unchanged.
                var fuelList = json.SelectToken("attributes.buildMats.fuel") as JArray;
                if (fuelList == null)
                {
                    api.Logger.Warning("[SeasonedFirewood] Pitkiln fuel list not found!");
                    return;
                }

                bool hasSeasoned = false;
                bool hasAged = false;

                // Matching works on the code suffix in any domain plus type "item". An entry added
                // by another source therefore prevents a duplicate, and so does a second pass.
                foreach (var entry in fuelList)
                {
                    string code = (string)entry["code"];
                    string type = (string)entry["type"];

                    if (code?.EndsWith(":fseasonedfirewood") == true && type == "item") hasSeasoned = true;
                    if (code?.EndsWith(":agedfirewood") == true && type == "item") hasAged = true;
                }

                if (!hasSeasoned)
                {
                    // Seasoned wood is given 12 burn hours in the kiln, aged wood 14. Both use
                    // eleCode Logs and replace the texture code coal with bark.
                    fuelList.Add(new JObject
                    {
                        ["type"] = "item",
                        ["code"] = "fseasonedfirewood:fseasonedfirewood",
                        ["quantity"] = 1,
                        ["eleCode"] = "Logs",
                        ["burnTimeHours"] = 12,
                        ["textureCodeReplace"] = new JObject
                        {
                            ["from"] = "coal",
                            ["to"] = "bark"
                        }
                    });
                    api.Logger.Event("[SeasonedFirewood] Added seasoned firewood as pitkiln fuel.");
                }

                if (!hasAged)
                {
                    fuelList.Add(new JObject
                    {
                        ["type"] = "item",
                        ["code"] = "game:agedfirewood",
                        ["quantity"] = 1,
                        ["eleCode"] = "Logs",
                        ["burnTimeHours"] = 14,
                        ["textureCodeReplace"] = new JObject
                        {
                            ["from"] = "coal",
                            ["to"] = "bark"
                        }
                    });
                    api.Logger.Event("[SeasonedFirewood] Added aged firewood as pitkiln fuel.");
                }
            });
        }


        /// <summary>
        /// Only a transition whose output code is exactly the string fseasonedfirewood:agedfirewood
        /// is rewritten to game:agedfirewood. Null entries or stacks are skipped by the
        /// null-conditional chain, and outputs in other domains are left alone.
        /// </summary>
        private void MigrateLegacySeasonedFirewood(ICoreAPI api)
        {
            var item = api.World.GetItem(new AssetLocation("fseasonedfirewood", "fseasonedfirewood"));
            if (item == null)
            {
                api.Logger.Warning("[SeasonedFirewood] Cannot migrate seasoned firewood: item not found.");
                return;
            }

            var transitionables = item.TransitionableProps;
            if (transitionables == null)
                return;

            bool migrated = false;
            foreach (var t in transitionables)
            {
                // For example, an output of fseasonedfirewood:agedfirewood becomes
                // game:agedfirewood, while game:agedfirewood already matches nothing and is kept.
                if (t?.TransitionedStack?.Code?.ToString() == "fseasonedfirewood:agedfirewood")
                {
                    api.Logger.Notification("[SeasonedFirewood] Migrated transition target from fseasonedfirewood:agedfirewood to game:agedfirewood");
                    t.TransitionedStack.Code = new AssetLocation("game", "agedfirewood");
                    migrated = true;
                }
            }

            if (!migrated)
            {
                api.Logger.Debug("[SeasonedFirewood] No migration needed for seasoned firewood.");
            }
        }

        /// <summary>
        /// A missing asset is logged and skipped. Otherwise the bytes are decoded as UTF-8 and
        /// parsed into a JObject, which patchAction edits in place. The whole object is then
        /// written back as indented JSON, even when the action changed nothing.
        /// </summary>
        private void patchJsonFile(IAssetManager assets, ICoreAPI api, string path, Action<JObject> patchAction)
        {
            var asset = assets.TryGet(path, true);
            if (asset == null)
            {
                api.Logger.Warning("[SeasonedFirewood] Asset not found: " + path);
                return;
            }

            api.Logger.Debug("[SeasonedFirewood] Patching file: " + path);
            string original = Encoding.UTF8.GetString(asset.Data);
            JObject json = JObject.Parse(original);

            patchAction(json);

            asset.Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(json, Formatting.Indented));
        }
    }
}
