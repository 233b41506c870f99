using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using XLoader.Areas;


namespace XLoader
{
	/// <summary>
	/// Rename Areas and Rooms based on Named Area boundaries
	/// </summary>
	[Transaction( TransactionMode.Manual )]
	public class CmdAreaCalculation : IExternalCommand
	{
		/// <summary>
		/// Rename Areas and Rooms based on Named Area boundaries
		/// </summary>
		/// <param name="commandData"></param>
		/// <param name="message"></param>
		/// <param name="elements"></param>
		/// <returns></returns>
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			// Shared parameters are set up before the dialog opens, so the dialog can use them.
			var aparutil = new AreaParameterUtil();
			aparutil.InitShared( doc );

			// The dialog is modal, and the command returns Succeeded whatever the user does in it.
			using(var cmAreaCal = new AreaCalculationUI( doc ))
			{
				cmAreaCal.ShowDialog();
			}

			return Result.Succeeded;
		}
	}
}
