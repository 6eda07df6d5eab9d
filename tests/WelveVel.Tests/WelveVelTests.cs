/*
 * Runs WelveVel.exe through mono in a separate process for each test and checks its effects from
 * outside: printed output, files in a per-test printer folder, registry values under each
 * component key, or a visible window found and dismissed with xdotool. Each test instance gets its
 * own random temp folder holding the spool folder and any copies, and Dispose uninstalls and
 * deletes it. The start helper puts the spool path into the child's environment, so reassigning
 * spool before starting changes where the program prints. showsBox records the exit code in a
 * field that later assertions read.
 */
using System;
using System.Diagnostics;
using System.IO;
using commonCom;
using Microsoft.Win32;
using Xunit;

namespace WelveVel.Tests
{
    /// <summary>
    /// Starts bin/WelveVel.exe as its own process, as the README's start does, and reads what it
    /// did: its output, the printer's folder, the registry, or the message box it shows.
    /// </summary>
    public class WelveVelTests : IDisposable
    {
        /// <summary>
        /// Taken from the environment once, so every test runs the same build folder.
        /// </summary>
        private static readonly string binDir = Environment.GetEnvironmentVariable("WELVEVEL_BIN");

        /// <summary>
        /// The keys of the shell extension, Word, Excel and PowerPoint.
        /// </summary>
        private static readonly string[] componentKeys =
        {
            @"Software\Classes\*\shellex\ContextMenuHandlers\WelveVel",
            @"Software\Microsoft\Office\Word\Addins\WelveVel",
            @"Software\Microsoft\Office\Excel\Addins\WelveVel",
            @"Software\Microsoft\Office\PowerPoint\Addins\WelveVel",
        };

        /// <summary>
        /// A random name per instance keeps parallel or repeated tests from sharing files.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Not readonly: a test may point it at a folder that does not exist before starting the
        /// program.
        /// </summary>
        private string spool;
        private int exitCode;

        public WelveVelTests()
        {
            spool = Directory.CreateDirectory(Path.Combine(work, "spool")).FullName;
        }

        public void Dispose()
        {
            // Registry keys outlive the process, so every test ends by removing them; otherwise a
            // later test could read values an earlier one wrote.
            run(":UnInstallAllWelveVelPro");
            Directory.Delete(work, true);
        }

