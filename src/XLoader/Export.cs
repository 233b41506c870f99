/*
 * Exports Revit schedules and panel schedules into Excel workbooks through Excel interop.
 * ExportTableViews starts a hidden Excel instance. GetTableViewData then collects each view whose
 * stored settings ask for export, and copies its header, body, summary and footer sections into
 * DataGridView objects. ExportExcel writes those grids to worksheets, first for views that share
 * the common workbook and then for views that have their own file. Per-view LocalExportSettings
 * choose the target file, sheet mode, template and starting cell; the common file path comes from
 * GlobalExportSettings at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Form = System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace XLoader {
    internal class Export {
        /// <summary>
        /// Full path of the shared workbook, fixed when the object is built, so later changes to
        /// the global settings are not seen here.
        /// </summary>
        private string CommonFilename { get; set; }
        private Document Doc { get; set; }

        public Export(Document doc) {
            Doc = doc;
            var settings = GlobalExportSettings.GetSettings(Doc);
            // For example, folder Out and common name Tower give Out\Tower.xlsx.
            CommonFilename = Path.Combine(settings.FolderNewFiles,settings.CommonFilename+".xlsx");
        }

        public bool ExportTableViews() {
            // Excel stays hidden with alerts off, so saving over a file or deleting a sheet later
            // does not stop for a confirmation dialog.
            Excel.Application excelApp = new Excel.ApplicationClass() { Visible = false, DisplayAlerts = false };

            try {
                var exportDatas = GetTableViewData(Doc);
                var common = exportDatas.Where(t => t.ExportTarget == ExportTarget.CommonFile).ToList();
                var single = exportDatas.Where(t => t.ExportTarget == ExportTarget.SingleFile).ToList();
                // Returns false when no schedule is marked for export or a workbook fails, which
                // quits Excel; after any other exception below the method still returns true.
                if (common.Count + single.Count == 0) {
                    excelApp.Quit();
                    return false;
                }
                // ExportExcel returns false for an empty list, so an empty group is not a failure.
                // A real failure has already quit Excel, and the single-file group is then not
                // attempted.
                if (!ExportExcel(Doc, excelApp, common, true) && common.Count > 0) return false;
                if (!ExportExcel(Doc, excelApp, single, false) && single.Count > 0) return false;
                excelApp.DisplayAlerts = true;
                excelApp.Workbooks.Close();
                excelApp.Quit();
            }
            catch (Exception ex) {
                // Shows the exception text, then closes open workbooks and quits the hidden Excel
                // instance.
                System.Windows.MessageBox.Show(ex.Message, "Error");
                excelApp?.Workbooks.Close();
                excelApp?.Quit();
            }

            return true;
        }

        /// <summary>
        /// Writes one group of schedules. With UseCommonFile, every schedule becomes a sheet in the
        /// workbook at CommonFilename; otherwise each schedule opens the workbook named by its own
        /// ExistingPath. On the first exception it closes the current workbook unsaved, shows the
        /// error with the view name as caption, quits Excel and returns false.
        /// </summary>
        private bool ExportExcel(Document doc, Excel.Application excelApp, List<ExportData> schedules, bool UseCommonFile) {
            if (schedules.Count() == 0) return false;
            Excel.Workbook workbook = null;
            string viewName = "";
            int OK_counter = 0;
            try {
                if (UseCommonFile) {
                    workbook = GetOrCreateWorkbook(excelApp, CommonFilename);
                }
                for (int i = 0; i < schedules.Count(); i++) {
                    var tableView = schedules[i].tableView;
                    viewName = tableView.Name;
                    LocalExportSettings settings = LocalExportSettings.GetSettings(doc, tableView.Id);

                    if (!UseCommonFile) {
                        // In single-file mode the previous schedule's workbook is saved and closed
                        // before the next one opens; the last one is saved after the loop.
                        if (i > 0)
                            workbook.Close(true);
                        workbook = GetOrCreateWorkbook(excelApp, settings.ExistingPath);
                    }
                    var wsName = GetValidWorkSheetName(tableView);
                    // A template path is used only when that file exists; otherwise Type.Missing
                    // makes Excel add a default blank sheet.
                    var template = File.Exists(settings.Template) ? settings.Template : Type.Missing;
                    Excel.Worksheet worksheet = GetOrCreateWorkSheet(workbook, template, wsName, settings);
                    int startRow = settings.RowStart;
                    // RowStart 0 means append below existing data, e.g. a last used row of 12
                    // gives a start at row 13.
                    if (settings.RowStart == 0) {
                        startRow = GetFirstEmptyCell(worksheet);
                    }
                    int startColumn = 1;
                    // A ColStart of 0 falls back to column A (1).
                    if (settings.ColStart != 0) startColumn = settings.ColStart;

                    var usesTemplate = !(template is System.Reflection.Missing);

                    // Sections are stacked without gaps: with a 2-row header and a 10-row body
                    // starting at row 5, the body starts at row 7 and the summary at row 17.
                    // Sections that were never built stay empty grids and add no rows.
                    ExportSectionData(worksheet, schedules[i]._Header, startRow, startColumn, usesTemplate);
                    startRow += schedules[i]._Header.Rows.Count;
                    ExportSectionData(worksheet, schedules[i]._Body, startRow, startColumn, usesTemplate);
                    startRow += schedules[i]._Body.Rows.Count;
                    ExportSectionData(worksheet, schedules[i]._Summary, startRow, startColumn, usesTemplate);
                    startRow += schedules[i]._Summary.Rows.Count;
                    ExportSectionData(worksheet, schedules[i]._Footer, startRow, startColumn, usesTemplate);

                    if (!usesTemplate) {
                        // Columns A to Z are auto-fitted only when no template is used, so a
                        // template keeps its own column widths.
                        worksheet.Range["A1", "Z1"].EntireColumn.AutoFit();
                    }
                    OK_counter++;
                }
                workbook.Close(true);
                System.Windows.MessageBox.Show(OK_counter.ToString() + " schedules exported.", "Export Schedules", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex) {
                workbook?.Close(false);
                System.Windows.MessageBox.Show(ex.Message, viewName);
                excelApp.Quit();
                return false;
            }
        }

        private static string GetValidWorkSheetName(TableView tableView) {
            // Cut to 27 characters, below Excel's 31-character sheet name limit. Characters
            // invalid in file names, and those Excel forbids in sheet names, become "_".
            var viewName = tableView.Name.Length > 27 ? tableView.Name.Substring(0, 27) : tableView.Name;
            // For example, Door:Schedule becomes Door_Schedule.
            return string.Join("_", viewName.Split(System.IO.Path.GetInvalidFileNameChars().Concat(new[] { ':', '\\', '/', '?', '*', '[', ']' }).ToArray()));
        }

        /// <summary>
        /// Returns the worksheet that receives one schedule. In ExistingUpdate mode a sheet with
        /// the same name is kept and cleared from the RowStart/ColStart cell to row 30000, column
        /// 12000, so cells above and left of that start remain; a sheet that does not exist yet is
        /// added from the template. Errors while clearing are ignored.
        /// </summary>
        private static Excel.Worksheet GetOrCreateWorkSheet(Excel.Workbook workbook, object excelDefaultTemplate, string name, LocalExportSettings setting) {
            Excel.Worksheet currentWs = null;
            foreach (Excel.Worksheet ws in workbook.Sheets) {

                if (ws.Name == name) {
                    currentWs = ws; break;
                }
            }

            if (setting.Mode == ExportMode.ExistingUpdate) {
                if (currentWs == null) {
                    currentWs = workbook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, excelDefaultTemplate) as Excel.Worksheet;
                    currentWs.Name = name;
                }
                else {
                    try {
                        var start = currentWs.Cells[setting.RowStart, setting.ColStart] as Excel.Range;
                        var end = currentWs.Cells[30000, 12000] as Excel.Range;
                        currentWs.Range[start, end].ClearContents();
                    } catch { }
                }
                return currentWs;
            }
            else {
                // Overwrite mode adds a new sheet from the template, then deletes the sheet of the
                // same name, which may be the workbook's only one; if renaming fails the sheet
                // keeps Excel's default name.
                var oldWs = currentWs;
                currentWs = workbook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, excelDefaultTemplate) as Excel.Worksheet;
                if (oldWs != null) {
                    oldWs.Delete();
                }
                try {
                    currentWs.Name = name; 
                } catch {
                }
            }
            return currentWs;

        }

        /// <summary>
        /// A new workbook is saved to SavePath at once, so the later Close(true) in ExportExcel
        /// writes to that path.
        /// </summary>
        private Excel.Workbook GetOrCreateWorkbook(Excel.Application excelApp, string SavePath) {
            Excel.Workbook workbook;
            if (File.Exists(SavePath)) {
                // Open existing Excel file
                workbook = excelApp.Workbooks.Open(SavePath);
            }
            else {
                // Create new Excel file
                workbook = excelApp.Workbooks.Add();
                workbook.SaveAs(SavePath);
            }

            return workbook;
        }


        /// <summary>
        /// Returns every table view in the document except view templates; GetTableViewData narrows
        /// them by type and settings.
        /// </summary>
        private IEnumerable<TableView> GetTableViews(Document doc) {
            return new FilteredElementCollector(doc).OfClass(typeof(TableView)).Cast<TableView>()
                .Where(t => !t.IsTemplate);
        }

        /// <summary>
        /// Copies one section of a table into a DataGridView used as a plain container. Each
        /// non-blank cell's text goes into Value and its TableCellStyle into Tag, and row heights
        /// and column widths are copied in pixels. A null or empty section gives a grid with no
        /// rows.
        /// </summary>
        private Form.DataGridView SectionDataGrid(TableView view, TableData tableData, SectionType sectionType) {
            Form.DataGridView dataGridView = new Form.DataGridView { AllowUserToAddRows = false };
            var sectionData = tableData.GetSectionData(sectionType);
            if (sectionData == null) return dataGridView;
            if (sectionData.NumberOfRows == 0) {
                return dataGridView;
            }
            for (int col = sectionData.FirstColumnNumber; col <= sectionData.LastColumnNumber; col++) {
                // Columns are created only where some row is not blank, so the grid may have fewer
                // columns than the section, but as many as any row's non-blank cells.
                if (Enumerable.Range(sectionData.FirstRowNumber, sectionData.NumberOfRows - sectionData.FirstRowNumber).Any(row => sectionData.GetCellType(row, col) != CellType.Blank)) {
                    var dataGridViewColumn = new Form.DataGridViewTextBoxColumn();
                    dataGridViewColumn.Width = sectionData.GetColumnWidthInPixels(col);
                    dataGridViewColumn.Name = Guid.NewGuid().ToString();
                    dataGridView.Columns.Add(dataGridViewColumn);
                }
            }

            for (int row = sectionData.FirstRowNumber; row < sectionData.NumberOfRows; row++) {
                var n = dataGridView.Rows.Add();
                var dataGridViewRow = dataGridView.Rows[n];
                dataGridViewRow.Height = sectionData.GetRowHeightInPixels(row);
                var cellMerges = new List<TableMergedCell>();
                for (int col = sectionData.FirstColumnNumber; col <= sectionData.LastColumnNumber; col++) {
                    var mergeCell = sectionData.GetMergedCell(row, col);
                    if (mergeCell != null)
                        cellMerges.Add(mergeCell);
                }
                dataGridViewRow.Tag = cellMerges;

                int iCol = 0;
                for (int col = sectionData.FirstColumnNumber; col <= sectionData.LastColumnNumber; col++) {
                    // iCol counts the grid columns already filled; type, text and style are read
                    // with the section column col.
                    if (sectionData.GetCellType(row, col) != CellType.Blank) {
                        var txt = view.GetCellText(sectionType, row, col);
                        // Null text is stored as an empty string, so the cell still fills its grid
                        // column and the later cells keep their positions.
                        txt = txt ?? "";
                        dataGridViewRow.Cells[iCol].Value = txt;
                        var style = sectionData.GetTableCellStyle(row, col);
                        dataGridViewRow.Cells[iCol].Tag = style;
                        iCol++;
                    }
                }
            }
            return dataGridView;
        }

        /// <summary>
        /// Builds the export list. A view is taken only when its stored settings carry the view's
        /// own UniqueId and have Export set. The default settings that GetSettings returns for a
        /// view without stored data have Export false, so such a view is skipped.
        /// </summary>
        private List<ExportData> GetTableViewData(Document doc) {
            var tableViews = GetTableViews(doc);
            List<ExportData> views = new List<ExportData>();
            foreach (var tableView in tableViews) {
                var settings = LocalExportSettings.GetSettings(doc, tableView.Id);
                if (settings == null || settings.UniqueId != tableView.UniqueId || !settings.Export) continue;

                TableData tableData = null;
                if (tableView is ViewSchedule vSchedule) {
                    // skip:
                    if (vSchedule.IsTitleblockRevisionSchedule) continue;
                    tableData = vSchedule.GetTableData();
                }
                else if (tableView is Autodesk.Revit.DB.Electrical.PanelScheduleView panelSchedule) {
                    tableData = panelSchedule.GetTableData();
                }
                else {
                    return views;
                }

                ExportData exportData = new ExportData(tableView);
                exportData._Body = SectionDataGrid(tableView, tableData, SectionType.Body);
                // Panel schedules copy only the sections that are not hidden. Ordinary schedules
                // copy the header when headers or the title are shown, and their summary and
                // footer stay empty grids.
                if (!settings.BodyOnly) {
                    if (tableView is Autodesk.Revit.DB.Electrical.PanelScheduleView pSchedule) {
                        Autodesk.Revit.DB.Electrical.PanelScheduleData data = (tableView as Autodesk.Revit.DB.Electrical.PanelScheduleView).GetTableData();
                        if (!data.IsHeaderSectionHidden) {
                            exportData._Header = SectionDataGrid(tableView, tableData, SectionType.Header);
                        }
                        if (!data.IsSummarySectionHidden) {
                            exportData._Summary = SectionDataGrid(tableView, tableData, SectionType.Summary);
                        }
                        if (!data.IsFooterSectionHidden) {
                            exportData._Footer = SectionDataGrid(tableView, tableData, SectionType.Footer);
                        }
                    }
                    else {
                        if (tableView is ViewSchedule vSchedule2) {
                            if (vSchedule2.Definition.ShowHeaders || vSchedule2.Definition.ShowTitle) {
                                exportData._Header = SectionDataGrid(tableView, tableData, SectionType.Header);
                            }
                        }
                    }
                }

                exportData.ExportTarget = settings.Target;
                views.Add(exportData);
            }
            return views;
        }

        /// <summary>
        /// Writes a section grid cell by cell from the given row and column; a null grid writes
        /// nothing.
        /// </summary>
        private void ExportSectionData(Excel.Worksheet worksheet, Form.DataGridView datagridView, int iStartRowAt, int startColAt, bool usesTemplate) {
            if (datagridView == null) { return; }
            for (int iRow = 0; iRow < datagridView.Rows.Count; iRow++) {
                Form.DataGridViewRow dataRow = datagridView.Rows[iRow];
                var dataRowCellMerges = dataRow.Tag as List<TableMergedCell>;
                for (int iCol = 0; iCol < datagridView.Columns.Count; iCol++) {
                    Excel.Range cell = worksheet.Cells[iRow + iStartRowAt, iCol + startColAt] as Excel.Range;
                    // The text format is set before the value is written, so Excel keeps entries
                    // such as 1/2 or 007 as typed instead of converting them to dates or numbers.
                    cell.NumberFormat = "@";

                    var val = dataRow.Cells[iCol].Value;
                    val = val ?? string.Empty;
                    worksheet.Cells[iRow + iStartRowAt, iCol + startColAt] = val.ToString();
                    // Fonts from the Revit cell style are applied only without a template, so a
                    // template's own formatting stays in place.
                    if (!usesTemplate) {
                        var style = dataRow.Cells[iCol].Tag as TableCellStyle;
                        if (style != null) {
                            cell.Font.Name = style.FontName;
                            cell.Font.Size = style.TextSize;
                        }
                    }
                }
            }
        }

        private int GetFirstEmptyCell(Excel.Worksheet sheet) {
            // Uses the last cell that Excel counts as used and adds one to start below it.
            var firstEmpty = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell).Row + 1;
            return firstEmpty;
        }
    }
}
