namespace ElectronicAssyApps.NodeAddressModifier.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM14")]
        public string MEMS_COM {
            get {
                return ((string)(this["MEMS_COM"]));
            }
            set {
                this["MEMS_COM"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LAST_BAUD_IDX {
            get {
                return ((int)(this["LAST_BAUD_IDX"]));
            }
            set {
                this["LAST_BAUD_IDX"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1-4")]
        public string ADDR_SEARCH {
            get {
                return ((string)(this["ADDR_SEARCH"]));
            }
            set {
                this["ADDR_SEARCH"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public string ADDR_SELECTED {
            get {
                return ((string)(this["ADDR_SELECTED"]));
            }
            set {
                this["ADDR_SELECTED"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8020-30,8960,8020-30-4,8020-30-8")]
        public string VALID_8020_30_MNS {
            get {
                return ((string)(this["VALID_8020_30_MNS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6150E,6151E,6150F,6150G,6180,8XXX-TLT")]
        public string VALID_6150E_MNS {
            get {
                return ((string)(this["VALID_6150E_MNS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3810A")]
        public string VALID_3810A_MNS {
            get {
                return ((string)(this["VALID_3810A_MNS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3810B")]
        public string VALID_3810B_MNS {
            get {
                return ((string)(this["VALID_3810B_MNS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://cal.example/apiv1/mems/")]
        public string CAL_SERVER_URL {
            get {
                return ((string)(this["CAL_SERVER_URL"]));
            }
        }
    }
}
