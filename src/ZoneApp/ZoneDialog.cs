using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZoneApp
{
    /// <summary>
    /// Chooses the zones (a view filter), the elements (a view filter or a schedule), the zone
    /// height and pairs of source and target parameters, and runs SpatialDivisionCalculator, which
    /// writes each zone's source values into the target parameters of the elements inside it. The
    /// choices can be kept as named presets in the document.
    /// </summary>
    public class ZoneDialog : System.Windows.Forms.Form
    {
        private readonly UIApplication uiapp;
        private readonly Document doc;
        private readonly ComboBox cbZones = new ComboBox { Name = "cbZones", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cbElements = new ComboBox { Name = "cbElements", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cbZoneHeight = new ComboBox { Name = "cbZoneHeight", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cbSource = new ComboBox { Name = "cbSource", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cbTarget = new ComboBox { Name = "cbTarget", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cbPresets = new ComboBox { Name = "cbPresets", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox tbPresetName = new TextBox { Name = "tbPresetName" };

        public ZoneDialog(UIApplication uiapp)
        {
            this.uiapp = uiapp;
            doc = uiapp.ActiveUIDocument.Document;
            Text = "Zones";
            Width = 460;
            Height = 420;
            StartPosition = FormStartPosition.CenterScreen;

            var filters = new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).OrderBy(t => t.Name).ToList();
            var schedules = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Where(t => !t.IsTemplate).OrderBy(t => t.Name);
            cbZones.Items.Add(new XElementFilterItem("<None>"));
            cbZones.Items.AddRange(filters.Select(t => (object)new XElementFilterItem(t)).ToArray());
            cbElements.Items.Add(new XElementFilterItem("<None>"));
            cbElements.Items.AddRange(filters.Concat(schedules).Select(t => (object)new XElementFilterItem(t)).ToArray());
            cbZoneHeight.Items.AddRange(Enum.GetValues(typeof(ZoneHeight)).Cast<object>().ToArray());
            // Parameters are keyed as XUtils.GetParameter reads them: the built-in value, or the
            // id of the parameter element.
            var parameters = new FilteredElementCollector(doc).WhereElementIsNotElementType().SelectMany(e => e.Parameters)
                .Select(p => (InternalDefinition)p.Definition)
                .GroupBy(d => d.BuiltInParameter != BuiltInParameter.INVALID ? (long)d.BuiltInParameter : d.Id.Value)
                .Select(g => new ParameterItem(g.Key, g.First().Name)).OrderBy(t => t.Name).ToArray();
            cbSource.Items.AddRange(parameters);
            cbTarget.Items.AddRange(parameters);
            foreach (var combo in new[] { cbZones, cbElements, cbZoneHeight, cbSource, cbTarget })
            {
                combo.SelectedIndex = combo.Items.Count > 0 ? 0 : -1;
            }
            RefreshPresets(null);
            cbPresets.SelectedIndexChanged += (s, e) => Show(ZoneStorageEx.GetSettings(doc, cbPresets.SelectedItem as string));

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            void Row(string label, Control control) { table.Controls.Add(new Label { Text = label, AutoSize = true }); control.Dock = DockStyle.Fill; table.Controls.Add(control); }
            Row("Zones", cbZones);
            Row("Elements", cbElements);
            Row("Zone height", cbZoneHeight);
            Row("Source parameter", cbSource);
            Row("Target parameter", cbTarget);
            Row("Preset", cbPresets);
            Row("Preset name", tbPresetName);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(Button("btRun", "Run", (s, e) => Run()));
            buttons.Controls.Add(Button("btAdd", "Add preset", (s, e) => ChangePreset(SettingsAction.Add)));
            buttons.Controls.Add(Button("btRename", "Rename preset", (s, e) => ChangePreset(SettingsAction.Rename)));
            buttons.Controls.Add(Button("btDelete", "Delete preset", (s, e) => ChangePreset(SettingsAction.Delete)));
            Controls.Add(table);
            Controls.Add(buttons);
        }

        private static Button Button(string name, string text, EventHandler click)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The choices on the form as settings.
        /// </summary>
        private ZoneStorageEx Current()
        {
            var settings = new ZoneStorageEx
            {
                ZoneFilter = (cbZones.SelectedItem as XElementFilterItem)?.ElementFilterId ?? -1,
                ElementFilter = (cbElements.SelectedItem as XElementFilterItem)?.ElementFilterId ?? -1,
                SpatialHeight = cbZoneHeight.SelectedItem is ZoneHeight h ? h : ZoneHeight.ActualHeight,
            };
            if (cbSource.SelectedItem is ParameterItem source && cbTarget.SelectedItem is ParameterItem target)
            {
                settings.SourceParameters.Add(new ParameterItem(source.ParameterKey, source.Name));
                settings.TargetParameters.Add(new ParameterItem(target.ParameterKey, target.Name));
            }
            return settings;
        }

        private new void Show(ZoneStorageEx settings)
        {
            Select(cbZones, t => ((XElementFilterItem)t).ElementFilterId == settings.ZoneFilter);
            Select(cbElements, t => ((XElementFilterItem)t).ElementFilterId == settings.ElementFilter);
            Select(cbZoneHeight, t => (ZoneHeight)t == settings.SpatialHeight);
            Select(cbSource, t => settings.SourceParameters.Any(p => p.ParameterKey == ((ParameterItem)t).ParameterKey));
            Select(cbTarget, t => settings.TargetParameters.Any(p => p.ParameterKey == ((ParameterItem)t).ParameterKey));
        }

        private static void Select(ComboBox combo, Func<object, bool> match)
        {
            int index = combo.Items.Cast<object>().ToList().FindIndex(t => match(t));
            if (index >= 0)
            {
                combo.SelectedIndex = index;
            }
        }

        private void RefreshPresets(string select)
        {
            cbPresets.Items.Clear();
            cbPresets.Items.AddRange(ZoneStorageEx.GetAllSettings(doc).Keys.Cast<object>().ToArray());
            cbPresets.SelectedItem = select;
        }

        /// <summary>
        /// Adds the form's choices under the preset name, renames the chosen preset to it, or
        /// deletes the chosen preset, in one transaction.
        /// </summary>
        private void ChangePreset(SettingsAction action)
        {
            string chosen = cbPresets.SelectedItem as string;
            string name = tbPresetName.Text.Trim();
            if (action != SettingsAction.Delete && name.Length == 0 || action != SettingsAction.Add && chosen == null)
            {
                TaskDialog.Show("Zones", action == SettingsAction.Add ? "Enter a preset name." : "Choose a preset.");
                return;
            }
            using (var t = new Transaction(doc, "Zone preset " + action))
            {
                t.Start();
                bool done = action == SettingsAction.Add ? ZoneStorageEx.SaveSetting(name, Current(), doc)
                    : action == SettingsAction.Rename ? ZoneStorageEx.RenameSetting(doc, name, chosen)
                    : ZoneStorageEx.DeleteSetting(doc, chosen);
                if (done) t.Commit(); else t.RollBack();
            }
            RefreshPresets(action == SettingsAction.Delete ? null : name);
        }

        /// <summary>
        /// The zones the zone filter picks in this model; a filter on levels gives every level.
        /// </summary>
        private List<Element> GetZones(long filterId)
        {
            if (!(doc.GetElement(new ElementId(filterId)) is ParameterFilterElement filter))
            {
                return new List<Element>();
            }
            ICollection<ElementId> categories = filter.GetCategories();
            if (categories.Contains(new ElementId(BuiltInCategory.OST_Levels)))
            {
                return LevelUtil.FindAllLevels(doc).OrderBy(t => t.ProjectElevation).Cast<Element>().ToList();
            }
            var zones = new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(new ElementMulticategoryFilter(categories));
            // A filter of categories alone has no rules.
            if (filter.GetElementFilter() is ElementFilter rules) zones.WherePasses(rules);
            return zones.Where(t => !(t is SpatialElement s) || s.Area > 0).ToList();
        }

        private void Run()
        {
            var settings = Current();
            var zones = GetZones(settings.ZoneFilter);
            if (zones.Count == 0)
            {
                TaskDialog.Show("Zones", "No Zones found");
                return;
            }
            new SpatialDivisionCalculator(uiapp, settings).Execute(zones, Transform.Identity, false);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
