using System.Collections.ObjectModel;

namespace SdaMinClient
{
    /// <summary>
    /// List of servers found.
    /// </summary>
    public class Servers
    {
        /// <summary>
        /// Gets the items - a server URL string.
        /// </summary>
        /// <value>The items.</value>
        public Collection<string> Items { get; } = new Collection<string>();
    }
}
