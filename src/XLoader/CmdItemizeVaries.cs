/*
 * Finds a schedule to work on and opens the grouping dialog for it when the schedule is grouped
 * and not itemized. GetSchedule tries, in order, a single selected schedule instance, the
 * schedules placed on the active sheet, and the active schedule view; Execute stops without error
 * when none is found or when the schedule has no sort or group fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Selection = Autodesk.Revit.UI.Selection;


namespace XLoader
{
    [Transaction( TransactionMode.Manual )]
    public class CmdItemizeVaries : IExternalCommand
    {
        public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
        {
            // A false result covers cancelled picks and views with no usable schedule; the command
            // still reports success.
            if(!GetSchedule( commandData.Application.ActiveUIDocument, out ViewSchedule vs ))
                return Result.Succeeded;


            // A collection of sorting and grouping header fields
            IList<ScheduleSortGroupField> f = vs.Definition.GetSortGroupFields();
            // An itemized schedule or one with no sort or group fields gets a message instead of
            // the dialog.
            if(vs.Definition.IsItemized || !f.Any())
            {
                MessageBox.Show( "Schedule is itemized or does not contain any grouping" );
                return Result.Succeeded;
            }

            using(var giu = new ScheduleGroupUi( vs ))
            {
                giu.ShowDialog();
            }

            return Result.Succeeded;
        }

        internal bool GetSchedule( UIDocument uidoc, out ViewSchedule vs )
        {
            vs = null;
            Document doc = uidoc.Document;
            ICollection<ElementId> sel = uidoc.Selection.GetElementIds();

            // if an element is selected, check if it is a ScheduleSheetInstance

            if(sel.Count() == 1)
            {
                ElementId iId = sel.First();
                if(doc.GetElement( iId ) is ScheduleSheetInstance)
                {
                    vs = doc.GetElement(((ScheduleSheetInstance)doc.GetElement(iId)).ScheduleId) as ViewSchedule;

                    return true;
                }
            }

            //go for ActiveView as Sheet
            if(uidoc.ActiveGraphicalView is ViewSheet)
            {
                vs = null;

                //select the schedule if is only one
                IEnumerable<ScheduleSheetInstance> ssis = new FilteredElementCollector( doc, uidoc.ActiveGraphicalView.Id )
                    .WhereElementIsNotElementType()
                    .OfClass( typeof( ScheduleSheetInstance ) )
                    .Cast<ScheduleSheetInstance>()
                    .Where(t => t.IsTitleblockRevisionSchedule == false);

                if(ssis.Count() == 1)
                {
                    vs = doc.GetElement(ssis.First().ScheduleId) as ViewSchedule;
                    return true;
                }

                // With several schedules on the sheet the user picks one; with none, control falls
                // through and, as a sheet is not a schedule view, ends at the message below.
                if(ssis.Count() > 1)
                {
                    // Cancelling the pick makes PickObject throw, which returns false without any
                    // message.
                    try
                    {
                        var filter = new PickFilter( typeof( ScheduleSheetInstance ) );
                        var reference = uidoc.Selection.PickObject(
                            Selection.ObjectType.Element, filter, "Pick a schedule placed on this sheet" );

                        var schIns = doc.GetElement( reference ) as ScheduleSheetInstance;
                        vs = doc.GetElement( schIns.ScheduleId ) as ViewSchedule;

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            //go for ActiveView as Schedule
            if(uidoc.ActiveGraphicalView is ViewSchedule)
            {
                vs = (ViewSchedule)uidoc.ActiveGraphicalView;
                return true;
            }

            MessageBox.Show( "Active view is not a schedule or a sheet with one schedule.placed" );
            return false;
        }
    }
}
