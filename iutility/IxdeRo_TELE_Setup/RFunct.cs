using System;
using Microsoft.Win32;

namespace IxdeRo_TELE_Setup
{
    /// <summary>
    /// Registry reads used when the host's plot device folders are looked up.
    /// </summary>
    public class RFunct
    {
        /// <summary>
        /// Names of the subkeys of subKey; none when the key is missing.
        /// </summary>
        public static string[] ReadSubKeys(RegistryKey regGroup, string subKey)
        {
            using (RegistryKey key = regGroup.OpenSubKey(subKey))
            {
                return key == null ? new string[0] : key.GetSubKeyNames();
            }
        }

        /// <summary>
        /// The value as text; empty when the key or the value is missing.
        /// </summary>
        public static string ReadValue(RegistryKey regGroup, string subKey, string keyName)
        {
            using (RegistryKey key = regGroup.OpenSubKey(subKey))
            {
                return key == null ? String.Empty : Convert.ToString(key.GetValue(keyName));
            }
        }
    }
}
