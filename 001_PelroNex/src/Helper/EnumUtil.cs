using System;
using System.Collections.Generic;
using System.Linq;

namespace PelroNex.Helper
{
    /// <summary>
    /// Helpers for enums.
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// Returns [T] values of enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IEnumerable<T> GetValues<T>()
        {
            // T is not restricted to enums; a non-enum T throws at runtime.
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
