using System.Collections.Generic;
using System.Windows.Forms;

namespace XLoader
{
    /// <summary>
    /// Shows the lines a command reports, one per row, with a Close button.
    /// </summary>
    public class Report : Form
    {
        public Report(IEnumerable<string> lines)
        {
            Text = "Report";
            Width = 600;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;
            var list = new ListBox { Name = "lbReport", Dock = DockStyle.Fill, HorizontalScrollbar = true };
            foreach (string line in lines)
            {
                list.Items.Add(line);
            }
            var close = new Button { Name = "btClose", Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(list);
            Controls.Add(close);
            AcceptButton = close;
        }
    }
}
