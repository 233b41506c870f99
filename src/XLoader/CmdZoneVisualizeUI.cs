/*
 * Shows the VisualizeZones window modally for the current application and disposes it after it
 * closes; when the active document is read-only it returns Succeeded without opening the window.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdZoneVisualizeUI : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            if (commandData.Application.ActiveUIDocument.Document.IsReadOnly) return Result.Succeeded;

            using (var wnd = new XLoader.Zone.VisualizeZones(commandData.Application))
            {
                wnd.ShowDialog();
            }

            return Result.Succeeded;
        }
    }
}
