/*
 * Pairs a Revit element with an XYZ point, set through the two-argument constructor or assigned
 * afterwards.
 */
using Autodesk.Revit.DB;

namespace ZoneApp
{
    /// <summary>
    ///     Модель данных для Element
    /// </summary>
    public class ElementData
    {
        public Element Element { get; set; }
        public XYZ Point { get; set; }

        /// <summary>
        /// Leaves both properties null until they are assigned.
        /// </summary>
        public ElementData()
        {

        }

        /// <summary>
        /// Stores both arguments as given, without null checks.
        /// </summary>
        public ElementData(Element element, XYZ point)
        {
            Element = element;
            Point = point;
        }
    }
}
