using System;

namespace TelveNo
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Applies the change to the item itself and returns it, so it can be used inside a Select.
        /// </summary>
        public static T Set<T>(this T item, Action<T> change)
        {
            change(item);
            return item;
        }
    }
}
