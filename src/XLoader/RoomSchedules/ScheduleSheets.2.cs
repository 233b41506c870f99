/*
 * Lets the user turn a sheet holding one schedule into a set of sheets, each with a copy of that
 * schedule filtered on one value of a chosen text parameter. The constructor checks the active
 * sheet, its single schedule and that schedule's view template, picks up the sheet's titleblock
 * and works out the first sheet number. Load then fills the parameter list from the template's
 * schedulable fields, restoring the last saved choice. Create packs the ids into a
 * ScheduleSheetSettings, runs FilteredScheduleCreator inside one transaction group and shows its
 * report. Closing the form always saves the selected parameter id to user settings.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System;
using Document = Autodesk.Revit.DB.Document;

namespace XLoader.RoomSchedules
{
    public partial class ScheduleSheets : Form
    {
        private Document Doc { get; set; }
        private ViewSchedule ViewSchedule { get; set; }
        private ViewSchedule ViewScheduleTemplate { get; set; }
        private ViewSheet SheetTemplate { get; set; }
        private FamilyInstance Titleblock { get; set; }
        private string SheetNumberStartOn { get; set; }

        public ScheduleSheets(Autodesk.Revit.UI.UIDocument uidoc)
        {
            InitializeComponent();
            Doc = uidoc.Document;

            ViewSheet vs = uidoc.ActiveGraphicalView as ViewSheet;

            SheetTemplate = vs;

            // Each failed check shows a message and returns early, so the properties after that
            // point stay null.
            if (!GetViewScheduleOnSheet(vs, out ViewSchedule vSchedule))
            {
                Autodesk.Revit.UI.TaskDialog.Show(
                    "Oops",
                    $"The sheet does not contain exactly 1 schedule");
                return;
            }

            ViewSchedule = vSchedule;

            if (Doc.GetElement(ViewSchedule.ViewTemplateId) is not ViewSchedule viewTemplate)
            {
                Autodesk.Revit.UI.TaskDialog.Show(
                    "Oops",
                    $"Schedule on sheet does not have a view template");
                return;
            }

            // The template must leave schedule filters non-controlled, because a view template
            // overrides every parameter it controls and would otherwise force the same filter onto
            // every filtered copy.
            ICollection<ElementId> nonControlledProperties = viewTemplate.GetNonControlledTemplateParameterIds();

            if (!nonControlledProperties.Contains(new ElementId(BuiltInParameter.VIEWER_SCHEDULE_FILTERS)))
            {
                Autodesk.Revit.UI.TaskDialog.Show(
                    "Oops",
                    $"Schedule view template cannot control schedule filters");
                return;
            }

            ViewScheduleTemplate = viewTemplate;

            ElementCategoryFilter catfilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
            IList<ElementId> sheetDependentElements = vs.GetDependentElements(catfilter);

            // A titleblock is kept only when the sheet has exactly one; with none or several,
            // Titleblock stays null and the settings later get -1 as its type id.
            if (sheetDependentElements.Count == 1)
            {
                if (Doc.GetElement(sheetDependentElements[0]) is FamilyInstance titleblock)
                    Titleblock = titleblock;
            }

            // The placeholder exists only to read the number the next new sheet would get; rolling
            // back leaves the document unchanged.
            using (Transaction t = new Transaction(Doc, "temp"))
            {
                t.Start();
                SheetNumberStartOn = ViewSheet.CreatePlaceholder(Doc).SheetNumber;
                t.RollBack();
            }

            lbSheetStart.Text = SheetNumberStartOn;
            MinimumSize = Size;
        }

        internal bool GetViewScheduleOnSheet(ViewSheet vs, out ViewSchedule schedule)
        {
            schedule = null;

            ElementClassFilter classFilter = new ElementClassFilter(typeof(ScheduleSheetInstance));
            List<ScheduleSheetInstance> schedulesheets = new List<ScheduleSheetInstance>();

            FilteredElementCollector ssCollector = new FilteredElementCollector(Doc, vs.Id)
                                                         .WhereElementIsNotElementType()
                                                         .WherePasses(classFilter);

            foreach (Element elem in ssCollector)
            {
                // Revision schedules that belong to a titleblock are skipped so they do not count
                // against the one-schedule rule.
                if (elem is ScheduleSheetInstance ssi && !ssi.IsTitleblockRevisionSchedule)
                {
                    schedulesheets.Add(ssi);
                }
            }

            // Zero or two or more schedules both fail, and the out value stays null.
            if (schedulesheets.Count() != 1)
                return false;

            schedule = Doc.GetElement(schedulesheets[0].ScheduleId) as ViewSchedule;

            return true;
        }

        internal void InitParameterDropDown()
        {
            List<DropDownItem> parameters = new List<DropDownItem>();

            if (ViewScheduleTemplate != null)
            {
                // Only text parameters bound by type can be chosen, so every sheet in the set gets
                // one shared value per type.
                var elementIds = ViewScheduleTemplate.Definition.GetSchedulableFields().Select(t => t.ParameterId);
                List<ElementId> ids = new List<ElementId>();

                foreach (ElementId elementId in elementIds)
                {
                    // Negative ids are built-in parameters. get_TypeOfStorage can throw for some
                    // of them, and those are quietly left out.
                    if (elementId.Value < 0)
                    {
                        // buildinparameter
                        BuiltInParameter bip = (BuiltInParameter)elementId.Value;
                        try
                        {
                            if (Doc.get_TypeOfStorage(bip) != StorageType.String)
                                continue;

                            ids.Add(new ElementId(bip));
                        }
                        catch
                        {
                        }

                        continue;
                    }

                    ParameterElement paramElem = Doc.GetElement(elementId) as ParameterElement;
                    if (paramElem != null)
                    {
                        InternalDefinition intDef = paramElem.GetDefinition();

                        // Shared and project parameters must have text as their data type.
                        if (intDef.GetDataType() != SpecTypeId.String.Text)
                            continue;

                        ElementBinding binding = null;

                        // The indexer lookup can throw for a definition that has no binding in the
                        // document, and that parameter is then skipped.
                        try
                        {
                            binding = Doc.ParameterBindings[intDef] as ElementBinding;
                        }
                        catch
                        {
                            continue;
                        }

                        // Instance-bound parameters are excluded, so only parameters with a type
                        // binding pass.
                        if (binding != null && binding is not InstanceBinding)
                            ids.Add(elementId);
                    }
                }

                // Removes repeated ids so each parameter appears once in the list.
                ids = ids.Distinct().ToList();

                foreach (var id in ids)
                {
                    // Built-in ids are shown by their Revit label, and all other ids by the
                    // ParameterElement name.
                    if (id.Value < -1)
                    {
                        BuiltInParameter bip = (BuiltInParameter)id.Value;

                        DropDownItem ddi = new(LabelUtils.GetLabelFor(bip), new ElementId(bip));
                        parameters.Add(ddi);
                    }
                    else
                    {
                        if (Doc.GetElement(id) is ParameterElement element)
                        {
                            DropDownItem ddi = new(element.Name, element.Id);
                            parameters.Add(ddi);
                        }
                    }
                }
            }

            // Sorting happens first, so the "<None>" entry (InvalidElementId, value -1) is always
            // inserted at the top afterwards.
            parameters = parameters.OrderBy(t => t.Name).ToList();
            parameters.Insert(0, new DropDownItem("<None>", ElementId.InvalidElementId));

            cbParameter.DataSource = parameters;

            SetIndex(cbParameter, parameters, Properties.Settings.Default.ScheduleSheetParameter);
        }

        /// <summary>
        /// Selects the entry whose id value equals the saved setting and falls back to index 0. For
        /// example, if the saved id is 5001 and no entry has that id any more, "&lt;None&gt;" is
        /// selected.
        /// </summary>
        internal void SetIndex(ComboBox control, List<DropDownItem> available, long toSet)
        {
            var lstFound = available.Where(t => t.ElementID.Value == toSet);

            int index = 0;
            if (lstFound.Any())
            {
                index = available.IndexOf(lstFound.First());
                index = index < 0 ? 0 : index;
            }

            if (control.Items.Count > 0)
                control.SelectedIndex = index;
        }

        private void btCreate_Click(object sender, EventArgs e)
        {
            DropDownItem ddi = (DropDownItem)cbParameter.SelectedItem;

            // A value of -1 is the "<None>" entry.
            if ((ddi.ElementID.Value == -1) || (ViewScheduleTemplate.Id.Value == -1))
            {
                Autodesk.Revit.UI.TaskDialog.Show("Info", "Parameter for schedule filter not selected.");
                return;
            }

            ScheduleSheetSettings settings = new()
            {
                FilterParameter = ddi.ElementID.Value,
                SourceScheduleID = ViewSchedule.Id.Value,
                TitleblockTypeID = Titleblock == null ? -1 : Titleblock.GetTypeId().Value,
                ScheduleTemplateID = ViewScheduleTemplate.Id.Value,
                SheetTemplateID = SheetTemplate.Id.Value,
                SheetNumberStart = SheetNumberStartOn,
                FilterType = ScheduleFilterType.Equal
            };

            // GetImageFolder reporting false does not stop the run; it only asks the user whether
            // to continue.
            FilteredScheduleCreator schedules = new FilteredScheduleCreator(Doc, settings);

            if (!schedules.GetImageFolder(out string _))
            {
                string intro = $"Cannot find the image folder." + Environment.NewLine +
                               $"You can either create a folder called \"Image\" in the projectfile location, " + Environment.NewLine +
                               $"or create a Global URL Parameter called \"ImageFolder\" that points to a folder of your choice" + Environment.NewLine +
                               $"Do you still want to run?";
                if (Autodesk.Revit.UI.TaskDialog.Show("Missing Image Folder", intro, Autodesk.Revit.UI.TaskDialogCommonButtons.Yes | Autodesk.Revit.UI.TaskDialogCommonButtons.No) != Autodesk.Revit.UI.TaskDialogResult.Yes)
                    return;
            }

            List<string> report = new List<string>();

            // Assimilate merges the transactions started inside the group into one undo step named
            // "Create Schedule Sheets". The schedules run before the sheets within it.
            using (TransactionGroup tg = new TransactionGroup(Doc, "Create Schedule Sheets"))
            {
                tg.Start();
                schedules.ExecuteSchedules();
                schedules.ExecuteSheets();
                report = schedules.Report.ToList();
                tg.Assimilate();
            }

            // The form closes before the report opens, so the report is shown as its own modal
            // dialog.
            Close();

            if (report.Count == 0)
                report.Add("No items created.");

            Report reportForm = new Report(report);
            reportForm.ShowDialog();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void TypeDrawings_Load(object sender, EventArgs e)
        {
            InitParameterDropDown();
        }

        private void ScheduleSheets_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close, whether through Create or Close, saves the chosen id, and
            // InitParameterDropDown reads it back on the next load.
            DropDownItem ddi = (DropDownItem)cbParameter.SelectedItem;
            Properties.Settings.Default.ScheduleSheetParameter = ddi.ElementID.Value;
            Properties.Settings.Default.Save();
        }
    }

    /// <summary>
    /// ToString returns Name, which the bound ComboBox shows because no DisplayMember is set.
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
