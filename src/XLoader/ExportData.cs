/*
 * Holds one view's export payload: the view, its target kind and four section grids, which start
 * empty so a section never filled exports no rows.
 */
using Autodesk.Revit.DB;
using Form = System.Windows.Forms;

namespace XLoader {
    public class ExportData {
        public TableView tableView;
        public ExportTarget ExportTarget { get; set; }
        public Form.DataGridView _Header { get; set; } = new Form.DataGridView();
        public Form.DataGridView _Body { get; set; } = new Form.DataGridView();
        public Form.DataGridView _Summary { get; set; } = new Form.DataGridView();
        public Form.DataGridView _Footer { get; set; } = new Form.DataGridView();

        public ExportData(TableView view) {
            tableView = view;
        }
    }
}
