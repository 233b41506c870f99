// Stand-in for the host's model elements: families, floors, openings, levels, rooms, areas, lines, revisions,
// materials, shapes and the factory that creates them. Only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Family : Element { public Family(Document d) : base(d) { } public bool IsInPlace { get; set; } public Category FamilyCategory { get; set; } public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id)); }
    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Document d) : base(d) { }
        public Family Family { get; set; }
        public bool IsActive { get; set; } = true;
        public void Activate() => IsActive = true;
    }
    public class FamilyInstance : Element
    {
        public FamilyInstance(Document d) : base(d) { }
        public FamilySymbol Symbol { get => Document.GetElement(TypeId) as FamilySymbol; set => TypeId = value.Id; }
        public Element Host => Document.GetElement(HostId);
        public Level Level => Document.GetElement(LevelId) as Level;
        public XYZ FacingOrientation { get; set; } = XYZ.BasisY;
        public XYZ HandOrientation { get; set; } = XYZ.BasisX;
        public Room Room => null;
        public Transform GetTransform() => Transform.CreateTranslation((Location as LocationPoint)?.Point ?? XYZ.Zero);
        public ICollection<ElementId> GetSubComponentIds() => new List<ElementId>();
        public Element SuperComponent => null;
    }
    public class AnnotationSymbol : FamilyInstance { public AnnotationSymbol(Document d) : base(d) { } }
    public class Floor : HostObject { public Floor(Document d) : base(d) { } }
    public class Ceiling : Element { public Ceiling(Document d) : base(d) { } }
    public class RoofBase : Element { public RoofBase(Document d) : base(d) { } }
    public class Wall : HostObject { public Wall(Document d) : base(d) { } public WallType WallType => Document.GetElement(TypeId) as WallType; public double Width { get; set; } }
    public class WallType : ElementType { public WallType(Document d) : base(d) { } public WallFunction Function { get; set; } public WallKind Kind { get; set; } public double Width { get; set; } }
    public class HostObject : Element { public HostObject(Document d) : base(d) { } }
    public class Opening : Element
    {
        public Opening(Document d) : base(d) { }
        public Element Host => Document.GetElement(HostId);
        public CurveArray BoundaryCurves { get; set; }
        public bool IsRectBoundary => false;
    }
    public class Level : Element
    {
        public Level(Document d) : base(d) { }
        public double Elevation { get; set; }
        public double ProjectElevation => Elevation;
        public Reference GetPlaneReference() => new Reference(this);
        public IList<Curve> GetCurvesInView(DatumExtentType t, View view) => new List<Curve>();
    }
    public class Material : Element
    {
        public Material(Document d) : base(d) { }
        public Color Color { get; set; } = new Color(127, 127, 127);
        public int Transparency { get; set; }
        public bool UseRenderAppearanceForShading { get; set; }
        public ElementId SurfaceForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; set; }
        public static ElementId Create(Document doc, string name) { doc.CheckModifiable(); var m = new Material(doc) { Name = name }; doc.Add(m); return m.Id; }
        public static bool IsNameUnique(Document doc, string name) => !doc.Elements.OfType<Material>().Any(m => m.Name == name);
    }
    public class GraphicsStyle : Element { public GraphicsStyle(Document d) : base(d) { } public Category GraphicsStyleCategory { get; set; } public GraphicsStyleType GraphicsStyleType { get; set; } }
    public class SketchPlane : Element
    {
        public SketchPlane(Document d) : base(d) { }
        public Plane Plane { get; set; }
        public Plane GetPlane() => Plane;
        public static SketchPlane Create(Document doc, Plane plane) { var s = new SketchPlane(doc) { Plane = plane }; doc.Add(s); return s; }
        public static SketchPlane Create(Document doc, Reference r) => Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
        public static SketchPlane Create(Document doc, ElementId levelId) => Create(doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, (doc.GetElement(levelId) as Level)?.Elevation ?? 0)));
    }

    public class CurveElement : Element
    {
        public CurveElement(Document d) : base(d) { }
        public Curve GeometryCurve { get => (Location as LocationCurve)?.Curve; set => Location = new LocationCurve { Curve = value }; }
        public Element LineStyle { get; set; }
        public SketchPlane SketchPlane { get; set; }
        public CurveElementType CurveElementType => CurveElementType.ModelCurve;
        public ICollection<ElementId> GetLineStyleIds() => Document.Elements.OfType<GraphicsStyle>().Select(g => g.Id).ToList();
        public bool IsReferenceLine { get; set; }
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (GeometryCurve == null) return base.get_BoundingBox(view);
            var o = new Outline(GeometryCurve.GetEndPoint(0), GeometryCurve.GetEndPoint(0)); o.AddPoint(GeometryCurve.GetEndPoint(1));
            return new BoundingBoxXYZ(o.MinimumPoint, o.MaximumPoint);
        }
    }
    public class ModelCurve : CurveElement { public ModelCurve(Document d) : base(d) { } }
    public class ModelLine : ModelCurve { public ModelLine(Document d) : base(d) { } }
    public class DetailCurve : CurveElement { public DetailCurve(Document d) : base(d) { } }
    public class DetailLine : DetailCurve { public DetailLine(Document d) : base(d) { } }
    public class CurveByPoints : CurveElement { public CurveByPoints(Document d) : base(d) { } }
    public class Form : Element { public Form(Document d) : base(d) { } public bool AreProfilesConstrained { get; set; } }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }
    public class BoundarySegment
    {
        readonly Curve curve;
        public BoundarySegment(Curve c, ElementId e) { curve = c; ElementId = e; }
        public Curve GetCurve() => curve;
        public ElementId ElementId { get; }
    }
    /// <summary>A room or area: a level, a boundary loop and a height.</summary>
    public class SpatialElement : Element
    {
        public SpatialElement(Document d) : base(d) { }
        public List<CurveLoop> Boundary { get; } = new List<CurveLoop>();
        public double Height { get; set; } = 10;
        public string Number { get; set; } = "";
        public Level Level => Document.GetElement(LevelId) as Level;
        public double Area => Boundary.Sum(l => l.SignedArea()) is double a ? Math.Abs(a) : 0;
        public double Perimeter => Boundary.Sum(l => l.GetExactLength());
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary.Select(l => (IList<BoundarySegment>)l.Select(c => new BoundarySegment(c, ElementId.InvalidElementId)).ToList()).ToList();
        public Location LocationPointOrNull => Location;
        /// <summary>The boundary loops moved up to the room's level.</summary>
        internal IList<CurveLoop> LevelBoundary => Boundary.Select(l => CurveLoop.CreateViaTransform(l, Transform.CreateTranslation(new XYZ(0, 0, (Level?.Elevation ?? 0) - l.First().GetEndPoint(0).Z)))).ToList();
        internal Solid Shape => Boundary.Count == 0 ? null : Solid.Extrude(LevelBoundary[0], XYZ.BasisZ, Height);
        public override GeometryElement get_Geometry(Options options) => Shape == null ? base.get_Geometry(options) : new GeometryElement(Shape);
        public override BoundingBoxXYZ get_BoundingBox(View view) => Shape?.GetBoundingBox() ?? base.get_BoundingBox(view);
        public bool IsPointInRoom(XYZ p) => Shape != null && Shape.Contains(p);
    }
    public class Area : SpatialElement { public Area(Document d) : base(d) { } public bool IsGrossInterior { get; set; } public AreaScheme AreaScheme { get; set; } }
    public class AreaScheme : Element { public AreaScheme(Document d) : base(d) { } public bool IsGrossBuildingArea { get; set; } }

    public class DirectShape : Element
    {
        public DirectShape(Document d) : base(d) { }
        public string ApplicationId { get; set; } = "";
        public string ApplicationDataId { get; set; } = "";
        public static DirectShape CreateElement(Document doc, ElementId categoryId)
        {
            doc.CheckModifiable();
            var s = new DirectShape(doc) { Category = Category.GetCategory(doc, categoryId), Name = "Direct Shape" };
            // Every model element has Comments in the host.
            s.AddParameter(InternalDefinition.BuiltIn(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, SpecTypeId.String.Text), StorageType.String, null);
            doc.Add(s);
            return s;
        }
        public void SetShape(IList<GeometryObject> shape) { Geometry = new GeometryElement(shape.ToArray()); Document.Changed("set shape of " + Id + " (" + shape.Count + " objects)"); }
        public void SetName(string name) => Name = name;
        public void SetTypeId(ElementId id) => TypeId = id;
    }

    public class FilledRegion : Element
    {
        public FilledRegion(Document d) : base(d) { }
        public static FilledRegion Create(Document doc, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            doc.CheckModifiable();
            var r = new FilledRegion(doc) { TypeId = typeId, OwnerViewId = viewId, Name = "Filled region" };
            r.Boundaries.AddRange(boundaries);
            doc.Add(r);
            return r;
        }
        public List<CurveLoop> Boundaries { get; } = new List<CurveLoop>();
        public IList<CurveLoop> GetBoundaries() => Boundaries;
    }
    public class FilledRegionType : ElementType { public FilledRegionType(Document d) : base(d) { } public Color ForegroundPatternColor { get; set; } public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId; }

    public class TextNoteType : ElementType { public TextNoteType(Document d) : base(d) { } }
    public class TextNoteOptions
    {
        public TextNoteOptions() { }
        public TextNoteOptions(ElementId typeId) { TypeId = typeId; }
        public ElementId TypeId { get; set; }
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public VerticalTextAlignment VerticalAlignment { get; set; }
        public double Rotation { get; set; }
    }
    public class TextElement : Element { public TextElement(Document d) : base(d) { } public string Text { get; set; } = ""; public XYZ Coord { get; set; } public double Width { get; set; } }
    public class TextNote : TextElement
    {
        public TextNote(Document d) : base(d) { }
        public TextNoteType TextNoteType => Document.GetElement(TypeId) as TextNoteType;
        public static TextNote Create(Document doc, ElementId viewId, XYZ position, string text, ElementId typeId) => Create(doc, viewId, position, text, new TextNoteOptions(typeId));
        public static TextNote Create(Document doc, ElementId viewId, XYZ position, string text, TextNoteOptions options)
        {
            doc.CheckModifiable();
            var t = new TextNote(doc) { OwnerViewId = viewId, Coord = position, Text = text, TypeId = options.TypeId, Name = text };
            doc.Add(t);
            return t;
        }
        public static TextNote Create(Document doc, ElementId viewId, XYZ position, double width, string text, TextNoteOptions options) { var t = Create(doc, viewId, position, text, options); t.Width = width; return t; }
    }

    public class ImageType : ElementType
    {
        public ImageType(Document d) : base(d) { }
        public string Path { get; set; }
        public static ImageType Create(Document doc, ImageTypeOptions options) { doc.CheckModifiable(); var t = new ImageType(doc) { Path = options.Path, Name = System.IO.Path.GetFileName(options.Path) }; doc.Add(t); return t; }
    }
    public class ImageTypeOptions
    {
        public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource source) { Path = path; }
        public string Path { get; set; }
    }
    public class ImagePlacementOptions
    {
        public ImagePlacementOptions() { }
        public ImagePlacementOptions(XYZ location, BoxPlacement placement) { Location = location; }
        public XYZ Location { get; set; }
    }
    public class ImageInstance : Element
    {
        public ImageInstance(Document d) : base(d) { }
        public double Width { get; set; } public double Height { get; set; }
        public static ImageInstance Create(Document doc, View view, ElementId typeId, ImagePlacementOptions options) { doc.CheckModifiable(); var i = new ImageInstance(doc) { OwnerViewId = view.Id, TypeId = typeId, Name = "Image", Category = Category.GetCategory(doc, BuiltInCategory.OST_RasterImages), Location = new LocationPoint { Point = options.Location } }; doc.Add(i); return i; }
    }

    public class Revision : Element
    {
        public Revision(Document d) : base(d) { }
        public string Description { get; set; } = "";
        public string RevisionDate { get; set; } = "";
        public string IssuedBy { get; set; } = "";
        public string IssuedTo { get; set; } = "";
        public bool Issued { get; set; }
        public int SequenceNumber { get; set; }
        public string RevisionNumber => SequenceNumber.ToString();
        public RevisionVisibility Visibility { get; set; } = RevisionVisibility.CloudAndTagVisible;
        public static Revision Create(Document doc) { doc.CheckModifiable(); var r = new Revision(doc) { SequenceNumber = GetAllRevisionIds(doc).Count + 1, Name = "Revision" }; doc.Add(r); return r; }
        public static IList<ElementId> GetAllRevisionIds(Document doc) => doc.Elements.OfType<Revision>().OrderBy(r => r.SequenceNumber).Select(r => r.Id).ToList();
    }
    public class RevisionCloud : Element
    {
        public RevisionCloud(Document d) : base(d) { }
        public ElementId RevisionId { get; set; } = ElementId.InvalidElementId;
        public ISet<ElementId> GetSheetIds()
        {
            var owner = Document.GetElement(OwnerViewId);
            if (owner is ViewSheet) return new HashSet<ElementId> { owner.Id };
            return new HashSet<ElementId>(Document.Elements.OfType<ViewSheet>().Where(s => s.GetAllPlacedViews().Contains(OwnerViewId)).Select(s => s.Id));
        }
    }
    public class RevisionSettings : Element
    {
        public RevisionSettings(Document d) : base(d) { }
        public RevisionNumbering RevisionNumbering { get; set; }
        public static RevisionSettings GetRevisionSettings(Document doc) => doc.Elements.OfType<RevisionSettings>().FirstOrDefault() ?? new RevisionSettings(doc);
    }

    public class AreaVolumeSettings : Element
    {
        public AreaVolumeSettings(Document d) : base(d) { }
        public bool ComputeVolumes { get; set; }
        public static AreaVolumeSettings GetAreaVolumeSettings(Document doc) => doc.Elements.OfType<AreaVolumeSettings>().FirstOrDefault() ?? new AreaVolumeSettings(doc);
        public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType t) => SpatialElementBoundaryLocation.Finish;
    }

    public class ParameterElement : Element
    {
        public ParameterElement(Document d) : base(d) { }
        public InternalDefinition Definition { get; set; }
        public InternalDefinition GetDefinition() => Definition;
    }
    public class SharedParameterElement : ParameterElement
    {
        public SharedParameterElement(Document d) : base(d) { }
        public Guid GuidValue { get; set; }
        public static SharedParameterElement Lookup(Document doc, Guid guid) => doc.Elements.OfType<SharedParameterElement>().FirstOrDefault(p => p.GuidValue == guid);
    }

    public class RevitLinkInstance : Instance
    {
        public RevitLinkInstance(Document d) : base(d) { }
        public Document LinkDocument { get; set; }
        public Document GetLinkDocument() => LinkDocument;
    }
    public class Instance : Element
    {
        public Instance(Document d) : base(d) { }
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTotalTransform() => Transform;
        public Transform GetTransform() => Transform;
    }
    public class RevitLinkType : ElementType
    {
        public RevitLinkType(Document d) : base(d) { }
        public bool LocallyUnloaded { get; set; }
        public bool IsExternalFileReference() => true;
        public ExternalFileReference GetExternalFileReference() => new ExternalFileReference { Status = LocallyUnloaded ? LinkedFileStatus.Unloaded : LinkedFileStatus.Loaded };
    }
    public class ExternalFileReference { internal LinkedFileStatus Status; public LinkedFileStatus GetLinkedFileStatus() => Status; }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameter p) => string.Join(" ", p.ToString().Split('_').Select(w => w.Substring(0, 1) + w.Substring(1).ToLowerInvariant()));
        public static string GetLabelFor(BuiltInCategory c) => c.ToString().Replace("OST_", "");
        public static string GetLabelForSpec(ForgeTypeId t) => t.TypeId;
        public static string GetLabelForGroup(ForgeTypeId t) => t.TypeId;
        public static string GetLabelForUnit(ForgeTypeId t) => t.TypeId;
    }

    public static class UnitUtils
    {
        const double FootInMeters = 0.3048;
        public static double ConvertToInternalUnits(double v, ForgeTypeId unit) => unit == UnitTypeId.Millimeters ? v / (FootInMeters * 1000) : unit == UnitTypeId.Meters ? v / FootInMeters : unit == UnitTypeId.SquareMeters ? v / (FootInMeters * FootInMeters) : v;
        public static double ConvertFromInternalUnits(double v, ForgeTypeId unit) => unit == UnitTypeId.Millimeters ? v * FootInMeters * 1000 : unit == UnitTypeId.Meters ? v * FootInMeters : unit == UnitTypeId.SquareMeters ? v * FootInMeters * FootInMeters : v;
    }

    public static class WorksharingUtils
    {
        public static CheckoutStatus GetCheckoutStatus(Document doc, ElementId id) => CheckoutStatus.OwnedByCurrentUser;
        public static CheckoutStatus GetCheckoutStatus(Document doc, ElementId id, out string owner) { owner = ""; return CheckoutStatus.OwnedByCurrentUser; }
        public static ModelUpdatesStatus GetModelUpdatesStatus(Document doc, ElementId id) => ModelUpdatesStatus.CurrentWithCentral;
    }

    public static class AdaptiveComponentInstanceUtils
    {
        public static FamilyInstance CreateAdaptiveComponentInstance(Document doc, FamilySymbol symbol)
        {
            doc.CheckModifiable();
            var f = new FamilyInstance(doc) { TypeId = symbol.Id, Name = symbol.Name, Category = symbol.Category };
            doc.Add(f);
            return f;
        }
        public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance f) => new List<ElementId>();
    }

    public static class ExporterIFCUtils_Unused
    {
        public static IList<CurveLoop> GetRoomBoundaryAsCurveLoopArray(SpatialElement e, SpatialElementBoundaryOptions o, bool sort) => e.Boundary;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement { public Room(Document d) : base(d) { } public double UnboundedHeight => Height; public double Volume => Area * Height; }
    public class Stairs : Element { public Stairs(Document d) : base(d) { } }
}

namespace Autodesk.Revit.DB.Mechanical { public class Space : SpatialElement { public Space(Document d) : base(d) { } } public class Duct : Element { public Duct(Document d) : base(d) { } } }
namespace Autodesk.Revit.DB.Plumbing { public class Pipe : Element { public Pipe(Document d) : base(d) { } } }
namespace Autodesk.Revit.DB.Electrical { public class CableTray : Element { public CableTray(Document d) : base(d) { } } public class Conduit : Element { public Conduit(Document d) : base(d) { } } }
namespace Autodesk.Revit.DB.Structure { public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming } }
