/*
 * Opens the RevisionViewer dialog modally for the current application, but returns Succeeded
 * without showing anything when the active document is read-only.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdRevisionsUI : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {
            if (commandData.Application.ActiveUIDocument.Document.IsReadOnly) return Result.Succeeded;

            using (var wnd = new Timeliner.RevisionViewer(commandData.Application))
            {
                wnd.ShowDialog();
            }

            return Result.Succeeded;
        }
    }
}
