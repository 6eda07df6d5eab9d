// Stand-in for the SybeNo suite's setup library WelveVelSetup.dll, which is not here. It installs
// the Office add-ins by registering their folder under each component's key, and removes them.
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace WelveVelSetup
{
    /// <summary>
    /// The methods that commonCom's InvokeWelveVel calls by reflection, found by name alone.
    /// </summary>
    public class WelveVelSetup
    {
        /// <summary>
        /// Returned by the TS methods when the caller is not an administrator.
        /// </summary>
        private const int NeedsAdmin = 65529;

        /// <summary>
        /// The keys of the shell extension, Word, Excel and PowerPoint, in the order of the flags.
        /// </summary>
        private static readonly string[] componentKeys =
        {
            @"Software\Classes\*\shellex\ContextMenuHandlers\WelveVel",
            @"Software\Microsoft\Office\Word\Addins\WelveVel",
            @"Software\Microsoft\Office\Excel\Addins\WelveVel",
            @"Software\Microsoft\Office\PowerPoint\Addins\WelveVel",
        };

        public int InstallOfficeCom(string fromDir, string toDir, bool byInstaller)
        {
            return install(Registry.CurrentUser, fromDir, toDir, true, true, true, true);
        }

        public int InstallOfficeComTS(string fromDir, string toDir, bool byInstaller)
        {
            return isAdmin() ? install(Registry.LocalMachine, fromDir, toDir, true, true, true, true) : NeedsAdmin;
        }

        public int InstallOfficeComSillent(string fromDir, string toDir, bool shellExt, bool word, bool excel, bool ppt)
        {
            return install(Registry.CurrentUser, fromDir, toDir, shellExt, word, excel, ppt);
        }

        public int InstallOfficeComSillentTS(string fromDir, string toDir, bool shellExt, bool word, bool excel, bool ppt)
        {
            return isAdmin() ? install(Registry.LocalMachine, fromDir, toDir, shellExt, word, excel, ppt) : NeedsAdmin;
        }

        public int UnInstallAllWelveVel()
        {
            return uninstall();
        }

        public int UnInstallAllWelveVelPro()
        {
            return uninstall();
        }

        private static bool isAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Copies the add-in files of fromDir into toDir when it is given, and registers the folder
        /// they stand in for each chosen component.
        /// </summary>
        private static int install(RegistryKey root, string fromDir, string toDir, params bool[] chosen)
        {
            string addinDir = fromDir;
            if (toDir != null)
            {
                Directory.CreateDirectory(toDir);
                foreach (string file in Directory.GetFiles(fromDir))
                {
                    File.Copy(file, Path.Combine(toDir, Path.GetFileName(file)), true);
                }
                addinDir = toDir;
            }
            for (int i = 0; i < componentKeys.Length; i++)
            {
                if (chosen[i])
                {
                    using (RegistryKey key = root.CreateSubKey(componentKeys[i]))
                    {
                        key.SetValue("Path", addinDir);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Removes every component's key for the current user, and for the machine too when the
        /// caller is an administrator.
        /// </summary>
        private static int uninstall()
        {
            foreach (string name in componentKeys)
            {
                Registry.CurrentUser.DeleteSubKeyTree(name, false);
                if (isAdmin())
                {
                    Registry.LocalMachine.DeleteSubKeyTree(name, false);
                }
            }
            return 0;
        }
    }
}
