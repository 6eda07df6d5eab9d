/*
 * Holds the fixed English message texts that Program shows in its error and not-found dialogs.
 */
namespace WelveVel
{
    public static class WelveVelConst
    {
        //
        // メッセージ
        //
        public const string NeedsAdmin = "You need Administrator rights to change the SybeNo setting.";
        public const string FailedDispose = "Failed to dispose";
        public const string SybeNoError = "SybeNo Error";
        public const string NotFoundFile = "Not found File.";
    }
}
