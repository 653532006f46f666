namespace Jaldevex.ParentSelector {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Jaldevex_ParentSelector {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Jaldevex_ParentSelector() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jaldevex.ParentSelector.Resources.Jaldevex.ParentSelector", typeof(Jaldevex_ParentSelector).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Convert_ListColumns_SelectColumn {
            get {
                return ResourceManager.GetString("Convert_ListColumns_SelectColumn", resourceCulture);
            }
        }
        
        internal static string ConvertFrom_ButtonText {
            get {
                return ResourceManager.GetString("ConvertFrom_ButtonText", resourceCulture);
            }
        }
        
        internal static string ConvertFrom_ConfirmMessage {
            get {
                return ResourceManager.GetString("ConvertFrom_ConfirmMessage", resourceCulture);
            }
        }
        
        internal static string ConvertFrom_FormControlTitle {
            get {
                return ResourceManager.GetString("ConvertFrom_FormControlTitle", resourceCulture);
            }
        }
        
        internal static string ConvertFrom_FormSectionDescription {
            get {
                return ResourceManager.GetString("ConvertFrom_FormSectionDescription", resourceCulture);
            }
        }
        
        internal static string ConvertFrom_FormSectionTitle {
            get {
                return ResourceManager.GetString("ConvertFrom_FormSectionTitle", resourceCulture);
            }
        }
        
        internal static string ConvertTo_ButtonText {
            get {
                return ResourceManager.GetString("ConvertTo_ButtonText", resourceCulture);
            }
        }
        
        internal static string ConvertTo_ConfirmMessage {
            get {
                return ResourceManager.GetString("ConvertTo_ConfirmMessage", resourceCulture);
            }
        }
        
        internal static string ConvertTo_FormControlTitle {
            get {
                return ResourceManager.GetString("ConvertTo_FormControlTitle", resourceCulture);
            }
        }
        
        internal static string ConvertTo_FormSectionDescription {
            get {
                return ResourceManager.GetString("ConvertTo_FormSectionDescription", resourceCulture);
            }
        }
        
        internal static string ConvertTo_FormSectionTitle {
            get {
                return ResourceManager.GetString("ConvertTo_FormSectionTitle", resourceCulture);
            }
        }
        
        internal static string txt_AvailableListColumns {
            get {
                return ResourceManager.GetString("txt_AvailableListColumns", resourceCulture);
            }
        }
        
        internal static string txt_ColumnIsNotConfigured_Message {
            get {
                return ResourceManager.GetString("txt_ColumnIsNotConfigured_Message", resourceCulture);
            }
        }
        
        internal static string txt_CompatibilityMode {
            get {
                return ResourceManager.GetString("txt_CompatibilityMode", resourceCulture);
            }
        }
        
        internal static string txt_CompatibilityMode_desc {
            get {
                return ResourceManager.GetString("txt_CompatibilityMode_desc", resourceCulture);
            }
        }
        
        internal static string txt_DatabaseViewMode {
            get {
                return ResourceManager.GetString("txt_DatabaseViewMode", resourceCulture);
            }
        }
        
        internal static string txt_DatabaseViewMode_Edit {
            get {
                return ResourceManager.GetString("txt_DatabaseViewMode_Edit", resourceCulture);
            }
        }
        
        internal static string txt_DatabaseViewMode_ReadOnly {
            get {
                return ResourceManager.GetString("txt_DatabaseViewMode_ReadOnly", resourceCulture);
            }
        }
        
        internal static string txt_DefaultValue {
            get {
                return ResourceManager.GetString("txt_DefaultValue", resourceCulture);
            }
        }
        
        internal static string txt_DisplayColumn {
            get {
                return ResourceManager.GetString("txt_DisplayColumn", resourceCulture);
            }
        }
        
        internal static string txt_Down {
            get {
                return ResourceManager.GetString("txt_Down", resourceCulture);
            }
        }
        
        internal static string txt_FilterBySubFolder {
            get {
                return ResourceManager.GetString("txt_FilterBySubFolder", resourceCulture);
            }
        }
        
        internal static string txt_ListIsNotConfigured_Message {
            get {
                return ResourceManager.GetString("txt_ListIsNotConfigured_Message", resourceCulture);
            }
        }
        
        internal static string txt_LookupColumnSettings {
            get {
                return ResourceManager.GetString("txt_LookupColumnSettings", resourceCulture);
            }
        }
        
        internal static string txt_PropertiesGroupDescription {
            get {
                return ResourceManager.GetString("txt_PropertiesGroupDescription", resourceCulture);
            }
        }
        
        internal static string txt_SelectList {
            get {
                return ResourceManager.GetString("txt_SelectList", resourceCulture);
            }
        }
        
        internal static string txt_SelectParentSelectorColumn {
            get {
                return ResourceManager.GetString("txt_SelectParentSelectorColumn", resourceCulture);
            }
        }
        
        internal static string txt_ShowInPickerDialog {
            get {
                return ResourceManager.GetString("txt_ShowInPickerDialog", resourceCulture);
            }
        }
        
        internal static string txt_TreeNodeCycle_Mesage {
            get {
                return ResourceManager.GetString("txt_TreeNodeCycle_Mesage", resourceCulture);
            }
        }
        
        internal static string txt_Up {
            get {
                return ResourceManager.GetString("txt_Up", resourceCulture);
            }
        }
        
        internal static string txt_UseFilterByListView {
            get {
                return ResourceManager.GetString("txt_UseFilterByListView", resourceCulture);
            }
        }
        
        internal static string txt_UsePickerDialog {
            get {
                return ResourceManager.GetString("txt_UsePickerDialog", resourceCulture);
            }
        }
        
        internal static string txt_ValidateHierarchicalIntegrity {
            get {
                return ResourceManager.GetString("txt_ValidateHierarchicalIntegrity", resourceCulture);
            }
        }
        
        internal static string txt_ValidateHierarchicalIntegrity_Message {
            get {
                return ResourceManager.GetString("txt_ValidateHierarchicalIntegrity_Message", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope {
            get {
                return ResourceManager.GetString("txt_ViewScope", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_FoldersOnly {
            get {
                return ResourceManager.GetString("txt_ViewScope_FoldersOnly", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_FoldersOnlyRecursive {
            get {
                return ResourceManager.GetString("txt_ViewScope_FoldersOnlyRecursive", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_ItemsAndFolders {
            get {
                return ResourceManager.GetString("txt_ViewScope_ItemsAndFolders", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_ItemsAndFoldersRecursive {
            get {
                return ResourceManager.GetString("txt_ViewScope_ItemsAndFoldersRecursive", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_ItemsOnly {
            get {
                return ResourceManager.GetString("txt_ViewScope_ItemsOnly", resourceCulture);
            }
        }
        
        internal static string txt_ViewScope_ItemsOnlyRecursive {
            get {
                return ResourceManager.GetString("txt_ViewScope_ItemsOnlyRecursive", resourceCulture);
            }
        }
    }
}
