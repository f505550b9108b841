// Stand-in of the game's utilities: only what the mods call.
using System.Linq;

namespace Vintagestory.API.Util
{
    public static class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, params T[] values) => array.Concat(values).ToArray();
    }
}
