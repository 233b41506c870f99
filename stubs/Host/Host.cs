// Stand-in for the host program's start: what the host does with the add-in, on a model file.
// Usage: Host <model file> [command class] [--pick id,id] [--ui "form actions"]...
//   Loads the model into the stand-in document, creates XLoader.App and calls OnStartup, prints the
//   ribbon (or OnStartup's failure, as the host reports it), runs the command through
//   IExternalCommand.Execute and prints its Result, message and what it changed in the model.
//   Each --ui argument scripts one WinForms dialog in the order they open: "name=value" sets a
//   control (text box, check box, combo item by its text, grid cell "grid[row,col]=value"),
//   "click:name" clicks a button, "activate" activates the dialog again as when the user comes back to
//   it from another window. A dialog still open after its actions is printed and closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Host <model file> [command class] [--pick id,id] [--ui \"form actions\"]...");
                return 2;
            }
            var result = Run(args, out _);
            return result == Result.Failed ? 1 : 0;
        }

        /// <summary>Runs the start and returns the command's result; doc is the model afterwards.</summary>
        public static Result Run(string[] args, out Document doc)
        {
            var positional = new List<string>();
            var ui = new Queue<string>();
            var picks = new List<long>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--ui") ui.Enqueue(args[++i]);
                else if (args[i] == "--pick") picks.AddRange(args[++i].Split(',').Select(long.Parse));
                else positional.Add(args[i]);
            }
            var app = new Autodesk.Revit.ApplicationServices.Application();
            Autodesk.Revit.UI.Selection.Selection.Picks.Clear();
            doc = app.OpenDocumentFile(positional[0]);
            // The user's picks in this run, after any the model file lists.
            foreach (var id in picks) Autodesk.Revit.UI.Selection.Selection.Picks.Enqueue(id);
            Console.WriteLine("Opened " + doc.Title + ": " + doc.Elements.Count() + " elements");

            var addin = typeof(XLoader.CmdZoneUI).Assembly;
            var controlled = new UIControlledApplication { ControlledApplication = app };
            var external = (IExternalApplication)Activator.CreateInstance(addin.GetType("XLoader.App"), true);
            StartUp(external, controlled);

            var uiapp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
            uiapp.ActiveUIDocument.Selection.SetElementIds(ModelFile.Selection(doc));
            Result result = Result.Succeeded;
            if (positional.Count > 1)
            {
                var type = addin.GetTypes().FirstOrDefault(t => t.Name == positional[1] && typeof(IExternalCommand).IsAssignableFrom(t));
                if (type == null) throw new ArgumentException("No command class " + positional[1] + " in " + addin.GetName().Name);
                var driver = new DialogDriver(ui);
                string message = "";
                Console.WriteLine("Running " + type.FullName);
                try
                {
                    result = ((IExternalCommand)Activator.CreateInstance(type)).Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                }
                catch (Exception ex)
                {
                    // The host shows an unhandled command exception and counts the command as failed.
                    Console.WriteLine("[Host] The command " + type.Name + " failed: " + ex.GetType().Name + ": " + ex.Message);
                    result = Result.Failed;
                }
                finally { driver.Stop(); }
                Console.WriteLine("Result: " + result + (message.Length > 0 ? ", message: " + message : ""));
                foreach (var change in doc.Changes) Console.WriteLine("Changed: " + change);
                if (doc.Changes.Count == 0) Console.WriteLine("Changed: nothing");
            }
            try { external.OnShutdown(controlled); } catch (Exception ex) { Console.WriteLine("[Host] OnShutdown failed: " + ex.Message); }
            return result;
        }

        static void StartUp(IExternalApplication external, UIControlledApplication controlled)
        {
            try
            {
                var r = external.OnStartup(controlled);
                Console.WriteLine("OnStartup: " + r);
            }
            catch (Exception ex)
            {
                // As the host does: the add-in is reported as failed to initialize, and the session goes on.
                var inner = ex is TargetInvocationException t && t.InnerException != null ? t.InnerException : ex;
                Console.WriteLine("[Host] External application XLoader.App failed to start: " + inner.GetType().Name + ": " + inner.Message);
            }
            foreach (var panel in controlled.Panels)
            {
                Console.WriteLine("Ribbon tab \"" + panel.Tab + "\", panel \"" + panel.Name + "\"");
                foreach (var item in panel.Items)
                    Console.WriteLine("  button \"" + item.ItemText?.Replace("\n", "\\n") + "\" -> " + (item as PushButton)?.ClassName + (string.IsNullOrEmpty(item.ToolTip) ? "" : " (" + item.ToolTip + ")"));
            }
        }
    }

    /// <summary>Finds each modal dialog as it opens, applies its scripted actions, prints it and closes it.</summary>
    class DialogDriver
    {
        readonly Queue<string> scripts;
        readonly HashSet<System.Windows.Forms.Form> seen = new HashSet<System.Windows.Forms.Form>();
        readonly Timer timer = new Timer { Interval = 200 };

        public DialogDriver(Queue<string> scripts)
        {
            this.scripts = scripts;
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        public void Stop() => timer.Stop();

        void Tick()
        {
            var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault(f => f.Visible && f.Modal && !seen.Contains(f));
            if (form == null) return;
            seen.Add(form);
            // No window manager gives the dialog focus under Xvfb, so the host activates it once, as the desktop does.
            Activate(form);
            Console.WriteLine("[Dialog] " + form.GetType().Name + " \"" + form.Text + "\"");
            // The message box of WinForms under Mono keeps its text in a private field.
            if (form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) is FieldInfo text)
                Console.WriteLine("  | " + text.GetValue(form));
            string script = scripts.Count > 0 ? scripts.Dequeue() : "";
            // The actions run from the dialog's own message loop, so a dialog that a click opens is
            // found by the next tick.
            form.BeginInvoke(new Action(() => Script(form, script)));
        }

        static void Activate(System.Windows.Forms.Form form) =>
            typeof(System.Windows.Forms.Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });

        static void Script(System.Windows.Forms.Form form, string script)
        {
            foreach (var action in script.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()))
            {
                if (form.IsDisposed || !form.Visible) break;
                try { Apply(form, action); }
                catch (Exception ex) { Console.WriteLine("[Dialog] action \"" + action + "\" failed: " + ex.GetType().Name + ": " + ex.Message); }
            }
            if (!form.IsDisposed && form.Visible)
            {
                Print(form);
                form.BeginInvoke(new Action(form.Close));
            }
        }

        static Control Find(System.Windows.Forms.Form form, string name) =>
            form.Controls.Find(name, true).FirstOrDefault() ?? form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == name)
            ?? throw new ArgumentException("no control " + name);

        static void Apply(System.Windows.Forms.Form form, string action)
        {
            if (action.StartsWith("click:"))
            {
                Console.WriteLine("[Dialog] click " + action.Substring(6));
                ((Button)Find(form, action.Substring(6))).PerformClick();
                return;
            }
            if (action == "activate")
            {
                Activate(form);
                return;
            }
            int eq = action.IndexOf('=');
            string name = action.Substring(0, eq), value = action.Substring(eq + 1);
            if (name.EndsWith("]"))
            {
                var at = name.Substring(name.IndexOf('[') + 1).TrimEnd(']').Split(',').Select(int.Parse).ToArray();
                var grid = (DataGridView)Find(form, name.Substring(0, name.IndexOf('[')));
                var cell = grid.Rows[at[0]].Cells[at[1]];
                cell.Value = cell is DataGridViewCheckBoxCell ? (object)bool.Parse(value) : value;
                return;
            }
            switch (Find(form, name))
            {
                case ComboBox combo:
                    int index = combo.Items.Cast<object>().ToList().FindIndex(i => combo.GetItemText(i) == value);
                    if (index < 0) throw new ArgumentException("no item " + value + " in " + name);
                    combo.SelectedIndex = index;
                    break;
                case CheckBox check: check.Checked = bool.Parse(value); break;
                case Control c: c.Text = value; break;
            }
        }

        static void Print(Control c)
        {
            foreach (Control child in c.Controls)
            {
                switch (child)
                {
                    case ListBox list: foreach (var item in list.Items) Console.WriteLine("  | " + list.GetItemText(item)); break;
                    case DataGridView grid:
                        foreach (DataGridViewRow row in grid.Rows)
                            Console.WriteLine("  | " + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(x => x.Value)));
                        break;
                    case TreeView tree: foreach (TreeNode node in tree.Nodes) PrintNode(node, "  | "); break;
                    case ComboBox combo: Console.WriteLine("  " + combo.Name + ": " + combo.Text + " (" + string.Join(", ", combo.Items.Cast<object>().Select(combo.GetItemText)) + ")"); break;
                    default: Print(child); break;
                }
            }
        }

        static void PrintNode(TreeNode node, string indent)
        {
            Console.WriteLine(indent + node.Text);
            foreach (TreeNode n in node.Nodes) PrintNode(n, indent + "  ");
        }
    }
}
