/*
 * Keeps a name-to-address map and mirrors it as an array property, which XmlSerializer saves and
 * loads in place of the ignored dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TachyonLink
{
    [Serializable]
    public class Allocator
    {
        [XmlIgnore]
        public Dictionary<string, int> allocations = new Dictionary<string, int>();

        public SAlloc[] AllocationsArray
        {
            get
            {
                // Fills one element per entry, in the dictionary's enumeration order.
                var arr = new SAlloc[allocations.Count];
                var entries = allocations.ToArray();
                for (int i = 0; i < allocations.Count; i ++)
                {
                    arr[i].name = entries[i].Key;
                    arr[i].addr = entries[i].Value;
                }
                return arr;
            }
            set
            {
                // A repeated name in the incoming array makes Add throw.
                allocations.Clear();
                foreach(var alloc in value)
                {
                    allocations.Add(alloc.name, alloc.addr);
                }
            }
        }

        public bool IsMatchFor(Allocator other)
        {
            if (other == null) { return false; }

            // One-way check: other may hold extra names and still match, and an empty map matches
            // any non-null other.
            foreach (var entry in this.allocations)
            {
                if (!other.allocations.TryGetValue(entry.Key, out var addr)) { return false; }
                if (addr != entry.Value) { return false; }
            }
            return true;
        }
    }
}
