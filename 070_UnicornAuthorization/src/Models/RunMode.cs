namespace UnicornAuthorization.Models
{
    public enum RunMode
    {
        Installer ///this is normal operation in LicenseStatusInstallerForm
        , Configuration ///this is normal operation in LicenseDetailsForm
        , Updating ///this can exist in both forms
    }
}
