using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ZoneApp
{
    /// <summary>
    /// Point-in-polygon test in the XY plane by ray casting.
    /// </summary>
    public class PointInPoly
    {
        /// <summary>
        /// True when the point lies inside the closed polygon; the last point joins the first.
        /// </summary>
        public bool PolygonContains(List<UV> polygon, UV point)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                if ((polygon[i].V > point.V) != (polygon[j].V > point.V)
                    && point.U < (polygon[j].U - polygon[i].U) * (point.V - polygon[i].V) / (polygon[j].V - polygon[i].V) + polygon[i].U)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
