// Stand-in for the host maker's shared string resources (CommonManagedRes): every string that the
// plugin reads, in plain English.
namespace CommonManagedRes
{
    public static class PluginResources
    {
        public static string ButtonTextCancel => "Cancel";
        public static string ButtonTextExportNoAccel => "Export";
        public static string ButtonTextOk => "OK";
        public static string ButtonTextShareNoAccel => "Share";
        public static string DescriptionLabel => "Description:";
        public static string ErrorGeneral => "An error occurred.";
        public static string ErrorSigningInTitle => "Error signing in";
        public static string ERROR_RESPONSE_HTML => "<html><body><h1>Sign-in failed</h1><p>{0} could not sign you in. Close this window and try again.</p></body></html>";
        public static string NotSignedIn => "Not signed in";
        public static string OkButtonTextNoAccel => "OK";
        public static string SIGNIN_RESPONSE_HTML => "<html><body><h1>Signed in</h1><p>You can close this window and return to {0}.</p></body></html>";
        public static string TitleLabel => "Title:";
        public static string YouTube_AccountWindowTitle => "YouTube Account";
        public static string YouTube_ERROR_AUTHENTICATION_FAILED => "YouTube did not accept your sign-in. Sign in again and retry.";
        public static string YouTube_ERROR_UNINITIALIZED_ACCOUNT => "This YouTube account is not set up for uploads.";
        public static string YouTube_ERROR_UPLOAD_FAILED => "The upload to YouTube failed.";
        public static string YouTube_ErrorScopeNotSelected => "Sign-in did not allow {0} to manage your YouTube videos. Sign in again and allow it.";
        public static string YouTube_IDS_Export => "Export";
        public static string YouTube_IDS_LicenseAgreement => "By clicking {0}, you agree to YouTube's";
        public static string YouTube_IDS_Required => "Required";
        public static string YouTube_IDS_Share => "Share";
        public static string YouTube_IDS_ShareDialogTitleExport => "Export to YouTube";
        public static string YouTube_IDS_ShareDialogTitleShare => "Share to YouTube";
        public static string YouTube_IDS_SignedInAs => "Signed in as:";
        public static string YouTube_IDS_SignInButton => "Sign in";
        public static string YouTube_IDS_SignInError => "Signing in to YouTube failed. Please try again.";
        public static string YouTube_IDS_SignOutButton => "Sign out";
        public static string YouTube_TOASTER_LINK => "Your video is on YouTube.";
        public static string YouTube_UnlinkedAccountWarning => "This Google account has no YouTube channel. Create one, then sign in again.";
    }
}
