using System;
using Vintagestory.API.Common;

namespace Bola
{
    /// <summary>
    /// Makes sure BolaConfig.json can be read before the mod system loads it: a file that is not
    /// valid JSON is logged and replaced by the defaults.
    /// </summary>
    public static class ModConfig
    {
        public static void ReadConfig(ICoreAPI api)
        {
            try
            {
                api.LoadModConfig<BolaConfig>("BolaConfig.json");
            }
            catch (Exception e)
            {
                api.Logger.Error("[Bola] BolaConfig.json could not be read, defaults written in its place: " + e.Message);
                api.StoreModConfig(new BolaConfig(), "BolaConfig.json");
            }
        }
    }
}
