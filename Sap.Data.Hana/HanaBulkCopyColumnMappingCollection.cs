/*
 * Keeps the mappings in the order they were added, reachable by index. AllowChanges can be set
 * only inside the assembly; while it is false, Add traces and throws InvalidOperationException
 * instead of adding.
 */
using System;
using System.Collections.Generic;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The column mappings of a HanaBulkCopy. It cannot be changed while WriteToServer runs.
    /// </summary>
    public sealed class HanaBulkCopyColumnMappingCollection
    {
        private readonly List<HanaBulkCopyColumnMapping> _mappings = new List<HanaBulkCopyColumnMapping>();
        private bool _allowChanges = true;

        internal HanaBulkCopyColumnMappingCollection()
        {
        }

        internal bool AllowChanges
        {
            set { _allowChanges = value; }
        }

        public int Count
        {
            get { return _mappings.Count; }
        }

        public HanaBulkCopyColumnMapping this[int index]
        {
            get { return _mappings[index]; }
        }

        public HanaBulkCopyColumnMapping Add(HanaBulkCopyColumnMapping mapping)
        {
            // A locked list rejects every mapping. An unlocked one accepts any mapping, including
            // duplicates and null, and returns the same instance it was given.
            if (!_allowChanges)
            {
                Exception e = new InvalidOperationException();
                HanaTrace.Exception(e);
                throw e;
            }
            _mappings.Add(mapping);
            return mapping;
        }
    }
}
