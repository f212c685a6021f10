using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.UiActions
{
    /// <summary>
    /// Installer 'UI thread' shared utility functions.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Add combobox combo UI value to UI and prerequisite session table.
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <param name="comboBoxId">Combobox control ID.</param>
        /// <param name="order">order to add the entry for.</param>
        public static void AddComboboxEntry(Session session, string comboBoxId, int order, string value, string displayText)
        {
            var combotTableRow = new Record(4);
            combotTableRow[1] = comboBoxId;
            combotTableRow[2] = order;
            combotTableRow[3] = value;
            combotTableRow[4] = displayText;

            // TEMPORARY keyword used to write value to msi temporary data table
            session.Database.Execute("INSERT INTO `ComboBox` (`Property`, `Order`, `Value`, `Text`) VALUES (?, ?, ?, ?) TEMPORARY", combotTableRow);
        }

        /// <summary>
        /// Retrieves UI Text specified by Key.
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <param name="key">The UI Text table entry to retrieve.</param>
        /// <param name="defaultValue">Default value to return if no value was found.</param>
        /// <returns>The UI text from the installer table (or fallback).</returns>
        public static string GetUiText(Session session, string key, string defaultValue = null)
        {
            try
            {
                var query = "SELECT `Text` FROM `UIText` WHERE `Key`=?";
                var result = (string)session.Database.ExecuteScalar(query, key ?? string.Empty);

                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }
            catch
            {
                session.Log($"Error while retrieving UIText '{key}'");
            }

            return string.IsNullOrEmpty(defaultValue) ? string.Empty : defaultValue;
        }
    }
}
