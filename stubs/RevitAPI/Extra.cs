// Stand-in for the host's rarer types the add-in names: design options, links status, topography, MEP curves,
// global parameters, copy/move utilities, adaptive families, panel schedules and IFC helpers.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DesignOption : Element { public DesignOption(Document d) : base(d) { } public bool IsPrimary { get; set; } = true; }
    public class TopographySurface : Element
    {
        public TopographySurface(Document d) : base(d) { }
        public bool IsSiteSubRegion { get; set; }
        public SiteSubRegion AsSiteSubRegion() => new SiteSubRegion { Boundary = Boundary };
        public List<CurveLoop> Boundary { get; } = new List<CurveLoop>();
    }
    public class SiteSubRegion { internal List<CurveLoop> Boundary; public IList<CurveLoop> GetBoundary() => Boundary; }
    public class BuildingPad : Element { public BuildingPad(Document d) : base(d) { } public List<CurveLoop> Boundary { get; } = new List<CurveLoop>(); public IList<CurveLoop> GetBoundary() => Boundary; }
    public class ExtrusionRoof : RoofBase { public ExtrusionRoof(Document d) : base(d) { } }
    public class MEPCurve : Element { public MEPCurve(Document d) : base(d) { } public Level ReferenceLevel => Document.GetElement(LevelId) as Level; }
    public class ParameterValue { }
    public class StringParameterValue : ParameterValue { public StringParameterValue(string v) { Value = v; } public string Value { get; set; } }
    public class GlobalParameter : Element
    {
        public GlobalParameter(Document d) : base(d) { }
        public ParameterValue Value { get; set; }
        public ParameterValue GetValue() => Value;
    }
    public static class GlobalParametersManager
    {
        public static ElementId FindByName(Document doc, string name) => doc.Elements.OfType<GlobalParameter>().FirstOrDefault(g => g.Name == name)?.Id ?? ElementId.InvalidElementId;
    }
    public class CopyPasteOptions { }
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document doc, ElementId id, XYZ translation)
        {
            doc.CheckModifiable();
            var e = doc.GetElement(id);
            if (e.Location is LocationPoint lp) lp.Point += translation;
            if (e is ScheduleSheetInstance s) s.Point += translation;
            if (e.Box != null) e.Box = new BoundingBoxXYZ(e.Box.Min + translation, e.Box.Max + translation);
            doc.Changed("moved " + e.Name + " (" + id + ") by " + translation);
        }
        public static ICollection<ElementId> CopyElements(View source, ICollection<ElementId> ids, View target, Transform t, CopyPasteOptions o)
        {
            var doc = target.Document; doc.CheckModifiable();
            var copies = new List<ElementId>();
            foreach (var id in ids)
            {
                var e = source.Document.GetElement(id);
                var c = e is ImageInstance image ? new ImageInstance(doc) { Width = image.Width, Height = image.Height } : new Element(doc);
                c.Name = e.Name; c.Category = e.Category; c.TypeId = e.TypeId; c.OwnerViewId = target.Id; c.Box = e.Box;
                doc.Add(c); copies.Add(c.Id);
            }
            return copies;
        }
        public static ICollection<ElementId> CopyElements(Document source, ICollection<ElementId> ids, Document target, Transform t, CopyPasteOptions o)
        {
            target.CheckModifiable();
            var copies = new List<ElementId>();
            foreach (var id in ids) { var e = source.GetElement(id); var c = new Element(target) { Name = e.Name, Category = e.Category }; target.Add(c); copies.Add(c.Id); }
            return copies;
        }
    }
    public static class AdaptiveComponentFamilyUtils
    {
        public static void MakeAdaptivePoint(Document doc, ElementId refPointId, AdaptivePointType type) { }
    }
}

namespace Autodesk.Revit.DB.Structure { public class Truss : Element { public Truss(Document d) : base(d) { } } }
namespace Autodesk.Revit.DB.Electrical
{
    public class PanelScheduleView : TableView
    {
        public PanelScheduleView(Document d) : base(d) { }
        readonly PanelScheduleData data = new PanelScheduleData();
        public PanelScheduleData GetTableData() => data;
        internal override TableData Table => data;
    }
    public class PanelScheduleData : TableData
    {
        public bool IsHeaderSectionHidden { get; set; }
        public bool IsSummarySectionHidden { get; set; }
        public bool IsFooterSectionHidden { get; set; }
    }
}
namespace Autodesk.Revit.DB.IFC
{
    public static class ExporterIFCUtils
    {
        public static IList<CurveLoop> GetRoomBoundaryAsCurveLoopArray(SpatialElement e, SpatialElementBoundaryOptions o, bool sort) => e.LevelBoundary;
    }
}
