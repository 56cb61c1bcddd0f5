/*
 * Marks a property so the cache builds an index on it.
 */
using System;

namespace QuaraNo.Cms.LiteDBCache
{
    [AttributeUsage(AttributeTargets.Property)]
    public class LiteDbIndex : Attribute
    {
        public bool Unique { get; set; }
    }
}
