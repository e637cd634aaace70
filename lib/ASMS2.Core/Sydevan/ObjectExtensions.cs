using System.Linq;

namespace Sydevan
{
    public static class ObjectExtensions
    {
        /// <summary>Whether the value equals one of the values.</summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
