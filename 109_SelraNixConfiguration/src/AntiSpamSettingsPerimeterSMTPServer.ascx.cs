namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab of its host page; the page hands it the settings object through InitPage/SavePage.
    /// </summary>
    public class AntiSpamSettingsPerimeterSMTPServer : TabPage
    {
    }
}
