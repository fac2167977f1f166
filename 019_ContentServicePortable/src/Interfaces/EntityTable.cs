/*
 * Declares the asynchronous table contract that stores entities by their string Id, with filtering
 * and bulk replacement driven by a predicate delegate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentService.Portable.Interfaces
{
    public interface IEntity
    {
        String Id { get; }
    }

    public interface IEntityTable<T> where T : IEntity
    {

        Task<IEnumerable<T>> SelectAll();

        Task<IEnumerable<T>> Select(ItemSpecificationTestAction<T> specification);

        Task<T> Select(String id);

        Task Insert(T obj, bool replace = true);

        Task<bool> IsExists(String id);

        Task Remove(String id);

        Task RemoveIf(ItemSpecificationTestAction<T> specification);

        Task ReplaceWith(IEnumerable<T> source);

        Task ReplaceWith(IEnumerable<T> source, ItemSpecificationTestAction<T> specification);

        Task Clear();
    }

    /// <summary>
    /// This predicate is passed to Select, RemoveIf and ReplaceWith; returning true selects the
    /// item.
    /// </summary>
    public delegate bool ItemSpecificationTestAction<T>(T item);
}
