using Autodesk.Revit.DB;

namespace XLoader
{
    public static class BoundingBoxUtil
    {
        /// <summary>
        /// The box with its Transform applied, so Min and Max are model coordinates; null stays null.
        /// </summary>
        public static BoundingBoxXYZ BoundingBoxInModelCoordinate(BoundingBoxXYZ box) => XUtils.BoundingBoxInModelCoordinate(box);
    }
}
