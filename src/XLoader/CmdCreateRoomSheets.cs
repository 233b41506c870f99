/*
 * Starts the room sheet workflow: when the active view is a sheet it opens the ScheduleSheets
 * dialog for the active document, and otherwise it shows the setup steps the sheet needs and
 * stops.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using XLoader.RoomSchedules;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdCreateRoomSheets : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;

            // Any other active view, such as a plan or a schedule, ends here with Succeeded rather
            // than Failed, so Revit reports no error after the instructions.
            if (!(uidoc.ActiveGraphicalView is Autodesk.Revit.DB.ViewSheet))
            {
                System.Windows.Forms.MessageBox.Show("1. Active view needs to be a Sheet." + System.Environment.NewLine +
                    "2. The sheet needs to have one MultiCategory schedule placed." + System.Environment.NewLine +
                    "3. The MultiCategory schedule needs to be controlled by a View Template" + System.Environment.NewLine +
                    "4. The schedule view template should NOT control schedule filters", "Start instruction");

                return Result.Succeeded;
            }

            using (var wnd = new XLoader.RoomSchedules.ScheduleSheets(uidoc))
            {
                wnd.ShowDialog();
            }

            return Result.Succeeded;
        }
    }
}
