/*
 * Gathers the helpers the WelveVel executable calls. Utilitys supplies folder and file names from
 * the running executable, a blocking process launcher, the error dialog and a debug-only log.
 * InvokeWelveVel loads WelveVelSetup.dll from the executable's folder by reflection and calls one
 * named method on a new instance, turning any failure into an error dialog and -1. InvokeDLL
 * declares native entry points whose DLLs are resolved only at first call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

namespace commonCom
{
    public static class Utilitys
    {
        /// <summary>
        /// EXE格納フォルダー取得
        /// </summary>
        public static string getExePath()
        {
            return Path.GetDirectoryName(Application.ExecutablePath);
        }

        /// <summary>
        /// EXEファイル名取得
        /// </summary>
        public static string getExeFile()
        {
            return Path.GetFileName(Application.ExecutablePath);
        }

        /// <summary>
        /// DLL格納パス取得
        /// </summary>
        public static string getDllPath()
        {
            // Uses the assembly that contains this code, so the result can differ from getExePath
            // when this library is loaded from another folder.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static void execCmd(string cmdPath, string paramStr)
        {
            // Blocks the caller until the started process ends; paramStr is handed over as one
            // argument string.
            Process p = Process.Start(cmdPath, paramStr);
            p.WaitForExit();
        }

        //
        // 適宜、例外通知
        //
        public static void systemError(string msgText, string msgCaption)
        {
            MessageBox.Show(msgText, msgCaption + " - System Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

        }
        //
        // ログ出力 管理用
        //
        [Conditional("DEBUG")]
        public static void logWrite(string outStr)
        {
            // Because of the Conditional attribute, calls to this method are removed from builds
            // without the DEBUG symbol; otherwise each call appends one line to this fixed file.
            StreamWriter logSW = new StreamWriter(@"C:\work\Log.txt", true);
            logSW.WriteLine(outStr);
            logSW.Close();
        }
    }

    public static class InvokeWelveVel
    {
        private const string MODULE_NAME = "WelveVelSetup.dll";
        private const string NAMESPACE_NAME = "WelveVelSetup";
        private const string CLASS_NAME = "WelveVelSetup";

        public static int InstallOfficeCom(string fromDir, string toDir, bool byInstaller)
        {
            // Method.Invoke binds these values by position, so their order must match the setup
            // method's parameter list.
            object[] p = { fromDir, toDir, byInstaller };
            return invokeMethod("InstallOfficeCom", p);
        }

        public static int InstallOfficeComTS(string fromDir, string toDir, bool byInstaller)
        {
            object[] p = { fromDir, toDir, byInstaller };
            return invokeMethod("InstallOfficeComTS", p);
        }

        public static int InstallOfficeComSillent(string fromDir, string toDir, bool shellExt, bool word, bool excel, bool ppt)
        {
            object[] p = { fromDir, toDir, shellExt, word, excel, ppt };
            return invokeMethod("InstallOfficeComSillent", p);
        }

        public static int InstallOfficeComSillentTS(string fromDir, string toDir, bool shellExt, bool word, bool excel, bool ppt)
        {
            object[] p = { fromDir, toDir, shellExt, word, excel, ppt };
            return invokeMethod("InstallOfficeComSillentTS", p);
        }
        
        public static int UnInstallAllWelveVel()
        {
            return invokeMethod("UnInstallAllWelveVel", null);
        }

        public static int UnInstallAllWelveVelPro()
        {
            return invokeMethod("UnInstallAllWelveVelPro", null);
        }

        private static int invokeMethod(string methodName, object[] p)
        {
            // Stays empty when the class is not found, so the error message then names only the
            // module.
            string cause = "";
            try
            {
                // セットアップDLLのメソッド呼び出し
                string path = Utilitys.getExePath() + "\\" + MODULE_NAME;
                Assembly dll = Assembly.LoadFrom(path);

                Module module = dll.GetModule(MODULE_NAME);
                Type t = module.GetType(NAMESPACE_NAME + "." + CLASS_NAME);
                if (t != null)
                {
                    // GetMethod looks up a public method by name alone. CreateInstance needs a
                    // public parameterless constructor, and the cast requires the setup method to
                    // return int. A missing method or a mismatch throws and lands in the catch
                    // below.
                    MethodInfo method = t.GetMethod(methodName);
                    Object obj = Activator.CreateInstance(t);
                    return (int)method.Invoke(obj, p);
                }
            }
            catch (Exception ex)
            {
                // GetBaseException reaches the innermost exception, so a failure thrown inside the
                // setup method shows its own message rather than the reflection wrapper's.
                cause = Environment.NewLine + ex.GetBaseException().Message;
            }
            // Every failure names the module, and an exception adds its cause.
            Utilitys.systemError("Error:" + MODULE_NAME + cause, Utilitys.getExeFile());
            return -1;
        }

    }


    /// <summary>
    /// Each DLL is located at the first call of its entry point; if it cannot be found, the call
    /// throws DllNotFoundException, which Program.Main catches. String arguments are marshalled as
    /// ANSI, the DllImport default.
    /// </summary>
    public static class InvokeDLL
    {
        /// <summary>
        /// 印刷設定ダイアログの表示
        /// </summary>
        [DllImport("WelveVel.dll", EntryPoint = "ShowPrintProperty")]
        public static extern void ShowPrintProperty();

        /// <summary>
        /// ファイル印刷モード
        /// </summary>
        [DllImport("WelveVel.dll", EntryPoint = "printSybeNo")]
        public static extern int printSybeNo(string filePath);

        /// <summary>
        /// 各アプリケーション用のドライバ設定を更新する
        /// </summary>
        /// <param name="word">word用</param>
        /// <param name="excel">excel用</param>
        /// <param name="ppt">ppt用</param>
        [DllImport("skyOfficeReg.dll", EntryPoint = "updateUserSpecificDevmode")]
        public static extern void updateUserSpecificDevmode(int word, int excel, int ppt);
    }
}
