using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace XLoader
{
    /// <summary>
    /// Lists the document's schedules with their export settings, one row each in the column order
    /// LocalExportSettings reads, and exports the checked ones to Excel.
    /// </summary>
    public class ExportTableUI : System.Windows.Forms.Form
    {
        private readonly Document doc;
        private readonly DataGridView grid = new DataGridView { Name = "dgvSchedules", Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
        private readonly TextBox tbFolder = new TextBox { Name = "tbFolder", Dock = DockStyle.Top };
        private readonly TextBox tbCommonFile = new TextBox { Name = "tbCommonFile", Dock = DockStyle.Top };

        public ExportTableUI(UIDocument uidoc)
        {
            doc = uidoc.Document;
            Text = "Export Schedules";
            Width = 900;
            Height = 500;
            StartPosition = FormStartPosition.CenterScreen;

            // The template column offers the .xltx files next to the add-in.
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var templates = new[] { "<None>" }.Concat(Directory.GetFiles(folder, "*.xltx").Select(Path.GetFileNameWithoutExtension)).ToArray();
            grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Export" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Schedule", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            grid.Columns.Add(Combo("Template", templates));
            grid.Columns.Add(Combo("Target", Enum.GetNames(typeof(ExportTarget))));
            grid.Columns.Add(Combo("Mode", Enum.GetNames(typeof(ExportMode))));
            grid.Columns.Add(Combo("Data", Enum.GetNames(typeof(DataScope))));
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Start row" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Start column" });

            foreach (ViewSchedule schedule in new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>()
                .Where(t => !t.IsTemplate && !t.IsTitleblockRevisionSchedule).OrderBy(t => t.Name))
            {
                var settings = LocalExportSettings.GetSettings(doc, schedule.Id);
                // Settings stored for another element do not count, as in Export.
                bool own = settings.UniqueId == schedule.UniqueId;
                string template = string.IsNullOrEmpty(settings.Template) ? "<None>" : Path.GetFileNameWithoutExtension(settings.Template);
                int row = grid.Rows.Add(own && settings.Export, schedule.Name, templates.Contains(template) ? template : "<None>",
                    settings.Target.ToString(), settings.Mode.ToString(), (settings.BodyOnly ? DataScope.BodyOnly : DataScope.AsDisplayed).ToString(),
                    settings.RowStart == 0 ? "<Auto>" : settings.RowStart.ToString(), ColumnName(settings.ColStart));
                grid.Rows[row].Tag = schedule.UniqueId;
            }

            var global = GlobalExportSettings.GetSettings(doc);
            tbFolder.Text = global.FolderNewFiles;
            tbCommonFile.Text = global.CommonFilename;
            var btExport = new Button { Name = "btExport", Text = "Export", Dock = DockStyle.Bottom };
            btExport.Click += btExport_Click;
            Controls.Add(grid);
            Controls.Add(tbCommonFile);
            Controls.Add(new Label { Text = "Common file name", Dock = DockStyle.Top });
            Controls.Add(tbFolder);
            Controls.Add(new Label { Text = "Folder for new files", Dock = DockStyle.Top });
            Controls.Add(btExport);
        }

        private static DataGridViewComboBoxColumn Combo(string header, string[] items)
        {
            var column = new DataGridViewComboBoxColumn { HeaderText = header };
            column.Items.AddRange(items);
            return column;
        }

        /// <summary>
        /// 1 is "A", 26 is "Z", 28 is "AB".
        /// </summary>
        private static string ColumnName(int number)
        {
            string name = "";
            for (int n = Math.Max(1, number); n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        /// <summary>
        /// Saves each row's settings on its schedule and the global settings in the document, then
        /// exports.
        /// </summary>
        private void btExport_Click(object sender, EventArgs e)
        {
            // Each save runs its own transaction.
            foreach (DataGridViewRow row in grid.Rows)
            {
                var settings = new LocalExportSettings(row);
                // A schedule exported to its own file gets a workbook named after it in the folder.
                settings.ExistingPath = Path.Combine(tbFolder.Text, settings.ScheduleName + ".xlsx");
                LocalExportSettings.SaveSettings(settings, doc, doc.GetElement(settings.UniqueId).Id);
            }
            GlobalExportSettings.SaveSettings(new GlobalExportSettings { FolderNewFiles = tbFolder.Text, CommonFilename = tbCommonFile.Text }, doc);
            new Export(doc).ExportTableViews();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
