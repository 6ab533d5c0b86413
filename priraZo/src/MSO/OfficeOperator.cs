using System;
using Microsoft.Win32;

namespace MSO
{
    public class OfficeOperator
    {
        /// <summary>
        /// Returns true only when the lookup yields both a non-empty path and version; Version is
        /// then the hint "Office*.*", otherwise an empty string.
        /// </summary>
        public static bool IsInstall(out string Version)
        {
            bool result = false;
            string Path, sVersion;

            Version = "";
            GetOfficePath(out Path, out sVersion);
            if (!string.IsNullOrEmpty(Path) && !string.IsNullOrEmpty(sVersion))
            {
                result = true;
                Version = sVersion;
            }

            return result;
        }

        public static bool IsInstall()
        {
            string Version = string.Empty;

            return IsInstall(out Version);
        }


        /// <summary>
        /// Reports "Office" and "Office*.*" when HKLM\SOFTWARE\Microsoft\Office opens read-only;
        /// otherwise both outputs are empty strings.
        /// </summary>
        public static void GetOfficePath(out string Path, out string Version)
        {
            string Key = "";
            string vKey = "";
            RegistryKey LocalMachine = Registry.LocalMachine;
            RegistryKey Office = null;

            try
            {
                Office = LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office", false);
                if (Office != null)
                {
                    Key = "Office";
                    vKey = "Office*.*";
                }
            }
            catch (System.Security.SecurityException e)
            {
                // A security failure is rethrown as SecurityException so callers can still catch
                // permission problems by type.
                throw new System.Security.SecurityException("您没有读取注册表的权限 !", e);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("读取注册表出错 !", ex);
            }
            finally
            {
                // Closing Registry.LocalMachine here closes the shared static key; later callers
                // still receive that same instance.
                if (LocalMachine != null)
                {
                    LocalMachine.Close();
                    LocalMachine = null;
                }

                if (Office != null)
                {
                    Office.Close();
                    Office = null;
                }
            }

            Path = Key;
            Version = vKey;
        }
    }
}
