/*
 * Cache contract: update, remove or get items by instance, or by Guid for id-bearing types.
 */
using System;

namespace AlleRo
{
    public interface IGenericCache
    {
        void Update<T>(T itemToUpdate);
        void Remove<T>(T itemToRemove);
        void Remove<T>(Guid id) where T : IObjectWithId;
        T Get<T>(T dummyObject);
        T Get<T>(Guid id) where T : IObjectWithId;
    }
}
