/*
 * Tells whether a type is Nullable<T> by checking that it has an underlying type.
 */
using System;

namespace QuaraNo.Cms.Common
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for Nullable&lt;T&gt;.
        /// </summary>
        public static bool IsNullable(this Type type)
        {
            return Nullable.GetUnderlyingType(type) != null;
        }
    }
}
