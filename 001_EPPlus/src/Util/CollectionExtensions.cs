using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EPPlus.Util
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, so an observable collection reports each.</summary>
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
