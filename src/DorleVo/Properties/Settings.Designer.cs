using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DorleVo.Properties {
    [CompilerGenerated]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int dbVersion {
            get { return (int)this["dbVersion"]; }
            set { this["dbVersion"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int fontSizeIndex {
            get { return (int)this["fontSizeIndex"]; }
            set { this["fontSizeIndex"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string serial1 {
            get { return (string)this["serial1"]; }
            set { this["serial1"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("340;590;375;545;275;565;410;250;600;420;285;490;380;595;260;575;")]
        public string serial2 {
            get { return (string)this["serial2"]; }
            set { this["serial2"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string username {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string email {
            get { return (string)this["email"]; }
            set { this["email"] = value; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("https://dict.example/index.php/api/v1/feedback")]
        public string feedbackUri {
            get { return (string)this["feedbackUri"]; }
        }
    }
}
