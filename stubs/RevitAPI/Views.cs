// Stand-in for the host's views: plans, 3D views, sheets with placed schedules, and schedules whose
// table is computed from the document's elements, fields, filters and grouping.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        public View(Document d) : base(d) { }
        public ViewType ViewType { get; set; } = ViewType.FloorPlan;
        public bool IsTemplate { get; set; }
        ElementId viewTemplateId = ElementId.InvalidElementId;
        /// <summary>Setting a template applies the settings it controls, as the host does.</summary>
        public ElementId ViewTemplateId { get => viewTemplateId; set { viewTemplateId = value; ApplyTemplate(); } }
        internal virtual void ApplyTemplate() { }
        public Level GenLevel => Document.GetElement(LevelId) as Level;
        public int Scale { get; set; } = 100;
        public SketchPlane SketchPlane { get; set; }
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        public XYZ Origin { get; set; } = XYZ.Zero;
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Fine;
        public bool AreAnnotationCategoriesHidden { get; set; }
        public HashSet<ElementId> Hidden { get; } = new HashSet<ElementId>();
        public HashSet<ElementId> HiddenCategories { get; } = new HashSet<ElementId>();
        public bool CanBePrinted => true;
        public bool IsTemporaryHideIsolateActive() => false;
        public bool CanCategoryBeHidden(ElementId id) => true;
        public bool GetCategoryHidden(ElementId id) => HiddenCategories.Contains(id);
        public void SetCategoryHidden(ElementId id, bool hide) { Document.CheckModifiable(); if (hide) HiddenCategories.Add(id); else HiddenCategories.Remove(id); }
        public void HideElements(ICollection<ElementId> ids)
        {
            Document.CheckModifiable();
            foreach (var id in ids) Hidden.Add(id);
            Document.Changed("hid " + ids.Count + " elements in " + Name);
        }
        public void UnhideElements(ICollection<ElementId> ids) { Document.CheckModifiable(); foreach (var id in ids) Hidden.Remove(id); Document.Changed("unhid " + ids.Count + " elements in " + Name); }
        public void IsolateElementsTemporary(ICollection<ElementId> ids) { }
        public ICollection<ElementId> GetNonControlledTemplateParameterIds() => NonControlled;
        public List<ElementId> NonControlled { get; } = new List<ElementId>();
        public ICollection<ElementId> GetFilters() => new List<ElementId>();
        public void AddFilter(ElementId id) { }
        public void SetFilterOverrides(ElementId id, OverrideGraphicSettings o) { }
        public void SetElementOverrides(ElementId id, OverrideGraphicSettings o) { }
        public bool IsSectionBoxActive => false;
        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Shading;
        public virtual ElementId Duplicate(ViewDuplicateOption option)
        {
            Document.CheckModifiable();
            var v = (View)MemberwiseClone();
            v.Id = new ElementId(Document.NextId());
            v.Name = Name + " Copy 1";
            Document.Add(v);
            return v.Id;
        }
    }
    public class ViewPlan : View { public ViewPlan(Document d) : base(d) { } }
    public class ViewDrafting : View { public ViewDrafting(Document d) : base(d) { } }
    public class View3D : View
    {
        public View3D(Document d) : base(d) { ViewType = ViewType.ThreeD; }
        public bool IsPerspective => false;
        public bool IsLocked { get; set; }
        public static View3D CreateIsometric(Document doc, ElementId typeId) { doc.CheckModifiable(); var v = new View3D(doc) { Name = "{3D}" }; doc.Add(v); return v; }
    }
    public class ViewFamilyType : ElementType { public ViewFamilyType(Document d) : base(d) { } public ViewFamily ViewFamily { get; set; } }

    public class Viewport : Element
    {
        public Viewport(Document d) : base(d) { }
        public ElementId ViewId { get; set; }
        public ElementId SheetId { get; set; }
        public XYZ GetBoxCenter() => XYZ.Zero;
    }

    public class ViewSheet : View
    {
        public ViewSheet(Document d) : base(d) { ViewType = ViewType.DrawingSheet; }
        public string SheetNumber { get; set; } = "";
        public bool IsPlaceholder { get; set; }
        public List<ElementId> AdditionalRevisions { get; } = new List<ElementId>();
        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
        public IList<ElementId> GetAllRevisionIds() => Document.Elements.OfType<RevisionCloud>().Where(c => c.GetSheetIds().Contains(Id)).Select(c => c.RevisionId).Concat(AdditionalRevisions).Distinct().ToList();
        public IList<ElementId> GetAdditionalRevisionIds() => AdditionalRevisions;
        public void SetAdditionalRevisionIds(ICollection<ElementId> ids) { Document.CheckModifiable(); AdditionalRevisions.Clear(); AdditionalRevisions.AddRange(ids); Document.Changed("set revisions of sheet " + SheetNumber + " to " + string.Join(",", ids)); }
        public string GetRevisionNumberOnSheet(ElementId revisionId) => (Document.GetElement(revisionId) as Revision)?.RevisionNumber;
        public static ViewSheet Create(Document doc, ElementId titleBlockTypeId)
        {
            doc.CheckModifiable();
            var n = doc.Elements.OfType<ViewSheet>().Select(s => int.TryParse(s.SheetNumber, out var i) ? i : 0).DefaultIfEmpty(0).Max() + 1;
            var sheet = new ViewSheet(doc) { SheetNumber = n.ToString(), Name = "Unnamed" };
            doc.Add(sheet);
            if (titleBlockTypeId != ElementId.InvalidElementId && doc.GetElement(titleBlockTypeId) is FamilySymbol s)
                doc.Add(new FamilyInstance(doc) { TypeId = s.Id, Category = Category.GetCategory(doc, BuiltInCategory.OST_TitleBlocks), OwnerViewId = sheet.Id, Name = s.Name, Location = new LocationPoint { Point = XYZ.Zero } });
            return sheet;
        }
        public static ViewSheet CreatePlaceholder(Document doc) { var s = Create(doc, ElementId.InvalidElementId); s.IsPlaceholder = true; return s; }
    }

    public class ScheduleSheetInstance : Element
    {
        public ScheduleSheetInstance(Document d) : base(d) { Category = Category.GetCategory(d, BuiltInCategory.OST_ScheduleGraphics); }
        public ElementId ScheduleId { get; set; }
        public bool IsTitleblockRevisionSchedule { get; set; }
        public XYZ Point { get; set; } = XYZ.Zero;
        public double Rotation => 0;
        public static ScheduleSheetInstance Create(Document doc, ElementId sheetId, ElementId scheduleId, XYZ origin)
        {
            doc.CheckModifiable();
            var s = new ScheduleSheetInstance(doc) { ScheduleId = scheduleId, OwnerViewId = sheetId, Point = origin, Name = doc.GetElement(scheduleId)?.Name };
            doc.Add(s);
            return s;
        }
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var vs = (ViewSchedule)Document.GetElement(ScheduleId);
            var td = vs.GetTableData();
            double w = td.GetSectionData(SectionType.Body).Columns.Sum(), h = 0.02 * (td.GetSectionData(SectionType.Body).NumberOfRows + 1);
            return new BoundingBoxXYZ(new XYZ(Point.X, Point.Y - h, 0), new XYZ(Point.X + w, Point.Y, 0));
        }
    }

    public class ScheduleHeightsOnSheet
    {
        public ScheduleHeightsOnSheet(double title, double body) { TitleHeight = title; BodyHeight = body; }
        public double TitleHeight { get; } public double BodyHeight { get; }
        public double ColumnHeaderHeight => 0.02;
        public double GetTitleHeight() => TitleHeight;
        public double GetColumnHeaderHeight() => 0.02;
        public IList<double> GetBodyRowHeights() => new List<double> { BodyHeight };
    }

    public class TableView : View
    {
        public TableView(Document d) : base(d) { }
        internal virtual TableData Table => null;
        public string GetCellText(SectionType s, int row, int col) => Table.GetSectionData(s).GetCellText(row, col);
    }

    public class ViewSchedule : TableView
    {
        public ViewSchedule(Document d) : base(d) { ViewType = ViewType.Schedule; Definition = new ScheduleDefinition(this); }
        public ScheduleDefinition Definition { get; }
        /// <summary>As in the host, two schedules cannot share a name.</summary>
        public override string Name
        {
            get => base.Name;
            set { if (Document.Elements.OfType<ViewSchedule>().Any(v => v != this && v.Name == value)) throw new Exceptions.ArgumentException("Name must be unique."); base.Name = value; }
        }
        public bool IsTitleblockRevisionSchedule { get; set; }
        public bool IsInternalKeynoteSchedule => false;
        public bool IsInternalKeynoteScheduled => false;
        public static ViewSchedule CreateSchedule(Document doc, ElementId categoryId)
        {
            doc.CheckModifiable();
            var v = new ViewSchedule(doc) { Name = "Schedule" };
            v.Definition.CategoryId = categoryId;
            doc.Add(v);
            return v;
        }
        public override ElementId Duplicate(ViewDuplicateOption option)
        {
            Document.CheckModifiable();
            var v = new ViewSchedule(Document) { Name = Name + " Copy 1", ViewTemplateId = ViewTemplateId };
            v.Definition.CopyFrom(Definition);
            v.table.CopyFrom(table);
            Document.Add(v);
            return v.Id;
        }
        internal readonly TableData table = new TableData();
        /// <summary>The template's fields and grouping replace the schedule's; its filters stay when the template leaves them uncontrolled.</summary>
        internal override void ApplyTemplate()
        {
            if (!(Document.GetElement(ViewTemplateId) is ViewSchedule t)) return;
            var own = Definition.filters;
            Definition.CopyFrom(t.Definition);
            if (t.NonControlled.Contains(new ElementId(BuiltInParameter.SCHEDULE_FILTER_PARAM))) Definition.filters = own;
        }
        public TableData GetTableData() { table.Fill(this); return table; }
        internal override TableData Table => GetTableData();
        public IList<ElementId> GetScheduleInstances(int segment) => Document.Elements.OfType<ScheduleSheetInstance>().Where(s => s.ScheduleId == Id).Select(s => s.Id).ToList();
        public ScheduleHeightsOnSheet GetScheduleHeightsOnSheet() => new ScheduleHeightsOnSheet(0.02, 0.02 * GetTableData().GetSectionData(SectionType.Body).NumberOfRows);

        /// <summary>Elements of the schedule's category that pass its filters, in sort order.</summary>
        internal List<Element> Rows()
        {
            var list = Document.Elements.Where(e => e.Category != null && e.Category.Id == Definition.CategoryId && !(e is ElementType)).ToList();
            foreach (var f in Definition.filters)
            {
                var field = Definition.GetField(f.FieldId);
                list = list.Where(e => Definition.ValueOf(field, e) == f.StringValue == (f.FilterType == ScheduleFilterType.Equal)).ToList();
            }
            foreach (var g in Definition.sortGroups.AsEnumerable().Reverse())
                list = list.OrderBy(e => Definition.ValueOf(Definition.GetField(g.FieldId), e)).ToList();
            return list;
        }
    }

    public class ScheduleFieldId
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override bool Equals(object obj) => obj is ScheduleFieldId o && o.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
    }

    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType type, ElementId parameterId) { FieldType = type; ParameterId = parameterId; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        public string GetName(Document doc) => ParameterId.Value < -1 ? LabelUtils.GetLabelFor((BuiltInParameter)ParameterId.Value) : (doc.GetElement(ParameterId) as ParameterElement)?.Name;
        public override bool Equals(object obj) => obj is SchedulableField o && o.FieldType == FieldType && o.ParameterId == ParameterId;
        public override int GetHashCode() => ParameterId.GetHashCode();
    }

    public class ScheduleField
    {
        internal ScheduleDefinition owner;
        public ScheduleFieldId FieldId { get; internal set; }
        public ScheduleFieldType FieldType { get; set; } = ScheduleFieldType.Instance;
        public ElementId ParameterId { get; set; }
        public string ColumnHeading { get; set; }
        public string GetName() => ColumnHeading;
        public bool IsHidden { get; set; }
        double width = 0.1;
        public double SheetColumnWidth { get => width; set { if (width != value) owner?.view.Document.Changed("set width of " + ColumnHeading + " in " + owner.view.Name + " to " + value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)); width = value; } }
        public double GridColumnWidth { get => SheetColumnWidth; set => SheetColumnWidth = value; }
        public bool IsCalculatedField => false;
        public ScheduleHorizontalAlignment HorizontalAlignment { get; set; }
        public ForgeTypeId GetSpecTypeId() => SpecTypeId.String.Text;
        public ForgeTypeId GetDataType() => SpecTypeId.String.Text;
        public SchedulableField GetSchedulableField() => new SchedulableField(FieldType, ParameterId);
        public ScheduleFieldDisplayType DisplayType { get; set; }
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId id) { FieldId = id; }
        public ScheduleSortGroupField(ScheduleFieldId id, ScheduleSortOrder order) { FieldId = id; SortOrder = order; }
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleSortOrder SortOrder { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
    }

    public class ScheduleFilter
    {
        public ScheduleFilter() { }
        public ScheduleFilter(ScheduleFieldId id, ScheduleFilterType type, string value) { FieldId = id; FilterType = type; StringValue = value; }
        public ScheduleFilter(ScheduleFieldId id, ScheduleFilterType type, ElementId value) : this(id, type, value.ToString()) { }
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }
        public string StringValue { get; set; }
        public bool IsStringValue => true;
        public string GetStringValue() => StringValue;
        public void SetValue(string value) => StringValue = value;
        public void SetValue(ElementId value) => StringValue = value.ToString();
    }

    public class ScheduleDefinition
    {
        internal readonly ViewSchedule view;
        internal readonly List<ScheduleField> fields = new List<ScheduleField>();
        internal List<ScheduleFilter> filters = new List<ScheduleFilter>();
        internal readonly List<ScheduleSortGroupField> sortGroups = new List<ScheduleSortGroupField>();
        internal ScheduleDefinition(ViewSchedule v) { view = v; }
        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;
        public bool IsItemized { get; set; } = true;
        public bool ShowHeaders { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public bool ShowGrandTotal { get; set; }
        public int GetFieldCount() => fields.Count;
        public ScheduleField GetField(int index) => fields[index];
        public ScheduleField GetField(ScheduleFieldId id) => fields.First(f => f.FieldId.Equals(id));
        public IList<ScheduleFieldId> GetFieldOrder() => fields.Select(f => f.FieldId).ToList();
        public ScheduleFieldId GetFieldId(int index) => fields[index].FieldId;
        public ScheduleField AddField(ScheduleFieldType type, ElementId parameterId) => AddField(new SchedulableField(type, parameterId));
        public ScheduleField AddField(SchedulableField sf)
        {
            var f = new ScheduleField { owner = this, FieldId = new ScheduleFieldId(fields.Count), FieldType = sf.FieldType, ParameterId = sf.ParameterId, ColumnHeading = sf.GetName(view.Document) };
            fields.Add(f);
            return f;
        }
        /// <summary>The parameters of the category's elements and of their types.</summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            SchedulableField Field(ScheduleFieldType type, Parameter p)
            {
                var d = (InternalDefinition)p.Definition;
                return new SchedulableField(type, d.BuiltInParameter != BuiltInParameter.INVALID ? new ElementId(d.BuiltInParameter) : d.Id);
            }
            return view.Document.Elements.Where(e => e.Category != null && e.Category.Id == CategoryId)
                .SelectMany(e => e.Parameters.Select(p => Field(ScheduleFieldType.Instance, p))
                    .Concat(view.Document.GetElement(e.GetTypeId())?.Parameters.Select(p => Field(ScheduleFieldType.ElementType, p)) ?? Enumerable.Empty<SchedulableField>()))
                .Distinct().ToList();
        }
        public IList<ScheduleFilter> GetFilters() => filters.ToList();
        public ScheduleFilter GetFilter(int i) => filters[i];
        public int GetFilterCount() => filters.Count;
        public void SetFilters(IList<ScheduleFilter> list) { view.Document.CheckModifiable(); filters = list.ToList(); view.Document.Changed("set filters of " + view.Name); }
        public void AddFilter(ScheduleFilter f) { view.Document.CheckModifiable(); filters.Add(f); }
        public void ClearFilters() => filters.Clear();
        public IList<ScheduleSortGroupField> GetSortGroupFields() => sortGroups.ToList();
        public int GetSortGroupFieldCount() => sortGroups.Count;
        public void AddSortGroupField(ScheduleSortGroupField f) => sortGroups.Add(f);
        internal void CopyFrom(ScheduleDefinition o)
        {
            CategoryId = o.CategoryId; IsItemized = o.IsItemized; ShowHeaders = o.ShowHeaders; ShowTitle = o.ShowTitle;
            fields.Clear(); sortGroups.Clear();
            foreach (var f in o.fields) fields.Add(new ScheduleField { SheetColumnWidth = f.SheetColumnWidth, owner = this, FieldId = f.FieldId, FieldType = f.FieldType, ParameterId = f.ParameterId, ColumnHeading = f.ColumnHeading, IsHidden = f.IsHidden });
            filters = o.filters.Select(f => new ScheduleFilter(f.FieldId, f.FilterType, f.StringValue)).ToList();
            sortGroups.AddRange(o.sortGroups);
        }
        internal Parameter ParameterOf(ScheduleField f, Element e)
        {
            var p = f.ParameterId.Value < -1 ? e.get_Parameter((BuiltInParameter)f.ParameterId.Value) : e.Parameters.FirstOrDefault(x => ((InternalDefinition)x.Definition).Id == f.ParameterId);
            if (p == null && e.Document.GetElement(e.GetTypeId()) is Element t && t != e) p = ParameterOf(f, t);
            return p;
        }
        internal string ValueOf(ScheduleField f, Element e) => ParameterOf(f, e)?.AsValueString() ?? "";
    }

    public class TableCellStyle
    {
        public string FontName { get; set; } = "Arial";
        public double TextSize { get; set; } = 8;
        public bool IsFontBold { get; set; }
        public bool IsFontItalic { get; set; }
        public HorizontalAlignmentStyle FontHorizontalAlignment { get; set; }
        public Color TextColor { get; set; } = new Color(0, 0, 0);
        public Color BackgroundColor { get; set; } = new Color(255, 255, 255);
    }
    public class TableMergedCell
    {
        public TableMergedCell(int top, int left, int bottom, int right) { Top = top; Left = left; Bottom = bottom; Right = right; }
        public int Top { get; set; } public int Left { get; set; } public int Bottom { get; set; } public int Right { get; set; }
    }

    public class TableSectionData
    {
        internal List<List<string>> cells = new List<List<string>>();
        internal List<List<ElementId>> paramIds = new List<List<ElementId>>();
        internal List<double> Columns = new List<double>();
        public int NumberOfRows => cells.Count;
        public int NumberOfColumns => Columns.Count;
        public int FirstRowNumber => 0;
        public int LastRowNumber => cells.Count - 1;
        public int FirstColumnNumber => 0;
        public int LastColumnNumber => Columns.Count - 1;
        public string GetCellText(int row, int col) => row < cells.Count && col < cells[row].Count ? cells[row][col] : "";
        public void SetCellText(int row, int col, string text)
        {
            while (cells.Count <= row) { cells.Add(new List<string>()); paramIds.Add(new List<ElementId>()); }
            while (cells[row].Count <= col) cells[row].Add("");
            while (Columns.Count <= col) Columns.Add(0.1);
            cells[row][col] = text;
        }
        /// <summary>A field's cell is a parameter cell, empty or not; only a cell with neither field nor text is blank.</summary>
        public CellType GetCellType(int row, int col) => GetCellParamId(row, col) != ElementId.InvalidElementId ? CellType.Parameter : string.IsNullOrEmpty(GetCellText(row, col)) ? CellType.Blank : CellType.Text;
        public ElementId GetCellParamId(int row, int col) => row < paramIds.Count && col < paramIds[row].Count ? paramIds[row][col] : ElementId.InvalidElementId;
        public ElementId GetCellParamId(int col) => GetCellParamId(0, col);
        public double GetColumnWidth(int col) => Columns[col];
        public void SetColumnWidth(int col, double w) => Columns[col] = w;
        public int GetColumnWidthInPixels(int col) => (int)Math.Round(Columns[col] * 96 * 12);
        public int GetRowHeightInPixels(int row) => 20;
        public double GetRowHeight(int row) => 0.02;
        public TableMergedCell GetMergedCell(int row, int col) => new TableMergedCell(row, col, row, col);
        public TableCellStyle GetTableCellStyle(int row, int col) => new TableCellStyle();
        public bool IsValidColumnNumber(int col) => col >= 0 && col < Columns.Count;
        internal void CopyFrom(TableSectionData o) { cells = o.cells.Select(r => r.ToList()).ToList(); paramIds = o.paramIds.Select(r => r.ToList()).ToList(); Columns = o.Columns.ToList(); }
    }

    /// <summary>Header holds the schedule title; the body holds the column headings and one row per element,
    /// or, when the schedule is not itemized, one row per group with &lt;Varies&gt; where values differ.</summary>
    public class TableData
    {
        readonly Dictionary<SectionType, TableSectionData> sections = new Dictionary<SectionType, TableSectionData>();
        public TableData() { foreach (SectionType s in Enum.GetValues(typeof(SectionType))) sections[s] = new TableSectionData(); }
        public TableSectionData GetSectionData(SectionType t) => sections[t];
        public TableSectionData GetSectionData(int i) => sections[(SectionType)i];
        public int NumberOfSections => sections.Count;
        /// <summary>The schedule's total width on sheets; setting it scales the columns to fit.</summary>
        public double Width
        {
            get => sections[SectionType.Body].Columns.Sum();
            set { var body = sections[SectionType.Body]; var w = Width; if (w > 0) for (int i = 0; i < body.Columns.Count; i++) body.Columns[i] *= value / w; foreach (var f in owner?.Definition.fields.Where(f => !f.IsHidden) ?? Enumerable.Empty<ScheduleField>()) f.SheetColumnWidth *= w > 0 ? value / w : 1; owner?.Document.Changed("set width of " + owner.Name + " to " + value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)); }
        }
        internal ViewSchedule owner;
        internal void CopyFrom(TableData o) { foreach (var k in o.sections.Keys) sections[k].CopyFrom(o.sections[k]); }
        internal void Fill(ViewSchedule vs)
        {
            owner = vs;
            var def = vs.Definition;
            var header = sections[SectionType.Header];
            if (header.cells.Count == 0) header.SetCellText(0, 0, vs.Name);
            var body = sections[SectionType.Body];
            var visible = def.fields.Where(f => !f.IsHidden).ToList();
            body.cells.Clear(); body.paramIds.Clear();
            body.Columns = visible.Select(f => f.SheetColumnWidth).ToList();
            if (def.ShowHeaders) AddRow(body, visible.Select(f => f.ColumnHeading), visible.Select(f => f.ParameterId));
            var rows = vs.Rows();
            IEnumerable<List<Element>> groups = def.IsItemized || def.sortGroups.Count == 0
                ? rows.Select(r => new List<Element> { r })
                : rows.GroupBy(r => string.Join("\u0001", def.sortGroups.Select(g => def.ValueOf(def.GetField(g.FieldId), r)))).Select(g => g.ToList());
            foreach (var g in groups)
                AddRow(body, visible.Select(f => { var v = g.Select(e => def.ValueOf(f, e)).Distinct().ToList(); return v.Count == 1 ? v[0] : "<varies>"; }), visible.Select(f => f.ParameterId));
        }
        static void AddRow(TableSectionData s, IEnumerable<string> texts, IEnumerable<ElementId> ids) { s.cells.Add(texts.ToList()); s.paramIds.Add(ids.ToList()); }
    }

    public class FolderItemInfo
    {
        public FolderItemInfo(ElementId id, string name) { ElementId = id; Name = name; }
        public ElementId ElementId { get; } public string Name { get; }
    }
    public class BrowserOrganization : Element
    {
        public BrowserOrganization(Document d) : base(d) { }
        public static BrowserOrganization GetCurrentBrowserOrganizationForSchedules(Document doc) => new BrowserOrganization(doc);
        public static BrowserOrganization GetCurrentBrowserOrganizationForSheets(Document doc) => new BrowserOrganization(doc);
        public IList<FolderItemInfo> GetFolderItems(ElementId id) => new List<FolderItemInfo>();
        public ElementId SortingParameterId => ElementId.InvalidElementId;
    }

    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings SetProjectionLineColor(Color c) => this;
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color c) => this;
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) => this;
        public OverrideGraphicSettings SetSurfaceTransparency(int t) => this;
        public OverrideGraphicSettings SetHalftone(bool h) => this;
    }
}
