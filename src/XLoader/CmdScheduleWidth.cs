/*
 * Sets the total width of schedules on a sheet to the length of a picked detail line. The user
 * picks the line once and then picks schedule instances one after another. Each pick resizes that
 * schedule and its view template in a transaction of its own, until a pick is cancelled or fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdScheduleWidth : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;

            // A null active view passes this check; only a view that is not a sheet shows the
            // instructions.
            if (uidoc.ActiveGraphicalView != null && uidoc.ActiveGraphicalView.ViewType != ViewType.DrawingSheet)
            {
                TaskDialog.Show("Info", "Open a sheet and pick a detail line, then pick schedule instances on that sheet");
                return Result.Succeeded;
            }

            Curve curve = null;
            try
            {
                RoomPickFilter filter = new RoomPickFilter(typeof(DetailLine));
                var reference = uidoc.Selection.PickObject(ObjectType.Element, filter, "Select a detail line:");
                DetailLine detailLine = uidoc.Document.GetElement(reference) as DetailLine;

                if (detailLine == null)
                {
                    return Result.Succeeded;
                }
                curve = detailLine.GeometryCurve;
            }
            catch
            {
                return Result.Succeeded;
            }

            // Lines shorter than 10 mm are refused; curve.Length is in internal feet, so the limit
            // is about 0.033 ft.
            if (UnitUtils.ConvertFromInternalUnits(curve.Length, UnitTypeId.Millimeters) < 10)
            {
                TaskDialog.Show("Info", "Curve too short");
                return Result.Succeeded;
            }

            // repeat is never cleared, so the loop ends only when SetScheduleTotalWidth returns
            // false or throws, for example after the user presses Escape at the schedule pick.
            bool repeat = true;
            while (repeat)
            {
                try
                {
                    if (!SetScheduleTotalWidth(uidoc, curve))
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns true after resizing one schedule, which makes the caller ask for another pick;
        /// returns false when the pick is cancelled or does not give a schedule.
        /// </summary>
        private bool SetScheduleTotalWidth(UIDocument uidoc, Curve curve)
        {
            ViewSchedule schedule;
            try
            {
                RoomPickFilter filter = new RoomPickFilter(typeof(ScheduleSheetInstance));
                var reference = uidoc.Selection.PickObject(ObjectType.Element, filter, "Select a schedule on sheet:");
                ScheduleSheetInstance scheduleSheetInstance = uidoc.Document.GetElement(reference) as ScheduleSheetInstance;
                if (scheduleSheetInstance == null)
                {
                    return false;
                }
                schedule = uidoc.Document.GetElement(scheduleSheetInstance.ScheduleId) as ViewSchedule;

                if (schedule == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            ViewSchedule scheduleTemplate = null;
            if (schedule.ViewTemplateId != null || schedule.ViewTemplateId != ElementId.InvalidElementId)
            {
                scheduleTemplate = uidoc.Document.GetElement(schedule.ViewTemplateId) as ViewSchedule;
            }

            using (Transaction tx = new Transaction(uidoc.Document, "Set Total Schedule Width"))
            {
                tx.Start();

                // The width takes the curve length unchanged in internal units; for example, a
                // 1524 mm line is 5 ft and makes the table 5 ft wide.
                schedule.GetTableData().Width = curve.Length;

                if (scheduleTemplate != null)
                    scheduleTemplate.GetTableData().Width = curve.Length;

                tx.Commit();
            }

            return true;
        }
    }
}