        private Process start(string dir, string arguments, string runAs)
        {
            // exec replaces the shell with the command, so Kill and ExitCode reach the program
            // itself. runAs is a command prefix, or empty to run as the current user.
            ProcessStartInfo info = new ProcessStartInfo("sh", "-c \"exec " + runAs + "mono WelveVel.exe " + arguments + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The program reads its printer folder from this variable, as the printing tests show.
            info.EnvironmentVariables["SYBENO_SPOOL"] = spool;
            // Only the tests' own calls find the stand-ins there: WelveVel.exe looks in its own folder.
            info.EnvironmentVariables.Remove("LD_LIBRARY_PATH");
            return Process.Start(info);
        }

        /// <summary>
        /// Runs WelveVel.exe from bin/ until it exits, and returns what it wrote.
        /// </summary>
        private string run(string arguments)
        {
            using (Process p = start(binDir, arguments, ""))
            {
                // A 30-second cap keeps a program stuck on an unseen window from hanging the
                // suite.
                bool exited = p.WaitForExit(30000);
                if (!exited)
                {
                    p.Kill();
                }
                Assert.True(exited, "WelveVel.exe " + arguments + " did not exit");
                // Output is read only after exit, so it holds everything the program printed.
                return p.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// Whether WelveVel.exe, started from dir, shows a window of that title; then closes it
        /// and keeps the exit code.
        /// </summary>
        private bool showsBox(string dir, string arguments, string title, string runAs = "")
        {
            // xdotool waits for a visible window whose whole title matches, focuses it and presses
            // Return; timeout ends the search with a nonzero status after 30 seconds.
            using (Process p = start(dir, arguments, runAs))
            using (Process search = Process.Start(new ProcessStartInfo("timeout", "30 xdotool search --sync --onlyvisible --name \"^" + title + "$\" windowfocus --sync key Return") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                search.WaitForExit();
                // If the box was found and dismissed, the program gets 30 seconds to exit;
                // otherwise it is killed at once.
                if (!p.WaitForExit(search.ExitCode == 0 ? 30000 : 0))
                {
                    p.Kill();
                }
                // Waits again so ExitCode can be read even after Kill.
                p.WaitForExit();
                exitCode = p.ExitCode;
                return search.ExitCode == 0;
            }
        }

        /// <summary>
        /// A copy of bin/ in a folder every user can read, without the file named.
        /// </summary>
        private string copyBin(string without)
        {
            // Lives under work, so Dispose removes it with everything else.
            string copy = Directory.CreateDirectory(Path.Combine(work, "bin")).FullName;
            foreach (string file in Directory.GetFiles(binDir))
            {
                // A null name never matches, so copyBin(null) copies every file.
                if (Path.GetFileName(file) != without)
                {
                    File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
                }
            }
            return copy;
        }

        private static object registered(RegistryKey root, string keyName)
        {
            using (RegistryKey key = root.OpenSubKey(keyName))
            {
                // Null when the key is absent, otherwise its Path value.
                return key == null ? null : key.GetValue("Path");
            }
        }

        [Fact]
        public void MissingFileShowsNotFoundBox()
        {
            // "Not found File." has no title: its OK button is what can be found.
            Assert.True(showsBox(binDir, "/no/such/file", "OK"));
        }

        [Fact]
        public void MissingPrinterLibraryShowsSystemError()
        {
            // Without the native printer library the program cannot load it and shows an error
            // window.
            Assert.True(showsBox(copyBin("libWelveVel.so"), "", "WelveVel.exe - System Error"));
        }

        [Fact]
        public void PrintingCopiesFileIntoPrinterFolder()
        {
            string file = Path.Combine(work, "letter.txt");
            File.WriteAllText(file, "Dear SybeNo");
            run(file);
            Assert.Equal("Dear SybeNo", File.ReadAllText(Path.Combine(spool, "letter.txt")));
        }

        [Fact]
        public void PrintingToMissingPrinterFolderShowsSybeNoError()
        {
            string file = Path.Combine(work, "letter.txt");
            File.WriteAllText(file, "Dear SybeNo");
            // Changed before start, so the child sees a folder that does not exist.
            spool = Path.Combine(work, "no-such-folder");
            Assert.True(showsBox(binDir, file, "SybeNo Error"));
        }

        [Fact]
        public void NoArgumentShowsPrinterSettings()
        {
            string shown = run("");
            Assert.Contains(spool, shown);
            Assert.Contains("No settings stored", shown);

            // The in-process call needs the same variable so the settings land where the child
            // reads them; the assertion below expects the flags 1, 0, 1 as Word 1, Excel 0 and
            // PowerPoint 1.
            Environment.SetEnvironmentVariable("SYBENO_SPOOL", spool);
            InvokeDLL.updateUserSpecificDevmode(1, 0, 1);
            Assert.Contains("Word: 1, Excel: 0, PowerPoint: 1", run(""));
        }

        [Fact]
        public void SetupRegistersExeFolderForCurrentUser()
        {
            run(":setup");
            foreach (string key in componentKeys)
            {
                // Setup registers the program's own folder, with no copy.
                Assert.Equal(binDir, registered(Registry.CurrentUser, key));
            }
        }

        [Fact]
        public void InstallOfficeComCopiesAddinsAndRegistersDestination()
        {
            string from = Directory.CreateDirectory(Path.Combine(work, "from")).FullName;
            string to = Path.Combine(work, "to");
            File.WriteAllText(Path.Combine(from, "addin.dll"), "add-in");

            // Any other argument count does nothing.
            run(":InstallOfficeCom " + from);
            // One path alone must not copy anything, so the destination folder is still missing.
            Assert.False(Directory.Exists(to));

            run(":InstallOfficeCom " + from + " " + to);
            Assert.Equal("add-in", File.ReadAllText(Path.Combine(to, "addin.dll")));
            foreach (string key in componentKeys)
            {
                Assert.Equal(to, registered(Registry.CurrentUser, key));
            }
        }

        [Fact]
        public void InstallOfficeComSillentRegistersChosenComponentsOnly()
        {
            string to = Path.Combine(work, "to");
            // The four flags follow the key order, so 0 1 0 1 chooses only Word and PowerPoint.
            run(":InstallOfficeComSillent " + binDir + " " + to + " 0 1 0 1");
            Assert.Null(registered(Registry.CurrentUser, componentKeys[0]));
            Assert.Equal(to, registered(Registry.CurrentUser, componentKeys[1]));
            Assert.Null(registered(Registry.CurrentUser, componentKeys[2]));
            Assert.Equal(to, registered(Registry.CurrentUser, componentKeys[3]));
        }

        [Fact]
        public void SetupTsAsAdministratorRegistersForAllUsers()
        {
            // Writes to the machine hive, so this test passes only when the suite runs as an
            // administrator.
            run(":setupts");
            foreach (string key in componentKeys)
            {
                Assert.Equal(binDir, registered(Registry.LocalMachine, key));
            }
        }

        [Fact]
        public void SetupTsAsUserShowsNeedsAdminAndWritesNothing()
        {
            // The copy sits in a folder the other user can read; setpriv drops to a different user
            // id with no groups, so the program is not an administrator.
            Assert.True(showsBox(copyBin(null), ":setupts", "WelveVel", "setpriv --reuid=65534 --regid=65534 --clear-groups "));
            // The installer reads 65529 back, cut to the low byte of an exit status here.
            Assert.Equal(65529 & 0xFF, exitCode);
            // 65529 is 0xFFF9, so the expected status is 0xF9, which is 249.
            foreach (string key in componentKeys)
            {
                Assert.Null(registered(Registry.LocalMachine, key));
            }
        }

        [Fact]
        public void UnInstallAllWelveVelProRemovesEveryComponent()
        {
            run(":setup");
            run(":UnInstallAllWelveVelPro");
            foreach (string key in componentKeys)
            {
                Assert.Null(registered(Registry.CurrentUser, key));
            }
        }

        [Fact]
        public void FailingSetupLibraryShowsSystemError()
        {
            // The source folder does not exist, so the setup call fails and the program reports a
            // system error.
            Assert.True(showsBox(binDir, ":InstallOfficeCom /no/such/dir " + Path.Combine(work, "to"), "WelveVel.exe - System Error"));
        }

        [Fact]
        public void ExecCmdWaitsForTheCommand()
        {
            string done = Path.Combine(work, "done");
            // The file must exist right after the call, so execCmd must wait out the one-second
            // sleep.
            Utilitys.execCmd("sh", "-c \"sleep 1; touch " + done + "\"");
            Assert.True(File.Exists(done));
        }
    }
}
