/*
 * Document-wide export settings kept in Revit extensible storage through StorageUtil under a fixed
 * schema GUID; Export reads FolderNewFiles and CommonFilename from them to place the shared
 * workbook.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using System.IO;


namespace XLoader {
    public class GlobalExportSettings {
        public ExportMode Mode { get; set; }
        public ExportTarget Target { get; set; }

        //common folder for new files
        public string FolderNewFiles { get; set; }
        public string CommonFilename { get; set; }

        private static string SchemaName { get; } = "SettingsEx";
        private static string SchemaGuid { get; } = "B3F34703-EC9E-4F28-9B4C-684CECC093E8";

        public GlobalExportSettings() {

        }

        /// <summary>
        /// Always returns an object: if reading fails or finds nothing, defaults are used. An empty
        /// file name falls back to the document title without its extension (Tower.rvt gives
        /// Tower), and an empty folder falls back to the user's Documents folder.
        /// </summary>
        public static GlobalExportSettings GetSettings(Document doc) {
            GlobalExportSettings result = null;
            try {
                var dataStorage = StorageUtil.GetStringFieldStorage(SchemaName, SchemaGuid, typeof(GlobalExportSettings), doc);
                result = StorageUtil.ReadStringFieldFromElement<GlobalExportSettings>(SchemaGuid, dataStorage);
                
            }
            catch {
                
            }
            if (result == null) {
                result = new GlobalExportSettings();
            }
            if (string.IsNullOrEmpty(result.CommonFilename)) {
                result.CommonFilename = Path.GetFileNameWithoutExtension(doc.Title);
            }
            if (string.IsNullOrEmpty(result.FolderNewFiles)) { 
                result.FolderNewFiles = Environment.GetFolderPath(Environment.SpecialFolder.Personal); 
            }
            return result;
        }

        /// <summary>
        /// A null argument is replaced by default settings before writing, and storage errors are
        /// rethrown to the caller.
        /// </summary>
        public static void SaveSettings(GlobalExportSettings settings, Document doc) {
            if (settings == null) {
                settings = new GlobalExportSettings();
            }

            try {
                if (settings != null) {
                    StorageUtil.WriteStringFieldToStorage(SchemaName, SchemaGuid, settings, doc);
                }
            }
            catch (Exception e) {
                throw;
            }
        }
    }
}
