namespace SystemZERO.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SystemZERO.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap BG5 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("BG5")));
            }
        }

        internal static global::System.Drawing.Bitmap Shield_OK {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Shield_OK")));
            }
        }

        internal static global::System.Drawing.Bitmap tick {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("tick")));
            }
        }

        internal static global::System.Drawing.Bitmap untick {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("untick")));
            }
        }

        internal static global::System.Drawing.Bitmap inetcpl_cpl_I1180_0409 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("inetcpl_cpl_I1180_0409")));
            }
        }

        internal static global::System.Drawing.Bitmap mmc_exe_I0080_0409 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("mmc_exe_I0080_0409")));
            }
        }

        internal static global::System.Drawing.Bitmap mobsync_exe_I0001_0409 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("mobsync_exe_I0001_0409")));
            }
        }

        internal static global::System.Drawing.Bitmap imageres_dll_I0062_0409 {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("imageres_dll_I0062_0409")));
            }
        }
    }
}
