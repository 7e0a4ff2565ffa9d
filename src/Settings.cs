/*
 * Holds the user-scoped settings in one synchronized instance reached through Default; each
 * property reads or writes the store under its own name and casts the stored object back to its
 * type. Changes persist only when Save runs, as on OK in the settings window and after the message
 * loop ends.
 */
using System.Configuration;
using System.Drawing;

namespace Daltevik
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns an ApplicationSettingsBase, hence the cast; the wrapper lets the
        /// one instance be used from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Every setting is set to its own value before saving: under Mono a setting that was not
        /// set is saved empty.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty p in Properties)
                this[p.Name] = this[p.Name];
            // The self-assignments above must come first, or base.Save would not treat the
            // untouched properties as set.
            base.Save();
        }

        /// <summary>
        /// The default string is turned into a Color by the type's converter, so "Yellow" gives the
        /// named colour.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Yellow")]
        public Color CaptureMarkColorInBrowser
        {
            get
            {
                return ((Color)(this["CaptureMarkColorInBrowser"]));
            }
            set
            {
                this["CaptureMarkColorInBrowser"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool flagEnableJavaScript
        {
            get
            {
                return ((bool)(this["flagEnableJavaScript"]));
            }
            set
            {
                this["flagEnableJavaScript"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        public bool flagDisableBrowserWindow
        {
            get
            {
                return ((bool)(this["flagDisableBrowserWindow"]));
            }
            set
            {
                this["flagDisableBrowserWindow"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public string BrowserFormInitialDirectory
        {
            get
            {
                return ((string)(this["BrowserFormInitialDirectory"]));
            }
            set
            {
                this["BrowserFormInitialDirectory"] = value;
            }
        }
    }
}
