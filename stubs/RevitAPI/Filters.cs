// Stand-in for the host's element filters and FilteredElementCollector, evaluated over the in-memory document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : IDisposable
    {
        public bool Inverted { get; protected set; }
        public bool PassesFilter(Element e) => Test(e) != Inverted;
        public bool PassesFilter(Document doc, ElementId id) => PassesFilter(doc.GetElement(id));
        protected abstract bool Test(Element e);
        public void Dispose() { }
    }
    public abstract class ElementQuickFilter : ElementFilter { }
    public abstract class ElementSlowFilter : ElementFilter { }

    public class ElementClassFilter : ElementQuickFilter
    {
        readonly Type type;
        public ElementClassFilter(Type t) { type = t; }
        public ElementClassFilter(Type t, bool inverted) { type = t; Inverted = inverted; }
        protected override bool Test(Element e) => type.IsInstanceOfType(e);
    }
    public class ElementCategoryFilter : ElementQuickFilter
    {
        readonly ElementId id;
        public ElementCategoryFilter(BuiltInCategory c) : this(new ElementId(c)) { }
        public ElementCategoryFilter(ElementId c) { id = c; }
        public ElementCategoryFilter(BuiltInCategory c, bool inverted) : this(c) { Inverted = inverted; }
        protected override bool Test(Element e) => e.Category != null && e.Category.Id == id;
    }
    public class ElementMulticategoryFilter : ElementQuickFilter
    {
        readonly HashSet<long> ids;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> c) { ids = new HashSet<long>(c.Select(x => (long)x)); }
        public ElementMulticategoryFilter(ICollection<ElementId> c) { ids = new HashSet<long>(c.Select(x => x.Value)); }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> c, bool inverted) : this(c) { Inverted = inverted; }
        public ICollection<ElementId> GetCategoryIds() => ids.Select(i => new ElementId(i)).ToList();
        protected override bool Test(Element e) => e.Category != null && ids.Contains(e.Category.Id.Value);
    }
    public class ExclusionFilter : ElementQuickFilter
    {
        readonly HashSet<ElementId> ids;
        public ExclusionFilter(ICollection<ElementId> ids) { this.ids = new HashSet<ElementId>(ids); }
        public ICollection<ElementId> GetIdsToExclude() => ids.ToList();
        protected override bool Test(Element e) => !ids.Contains(e.Id);
    }
    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        protected override bool Test(Element e) => e is ElementType;
    }
    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        readonly Outline outline; readonly double tolerance;
        public BoundingBoxIntersectsFilter(Outline o) : this(o, 0) { }
        public BoundingBoxIntersectsFilter(Outline o, double tol) { outline = o; tolerance = tol; }
        public BoundingBoxIntersectsFilter(Outline o, bool inverted) : this(o) { Inverted = inverted; }
        protected override bool Test(Element e) { var b = e.get_BoundingBox(null); return b != null && outline.Intersects(new Outline(b.Min, b.Max), tolerance); }
    }
    public class BoundingBoxIsInsideFilter : ElementQuickFilter
    {
        readonly Outline outline;
        public BoundingBoxIsInsideFilter(Outline o) { outline = o; }
        public BoundingBoxIsInsideFilter(Outline o, double tol) { outline = o; }
        protected override bool Test(Element e) { var b = e.get_BoundingBox(null); return b != null && outline.Contains(b.Min, 1e-9) && outline.Contains(b.Max, 1e-9); }
    }
    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
        readonly Solid solid;
        public ElementIntersectsSolidFilter(Solid s) { solid = s; }
        protected override bool Test(Element e)
        {
            var b = e.get_BoundingBox(null);
            return b != null && solid.Contains((b.Min + b.Max) / 2);
        }
    }

    public abstract class ElementLogicalFilter : ElementFilter
    {
        protected readonly List<ElementFilter> filters;
        protected ElementLogicalFilter(IEnumerable<ElementFilter> f) { filters = f.ToList(); }
        public IList<ElementFilter> GetFilters() => filters;
        public void SetFilters(IList<ElementFilter> f) { filters.Clear(); filters.AddRange(f); }
    }
    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(IList<ElementFilter> f) : base(f) { }
        public LogicalAndFilter(ElementFilter a, ElementFilter b) : base(new[] { a, b }) { }
        protected override bool Test(Element e) => filters.All(f => f.PassesFilter(e));
    }
    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(IList<ElementFilter> f) : base(f) { }
        public LogicalOrFilter(ElementFilter a, ElementFilter b) : base(new[] { a, b }) { }
        protected override bool Test(Element e) => filters.Any(f => f.PassesFilter(e));
    }

    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameterId) { Parameter = parameterId; }
        public ElementId Parameter { get; set; }
        internal Parameter Find(Element e) => Parameter.Value < -1 ? e.get_Parameter((BuiltInParameter)Parameter.Value) : e.Parameters.FirstOrDefault(p => ((InternalDefinition)p.Definition).Id == Parameter);
    }
    public abstract class FilterRule
    {
        internal ParameterValueProvider provider;
        public ElementId GetRuleParameter() => provider?.Parameter ?? ElementId.InvalidElementId;
        internal abstract bool Passes(Parameter p);
        internal bool ElementPasses(Element e) { var p = provider.Find(e); return p != null && Passes(p); }
    }
    public class FilterStringRuleEvaluator { internal Func<string, string, bool> test; }
    public class FilterStringEquals : FilterStringRuleEvaluator { public FilterStringEquals() { test = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase); } }
    public class FilterStringContains : FilterStringRuleEvaluator { public FilterStringContains() { test = (a, b) => (a ?? "").IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0; } }
    public class FilterStringBeginsWith : FilterStringRuleEvaluator { public FilterStringBeginsWith() { test = (a, b) => (a ?? "").StartsWith(b, StringComparison.OrdinalIgnoreCase); } }
    public class FilterNumericRuleEvaluator { internal Func<double, double, double, bool> test; }
    public class FilterNumericEquals : FilterNumericRuleEvaluator { public FilterNumericEquals() { test = (a, b, eps) => Math.Abs(a - b) <= eps; } }
    public class FilterNumericGreater : FilterNumericRuleEvaluator { public FilterNumericGreater() { test = (a, b, eps) => a > b + eps; } }
    public class FilterNumericLess : FilterNumericRuleEvaluator { public FilterNumericLess() { test = (a, b, eps) => a < b - eps; } }

    public class FilterStringRule : FilterRule
    {
        readonly FilterStringRuleEvaluator evaluator;
        public FilterStringRule(ParameterValueProvider p, FilterStringRuleEvaluator e, string value) { provider = p; evaluator = e; RuleString = value; }
        public string RuleString { get; set; }
        public FilterStringRuleEvaluator GetEvaluator() => evaluator;
        internal override bool Passes(Parameter p) => evaluator.test(p.AsString() ?? p.AsValueString(), RuleString);
    }
    public class FilterDoubleRule : FilterRule
    {
        readonly FilterNumericRuleEvaluator evaluator;
        public FilterDoubleRule(ParameterValueProvider p, FilterNumericRuleEvaluator e, double value, double eps) { provider = p; evaluator = e; RuleValue = value; Epsilon = eps; }
        public double RuleValue { get; set; } public double Epsilon { get; set; }
        public FilterNumericRuleEvaluator GetEvaluator() => evaluator;
        internal override bool Passes(Parameter p) => evaluator.test(p.AsDouble(), RuleValue, Epsilon);
    }
    public class FilterIntegerRule : FilterRule
    {
        readonly FilterNumericRuleEvaluator evaluator;
        public FilterIntegerRule(ParameterValueProvider p, FilterNumericRuleEvaluator e, int value) { provider = p; evaluator = e; RuleValue = value; }
        public int RuleValue { get; set; }
        public FilterNumericRuleEvaluator GetEvaluator() => evaluator;
        internal override bool Passes(Parameter p) => evaluator.test(p.AsInteger(), RuleValue, 0);
    }
    public class FilterElementIdRule : FilterRule
    {
        readonly FilterNumericRuleEvaluator evaluator;
        public FilterElementIdRule(ParameterValueProvider p, FilterNumericRuleEvaluator e, ElementId value) { provider = p; evaluator = e; RuleValue = value; }
        public ElementId RuleValue { get; set; }
        public FilterNumericRuleEvaluator GetEvaluator() => evaluator;
        internal override bool Passes(Parameter p) => evaluator.test(p.AsElementId().Value, RuleValue.Value, 0);
    }
    public class FilterInverseRule : FilterRule
    {
        readonly FilterRule inner;
        public FilterInverseRule(FilterRule inner) { this.inner = inner; provider = inner.provider; }
        public FilterRule GetInnerRule() => inner;
        internal override bool Passes(Parameter p) => !inner.Passes(p);
    }
    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId id, string value) => new FilterStringRule(new ParameterValueProvider(id), new FilterStringEquals(), value);
        public static FilterRule CreateEqualsRule(ElementId id, double value, double eps) => new FilterDoubleRule(new ParameterValueProvider(id), new FilterNumericEquals(), value, eps);
        public static FilterRule CreateEqualsRule(ElementId id, int value) => new FilterIntegerRule(new ParameterValueProvider(id), new FilterNumericEquals(), value);
        public static FilterRule CreateEqualsRule(ElementId id, ElementId value) => new FilterElementIdRule(new ParameterValueProvider(id), new FilterNumericEquals(), value);
        public static FilterRule CreateContainsRule(ElementId id, string value) => new FilterStringRule(new ParameterValueProvider(id), new FilterStringContains(), value);
    }
    public class ElementParameterFilter : ElementSlowFilter
    {
        readonly List<FilterRule> rules;
        public ElementParameterFilter(FilterRule rule) { rules = new List<FilterRule> { rule }; }
        public ElementParameterFilter(IList<FilterRule> rules) { this.rules = rules.ToList(); }
        public ElementParameterFilter(FilterRule rule, bool inverted) : this(rule) { Inverted = inverted; }
        public IList<FilterRule> GetRules() => rules;
        protected override bool Test(Element e) => rules.All(r => r.ElementPasses(e));
    }

    /// <summary>A view filter element: categories plus an element filter.</summary>
    public class ParameterFilterElement : Element
    {
        public ParameterFilterElement(Document d) : base(d) { }
        ICollection<ElementId> categories = new List<ElementId>();
        ElementFilter filter;
        public ICollection<ElementId> GetCategories() => categories;
        public void SetCategories(ICollection<ElementId> c) => categories = c;
        public ElementFilter GetElementFilter() => filter;
        public bool SetElementFilter(ElementFilter f) { filter = f; return true; }
        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter filter)
        {
            doc.CheckModifiable();
            var p = new ParameterFilterElement(doc) { Name = name, categories = categories, filter = filter };
            doc.Add(p);
            return p;
        }
        public static bool IsNameUnique(Document doc, string name) => !doc.Elements.OfType<ParameterFilterElement>().Any(p => p.Name == name);
    }

    public class FilteredElementIterator : IEnumerator<Element>
    {
        readonly IEnumerator<Element> inner;
        internal FilteredElementIterator(IEnumerable<Element> e) { inner = e.GetEnumerator(); }
        public Element Current => inner.Current;
        object IEnumerator.Current => Current;
        public bool MoveNext() => inner.MoveNext();
        public void Reset() => inner.Reset();
        public void Dispose() { }
        public Element GetCurrent() => Current;
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        IEnumerable<Element> items;
        public FilteredElementCollector(Document doc) { items = doc.Elements.ToList(); }
        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            var view = doc.GetElement(viewId) as View;
            // A schedule gives the elements in its rows; a plan leaves out what stands on another level.
            if (view is ViewSchedule schedule) { items = schedule.Rows(); return; }
            items = doc.Elements.Where(e => e.OwnerViewId == viewId || !e.ViewSpecific && !(e is ElementType) && !(e is View) && view != null && view.ViewType != ViewType.DrawingSheet && !view.Hidden.Contains(e.Id) && !view.HiddenCategories.Contains(e.Category?.Id ?? ElementId.InvalidElementId)
                && !(view is ViewPlan && e.LevelId != ElementId.InvalidElementId && e.LevelId != view.LevelId)).ToList();
        }
        public FilteredElementCollector(Document doc, ICollection<ElementId> ids) { var set = new HashSet<ElementId>(ids); items = doc.Elements.Where(e => set.Contains(e.Id)).ToList(); }
        public FilteredElementCollector OfClass(Type t) => WherePasses(new ElementClassFilter(t));
        public FilteredElementCollector OfCategory(BuiltInCategory c) => WherePasses(new ElementCategoryFilter(c));
        public FilteredElementCollector OfCategoryId(ElementId c) => WherePasses(new ElementCategoryFilter(c));
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsViewIndependent() { items = items.Where(e => !e.ViewSpecific).ToList(); return this; }
        public FilteredElementCollector WherePasses(ElementFilter f) { items = items.Where(f.PassesFilter).ToList(); return this; }
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) => WherePasses(new ExclusionFilter(ids));
        public IList<Element> ToElements() => items.ToList();
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public Element FirstElement() => items.FirstOrDefault();
        public ElementId FirstElementId() => items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => items.Count();
        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(items);
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class ElementSet : IEnumerable<Element>
    {
        readonly List<Element> items = new List<Element>();
        public void Insert(Element e) => items.Add(e);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
