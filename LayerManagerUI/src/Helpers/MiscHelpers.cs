/*
 * Copies a dictionary with the same comparer and capacity, cloning each value through ICloneable
 * while reusing the keys; a null value makes the Clone call throw a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManagerUI.Helpers
{
    internal static class MiscHelpers
    {
        public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>(this Dictionary<TKey, TValue> original) where TValue : ICloneable
        {
            Dictionary<TKey, TValue> clone = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
            foreach (KeyValuePair<TKey, TValue> entry in original)
            {
                clone.Add(entry.Key, (TValue)entry.Value.Clone());
            }
            return clone;
        }
    }
}
