using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace XLoader
{
    /// <summary>
    /// Lets the user pick only elements of the given class, or classes derived from it.
    /// </summary>
    public class PickFilter : ISelectionFilter
    {
        private readonly Type allowedType;

        public PickFilter(Type allowedType)
        {
            this.allowedType = allowedType;
        }

        public bool AllowElement(Element elem) => allowedType.IsInstanceOfType(elem);

        public bool AllowReference(Reference reference, XYZ position) => false;
    }

    /// <summary>
    /// The pick filter the schedule width command uses on sheets.
    /// </summary>
    public class RoomPickFilter : PickFilter
    {
        public RoomPickFilter(Type allowedType) : base(allowedType)
        {
        }
    }

    /// <summary>
    /// Lets through family instances of the ProvisionForVoid family, the ones the command converts
    /// to openings.
    /// </summary>
    public class ProvisionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) =>
            elem is FamilyInstance fi && fi.Symbol?.Family != null && fi.Symbol.Family.Name.Contains("ProvisionForVoid");

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
