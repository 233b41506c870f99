using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace XLoader
{
	[Transaction( TransactionMode.Manual )]
	public class CmdExportSchedules : IExternalCommand
	{
		/// <summary>
		/// Export schedules to an Excel workbook using source templates
		/// </summary>
		/// <param name="commandData"></param>
		/// <param name="message"></param>
		/// <param name="elements"></param>
		/// <returns></returns>
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			// The dialog is disposed after it closes because of the using block.
			using(var exportTableUi = new ExportTableUI( commandData.Application.ActiveUIDocument ))
			{
				exportTableUi.ShowDialog();
			}

			return Result.Succeeded;
		}
	}
}
