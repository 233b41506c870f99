using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace XLoader
{
    /// <summary>
    /// Extension methods the add-in calls on host geometry and colours.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Midpoint of Min and Max, in the box's own coordinates.
        /// </summary>
        public static XYZ Center(this BoundingBoxXYZ box) => (box.Min + box.Max) / 2;

        /// <summary>
        /// Mean of the loop's start points.
        /// </summary>
        public static XYZ Center(this CurveLoop loop)
        {
            var points = loop.ToPoints();
            return points.Aggregate(XYZ.Zero, (a, b) => a + b) / points.Count;
        }

        /// <summary>
        /// Start point of each curve, in loop order.
        /// </summary>
        public static List<XYZ> ToPoints(this CurveLoop loop) => loop.Select(c => c.GetEndPoint(0)).ToList();

        /// <summary>
        /// The loop's start points projected to XY.
        /// </summary>
        public static List<UV> ToUVPoints(this CurveLoop loop) => loop.ToPoints().Select(p => new UV(p.X, p.Y)).ToList();

        /// <summary>
        /// True within the tolerance that XUtils.IsZero uses.
        /// </summary>
        public static bool IsZero(this double value) => XUtils.IsZero(value);

        /// <summary>
        /// Mid grey, whatever the colour it is called on.
        /// </summary>
        public static Color Grey(this Color color) => new Color(128, 128, 128);
    }
}
