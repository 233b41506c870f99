/*
 * Per-view export settings, built from one row of a settings grid and stored on the view element
 * as a map entry through StorageUtil. Export reads them through GetSettings for each view. The
 * parsers here turn grid cell text into typed values and fall back to defaults on blank or
 * unparseable input.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Windows.Forms;
using Form = System.Windows.Forms;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace XLoader {
    public class LocalExportSettings {
        public string UniqueId { get; set; }
        public bool Export { get; set; }
        public string ScheduleName { get; set; }
        public string Template { get; set; }
        public bool BodyOnly { get; set; }
        public int RowStart { get; set; }
        public ExportMode Mode { get; set; }
        public ExportTarget Target { get; set; }


        /// <summary>
        /// Defaults to column A; a stored 0 is also turned back into 1 by GetSettings and
        /// SaveSettings.
        /// </summary>
        public int ColStart { get; set; } = 1;

        public string ExistingPath { get; set; }

        //common folder for new files
        public string FolderNewFiles { get; set; }
        public string CommonFilename { get; set; }


        private static string SchemaName { get; } = "SettingsEx";
        private static string SchemaGuid { get; } = "BC6FF5D4-EA54-4DD2-ADBF-B5D18650529A";

        public LocalExportSettings() {
        }

        /// <summary>
        /// Reads the grid row by fixed cell order: 0 export flag, 1 name, 2 template, 3 target, 4
        /// mode, 5 data scope, 6 start row, 7 start column letters. The row's Tag holds the view's
        /// UniqueId.
        /// </summary>
        public LocalExportSettings(DataGridViewRow row) {
            string subFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            UniqueId = row.Tag as string;
            Export = GetBooleanValue(row.Cells[0] as DataGridViewCheckBoxCell);
            ScheduleName = row.Cells[1].Value as string;
            Template = "";
            // A template name resolves to an .xltx file beside the running assembly. <None> leaves
            // Template empty, and because File.Exists on an empty path is false, Export then adds
            // sheets without a template.
            if ((string)row.Cells[2].Value != "<None>") {
                Template = Path.Combine(subFolder, (string)row.Cells[2].Value + ".xltx");
            }
            Target =  GetExportTarget(row.Cells[3] as DataGridViewComboBoxCell);
            Mode = GetExportMode(row.Cells[4] as DataGridViewComboBoxCell);
            BodyOnly = GetComboBoolValue(row.Cells[5] as DataGridViewComboBoxCell);
            RowStart = GetRowStartValue(row.Cells[6] as DataGridViewTextBoxCell);
            string col_name = row.Cells[7].Value as string ?? "";
            ColStart = ColumnNameToNumber(col_name);
        }

        /// <summary>
        /// Reads column letters as base 26, e.g. AB gives 1*26 + 2 = 28. Characters outside A to Z
        /// are clamped, so a lowercase letter counts as Z; an empty string gives 0, which is later
        /// replaced by 1.
        /// </summary>
        private int ColumnNameToNumber(string col_name) {
            int number = 0;
            for (int i = 0; i < col_name.Length; i++) {
                number *= 26;
                char c = col_name[i];
                if (c < 'A') c = 'A';
                if (c > 'Z') c = 'Z';                
                number += (c - 'A' + 1);
            }
            return number;
        }

        private bool GetBooleanValue(DataGridViewCheckBoxCell cbxCell) {
            // A checkbox with no value reads as false.
            if (cbxCell.Value == null) return false;
            return ((bool)cbxCell.Value);
        }

        private bool GetComboBoolValue(DataGridViewComboBoxCell cbxCell) {
            // True only when the combo text equals the name of DataScope.BodyOnly.
            return ((string)cbxCell.Value == DataScope.BodyOnly.ToString());
        }

        private string GetComboStringValue(DataGridViewComboBoxCell cbxCell) {
            return ((string)cbxCell.Value);
        }

        /// <summary>
        /// Empty or unparseable text falls back to SingleFile.
        /// </summary>
        private ExportTarget GetExportTarget(DataGridViewComboBoxCell cbxCell) {
            ExportTarget modeResult;
            if (Enum.TryParse((string)cbxCell.Value, out modeResult)) {
                return modeResult;
            }
            return ExportTarget.SingleFile;
        }


        /// <summary>
        /// Empty or unparseable text falls back to NewOverwrite.
        /// </summary>
        private ExportMode GetExportMode(DataGridViewComboBoxCell cbxCell) {
            ExportMode modeResult;
            if (Enum.TryParse((string)cbxCell.Value, out modeResult)) {
                return modeResult;
            }
            return ExportMode.NewOverwrite;
        }

        private int GetIntegerValue(DataGridViewTextBoxCell cbxCell) {
            var txt = cbxCell.Value?.ToString();
            if (string.IsNullOrEmpty(txt)) {
                return 1;
            }
            int result;
            if (int.TryParse(txt, out result)) {
                return result;
            }
            return 1;
        }

        /// <summary>
        /// 0 marks automatic placement, which Export turns into the row after the last used cell;
        /// blank text, &lt;Auto&gt;, 0 and unparseable text all give 0.
        /// </summary>
        private int GetRowStartValue(DataGridViewTextBoxCell cbxCell) {
            var txt = cbxCell.Value?.ToString();
            if (string.IsNullOrEmpty(txt)) {
                return 0;
            }
            if (txt == "0" || txt == "<Auto>")
                return 0;
            int result;
            if (int.TryParse(txt, out result)) {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Never returns null. Missing or unreadable storage yields defaults whose Export is false
        /// and UniqueId null, so Export skips that view. Stored values are normalised: ColStart 0
        /// becomes 1 and a negative RowStart becomes 0.
        /// </summary>
        public static LocalExportSettings GetSettings(Document doc, ElementId key) {
            LocalExportSettings result = null;
            var element = doc.GetElement(key);

            try {
                result = StorageUtil.ReadDataMapFieldFromElement<LocalExportSettings>(SchemaGuid, key, element);

                if (result == null) {
                    result = new LocalExportSettings();
                }
                if (result.ColStart == 0)
                    result.ColStart = 1;
                if (result.RowStart < 0)
                    result.RowStart = 0;

            }
            catch {
            }
            if (result == null) {
                result = new LocalExportSettings();
            }

            return result;
        }

        /// <summary>
        /// Applies the same normalisation as GetSettings before writing the entry keyed by the
        /// element id; storage errors are rethrown.
        /// </summary>
        public static void SaveSettings(LocalExportSettings settings, Document doc, ElementId key) {
            if (settings == null) {
                settings = new LocalExportSettings(); 
            }
            if (settings.ColStart == 0)
                settings.ColStart = 1;
            if (settings.RowStart < 0)
                settings.RowStart = 0;
            try {
                if (settings != null) {
                    StorageUtil.WriteMapFieldToElement(SchemaName, SchemaGuid, key, settings, doc);
                }
            }
            catch (Exception e) {
                throw;
            }
        }
    }
}
