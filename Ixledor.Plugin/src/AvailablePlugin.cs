namespace Ixledor.Plugin
{
    /// <summary>
    /// A loaded plugin and the assembly it came from.
    /// </summary>
    public class AvailablePlugin
    {
        /// <summary>
        /// The plugin itself.
        /// </summary>
        public IPlugin Instance { get; set; }

        /// <summary>
        /// Path of the assembly that holds the plugin.
        /// </summary>
        public string AssemblyPath { get; set; }
    }
}
