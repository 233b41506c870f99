// Stand-in for the host's RevitAPI: ids, elements, parameters, categories and the in-memory document.
// Only the members the add-in calls; written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInParameter p) { Value = (long)p; }
        public ElementId(BuiltInCategory c) { Value = (long)c; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public bool Equals(ElementId other) => other is object && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public static bool operator <(ElementId a, ElementId b) => a.Value < b.Value;
        public static bool operator >(ElementId a, ElementId b) => a.Value > b.Value;
    }

    public class APIObject : IDisposable
    {
        public virtual bool IsReadOnly { get; set; }
        public void Dispose() { }
    }

    public class Category
    {
        static readonly Dictionary<long, Category> builtIn = new Dictionary<long, Category>();
        public Category(string name, ElementId id) { Name = name; Id = id; }
        public string Name { get; set; }
        public ElementId Id { get; }
        public BuiltInCategory BuiltInCategory => Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)Id.Value : BuiltInCategory.INVALID;
        public CategoryType CategoryType { get; set; } = CategoryType.Model;
        public bool AllowsBoundParameters => true;
        public bool IsTagCategory => false;
        public Category Parent { get; set; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public Material Material { get; set; }
        public Color LineColor { get; set; } = new Color(0, 0, 0);
        public bool IsVisibleInUI => CategoryType != CategoryType.Internal;
        public void SetLineWeight(int weight, GraphicsStyleType t) { }
        public void SetLinePatternId(ElementId id, GraphicsStyleType t) { }
        public int? GetLineWeight(GraphicsStyleType t) => 1;
        readonly Dictionary<GraphicsStyleType, GraphicsStyle> styles = new Dictionary<GraphicsStyleType, GraphicsStyle>();
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType t) => styles.TryGetValue(t, out var g) ? g : styles[t] = new GraphicsStyle(null) { Name = Name, GraphicsStyleCategory = this, GraphicsStyleType = t };
        public static Category GetCategory(Document doc, BuiltInCategory bic) => GetCategory(doc, new ElementId(bic));
        public static Category GetCategory(Document doc, ElementId id)
        {
            if (!builtIn.TryGetValue(id.Value, out var c))
            {
                string n = Enum.IsDefined(typeof(BuiltInCategory), (int)id.Value) ? ((BuiltInCategory)id.Value).ToString().Replace("OST_", "") : "Category " + id;
                // Levels are an annotation category in the host.
                builtIn[id.Value] = c = new Category(n, id) { CategoryType = id.Value == (long)BuiltInCategory.OST_Levels ? CategoryType.Annotation : CategoryType.Model };
            }
            return c;
        }
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        readonly Dictionary<string, Category> map = new Dictionary<string, Category>();
        public bool Contains(string name) => map.ContainsKey(name);
        public Category this[string name] => map.TryGetValue(name, out var c) ? c : null;
        public void Insert(string name, Category c) => map[name] = c;
        public int Size => map.Count;
        public IEnumerator<Category> GetEnumerator() => map.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Categories : CategoryNameMap
    {
        public Category NewSubcategory(Category parent, string name)
        {
            var c = new Category(name, new ElementId(Document.NextId())) { Parent = parent };
            parent.SubCategories.Insert(name, c);
            return c;
        }
        public Category this[BuiltInCategory bic] => Category.GetCategory(null, bic);
    }

    public class DocumentSettings { public Categories Categories { get; } = new Categories(); }

    public abstract class Definition
    {
        public string Name { get; set; }
        public ForgeTypeId DataType { get; set; } = SpecTypeId.String.Text;
        public ForgeTypeId GetDataType() => DataType;
        public ForgeTypeId GetGroupTypeId() => GroupTypeId.Data;
    }

    public class InternalDefinition : Definition
    {
        public BuiltInParameter BuiltInParameter { get; set; } = BuiltInParameter.INVALID;
        public ElementId Id { get; set; } = ElementId.InvalidElementId;
        public bool VariesAcrossGroups { get; set; }
        /// <summary>The definition of a built-in parameter, named by its label.</summary>
        internal static InternalDefinition BuiltIn(BuiltInParameter bip, ForgeTypeId type) => new InternalDefinition { Name = LabelUtils.GetLabelFor(bip), BuiltInParameter = bip, Id = new ElementId(bip), DataType = type };
    }

    public class ExternalDefinition : Definition
    {
        public Guid GUID { get; set; }
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
        public DefinitionGroup OwnerGroup { get; set; }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        internal readonly List<Parameter> items = new List<Parameter>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A parameter value on an element, stored in memory.</summary>
    public class Parameter : APIObject
    {
        object value;
        public Parameter(Element owner, InternalDefinition def, StorageType type, object v) { Element = owner; Definition = def; StorageType = type; value = v; }
        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public ElementId Id => ((InternalDefinition)Definition).Id;
        public bool IsShared => Definition is InternalDefinition d && d.BuiltInParameter == BuiltInParameter.INVALID && GUID != Guid.Empty;
        public Guid GUID { get; set; }
        public bool HasValue => value != null;
        public bool UserModifiable => !IsReadOnly;
        internal object AsObject() => value;
        internal void Restore(object v) => value = v;
        public string AsString() => StorageType == StorageType.String ? (string)value : null;
        public double AsDouble() => value is double d ? d : 0;
        public int AsInteger() => value is int i ? i : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double: return value == null ? null : AsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
                case StorageType.Integer: return value == null ? null : AsInteger().ToString();
                default: return AsString();
            }
        }
        public bool Set(string v) => Store(v, StorageType.String);
        public bool Set(double v) => StorageType == StorageType.Integer ? Store((int)v, StorageType.Integer) : Store(v, StorageType.Double);
        public bool Set(int v) => StorageType == StorageType.Double ? Store((double)v, StorageType.Double) : Store(v, StorageType.Integer);
        public bool Set(ElementId v) => Store(v, StorageType.ElementId);
        public bool SetValueString(string v) => StorageType == StorageType.Double && double.TryParse(v, out var d) ? Set(d) : Set(v);
        bool Store(object v, StorageType t)
        {
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            if (t != StorageType) throw new ArgumentException("The parameter's storage type is " + StorageType + ".");
            Element?.Document?.CheckModifiable();
            if (!Equals(value, v)) Element?.Document?.Changed("set " + Definition.Name + " of " + Element.Name + " (" + Element.Id + ") to " + (v ?? "<none>"));
            value = v;
            return true;
        }
    }

    public class Location { }
    public class LocationPoint : Location
    {
        public XYZ Point { get; set; }
        public double Rotation { get; set; }
    }
    public class LocationCurve : Location { public Curve Curve { get; set; } }

    public class Element : IDisposable
    {
        internal readonly ParameterSet parameters = new ParameterSet();
        internal readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        public Element(Document doc) { Document = doc; Id = new ElementId(Document.NextId()); }
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public virtual string Name { get; set; } = "";
        public string UniqueId => "uid-" + Id.Value;
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        public bool ChangeTypeId(ElementId id) { TypeId = id; return true; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public WorksetId WorksetId { get; set; } = WorksetId.InvalidWorksetId;
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        public bool Pinned { get; set; }
        public Location Location { get; set; }
        public ParameterSet Parameters => parameters;
        public ParameterSet ParametersMap => parameters;
        public BoundingBoxXYZ Box { get; set; }
        public GeometryElement Geometry { get; set; }
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => Box ?? Geometry?.GetBoundingBox();
        public virtual GeometryElement get_Geometry(Options options) => Geometry ?? (Box == null ? null : new GeometryElement(Solid.Box(Box.Min, Box.Max)));
        public Parameter get_Parameter(BuiltInParameter bip) => parameters.items.FirstOrDefault(p => ((InternalDefinition)p.Definition).BuiltInParameter == bip);
        public Parameter get_Parameter(Definition def) => parameters.items.FirstOrDefault(p => p.Definition == def || p.Definition.Name == def.Name);
        public Parameter get_Parameter(Guid guid) => parameters.items.FirstOrDefault(p => p.GUID == guid);
        public Parameter GetParameter(ForgeTypeId id) => null;
        public Parameter LookupParameter(string name) => parameters.items.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => parameters.items.Where(p => p.Definition.Name == name).ToList();
        public IList<Parameter> GetOrderedParameters() => parameters.items.ToList();
        public Parameter AddParameter(InternalDefinition def, StorageType type, object value)
        {
            var p = new Parameter(this, def, type, value);
            parameters.items.Add(p);
            return p;
        }
        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
        public void SetEntity(Entity entity) { Document?.CheckModifiable(); entities[entity.Schema.GUID] = entity; Document?.Changed("stored " + entity.Schema.SchemaName + " on " + Name + " (" + Id + ")"); }
        public bool DeleteEntity(Schema schema) => entities.Remove(schema.GUID);
        public IList<Guid> GetEntitySchemaGuids() => entities.Keys.ToList();
        public GeometryObject GetGeometryObjectFromReference(Reference r) => null;
        public DesignOption DesignOption { get; set; }
        public bool IsHidden(View view) => view.Hidden.Contains(Id);
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => (e.OwnerViewId == Id || e.HostId == Id) && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId => ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public virtual void Dispose() { }
        public override string ToString() => Name;
    }

    public class ElementType : Element
    {
        public ElementType(Document doc) : base(doc) { }
        public string FamilyName { get; set; } = "";
        public virtual ElementType Duplicate(string name)
        {
            var t = (ElementType)MemberwiseClone();
            t.Id = new ElementId(Document.NextId());
            t.Name = name;
            Document.Add(t);
            return t;
        }
    }

    public class Workset { public WorksetId Id { get; set; } public string Name { get; set; } public bool IsEditable => true; }
    public class WorksetId
    {
        public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is WorksetId w && w.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }
    public class WorksetTable
    {
        public Workset GetWorkset(WorksetId id) => new Workset { Id = id, Name = "Workset " + id.IntegerValue };
        public WorksetId GetActiveWorksetId() => WorksetId.InvalidWorksetId;
    }
}
