/*
 * Checks for, writes or deletes a value named after the given application under a current-user
 * registry subkey whose path comes from Module, storing the executable path in a formatted string.
 * SetStartupEntry relies on HasStartupEntry, which opens its own key separately.
 */
using Microsoft.Win32;

namespace ApiClient
{
    public static class StartupRegistry
    {
        public static bool HasStartupEntry(string appName)
        {
            bool autorun=false;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Module.q<string>(2363575117u), true))
            {
                // Matching uses ordinal, case-sensitive string equality.
                string[] autorunNames = key.GetValueNames();
                for (int i = 0; i < autorunNames.Length; i++)
                    if (autorunNames[i] == appName)
                    {
                        autorun = true;
                        break;
                    }
            }

            return autorun;
        }
        public static void SetStartupEntry(string appName, bool enabled)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Module.p<string>(4191331757u), true))
            {
                // Four cases: present and enabled leaves the value alone, present and disabled
                // deletes it, absent and enabled writes it, absent and disabled returns without
                // change.
                if (HasStartupEntry(appName))
                {
                    if (!enabled)
                    {
                        key.DeleteValue(appName);
                    }
                }
                else
                {
                    if (enabled)
                    {
                        key.SetValue(appName, string.Format(Module.q<string>(3143238202u), System.Windows.Forms.Application.ExecutablePath));
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
    }
}
