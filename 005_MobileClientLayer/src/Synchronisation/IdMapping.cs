/*
 * Old/new Guid pair, and a result object carrying an IdMap.
 */
using System;

namespace MobileClientLayer.Synchronisation
{
    public class IdMapping
    {
        public Guid OldId;
        public Guid NewId;
    }

    public class InternalSyncToServerResult
    {
        public IdMap IdMap;
    }
}
