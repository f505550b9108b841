// Stand-in of the game's configuration helpers: only what the mods call.
using System.Collections.Generic;
using System.IO;

namespace Vintagestory.API.Config
{
    public static class GamePaths
    {
        /// <summary>The data folder of the side whose mods the host is calling.</summary>
        public static string DataPath;
        public static string ModConfig => Path.Combine(DataPath, "ModConfig");
    }

    public static class GlobalConstants
    {
        public const int DamageLogChatGroup = 2;
    }

    public static class Lang
    {
        /// <summary>Entries of the loaded lang/en.json files; a mod's keys carry its domain.</summary>
        public static readonly Dictionary<string, string> Entries = new();

        public static string Get(string key, params object[] args) => string.Format(Entries.GetValueOrDefault(key, key), args);
    }
}
