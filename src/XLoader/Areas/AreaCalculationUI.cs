/*
 * Runs an area calculation on a chosen area schedule. On load it reads the stored AreaStorageEx
 * settings for the document, lists every non-template schedule of the Areas category, and restores
 * the saved schedule and both checkboxes. Run builds a fresh AreaStorageEx from the controls and
 * hands it to AreaUtilities.Execute. Closing the form writes those same control values back
 * through AreaStorageEx.SetSettings, whether or not Run was used.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Document = Autodesk.Revit.DB.Document;

namespace XLoader.Areas
{
    public partial class AreaCalculationUI : System.Windows.Forms.Form
    {
        private Document Doc { get; set; }
        private AreaStorageEx Settings { get; set; }

        public AreaCalculationUI(Document doc)
        {
            InitializeComponent();
            Doc = doc;
            MinimumSize = Size;
        }

        internal IEnumerable<ScheduleItem> GetAreaSchedules()
        {
            // The query is lazy and runs only when the caller enumerates it.
            return new FilteredElementCollector(Doc)
                .OfClass(typeof(ViewSchedule))
                .Cast<ViewSchedule>()
                .Where(t => t.ViewType == ViewType.Schedule)
                .Where(t => !t.IsTemplate)
                .Where(t => t.Definition.CategoryId == new ElementId(BuiltInCategory.OST_Areas))
                .Select(t => new ScheduleItem(t.Name, t.Id.Value));
        }

        /// <summary>
        /// Returns the position of the item whose ScheduleId equals the stored value. It counts
        /// only schedules that still resolve to a ViewSchedule and otherwise falls back to index 0.
        /// </summary>
        protected void SetIndex(ComboBox combo, long value)
        {
            if (combo.Items.Count == 0)
                return;

            int index = 0;
            int i = 0;
            foreach (var item in combo.Items)
            {
                if (item is not ScheduleItem)
                {
                    i++;
                    continue;
                }

                ScheduleItem schedule = (ScheduleItem)item;

                // A deleted schedule, or the -1 id of "<None>", gets null from GetElement and is
                // never matched.
                if (Doc.GetElement(new ElementId(schedule.ScheduleId)) is ViewSchedule)
                {
                    if (schedule.ScheduleId == value)
                    {
                        index = i;
                        break;
                    }
                }
                i++;
            }

            combo.SelectedIndex = index;
        }

        private void AreaCalculationUI_Load(object sender, EventArgs e)
        {
            Settings = AreaStorageEx.GetSettings(Doc);

            var scheduleItems = GetAreaSchedules().ToList();

            // With no area schedules, a "<None>" item with id -1 makes sure SelectedItem is never
            // null for Run and FormClosing.
            if (!scheduleItems.Any())
                scheduleItems.Insert(0, new ScheduleItem("<None>", -1));

            cmbAreaSchedules.DataSource = scheduleItems;
            SetIndex(cmbAreaSchedules, Settings.ViewScheduleId);

            chkFilled.Checked = Settings.UseFilledRegions;
            chkLinks.Checked = Settings.IncludeLinks;
        }

        private void btRun_Click(object sender, EventArgs e)
        {
            var schedule = (ScheduleItem)cmbAreaSchedules.SelectedItem;

            AreaStorageEx settings = new AreaStorageEx()
            {
                ViewScheduleId = schedule.ScheduleId,
                IncludeLinks = chkLinks.Checked,
                UseFilledRegions = chkFilled.Checked
            };

            AreaUtilities utils = new AreaUtilities(settings, Doc);
            utils.Execute();
        }

        /// <summary>
        /// The settings are saved on every close, so the last choices persist even when nothing was
        /// run.
        /// </summary>
        private void AreaCalculationUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            var schedule = (ScheduleItem)cmbAreaSchedules.SelectedItem;

            AreaStorageEx settings = new AreaStorageEx()
            {
                ViewScheduleId = schedule.ScheduleId,
                IncludeLinks = chkLinks.Checked,
                UseFilledRegions = chkFilled.Checked
            };

            AreaStorageEx.SetSettings(settings, Doc);
        }

        internal class ScheduleItem
        {
            public ScheduleItem(string name, long id)
            {
                Name = name;
                ScheduleId = id;
            }

            public long ScheduleId { get; set; }
            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
