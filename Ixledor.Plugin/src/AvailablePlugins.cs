using System.Collections;
using CookComputing.XmlRpc;

namespace Ixledor.Plugin
{    
    
    /// <summary>
    /// This collection manages the Available Plugins collection, providing an abstraction around the standard collection.
    /// </summary>
    public class AvailablePlugins : System.Collections.CollectionBase
    {
        /// <summary>
        /// Adds the specified plugin properties to the managed collection.
        /// </summary>
        /// <param name="pluginToAdd">
        /// </param>
        public void Add(AvailablePlugin pluginToAdd)
        {
            //add it to the list
            List.Add(pluginToAdd);
        }

        /// <summary>
        /// Removes a plugin's properties from the managed collection.
        /// </summary>
        /// <param name="pluginToRemove">
        /// </param>
        public void Remove(AvailablePlugin pluginToRemove)
        {
            //remove it from the list
            List.Remove(pluginToRemove);
        }

        /// <summary>
        /// Find plugin with the specific plugin ID, name or assembly path.
        /// </summary>
        /// <param name="pluginNamePathGuid">
        /// The plugin's GUID, name or assembly path.
        /// </param>
        public AvailablePlugin Find(string pluginNamePathGuid)
        {
            AvailablePlugin result = null;
            foreach (AvailablePlugin plugin in this.List)
            {
                // Any of the three keys can match, each compared exactly, so a name or path must
                // be passed spelled as stored.
                if (plugin.Instance.GUID.ToString().Equals(pluginNamePathGuid) ||
                    plugin.Instance.Name.Equals(pluginNamePathGuid) ||
                    plugin.AssemblyPath.Equals(pluginNamePathGuid))
                {
                    // Stopping at the first hit means that if two plugins share a name or path,
                    // the one added earlier is returned.
                    result = plugin;
                    break;
                }
            }

            // Null when nothing matches, including when the collection is empty.
            return result;
        }

        #region Internal Implementation

        internal void Add(AvailablePlugins availablePlugins)
        {
            // Entries are appended in the source's order with no duplicate check, so a plugin
            // already present ends up listed twice.
            foreach (AvailablePlugin plugin in availablePlugins.List)
            {
                this.Add(plugin);
            }
        }
        #endregion
    }
}

/* EOF */
