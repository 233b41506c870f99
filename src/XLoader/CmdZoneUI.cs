/*
 * Opens the ZoneDialog modally for the current application and disposes it on close; a read-only
 * active document ends the command with Succeeded before any dialog appears.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdZoneUI : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            if (commandData.Application.ActiveUIDocument.Document.IsReadOnly) return Result.Succeeded;

            using (var zoneApp = new ZoneApp.ZoneDialog(commandData.Application))
            {
                zoneApp.ShowDialog();
            }
            return Result.Succeeded;
        }
    }
}
