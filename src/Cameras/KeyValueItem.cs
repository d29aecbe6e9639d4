/*
 * A string key paired with a string value; either may be null.
 */
namespace Cameras
{
    /// <summary>
    /// 键值项
    /// </summary>
    public class KeyValueItem
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
