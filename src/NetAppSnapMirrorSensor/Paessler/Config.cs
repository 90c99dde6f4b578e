/*
 * Holds the command-line options as a process-wide list of items looked up by name.
 */
using System.Collections.Generic;

namespace Paessler.Config
{
    public record ConfigItem(string Name, string Option, string Description, bool Required, bool HasValue)
    {
        public object Value { get; set; }
    }

    public class Config
    {
        public static Config Instance { get; } = new Config();

        public List<ConfigItem> Items { get; } = new List<ConfigItem>();

        /// <summary>
        /// Returns null both when no item has this name and when the item's Value was never set.
        /// </summary>
        public object this[string name] => Items.Find(item => item.Name == name)?.Value;
    }
}
