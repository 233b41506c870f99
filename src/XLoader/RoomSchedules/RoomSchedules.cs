/*
 * Plain data holders for placing schedules on sheets: sheet-creation settings, placement points
 * for a titleblock, a schedule and an image, and schedule items that carry a filter value and the
 * height they will take on a sheet.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace XLoader.RoomSchedules
{
    public class ScheduleSheetSettings
    {
        public string SheetNumberStart { get; set; }

        public IList<FolderItemInfo> SheetBrowser { get; set; }

        public ScheduleFilterType FilterType { get; set; }

        public long FilterParameter { get; set; } = -1;

        public long TitleblockTypeID { get; set; } = -1;

        public long SourceScheduleID { get; set; } = -1;

        public long ScheduleTemplateID { get; set; } = -1;

        public int SchedulesOnRow { get; set; } = 1;

        public long SheetTemplateID { get; set; } = 1;
    }

    public class PlacementData
    {
        public XYZ TitleblockPoint { get; set; } = XYZ.Zero;

        public XYZ Schedule { get; set; } = XYZ.Zero;

        public ImageData Image { get; set; }
    }

    public class ImageData
    {
        public XYZ Point { get; set; } = XYZ.Zero;

        public XYZ Size { get; set; } = XYZ.Zero;

        public long ImageInstanceId { get; set; } = -1;

        /// <summary>
        /// Records the image's position as the center of its bounding box, measured in the view
        /// that owns the image, and its size as width and height in an XYZ with Z left at 0.
        /// </summary>
        public ImageData(ImageInstance image)
        {
            View view = image.Document.GetElement(image.OwnerViewId) as View;
            Point = image.get_BoundingBox(view).Center();
            Size = new XYZ(image.Width, image.Height, 0);
            ImageInstanceId = image.Id.Value;
        }
    }

    public class ScheduleItem
    {
        public ViewSchedule ViewSchedule { get; set;}

        public string FilterValue { get; set; }

        public long IdType { get; set; } = -1;

        public double TotalHeight { get; set; }

        /// <summary>
        /// TotalHeight is measured once here, so later edits to the schedule are not reflected in
        /// it.
        /// </summary>
        public ScheduleItem(ViewSchedule viewSchedule,string filterValue, long idType)
        {
            ViewSchedule = viewSchedule;
            FilterValue = filterValue;
            IdType = idType;
            GetTotalHeight();
        }

        private void GetTotalHeight()
        {
            // The height is the title plus the column header plus the sum of every body row; for
            // example, 0.02 + 0.01 + four rows of 0.005 gives 0.05.
            ScheduleHeightsOnSheet heightsOnSheet = ViewSchedule.GetScheduleHeightsOnSheet();
            TotalHeight = heightsOnSheet.TitleHeight + heightsOnSheet.ColumnHeaderHeight + heightsOnSheet.GetBodyRowHeights().Sum();
        }
    }
}
