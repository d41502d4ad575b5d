/*
 * Declares each user setting as a typed property over the ApplicationSettingsBase indexer, with a
 * default written as text and converted to the property's type, e.g. "1200" to int for WindowWidth
 * and "10" to float for FontSize. Reads return these defaults until a value is stored, and a
 * change reaches the user's config file only when Save is called, as SerialConnectDialog does on
 * OK.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace WELLANO.GSatMicroToolkit.Properties
{
    /// <summary>
    /// The user settings that the toolkit reads and writes, kept in the user's config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The one shared instance, wrapped by Synchronized so that access to its values from
        /// several threads is serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Each indexer key must equal its property's name, since the base class looks the setting
        /// up by that name and throws for a name it does not know.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeSettings { get { return (bool)this["UpgradeSettings"]; } set { this["UpgradeSettings"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1200")]
        public int WindowWidth { get { return (int)this["WindowWidth"]; } set { this["WindowWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("800")]
        public int WindowHeight { get { return (int)this["WindowHeight"]; } set { this["WindowHeight"] = value; } }

        /// <summary>
        /// No default is given, so this collection reads as null until something assigns one, and
        /// callers must check for null before adding to it.
        /// </summary>
        [UserScopedSetting]
        public StringCollection CommandHistory { get { return (StringCollection)this["CommandHistory"]; } set { this["CommandHistory"] = value; } }

        [UserScopedSetting, DefaultSettingValue("115200")]
        public int LoadBaud { get { return (int)this["LoadBaud"]; } set { this["LoadBaud"] = value; } }

        /// <summary>
        /// 115200 is one of the rates SerialConnectDialog lists, so with the default that dialog
        /// adds no extra entry to its baud list.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("115200")]
        public int Baud { get { return (int)this["Baud"]; } set { this["Baud"] = value; } }

        /// <summary>
        /// Empty means no port has been chosen yet, and SerialConnectDialog then opens with OK
        /// disabled.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Port { get { return (string)this["Port"]; } set { this["Port"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Courier New")]
        public string FontFamily { get { return (string)this["FontFamily"]; } set { this["FontFamily"] = value; } }

        [UserScopedSetting, DefaultSettingValue("10")]
        public float FontSize { get { return (float)this["FontSize"]; } set { this["FontSize"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowConnectToolbar { get { return (bool)this["ShowConnectToolbar"]; } set { this["ShowConnectToolbar"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BLEConnection { get { return (bool)this["BLEConnection"]; } set { this["BLEConnection"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Connect { get { return (bool)this["Connect"]; } set { this["Connect"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLogToAppend { get { return (bool)this["IsLogToAppend"]; } set { this["IsLogToAppend"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLogToSaveHistory { get { return (bool)this["IsLogToSaveHistory"]; } set { this["IsLogToSaveHistory"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLogToAddTimestamp { get { return (bool)this["IsLogToAddTimestamp"]; } set { this["IsLogToAddTimestamp"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LogFileName { get { return (string)this["LogFileName"]; } set { this["LogFileName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PackageFile { get { return (string)this["PackageFile"]; } set { this["PackageFile"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Latitude { get { return (double)this["Latitude"]; } set { this["Latitude"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Longitude { get { return (double)this["Longitude"]; } set { this["Longitude"] = value; } }

        /// <summary>
        /// Like CommandHistory it has no default and reads as null until SerialConnectDialog's OK
        /// handler creates the list.
        /// </summary>
        [UserScopedSetting]
        public UserSerialPorts UserSerialPorts { get { return (UserSerialPorts)this["UserSerialPorts"]; } set { this["UserSerialPorts"] = value; } }
    }
}
