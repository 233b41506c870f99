// Stand-in for opening a model: reads the plain-text model file described in the README into a Document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public static class ModelFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static Document Load(ApplicationServices.Application app, string path)
        {
            var doc = new Document(app) { Title = Path.GetFileNameWithoutExtension(path), PathName = Path.GetFullPath(path) };
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var kind = line.Split(' ')[0];
                var a = Regex.Matches(line.Substring(kind.Length), "([\\w.:-]+)(?:=(\"[^\"]*\"|\\S+))?").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value.Trim('"') : "");
                if (kind == "title" || kind == "select" || kind == "pick" || kind == "answer")
                    a = new Dictionary<string, string> { [line.Substring(kind.Length).Trim()] = "" };
                Read(doc, kind, a);
            }
            doc.changes.Clear();
            return doc;
        }

        static void Read(Document doc, string kind, Dictionary<string, string> a)
        {
            string Get(string k, string d = null) => a.TryGetValue(k, out var v) ? v : d;
            switch (kind)
            {
                case "title": doc.Title = a.Keys.First(); return;
                case "readonly": doc.IsReadOnly = true; return;
                case "select": foreach (var n in a.Keys.First().Split(',')) ((List<ElementId>)Selected(doc)).Add(new ElementId(long.Parse(n))); return;
                case "pick": foreach (var n in a.Keys.First().Split(',')) UI.Selection.Selection.Picks.Enqueue(long.Parse(n)); return;
                case "answer": foreach (var r in a.Keys.First().Split(',')) UI.TaskDialog.Answers.Enqueue((UI.TaskDialogResult)Enum.Parse(typeof(UI.TaskDialogResult), r)); return;
            }
            Element e = Create(doc, kind, a);
            if (Get("id") is string id) e.Id = new ElementId(long.Parse(id));
            if (Get("name") is string name) e.Name = name;
            if (Get("category") is string cat) e.Category = CategoryNamed(doc, cat);
            if (Get("type") is string type) e.TypeId = new ElementId(long.Parse(type));
            if (Get("level") is string level) e.LevelId = new ElementId(long.Parse(level));
            if (Get("host") is string host) e.HostId = new ElementId(long.Parse(host));
            if (Get("view") is string view) e.OwnerViewId = new ElementId(long.Parse(view));
            if (Get("box") is string box) { var p = Points(box); e.Box = new BoundingBoxXYZ(p[0], p[1]); }
            foreach (var kv in a.Where(x => x.Key.StartsWith("p.")))
                AddParameter(doc, e, kv.Key.Substring(2), kv.Value);
            doc.Add(e);
            if (a.ContainsKey("active")) doc.ActiveView = (View)e;
        }

        static object Selected(Document doc) => pendingSelection[doc] = pendingSelection.TryGetValue(doc, out var l) ? l : new List<ElementId>();
        static readonly Dictionary<Document, List<ElementId>> pendingSelection = new Dictionary<Document, List<ElementId>>();
        /// <summary>The ids the model file lists under "select", for the host to put in the UI selection.</summary>
        public static IList<ElementId> Selection(Document doc) => pendingSelection.TryGetValue(doc, out var l) ? l : new List<ElementId>();

        static Element Create(Document doc, string kind, Dictionary<string, string> a)
        {
            string Get(string k, string d = null) => a.TryGetValue(k, out var v) ? v : d;
            double Num(string k, double d = 0) => a.TryGetValue(k, out var v) ? double.Parse(v, Inv) : d;
            switch (kind)
            {
                case "Level": return new Level(doc) { Elevation = Num("elevation"), Category = Category.GetCategory(doc, BuiltInCategory.OST_Levels) };
                case "Floor": return new Floor(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Floors) };
                case "Wall": return new Wall(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls), Location = Get("line") is string wl ? new LocationCurve { Curve = Line.CreateBound(Points(wl)[0], Points(wl)[1]) } : null };
                case "WallType": return new WallType(doc) { Function = (WallFunction)Enum.Parse(typeof(WallFunction), Get("function", "Interior")), Width = Num("width") };
                case "Family": return new Family(doc);
                case "FamilySymbol": return new FamilySymbol(doc) { Family = doc.GetElement(new ElementId(long.Parse(Get("family")))) as Family, FamilyName = Get("familyname", "") };
                case "FamilyInstance": return new FamilyInstance(doc) { Location = Get("at") is string at ? new LocationPoint { Point = Points(at)[0] } : null };
                case "Opening": return new Opening(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_FloorOpening) };
                case "Room": case "Area":
                    SpatialElement s = kind == "Room" ? new Room(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Rooms) } : (SpatialElement)new Area(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Areas) };
                    s.Height = Num("height", 10);
                    s.Number = Get("number", "");
                    // The host gives every room and area its department, empty until set.
                    if (!a.ContainsKey("p.ROOM_DEPARTMENT")) s.AddParameter(InternalDefinition.BuiltIn(BuiltInParameter.ROOM_DEPARTMENT, SpecTypeId.String.Text), StorageType.String, null);
                    if (Get("boundary") is string b) { var p = Points(b); s.Boundary.Add(CurveLoop.Create(p.Select((x, i) => (Curve)Line.CreateBound(x, p[(i + 1) % p.Count])).ToList())); s.Location = new LocationPoint { Point = new XYZ(p.Average(x => x.X), p.Average(x => x.Y), 0) }; }
                    return s;
                case "ViewPlan": return new ViewPlan(doc) { ViewType = (ViewType)Enum.Parse(typeof(ViewType), Get("viewtype", "FloorPlan")) };
                case "View3D": return new View3D(doc);
                case "ViewSheet": return new ViewSheet(doc) { SheetNumber = Get("number", "") };
                case "ViewSchedule":
                    var vs = new ViewSchedule(doc) { IsTemplate = a.ContainsKey("template") };
                    vs.Definition.CategoryId = CategoryNamed(doc, Get("of")).Id;
                    vs.Definition.IsItemized = Get("itemized", "true") == "true";
                    foreach (var f in Get("fields", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        vs.Definition.AddField(ScheduleFieldType.Instance, ParameterId(doc, f));
                    foreach (var g in Get("group", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        vs.Definition.AddSortGroupField(new ScheduleSortGroupField(vs.Definition.fields.First(x => x.ParameterId == ParameterId(doc, g)).FieldId));
                    foreach (var f in Get("filter", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var kv = f.Split(':');
                        vs.Definition.filters.Add(new ScheduleFilter(vs.Definition.fields.First(x => x.ParameterId == ParameterId(doc, kv[0])).FieldId, ScheduleFilterType.Equal, kv[1]));
                    }
                    if (Get("viewtemplate") is string vt) vs.ViewTemplateId = new ElementId(long.Parse(vt));
                    if (a.ContainsKey("uncontrolled")) vs.NonControlled.Add(new ElementId(BuiltInParameter.SCHEDULE_FILTER_PARAM));
                    if (Get("widths") is string w) { var ws = w.Split(','); for (int i = 0; i < ws.Length; i++) vs.Definition.fields[i].SheetColumnWidth = double.Parse(ws[i], Inv); }
                    return vs;
                case "ScheduleSheetInstance":
                    return new ScheduleSheetInstance(doc) { ScheduleId = new ElementId(long.Parse(Get("schedule"))), Point = Get("at") is string p2 ? Points(p2)[0] : XYZ.Zero, IsTitleblockRevisionSchedule = a.ContainsKey("revisionschedule") };
                case "Viewport": return new Viewport(doc) { ViewId = new ElementId(long.Parse(Get("of"))), SheetId = new ElementId(long.Parse(Get("sheet"))) };
                case "DetailLine":
                    var pts = Points(Get("line"));
                    return new DetailLine(doc) { GeometryCurve = Line.CreateBound(pts[0], pts[1]), Category = Category.GetCategory(doc, BuiltInCategory.OST_Lines) };
                case "Revision":
                    return new Revision(doc) { SequenceNumber = (int)Num("sequence", 1), Description = Get("description", ""), RevisionDate = Get("date", ""), IssuedBy = Get("by", ""), IssuedTo = Get("to", ""), Issued = a.ContainsKey("issued") };
                case "RevisionCloud": return new RevisionCloud(doc) { RevisionId = new ElementId(long.Parse(Get("revision"))) };
                case "ImageInstance": return new ImageInstance(doc) { Width = Num("width"), Height = Num("height"), Category = Category.GetCategory(doc, BuiltInCategory.OST_RasterImages) };
                case "TextNoteType": return new TextNoteType(doc);
                case "ProjectInfo": return new ProjectInfo(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_ProjectInformation) };
                case "Element": return new Element(doc);
                case "ParameterFilterElement":
                    var pf = new ParameterFilterElement(doc);
                    pf.SetCategories(Get("categories").Split(',').Select(c => CategoryNamed(doc, c).Id).ToList());
                    // As in the host, a filter of categories alone has no element filter.
                    if (Get("filter") is string rules) pf.SetElementFilter(new LogicalAndFilter(rules.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Split(':'))
                        .Select(kv => (ElementFilter)new ElementParameterFilter(ParameterFilterRuleFactory.CreateEqualsRule(ParameterId(doc, kv[0]), kv[1]))).ToList()));
                    return pf;
                case "SharedParameter": return NewSharedParameter(doc, Get("name"), Guid.Parse(Get("guid")), StorageType.String);
                default: throw new InvalidDataException("Unknown element kind in model file: " + kind);
            }
        }

        /// <summary>A built-in category by its name without OST_.</summary>
        static Category CategoryNamed(Document doc, string name) => Category.GetCategory(doc, (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), "OST_" + name));

        /// <summary>Built-in parameter name, or a project parameter created on first use.</summary>
        static ElementId ParameterId(Document doc, string name) => Definition(doc, name, StorageType.String) is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? new ElementId(d.BuiltInParameter) : Definition(doc, name, StorageType.String).Id;

        static InternalDefinition Definition(Document doc, string name, StorageType type)
        {
            if (Enum.TryParse(name, out BuiltInParameter bip)) return InternalDefinition.BuiltIn(bip, Spec(type));
            var pe = doc.Elements.OfType<ParameterElement>().FirstOrDefault(p => p.Name == name);
            if (pe == null)
            {
                pe = NewSharedParameter(doc, name, Guid.NewGuid(), type);
                doc.Add(pe);
            }
            return pe.Definition;
        }

        static SharedParameterElement NewSharedParameter(Document doc, string name, Guid guid, StorageType type)
        {
            var pe = new SharedParameterElement(doc) { Name = name, GuidValue = guid, Definition = new InternalDefinition { Name = name, DataType = Spec(type) } };
            pe.Definition.Id = pe.Id;
            return pe;
        }

        static ForgeTypeId Spec(StorageType t) => t == StorageType.Double ? SpecTypeId.Length : t == StorageType.Integer ? SpecTypeId.Int : SpecTypeId.String.Text;

        static void AddParameter(Document doc, Element e, string key, string value)
        {
            var parts = key.Split(':');
            var type = parts.Length > 1 ? parts[1] switch { "d" => StorageType.Double, "i" => StorageType.Integer, "id" => StorageType.ElementId, _ => StorageType.String } : StorageType.String;
            var def = Definition(doc, parts[0], type);
            object v = type switch
            {
                StorageType.Double => double.Parse(value, Inv),
                StorageType.Integer => int.Parse(value),
                StorageType.ElementId => new ElementId(long.Parse(value)),
                _ => value
            };
            var p = e.AddParameter(def, type, v);
            if (doc.GetElement(def.Id) is SharedParameterElement spe) p.GUID = spe.GuidValue;
        }

        static List<XYZ> Points(string s) => s.Split(';').Select(p =>
        {
            var c = p.Split(',').Select(x => double.Parse(x, Inv)).ToArray();
            return new XYZ(c[0], c[1], c.Length > 2 ? c[2] : 0);
        }).ToList();
    }
}
