using System;

namespace Ixledor.Plugin
{
    /// <summary>
    /// A plugin, as the program that loads it hands it in.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// The plugin's ID.
        /// </summary>
        Guid GUID { get; }

        /// <summary>
        /// The plugin's name.
        /// </summary>
        string Name { get; }
    }
}
