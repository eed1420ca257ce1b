namespace RoomReservationSystem.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RoomReservationSystem.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static string CONST_TBL_COMPANY {
            get {
                return ResourceManager.GetString("CONST_TBL_COMPANY");
            }
        }
        
        internal static string CONST_TBL_MEMBER {
            get {
                return ResourceManager.GetString("CONST_TBL_MEMBER");
            }
        }
        
        internal static string CONST_TBL_ROOM {
            get {
                return ResourceManager.GetString("CONST_TBL_ROOM");
            }
        }
        
        internal static string CONST_TBL_RESERVATION_LIST {
            get {
                return ResourceManager.GetString("CONST_TBL_RESERVATION_LIST");
            }
        }
    }
}
