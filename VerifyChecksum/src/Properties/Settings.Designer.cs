namespace VerifyChecksum.Properties {
    using System.CodeDom.Compiler;
    using System.Configuration;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    internal sealed class Settings : ApplicationSettingsBase {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public Settings() {
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
