/*
 * Reads one registry value under root and subKey as text.
 */
using Microsoft.Win32;

namespace UpgradeAccout
{
    public class RegistryData
    {
        /// <summary>
        /// 读取注册表值的文本，键或值不存在时为空串
        /// </summary>
        public static string GetRegistryData(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(name);
                // Every value kind goes through ToString, so a string array or byte array gives
                // its type name rather than its contents.
                return value == null ? string.Empty : value.ToString();
            }
        }
    }
}
