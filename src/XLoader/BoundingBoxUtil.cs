using Autodesk.Revit.DB;

namespace XLoader
{
    public static class BoundingBoxUtil
    {
        /// <summary>
        /// The box with its Transform applied, so Min and Max are model coordinates; null stays null.
        /// </summary>
        public static BoundingBoxXYZ BoundingBoxInModelCoordinate(BoundingBoxXYZ box)
        {
            if (box == null)
            {
                return null;
            }
            var outline = new Outline(box.Transform.OfPoint(box.Min), box.Transform.OfPoint(box.Min));
            foreach (double x in new[] { box.Min.X, box.Max.X })
                foreach (double y in new[] { box.Min.Y, box.Max.Y })
                    foreach (double z in new[] { box.Min.Z, box.Max.Z })
                        outline.AddPoint(box.Transform.OfPoint(new XYZ(x, y, z)));
            return new BoundingBoxXYZ(outline.MinimumPoint, outline.MaximumPoint);
        }
    }
}
