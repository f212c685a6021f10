/*
 * Groups the settings for one spam filter: enable flags, licence status, two update-settings
 * objects and an actions object.
 */
namespace MEC.Configuration.Base
{
    using System;

    [Serializable()]
    public class SpamRazerObj
    {
        public bool IsEnabled { get; set; }
        public bool IsSPFEnabled { get; set; }

        /// <summary>
        /// Both update objects and the actions object are created up front, so reading them returns
        /// non-null until a setter assigns null. LicenseStatus has no initializer.
        /// </summary>
        private GenericUpdatesObj updates = new GenericUpdatesObj();
        private GenericUpdatesObj _spamscoresettings = new GenericUpdatesObj();
        public LicensingStatus LicenseStatus { get; set; }
        public GenericUpdatesObj Updates { get { return updates; } set { updates = value; } }
        public GenericUpdatesObj SpamscoresettingsUpdates { get { return _spamscoresettings; } set { _spamscoresettings = value; } }
        private GenericActionsObj actions = new GenericActionsObj();
        public GenericActionsObj Actions { get { return actions; } set { actions = value; } }

    }

}
