using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using OfflineAccessDataLayer.Database.MtoEntity;

namespace OfflineAccessDataLayer.Database.JalrotorEntity
{
    /// <summary>A discovered entity that clears its own navigations and converts itself into a container.</summary>
    public interface IJalrotorEntitySelfManaged
    {
        void NullAllEfObjects();
        MtoContainer Convert();
        List<MtoContainerItem> ConvertToContainerItems();
    }

    /// <summary>A discovered entity that knows the ways to find its stored counterpart.</summary>
    public interface IJalrotorEntityIdentifiable<T>
    {
        List<Expression<Func<T, bool>>> GetIdentificationExpressions();
        void CopyIdsFrom(T item);
    }
}
