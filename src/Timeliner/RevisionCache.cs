/*
 * Holds one revision's data for a sheet and a cloud: three element ids plus issue details, date
 * parts, sheet, view and cloud text, all as plain settable properties with no logic, so nothing
 * here keeps RevisionYear, RevisionWeek, RevisionYearWeek, RevisionDate or RevisionDay in step
 * with DateTime.
 */
using System;
using Autodesk.Revit.DB;
using ComponentModel = System.ComponentModel;


namespace Timeliner
{
	public class RevisionCache
	{
		/// <summary>
		/// Browsable(false) hides the id properties and SheetNumber from components that honor
		/// BrowsableAttribute, such as a PropertyGrid.
		/// </summary>
		[ComponentModel.Browsable( false )]
		public ElementId idRevision { get; set; }

		[ComponentModel.Browsable( false )]
		public ElementId idSheet { get; set; }

		[ComponentModel.Browsable( false )]
		public ElementId idCloud { get; set; }

		[ComponentModel.Browsable( true )]
		public bool Issued { get; set; }

		public string IssuedBy { get; set; }

		public string IssuedTo { get; set; }

		public DateTime DateTime { get; set; }

		public int RevisionYear { get; set; }

		public int RevisionWeek { get; set; }

		public string RevisionYearWeek { get; set; }

		public string RevisionDate { get; set; }

		public string RevisionDay { get; set; }

		[ComponentModel.Browsable( false )]
		public string SheetNumber { get; set; }

		public string Description { get; set; }

		public string SheetName { get; set; }

		public string OwnerViewName { get; set; }

		public string RevisionIndex { get; set; }

		public string RevisionNumber { get; set; }

		public string CloudMark { get; set; }

		public string CloudComments { get; set; }
	}
}
