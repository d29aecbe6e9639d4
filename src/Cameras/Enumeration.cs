/*
 * Holds a list of key-value choices plus selected and default items.
 */
using System.Collections.Generic;

namespace Cameras
{
    public class Enumeration
    {
        public List<KeyValueItem> Items { get; set; }

        public KeyValueItem Value { get; set; }
        public KeyValueItem DefaultValue { get; set; }
    }
}
