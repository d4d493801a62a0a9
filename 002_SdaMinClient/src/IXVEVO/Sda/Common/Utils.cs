using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Utility functions.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Copies to collection - inserts the contents of source into destination.
        /// </summary>
        /// <typeparam name="T">Generic type.</typeparam>
        /// <param name="destination">The destination.</param>
        /// <param name="source">The source.</param>
        public static void CopyToCollection<T>(Collection<T> destination, IEnumerable<T> source)
        {
            // Either argument being null makes this a no-op. Items are appended after any existing
            // ones, and duplicates are kept.
            if (destination == null || source == null)
            {
                return;
            }
            foreach (var item in source)
            {
                destination.Add(item);
            }
        }
    }
}
