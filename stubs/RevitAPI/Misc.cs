// Stand-in for the host's small value types, enums, parameter bindings, the creation factories and the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Color
    {
        public Color(byte r, byte g, byte b) { Red = r; Green = g; Blue = b; }
        public byte Red { get; set; } public byte Green { get; set; } public byte Blue { get; set; }
        public bool IsValid => true;
        public static Color InvalidColorValue => new Color(0, 0, 0);
        public override string ToString() => $"RGB {Red}-{Green}-{Blue}";
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string id) { TypeId = id; }
        public ForgeTypeId() : this("") { }
        public string TypeId { get; }
        public bool Empty() => TypeId == "";
        public override bool Equals(object obj) => obj is ForgeTypeId f && f.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }
    public static class SpecTypeId
    {
        public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
        public static ForgeTypeId Distance { get; } = new ForgeTypeId("spec:distance");
        public static ForgeTypeId Number { get; } = new ForgeTypeId("spec:number");
        public static ForgeTypeId Int { get; } = new ForgeTypeId("spec:int");
        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("spec:string.text");
            public static ForgeTypeId MultilineText { get; } = new ForgeTypeId("spec:string.multilineText");
        }
        public static class Boolean { public static ForgeTypeId YesNo { get; } = new ForgeTypeId("spec:bool.yesNo"); }
    }
    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("unit:meters");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("unit:squareMeters");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("unit:feet");
    }
    public static class GroupTypeId
    {
        public static ForgeTypeId Area { get; } = new ForgeTypeId("group:area");
        public static ForgeTypeId Ifc { get; } = new ForgeTypeId("group:ifc");
        public static ForgeTypeId Data { get; } = new ForgeTypeId("group:data");
        public static ForgeTypeId Text { get; } = new ForgeTypeId("group:text");
    }

    public class CategorySet : IEnumerable<Category>
    {
        readonly List<Category> items = new List<Category>();
        public bool Insert(Category c) { if (items.Contains(c)) return false; items.Add(c); return true; }
        public bool Contains(Category c) => items.Contains(c);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public abstract class Binding { }
    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet c) { Categories = c; }
        public CategorySet Categories { get; set; }
    }
    public class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet c) : base(c) { } public InstanceBinding() : base(new CategorySet()) { } }
    public class TypeBinding : ElementBinding { public TypeBinding(CategorySet c) : base(c) { } public TypeBinding() : base(new CategorySet()) { } }

    /// <summary>Definitions bound to categories; binding a definition adds its parameter to those categories' elements.</summary>
    public class BindingMap : IEnumerable<KeyValuePair<Definition, Binding>>
    {
        readonly Dictionary<Definition, Binding> map = new Dictionary<Definition, Binding>();
        readonly Document doc;
        internal BindingMap(Document d) { doc = d; }
        /// <summary>Gives each element of the bound categories the parameter, as the host does.</summary>
        void Apply(Definition d, Binding b)
        {
            doc.CheckModifiable();
            var spe = doc.Elements.OfType<SharedParameterElement>().FirstOrDefault(p => p.Name == d.Name);
            if (spe == null)
            {
                spe = new SharedParameterElement(doc) { Name = d.Name, GuidValue = (d as ExternalDefinition)?.GUID ?? Guid.NewGuid(), Definition = new InternalDefinition { Name = d.Name, DataType = d.GetDataType() } };
                spe.Definition.Id = spe.Id;
                doc.Add(spe);
            }
            var t = d.GetDataType();
            var storage = t == SpecTypeId.String.Text || t == SpecTypeId.String.MultilineText ? StorageType.String : t == SpecTypeId.Boolean.YesNo || t == SpecTypeId.Int ? StorageType.Integer : StorageType.Double;
            var cats = new HashSet<ElementId>(((ElementBinding)b).Categories.Select(c => c.Id));
            foreach (var e in doc.Elements.Where(e => e.Category != null && cats.Contains(e.Category.Id) && e.LookupParameter(d.Name) == null && (b is TypeBinding) == (e is ElementType)).ToList())
                e.AddParameter(spe.Definition, storage, null).GUID = spe.GuidValue;
            doc.Changed("bound parameter " + d.Name);
        }
        public Binding this[Definition d] { get => map.TryGetValue(d, out var b) ? b : map.FirstOrDefault(x => x.Key.Name == d.Name).Value; }
        public bool Contains(Definition d) => this[d] != null;
        public bool Insert(Definition d, Binding b) { if (Contains(d)) return false; map[d] = b; Apply(d, b); return true; }
        public bool Insert(Definition d, Binding b, ForgeTypeId group) => Insert(d, b);
        public bool ReInsert(Definition d, Binding b) { map[d] = b; Apply(d, b); return true; }
        public bool ReInsert(Definition d, Binding b, ForgeTypeId group) => ReInsert(d, b);
        public bool Remove(Definition d) => map.Remove(d);
        public int Size => map.Count;
        public IEnumerator<KeyValuePair<Definition, Binding>> GetEnumerator() => map.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(map.ToList());
    }
    public class DefinitionBindingMapIterator
    {
        readonly List<KeyValuePair<Definition, Binding>> items; int i = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> l) { items = l; }
        public bool MoveNext() => ++i < items.Count;
        public void Reset() => i = -1;
        public Definition Key => items[i].Key;
        public Binding Current => items[i].Value;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId type) { Name = name; Type = type; }
        public string Name { get; set; } public ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
        public bool UserModifiable { get; set; } = true;
        public string Description { get; set; } = "";
    }
    public class Definitions : IEnumerable<Definition>
    {
        internal DefinitionGroup owner;
        readonly List<Definition> items = new List<Definition>();
        public Definition this[string name] => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions o) { var d = new ExternalDefinition { Name = o.Name, DataType = o.Type, GUID = o.GUID, Visible = o.Visible, Description = o.Description, OwnerGroup = owner }; items.Add(d); return d; }
        public int Size => items.Count;
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class DefinitionGroup
    {
        public DefinitionGroup(string name) { Name = name; Definitions = new Definitions { owner = this }; }
        public string Name { get; }
        public Definitions Definitions { get; }
    }
    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        public DefinitionGroup this[string name] => items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name) { var g = new DefinitionGroup(name); items.Add(g); return g; }
        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class DefinitionFile
    {
        public string Filename { get; set; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class ItemFactoryBase
    {
        protected readonly DB.Document doc;
        internal ItemFactoryBase(DB.Document d) { doc = d; }
        T Add<T>(T e) where T : Element { doc.CheckModifiable(); doc.Add(e); return e; }
        public ModelCurve NewModelCurve(Curve c, SketchPlane sp) => Add(new ModelLine(doc) { GeometryCurve = c, SketchPlane = sp, Name = "Model Line", Category = Category.GetCategory(doc, BuiltInCategory.OST_Lines) });
        public DetailCurve NewDetailCurve(View v, Curve c) => Add(new DetailLine(doc) { GeometryCurve = c, OwnerViewId = v.Id, Name = "Detail Line", Category = Category.GetCategory(doc, BuiltInCategory.OST_Lines) });
        public FamilyInstance NewFamilyInstance(XYZ p, FamilySymbol s, View v) => Add(new FamilyInstance(doc) { TypeId = s.Id, Location = new LocationPoint { Point = p }, OwnerViewId = v.Id, Name = s.Name, Category = s.Category });
        public FamilyInstance NewFamilyInstance(XYZ p, FamilySymbol s, DB.Structure.StructuralType t) => Add(new FamilyInstance(doc) { TypeId = s.Id, Location = new LocationPoint { Point = p }, Name = s.Name, Category = s.Category });
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document d) : base(d) { }
        /// <summary>Cuts the host with the profile: the opening takes the profile's bounding box through the host's depth.</summary>
        public Opening NewOpening(Element host, CurveArray profile, bool perpendicularFace)
        {
            doc.CheckModifiable();
            var o = new Opening(doc) { HostId = host.Id, BoundaryCurves = profile, Name = "Opening cut", Category = Category.GetCategory(doc, BuiltInCategory.OST_FloorOpening) };
            var hb = host.get_BoundingBox(null);
            var pts = profile.Select(c => c.GetEndPoint(0)).ToList();
            o.Box = new BoundingBoxXYZ(new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), hb?.Min.Z ?? 0), new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), hb?.Max.Z ?? 0));
            doc.Add(o);
            return o;
        }
        public InstanceBinding NewInstanceBinding(CategorySet c) => new InstanceBinding(c);
        public TypeBinding NewTypeBinding(CategorySet c) => new TypeBinding(c);
        public CategorySet NewCategorySet() => new CategorySet();
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document d) : base(d) { }
        public ReferencePoint NewReferencePoint(XYZ p) { doc.CheckModifiable(); var r = new ReferencePoint(doc) { Position = p }; doc.Add(r); return r; }
        public CurveByPoints NewCurveByPoints(ReferencePointArray pts) { doc.CheckModifiable(); var c = new CurveByPoints(doc) { GeometryCurve = Line.CreateBound(pts.items.First().Position, pts.items.Last().Position) }; doc.Add(c); return c; }
        public Form NewExtrusionForm(bool isSolid, ReferenceArray profile, XYZ direction) { doc.CheckModifiable(); var f = new Form(doc); doc.Add(f); return f; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    /// <summary>The host application: opens model files and new family or project documents in memory.</summary>
    public class Application
    {
        public double ShortCurveTolerance => 0.00256;
        public string FamilyTemplatePath { get; set; } = System.IO.Path.GetTempPath();
        public string SharedParametersFilename { get; set; } = "";
        public string VersionNumber => "2024";
        public string Username { get; set; } = Environment.UserName;
        public DefinitionFile OpenSharedParameterFile() => sharedParameters ??= new DefinitionFile { Filename = SharedParametersFilename };
        DefinitionFile sharedParameters;
        public DB.Document NewFamilyDocument(string template)
        {
            if (!System.IO.File.Exists(template)) throw new Exceptions.ArgumentException("The family template file does not exist: " + template);
            return new DB.Document(this) { IsFamilyDocument = true, Title = System.IO.Path.GetFileNameWithoutExtension(template) };
        }
        public DB.Document NewProjectDocument(string template) => new DB.Document(this) { Title = "Project" };
        public DB.Document NewProjectDocument(UnitSystem units) => new DB.Document(this) { Title = "Project" };
        public DB.Document OpenDocumentFile(string path) => ModelFile.Load(this, path);
    }
}
