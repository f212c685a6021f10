/*
 * Defines two user modes whose fixed values 1 and 2 match integer casts.
 */
namespace LANDETRO.Installer.Actions
{
    internal enum Mode
    {
        AD = 1,
        SMTP = 2
    }
}
