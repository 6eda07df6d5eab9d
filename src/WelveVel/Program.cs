/*
 * Runs either as a command-line dispatcher or as a dialog launcher. With no arguments it opens the
 * print settings dialog from WelveVel.dll. With a first argument it either runs one of the
 * colon-prefixed setup commands through InvokeWelveVel or treats the argument as a file to print
 * through InvokeDLL. The int each path returns becomes the process exit code, and a missing native
 * DLL is reported in a dialog instead of ending the process with an unhandled exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using commonCom;

namespace WelveVel
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Assigned by each branch and handed back as the process exit code.
                int ret = 0;
                // Commands are matched with Equals, so each match is exact and case-sensitive; any
                // other first argument is taken as a file path.
                if (args.Length > 0)
                {
                    // コマンドラインからの実行
                    string inputFile = args[0];
                    if (inputFile.Equals(":setup") || inputFile.Equals(":setupts"))
                    {
                        // Setupお呼び出し
                        string exeDir = Utilitys.getExePath();
                        if (inputFile.Equals(":setup"))
                        {
                            ret = InvokeWelveVel.InstallOfficeCom(exeDir, null, false);
                        }
                        else
                        {
                            ret = InvokeWelveVel.InstallOfficeComTS(exeDir, null, false);
                        }

                        // exitCode E_ACCESSDENIED: アクセスが拒否されました
                        if (ret != 0)
                        {
                            // Only 65529 gets a dialog here; other nonzero codes pass silently to
                            // the exit code, and the -1 from a failed reflection call has already
                            // shown its own error dialog.
                            if (ret == 65529)
                            {
                                MessageBox.Show(WelveVelConst.NeedsAdmin, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                    else if (inputFile.Equals(":InstallOfficeCom"))
                    {
                        // Any other argument count skips the call, so the exit code stays 0.
                        if (args.Length == 3)
                        {
                            string fromDir = args[1];
                            string toDir = args[2];
                            ret = InvokeWelveVel.InstallOfficeCom(fromDir, toDir, true);
                        }
                    }
                    else if (inputFile.Equals(":InstallOfficeComSillent"))
                    {
                        // サイレントインストール: fromDir toDir flagShellExt flagWord flagExcel flagPPT
                        if (args.Length == 7)
                        {
                            string fromDir = args[1];
                            string toDir = args[2];
                            // ShellExt:0:ShellExtなし 1:ShellExtあり
                            bool flagShellExt = int.Parse(args[3]) != 0;
                            bool flagWord = int.Parse(args[4]) != 0;
                            bool flagExcel = int.Parse(args[5]) != 0;
                            bool flagPPT = int.Parse(args[6]) != 0;
                            ret = InvokeWelveVel.InstallOfficeComSillent(fromDir, toDir, flagShellExt, flagWord, flagExcel, flagPPT);
                        }
                    }
                    else if (inputFile.Equals(":UnInstallAllWelveVelPro"))
                    {
                        ret = InvokeWelveVel.UnInstallAllWelveVelPro();
                    }
                    else if (File.Exists(inputFile))
                    {
                        // ファイル印刷モード
                        // 印刷ジョブ登録
                        ret = InvokeDLL.printSybeNo(inputFile);
                        if (ret != 0)
                        {
                            MessageBox.Show(WelveVelConst.FailedDispose, WelveVelConst.SybeNoError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show(WelveVelConst.NotFoundFile);
                    }
                }
                else
                {
                    // Calls into WelveVel.dll; if that DLL cannot be found, the catch below
                    // reports it.
                    InvokeDLL.ShowPrintProperty();
                }
                // Skipped when the catch runs, so a missing DLL leaves the exit code at its
                // default of 0.
                Environment.ExitCode = ret;
            }
            catch (DllNotFoundException ex)
            {
                Utilitys.systemError(ex.Message, Utilitys.getExeFile());
            }
        }

    }
}
