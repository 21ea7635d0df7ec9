namespace PelroNex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Program Files\\GDAL\\gdalbuildvrt.exe")]
        public string GdalBuildVrt {
            get {
                return ((string)(this["GdalBuildVrt"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Program Files\\GDAL\\gdalplugins")]
        public string GdalPluginsFolder {
            get {
                return ((string)(this["GdalPluginsFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Users\\jdoe.EXAMPLE\\Dropbox\\Software\\SydevexVideo\\SydevexVideo\\shared_assemblies\\mobilo_ssd_resnet50_v1_fpn\\saved_model")]
        public string DetectionModelFolder {
            get {
                return ((string)(this["DetectionModelFolder"]));
            }
        }
    }
}
