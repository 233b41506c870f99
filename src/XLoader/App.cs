using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using XLoader.Areas;


namespace XLoader
{
	/// <summary>
	/// Ribbon setup on Revit startup. ActiveFeatureID is readonly, so exactly one of the feature
	/// blocks below adds buttons.
	/// </summary>
	internal class App : IExternalApplication
	{
		/// <summary>
		/// Active Feature
		/// </summary>
		private readonly LabFeatureId ActiveFeatureID = LabFeatureId.NorvaNor;

		/// <summary>
		/// Main ribbon panel for commands
		/// </summary>
		private readonly string XPanelName = "Telsatra Labs";

		/// <summary>
		/// Reference to our assembly
		/// </summary>
		private readonly Assembly dllAssembly = Assembly.GetExecutingAssembly();

		/// <summary>
		/// Initialize the App class on Revit startup
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public Result OnStartup( UIControlledApplication a )
		{
			// Room area calculations for NS3940 Bolig
			if(ActiveFeatureID == LabFeatureId.TelsatraLabsArea)
			{
				// Get or create the RibbonPanel
				RibbonPanel panel = XUtils.GetOrCreateRibbonPanel( a, "NS3940 Bolig" );

				// Add the Area Calculation button
				BitmapFrame imgSource = BitmapFrame.Create( dllAssembly.GetManifestResourceStream( "XLoader.Icons.SyncRoomArea.png" ) );
				// The PushButton out value is discarded because the buttons need no later changes.
				XUtils.AddPushButton( panel, typeof( CmdAreaCalculation ), out PushButton _, "Calculation", imgSource, "" );

				// Add the Isolate Areas and Rooms button
				BitmapFrame img = BitmapFrame.Create( dllAssembly.GetManifestResourceStream( "XLoader.Icons.isolate_area.jpg" ) );
				XUtils.AddPushButton( panel, typeof( CmdHideOtherAreasAndRooms ), out PushButton _, "Isolate\nZones", img, "" );
			}

			// Zone Calculation, Visualize and Isolate
			if(ActiveFeatureID == LabFeatureId.TelsatraLabsZone)
			{
				// The panel is named after the enum value itself, so renaming that member renames
				// the panel.
				RibbonPanel parentPanel = XUtils.GetOrCreateRibbonPanel( a, LabFeatureId.TelsatraLabsZone.ToString() );

				// open UI
				BitmapFrame bitmapImage = BitmapFrame.Create( dllAssembly.GetManifestResourceStream( "XLoader.Icons.division_horizontal.png" ) );
				XUtils.AddPushButton( parentPanel, typeof( CmdZoneUI ), out PushButton _, "Zones", bitmapImage, "" );
				// Both buttons share one icon.
				XUtils.AddPushButton( parentPanel, typeof( CmdZoneVisualizeUI ), out PushButton _, "Visualize", bitmapImage, "" );
			}

			// Export Excel Schedule Template
			if(ActiveFeatureID == LabFeatureId.TelsatraLabsExcel)
			{
				// Panel (tab) name
				RibbonPanel panel = XUtils.GetOrCreateRibbonPanel( a, XPanelName );

				// Add Icon and Button to UIApp
				// image from http://www.iconarchive.com/show/must-have-icons-by-hopstarter/Programming-Microsoft-Excel-icon.html
				BitmapFrame bimg_excel = BitmapFrame.Create(dllAssembly.GetManifestResourceStream("XLoader.Icons.microsoft-excel-32.png")); 
				XUtils.AddPushButton( panel, typeof( CmdExportSchedules ), out PushButton _, "Export", bimg_excel, "Export schedules to Excel using Excel templates" );
			}

			// Sheet Inventory from Schedules
			if(ActiveFeatureID == LabFeatureId.TelsatraLabsInventory)
			{
				// Panel (tab) name
				RibbonPanel panel = XUtils.GetOrCreateRibbonPanel(a, XPanelName);

				// Create the dictionary of commands
				var cmds = new Dictionary<string, Type>()
				{{ "SheetSchedules", typeof( CmdCreateRoomSheets ) }, { "Itemize <Varies>", typeof( CmdItemizeVaries ) }};

				// Create the pulldown with the commands
				PulldownButton pdBtn = XUtils.AddPullDownButtons( panel, cmds, "Inventory", null, "" );

				// Add Icon to Pulldown
				BitmapFrame bimg_SheetSchedules = BitmapFrame.Create(dllAssembly.GetManifestResourceStream("XLoader.Icons.SheetSchedules.png")); 
				// Only the pulldown gets an image, since it is created with a null image.
				pdBtn.LargeImage = bimg_SheetSchedules;
			}

			// General Tools
			if(ActiveFeatureID == LabFeatureId.NorvaNor)
			{
				RibbonPanel panel =
					XUtils.GetOrCreateRibbonPanel( a, XPanelName );

				// Passing a null image gives a button with a text label only.
				XUtils.AddPushButton( panel, typeof( CmdConvertProvisionToOpening ), out PushButton _, "Convert\nProvision", null, "Convert ProvisionForVoid to OpeningByFace" );
			}

			return Result.Succeeded;
		}

		public Result OnShutdown( UIControlledApplication a )
		{
			return Result.Succeeded;
		}
	}
}
