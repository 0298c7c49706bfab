/*
 * Shared members of the resource class MTBComponentNames. It has a lazily created ResourceManager
 * for the embedded resource ZENLELIO.MTB.Config.MTBComponentNames, from this class's assembly. It
 * also has an optional Culture override.
 */
namespace ZENLELIO.MTB.Config {
    
    
    /// <summary>
    ///   The generated header of the strongly-typed resource class whose properties stand in the
    ///   six MTBComponentNames*.cs slices.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class MTBComponentNames {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal MTBComponentNames() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first use. Two threads racing here may each build a manager, and the
                // last assignment wins.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZENLELIO.MTB.Config.MTBComponentNames", typeof(MTBComponentNames).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // Stays null unless set; ResourceManager treats a null culture as the current UI
            // culture.
            set {
                resourceCulture = value;
            }
        }
    }
}
