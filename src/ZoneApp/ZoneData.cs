using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace ZoneApp
{
    /// <summary>
    ///     Модель данных для Zone
    /// </summary>
    public class ZoneData
    {
        /// <summary>
        /// The Revit element for the zone itself; no other member is set from it in this class.
        /// </summary>
        public Element Zone { get; set; }
        public CurveLoop ZoneBottomBoundary { get; set; }
        public CurveLoop ZoneTopBoundary { get; set; }
        /// <summary>
        /// Starts as an empty list so callers can add pairs without a null check.
        /// </summary>
        public List<ParameterPair> ParameterPair { get; set; } = new List<ParameterPair>();
        public Outline Outline { get; set; }
        public BoundingBoxXYZ BoundingBox { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Private and never read or written here, so nothing outside this class can fill it.
        /// </summary>
        private List<ElementData> Elements { get; set; } = new List<ElementData>();
        /// <summary>
        ///     Список Id элементов в Zone
        /// </summary>
        public List<ElementId> ElementIdsInside { get; set; } = new List<ElementId>();
        /// <summary>
        ///     Список Id элементов в Zone которые повторяются
        /// </summary>
        public List<ElementId> ElementIdsIntersect { get; set; } = new List<ElementId>();
        /// <summary>
        ///     Список элементов в Zone которые повторяются
        /// </summary>
        public List<ElementId> ElementsIntersect { get; set; } = new List<ElementId>();
        /// <summary>
        /// Holds whole elements rather than ids, unlike the other element lists.
        /// </summary>
        public List<Element> ForPostProcess { get; set; } = new List<Element>();
    }
}
