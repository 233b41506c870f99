/*
 * Builds filtered copies of a schedule and new sheets from a template sheet that the user has
 * open. The constructor checks the active sheet, finds its schedule, view template and title
 * block, and reads the next free sheet number; each check that fails shows a message and stops
 * there. The Load handler then fills the parameter list, and the saved setting picks the starting
 * item. Create passes the chosen element ids to FilteredScheduleCreator inside one transaction
 * group and shows its report. Closing the form saves the chosen parameter for the next run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XLoader.Properties;
namespace XLoader.RoomSchedules
{
    public partial class ScheduleSheets : System.Windows.Forms.Form
    {
        private Document Doc { get; set; }
        private ViewSchedule ViewSchedule { get; set; }
        private ViewSchedule ViewScheduleTemplate { get; set; }
        private ViewSheet SheetTemplate { get; set; }
        private FamilyInstance Titleblock { get; set; }
        /// <summary>
        /// Next free sheet number, read once when the form opens and shown in lbSheetStart.
        /// </summary>
        private string SheetNumberStartOn { get; set; }
        public ScheduleSheets(UIDocument uidoc)
        {
            InitializeComponent();

            Doc = uidoc.Document;
            SheetTemplate = uidoc.ActiveGraphicalView as ViewSheet;
            if(!GetViewScheduleOnSheet(SheetTemplate, out ViewSchedule schedule))
            {
                TaskDialog.Show("Oops", "The sheet does not contain exactly 1 schedule");
                return;
            }
            ViewSchedule = schedule;
            // The copies need a view template, because the parameter list is built from the
            // template's schedulable fields.
            if (!(Doc.GetElement(ViewSchedule.ViewTemplateId) is ViewSchedule template))
            {
                TaskDialog.Show("Oops", "Schedule on sheet does not have a view template");
                return;
            }
            ICollection<ElementId> nonControlledTemplateParameterIds = template.GetNonControlledTemplateParameterIds();
            ElementId filterParameterId = new ElementId(BuiltInParameter.SCHEDULE_FILTER_PARAM);
            // The filter parameter must be one the template leaves uncontrolled, so that each copy
            // can keep its own filter value.
            if (!nonControlledTemplateParameterIds.Contains(filterParameterId))
            {
                TaskDialog.Show("Oops", "Schedule view template cannot control schedule filters");
                return;
            }
            ViewScheduleTemplate = template;

            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            // The title block is used only when the sheet has exactly one; otherwise it stays null
            // and Create passes -1 as its type id.
            IList<ElementId> titleblockIds = SheetTemplate.GetDependentElements(filter);
            if(titleblockIds.Count == 1)
            {
                Titleblock = Doc.GetElement(titleblockIds[0]) as FamilyInstance;
            }

            // Creating a placeholder needs an open transaction. Rolling it back removes the
            // placeholder, so only the number Revit gave it is kept.
            using(Transaction t = new Transaction(Doc, "temp"))
            {
                t.Start();
                SheetNumberStartOn = ViewSheet.CreatePlaceholder(Doc).SheetNumber;
                t.RollBack();
            }

            lbSheetStart.Text = SheetNumberStartOn;

            // Stops the user from shrinking the window below its designed size.
            MinimumSize = Size;

        }
        /// <summary>
        /// Returns true only when the sheet holds exactly one schedule that is not a title block
        /// revision schedule. For example, with two such schedules it returns false and schedule
        /// stays null.
        /// </summary>
        internal bool GetViewScheduleOnSheet(ViewSheet vs, out ViewSchedule schedule)
        {
            schedule = null;
            ElementClassFilter classFilter = new ElementClassFilter(typeof(ScheduleSheetInstance));
            var schedules = new List<ScheduleSheetInstance>();
            // The collector is limited to elements owned by the sheet view.
            foreach (var ssi in new FilteredElementCollector(Doc, vs.Id).WhereElementIsNotElementType().WherePasses(classFilter))
            {
                if(ssi is ScheduleSheetInstance scheduleInstance && !scheduleInstance.IsTitleblockRevisionSchedule)
                {
                    schedules.Add(scheduleInstance);
                }
            }
            if(schedules.Count != 1)
            {
                return false;
            }
            schedule = Doc.GetElement(schedules[0].ScheduleId) as ViewSchedule;
            return true;
        }
        /// <summary>
        /// Lists text parameters the template's schedule can filter on. It always puts
        /// "&lt;None&gt;" first, so the list is never empty even if the template is null.
        /// </summary>
        internal void InitParameterDropDown()
        {
            var available = new List<DropDownItem>();
            if(ViewScheduleTemplate != null)
            {
                IEnumerable<ElementId> fields = ViewScheduleTemplate.Definition.GetSchedulableFields().Select(t => t.ParameterId);
                var textParameterIds = new List<ElementId>();
                foreach (var item in fields)
                {
                    // Negative ids are built-in parameters. Only those stored as strings are kept,
                    // and any that throw when their storage type is read are skipped.
                    if(item.Value < 0)
                    {
                        var biParam = (BuiltInParameter)item.Value;
                        try
                        {
                            if(Doc.get_TypeOfStorage(biParam) != StorageType.String)
                            {
                                continue;
                            }
                            textParameterIds.Add(new ElementId(biParam));
                            continue;
                        }
                        catch 
                        {
                            continue;
                        }
                    }
                    if(Doc.GetElement(item) is ParameterElement parameterElement)
                    {
                        // Shared and project parameters count only when they hold text and have a
                        // binding that is not an instance binding.
                        var definition = parameterElement.GetDefinition() as InternalDefinition;
                        if (definition.GetDataType() == SpecTypeId.String.Text)
                        {
                            ElementBinding binding = null;
                            try
                            {
                                binding = Doc.ParameterBindings[definition] as ElementBinding;
                            }
                            catch 
                            {
                                continue;
                            }

                            if(binding == null || binding is InstanceBinding)
                            {
                                continue;
                            }
                            textParameterIds.Add(item);
                        }
                        
                    }
                }
                // The same parameter can come from more than one schedulable field, so duplicates
                // are removed before labels are made.
                textParameterIds = textParameterIds.Distinct().ToList();
                foreach (var item in textParameterIds)
                {
                    // -1 is the invalid element id, so only real built-in parameters take the
                    // built-in label here.
                    if (item.Value < -1)
                    {
                        var biParam = (BuiltInParameter)item.Value;
                        var newItem = new DropDownItem(LabelUtils.GetLabelFor(biParam), new ElementId(biParam));
                        available.Add(newItem);
                    }
                    else
                    {
                        if (Doc.GetElement(item) is ParameterElement parameterElement)
                        {
                            var newItem = new DropDownItem(parameterElement.Name, parameterElement.Id);
                            available.Add(newItem);
                        }
                    }

                }
            }
            available = available.OrderBy(t => t.Name).ToList();
            // "<None>" is put in after sorting so it always stays at index 0.
            available.Insert(0, new DropDownItem("<None>", ElementId.InvalidElementId));
            cbParameter.DataSource = available;

            SetIndex(cbParameter, available, XLoader.Properties.Settings.Default.ScheduleSheetParameter);
        }
        /// <summary>
        /// Selects the first item whose element id equals toSet. With no match, as with the default
        /// setting 0, it falls back to index 0, which is "&lt;None&gt;".
        /// </summary>
        internal void SetIndex(ComboBox control, List<DropDownItem> available, long toSet)
        {
            var items = available.Where(t => t.ElementID.Value == toSet);
            int index = 0;
            if (items.Any())
            {
                index = available.IndexOf(items.First());
                index = index < 0 ? 0 : index;
            }
            if (control.Items.Count > 0)
            {
                control.SelectedIndex = index;
            }
        }


        private void btCreate_Click(object sender, EventArgs e)
        {
            var item = cbParameter.SelectedItem as DropDownItem;

            // -1 means "<None>" was chosen.
            if (item.ElementID.Value == -1 || ViewScheduleTemplate.Id.Value == -1)
            {
                TaskDialog.Show("Info", "Parameter for schedule filter not selected.");
                return;
            }

            // The creator gets raw id values and not elements. A missing title block is passed as
            // -1.
            var settings = new ScheduleSheetSettings()
            {
                FilterParameter = item.ElementID.Value,
                SourceScheduleID = ViewSchedule.Id.Value,
                TitleblockTypeID = Titleblock != null ? Titleblock.GetTypeId().Value : -1,
                ScheduleTemplateID = ViewScheduleTemplate.Id.Value,
                SheetTemplateID = SheetTemplate.Id.Value,
                SheetNumberStart = SheetNumberStartOn,
                FilterType = ScheduleFilterType.Equal
            };

            var creator = new FilteredScheduleCreator(Doc, settings);
            
            if (!creator.GetImageFolder(out _))
            {
                var warning = "Cannot find the image folder." +
                    Environment.NewLine +
                    "You can either create a folder called \"Image\" in the projectfile location, " +
                    Environment.NewLine +
                    "or create a Global URL Parameter called \"ImageFolder\" that points to a folder of your choice" +
                    Environment.NewLine +
                    "Do you still want to run?";
                // Any answer but Yes cancels before the model is changed.
                if (TaskDialog.Show("Missing Image Folder", warning, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No) != TaskDialogResult.Yes)
                {
                    return;
                }
            }
            

            var report = new List<string>();
            // Assimilate merges the schedule and sheet transactions into one undo step named
            // "Create Schedule Sheets". Schedules are created before sheets.
            using (TransactionGroup tg = new TransactionGroup(Doc, "Create Schedule Sheets"))
            {
                tg.Start();
                creator.ExecuteSchedules();
                creator.ExecuteSheets();
                // The report is copied while the group is still open and is shown only after this
                // form has closed.
                report = creator.Report.ToList();
                tg.Assimilate();
            }
            Close();
            if (report.Count == 0) { report.Add("No items created."); }
            var reporter = new Report(report);
            reporter.ShowDialog();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ScheduleSheets_Load(object sender, EventArgs e)
        {
            // Runs after the constructor has set the template fields that the list depends on.
            InitParameterDropDown();
        }

        /// <summary>
        /// Also runs when Create closes the form, so the last parameter chosen is saved and
        /// selected again next time by SetIndex.
        /// </summary>
        private void ScheduleSheets_FormClosing(object sender, FormClosingEventArgs e)
        {
            var parameter = cbParameter.SelectedItem as DropDownItem;
            Settings.Default.ScheduleSheetParameter = parameter.ElementID.Value;
            Settings.Default.Save();
        }
    }
    /// <summary>
    /// Item bound to the parameter combo box. The box has no DisplayMember, so it shows ToString,
    /// which is the name.
    /// </summary>
    internal class DropDownItem
    {
        public DropDownItem(string name, ElementId elementId)
        {
            Name = name;
            ElementID = elementId;
        }
        public string Name { get; set; }
        public ElementId ElementID { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
