/*
 * Copies column widths from one schedule on the active sheet to the other schedules on it. After
 * the user picks the source schedule, the widths of its visible fields are gathered by parameter
 * id. Each width is then written as both the sheet and the grid width of every matching field in
 * the other schedules, in their view templates and in the picked schedule's own template, all in
 * one transaction. Fields whose parameter the picked schedule lacks keep their widths.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdScheduleFieldWidth : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;

            // A null active view passes this check; any view other than a sheet ends the command
            // without a message.
            if (uidoc.ActiveGraphicalView != null && uidoc.ActiveGraphicalView.ViewType != ViewType.DrawingSheet)
            {
                return Result.Succeeded;
            }

            List<string> names = new List<string>();
            ScheduleSheetInstance scheduleSheetInstance = null;
            try
            {
                // Cancelling the pick throws, and the catch below turns that into a quiet
                // Succeeded; picking an element that is not a schedule instance ends the same way.
                var reference = uidoc.Selection.PickObject(ObjectType.Element, "Select a \"template\" schedule on sheet:");
                scheduleSheetInstance = uidoc.Document.GetElement(reference) as ScheduleSheetInstance;

                if (scheduleSheetInstance == null)
                {
                    return Result.Succeeded;
                }
            }
            catch
            {
                return Result.Succeeded;
            }

            //find all other schedule sheet instances
            IEnumerable<ScheduleSheetInstance> schedults = new FilteredElementCollector(uidoc.Document, uidoc.ActiveGraphicalView.Id)
                  .WhereElementIsNotElementType()
                  .OfClass(typeof(ScheduleSheetInstance))
                  .Where(t => t.Id != scheduleSheetInstance.Id)
                  .Cast<ScheduleSheetInstance>();

            // Without another schedule on the sheet there is nothing to align, so no transaction
            // is opened.
            if (!schedults.Any())
            {
                return Result.Succeeded;
            }

            var topSchedule = uidoc.Document.GetElement(scheduleSheetInstance.ScheduleId) as ViewSchedule;

            // Stays null when the picked schedule has no template, so in that case only the other
            // schedules are changed.
            ViewSchedule topScheduleTemplate = null;
            if (topSchedule.ViewTemplateId != ElementId.InvalidElementId)
            {
                topScheduleTemplate = uidoc.Document.GetElement(topSchedule.ViewTemplateId) as ViewSchedule;
            }

            //get field order of the picked schedule - that is the master
            ScheduleDefinition definition = topSchedule.Definition;

            IList<ScheduleFieldId> fieldIds = definition.GetFieldOrder();
            var fieldNameWidthDict = new Dictionary<ElementId, double>();

            foreach (ScheduleFieldId fieldId in fieldIds)
            {
                ScheduleField field = definition.GetField(fieldId);

                // Hidden columns take no part, so a hidden field's width is never copied, even if
                // another schedule shows that parameter.
                if (field.IsHidden)
                    continue;

                // Widths are keyed by parameter id, so columns match across schedules by parameter
                // rather than position; of two visible fields sharing one parameter id, such as
                // calculated or count fields, the later one's width is kept.
                fieldNameWidthDict[field.ParameterId] = field.GridColumnWidth;
            }

            using (Transaction tx = new Transaction(uidoc.Document, "Normalize Schedule Width"))
            {
                tx.Start();

                //do the actual set width here
                foreach (var schedSheetInst in schedults)
                {
                    var schedule = uidoc.Document.GetElement(schedSheetInst.ScheduleId) as ViewSchedule;
                    var scheduleDefinition = schedule.Definition;

                    foreach (var fieldId in scheduleDefinition.GetFieldOrder())
                    {
                        var field = scheduleDefinition.GetField(fieldId);
                        if (fieldNameWidthDict.ContainsKey(field.ParameterId))
                        {
                            // Both widths get the same value in Revit internal units, so the
                            // column matches on the sheet and in the schedule view; for example, a
                            // grid width of 0.1 ft in the picked schedule becomes a sheet and grid
                            // width of 0.1 ft here.
                            field.SheetColumnWidth = fieldNameWidthDict[field.ParameterId];
                            field.GridColumnWidth = fieldNameWidthDict[field.ParameterId];
                        }
                    }

                    // The fields of a controlling view template are set too, so the template holds
                    // the same widths as the schedule it controls.
                    if (schedule.ViewTemplateId != ElementId.InvalidElementId)
                    {
                        scheduleDefinition = (uidoc.Document.GetElement(schedule.ViewTemplateId) as ViewSchedule).Definition;
                        foreach (var fieldId in scheduleDefinition.GetFieldOrder())
                        {
                            var field = scheduleDefinition.GetField(fieldId);
                            if (fieldNameWidthDict.ContainsKey(field.ParameterId))
                            {
                                field.SheetColumnWidth = fieldNameWidthDict[field.ParameterId];
                                field.GridColumnWidth = fieldNameWidthDict[field.ParameterId];
                            }
                        }
                    }
                }

                // The picked schedule's own fields are not written, but its template is, so the
                // template ends up with the widths they were read from.
                if (topScheduleTemplate != null)
                {
                    var scheduleDefinition = topScheduleTemplate.Definition;
                    foreach (var fieldId in scheduleDefinition.GetFieldOrder())
                    {
                        var field = scheduleDefinition.GetField(fieldId);
                        if (fieldNameWidthDict.ContainsKey(field.ParameterId))
                        {
                            field.SheetColumnWidth = fieldNameWidthDict[field.ParameterId];
                            field.GridColumnWidth = fieldNameWidthDict[field.ParameterId];
                        }
                    }
                }

                // All schedules and templates change in one commit, which gives a single undo
                // step.
                tx.Commit();
            }

            return Result.Succeeded;
        }

        private void SetColumnWidth(TableSectionData tsd, string value)
        {
            if (tsd == null || tsd.NumberOfRows == 0)
                return;

            tsd.SetCellText(0, 0, value);

            for (int i = tsd.FirstColumnNumber; i <= tsd.LastColumnNumber; i++)
            {
                tsd.GetCellParamId(i);
            }
        }
    }
}
