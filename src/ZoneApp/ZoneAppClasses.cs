/*
 * Works out which storey a zone or element belongs to, and the height of the next storey above a
 * given elevation. It also holds the small item types that lists of links, parameters and filters
 * show. A storey name comes from the first of these that works: a container override parameter
 * matched against the level list, the element's own level parameter, or the nearest level at or
 * below the bottom of its bounding box. Any level found this way is renamed to its IfcName value
 * when that is set. LinkedElementFilterUtil rebuilds a host view filter tree so that its
 * shared-parameter rules point at the parameters with the same GUID in a linked document. Both
 * documents are given to its constructor before any filter is converted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using XLoader;
using Element = Autodesk.Revit.DB.Element;
using ElementId = Autodesk.Revit.DB.ElementId;
using Level = Autodesk.Revit.DB.Level;
using Transform = Autodesk.Revit.DB.Transform;

namespace ZoneApp
{
    internal class ZoneAppClasses
    {
        public ZoneAppClasses()
        {
        }
    }

    /// <summary>
    /// Link entry for user-interface lists: LinkId holds a numeric element id, and ToString returns
    /// Name so a list control shows the link name.
    /// </summary>
    internal class LinkItem
    {
        public string Name { get; set; }

        public long LinkId { get; set; }

        public LinkItem(long linkId, string name)
        {
            LinkId = linkId;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Parameter entry for lists: ParameterKey holds a numeric key and Value an untyped value, both
    /// set by the caller, and ToString returns Name for display.
    /// </summary>
    public class ParameterItem
    {
        public string Name { get; set; }

        public long ParameterKey { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Leaves Name and Value null and ParameterKey at 0 until the properties are set.
        /// </summary>
        public ParameterItem()
        {
        }

        public ParameterItem(long parameterKey, string name)
        {
            ParameterKey = parameterKey;

            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Couples a source parameter with the target it maps to; either side is null when the
    /// parameterless constructor is used.
    /// </summary>
    public class ParameterPair
    {
        public ParameterItem Source { get; set; }

        public ParameterItem Target { get; set; }


        public ParameterPair()
        {
        }

        public ParameterPair(ParameterItem source, ParameterItem target)

        {
            Source = source;
            Target = target;
        }
    }

    internal class LevelUtil
    {
        public LevelUtil()
        {
        }

        /// <summary>
        /// Tries three sources in turn and stops at the first that yields a name: the container
        /// override parameters, then the element's base level parameter, then the bounding-box
        /// height in the active view. Returns false with an empty name when levels is empty or no
        /// box is available.
        /// </summary>
        public static bool GetLevelNameOfZone(List<Level> levels, Element element, out string name)
        {
            name = string.Empty;
            // Checked first because GetLevelByName calls First on its candidates and needs at
            // least one level.
            if (levels.Count == 0)
            {
                return false;
            }

            if (GetLevelNameOverride(levels, element, out name))
            {
                return true;
            }

            if (GetLevelByBuiltInParameter(element, out name))
            {
                return true;
            }

            // The bounding box is requested for the active graphical view of the element's own
            // document, so the result follows whichever view is active.
            var uiDoc = new UIDocument(element.Document);
            var boundingBox = element.get_BoundingBox(uiDoc.ActiveGraphicalView);
            boundingBox = BoundingBoxUtil.BoundingBoxInModelCoordinate(boundingBox);
            if (boundingBox == null)
            {
                return false;
            }

            var min = boundingBox.Min;
            // Only the Z of the box minimum counts, and X and Y are zero, so distances in
            // GetLevelByName are purely vertical. Example: a box from 11 to 14 feet with levels at
            // 0, 10 and 20 picks the level at 10.
            var levelProjection = new XYZ(0, 0, min.Z);
            return GetLevelByName(levels, levelProjection, out name);
        }

        /// <summary>
        /// Returns the height of the first level more than one metre above value, after mapping
        /// each level height through transform. Example in feet: for value 10 and levels at 10, 12
        /// and 20, the level at 10 is skipped as equal and 12 as only 2 above, since one metre is
        /// about 3.28 feet, so 20 is returned.
        /// </summary>
        public static double GetElevationOfNextBuildingStorey(Document doc, Transform transform,
            double value, List<Level> levels, bool zoneIsLevel)
        {

            List<Level> sortedLevels = new List<Level>();

            if (zoneIsLevel)
            {
                // The given list is walked in the order the caller supplied, so it has to run from
                // lowest to highest for the first hit to be the next storey.
                sortedLevels = levels.ToList();
            }
            else
            {
                // Sorted by ProjectElevation here, while FindAllLevels itself sorts by Elevation.
                sortedLevels = FindAllLevels(doc).OrderBy(t => t.ProjectElevation).ToList();


            }
            foreach (var level in sortedLevels)
            {
                // Heights are compared in the coordinates of value, so each level height goes
                // through transform unless transform is the identity.
                double currentElevation = transform.IsIdentity ?
                    level.ProjectElevation :
                        transform.OfPoint(new XYZ(0.0, 0.0, level.ProjectElevation)).Z;
                // Levels that XUtils.IsEqual counts as equal to value are skipped, because they
                // are the current storey rather than the next one.
                var areEqual = XUtils.IsEqual(currentElevation, value);
                if (!areEqual)
                {
                    // delta is in internal units; the tolerance below is one metre converted to
                    // those units, so the gap must exceed one metre.
                    var delta = currentElevation - value;
                    var tolerance = UnitUtils.ConvertToInternalUnits(1.0, UnitTypeId.Meters);
                    if (delta > tolerance)
                    {
                        return currentElevation;
                    }
                }
            }
            // No level lies more than a metre above value, so the top level's height, transformed
            // the same way, plus 100 internal units is returned. Last needs sortedLevels to hold
            // at least one level.
            var lastElevation = sortedLevels.Last().ProjectElevation;
            lastElevation = transform.IsIdentity ? lastElevation :
                    transform.OfPoint(new XYZ(0.0, 0.0, lastElevation)).Z;
            return lastElevation + 100.0;
        }

        /// <summary>
        /// Collects every Level in document, keeps only those flagged as building storeys, and
        /// sorts them with LevelElevationComparer by Elevation, breaking ties by Id.
        /// </summary>
        public static List<Level> FindAllLevels(Autodesk.Revit.DB.Document document)
        {
            ElementFilter f = new ElementClassFilter(typeof(Level));
            FilteredElementCollector c = new
                FilteredElementCollector(document);
            var levels = c.WherePasses(f).Cast<Level>()
                .Where(t => IsBuildingStory(t))
                .ToList();

            LevelElevationComparer levelElevationComparer = new LevelElevationComparer();
            levels.Sort(levelElevationComparer);

            return levels;


        }

        /// <summary>
        /// A level without the building-storey parameter counts as a storey; otherwise any non-zero
        /// integer value does.
        /// </summary>
        private static bool IsBuildingStory(Level level)
        {

            if (level == null)
            {
                return false;
            }

            Parameter param = level.get_Parameter(
          BuiltInParameter.LEVEL_IS_BUILDING_STORY);

            if (param == null)
            {
                return true;
            }

            return param.AsInteger() != 0;

        }

        /// <summary>
        /// Reads parameterName as a string through SharedParameterFactory; for a null element it
        /// returns false and value stays empty.
        /// </summary>
        public static bool GetNameOverride(Element element, string parameterName, out string value)
        {

            value = string.Empty;

            if (element == null)
            {
                return false;
            }
            if (SharedParameterFactory.GetStringValueSafe(element,
                parameterName
                , out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers levels at or below point, with 0.00001 of slack for rounding, and falls back to
        /// levels above it only when there are none; of the candidates the nearest by height wins.
        /// Example with levels at 0, 10 and 20: Z 12 gives 10 and Z -5 gives 0. An IfcName value on
        /// the chosen level replaces its name, and false comes back only when the final name is
        /// empty.
        /// </summary>
        private static bool GetLevelByName(List<Level> levels, XYZ point, out string name)
        {

            IEnumerable<Level> filteredLevels =
                levels.Where(t => t.ProjectElevation <= point.Z + 0.00001);
            if (!filteredLevels.Any())
            {
                filteredLevels = levels.Where(t => t.ProjectElevation >= point.Z);
            }
            Level minLevel = filteredLevels.OrderBy(t
                => new XYZ(0, 0, t.ProjectElevation).DistanceTo(point)).First();
            name = minLevel.Name;
            if (GetNameOverride(minLevel, "IfcName", out var nameValue))
            {
                name = nameValue;
            }

            return !string.IsNullOrEmpty(name);
        }

        /// <summary>
        /// Reads the level parameters that fit the element's kind and returns the first one that
        /// resolves to a Level in the element's document, so the list order decides which wins when
        /// several are set. MEP curves fall back to their reference level, and other element kinds
        /// return false.
        /// </summary>
        private static bool GetBaseLevelForElement(Element elem, out Level level)
        {
            level = null;

            IList<BuiltInParameter> builtInParameters = new List<BuiltInParameter>();
            Element testForLevelParam = elem;

            if (elem is Wall)
            {
                builtInParameters.Add(BuiltInParameter.WALL_BASE_CONSTRAINT);
            }
            else if (elem is FamilyInstance)
            {
                // For a nested family instance the parameters are read from its SuperComponent, so
                // the nested part reports the host family's level; top-level instances read their
                // own.
                testForLevelParam = (elem as FamilyInstance).SuperComponent;
                if (testForLevelParam == null)
                {
                    testForLevelParam = elem;
                }

                builtInParameters.Add(BuiltInParameter.FAMILY_LEVEL_PARAM);
                builtInParameters.Add(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                builtInParameters.Add(BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM);
            }
            else if (elem is Autodesk.Revit.DB.Structure.Truss)
            {
                builtInParameters.Add(BuiltInParameter.TRUSS_LEVEL_PARAM);
            }
            else if (elem is Autodesk.Revit.DB.Architecture.Stairs || IsLegacyStairs(elem))
            {
                builtInParameters.Add(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM);
            }
            else if (elem is ExtrusionRoof)
            {
                builtInParameters.Add(BuiltInParameter.ROOF_BASE_LEVEL_PARAM);
            }

            foreach (BuiltInParameter builtInParameter in builtInParameters)
            {
                Autodesk.Revit.DB.Parameter levelParam = testForLevelParam.get_Parameter(builtInParameter);
                if (levelParam != null && levelParam.StorageType == StorageType.ElementId)
                {
                    ElementId levelId = levelParam.AsElementId();
                    // The id is resolved in elem.Document, the same document that
                    // testForLevelParam belongs to.
                    level = elem.Document.GetElement(levelId) as Level;
                    if (level != null)
                    {
                        return true;
                    }
                }
            }

            if (elem is MEPCurve)
            {
                level = (elem as MEPCurve).ReferenceLevel;
                if (level != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns InvalidElementId for null elements and for elements without a category, so
        /// IsLegacyStairs can compare without reading a null Category.
        /// </summary>
        private static ElementId GetSafeCategoryId(Element element)
        {
            if (element == null || element.Category == null)
            {
                return ElementId.InvalidElementId;
            }

            return element.Category.Id;
        }

        /// <summary>
        /// True for stairs-category elements that are not Stairs, FamilyInstance or DirectShape
        /// objects; GetBaseLevelForElement then reads STAIRS_BASE_LEVEL_PARAM for them as well.
        /// </summary>
        private static bool IsLegacyStairs(Element element)
        {
            if (GetSafeCategoryId(element) != new ElementId(BuiltInCategory.OST_Stairs))
            {
                return false;
            }

            if (element is Autodesk.Revit.DB.Architecture.Stairs || element is FamilyInstance ||
            element is DirectShape)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders by Elevation ascending with nulls first; equal elevations are ordered by Id so
        /// the sort result is fixed. Example: two levels at 3.0 with ids 200 and 150 sort as 150,
        /// then 200.
        /// </summary>
        private class LevelElevationComparer : IComparer<Level>
        {
            public int Compare(Level x, Level y)
            {
                if (x == null || y == null)
                {
                    if (x == y)
                        return 0;
                    if (x == null)
                        return -1;
                    return 1;
                }

                // Same Id means the same level, so 0 is returned before any elevations are
                // compared.
                if (x.Id == y.Id)
                    return 0;

                if (x.Elevation == y.Elevation)
                {
                    if (x.Id > y.Id)
                        return 1;
                    return -1;
                }
                if (x.Elevation > y.Elevation)
                    return 1;
                return -1;
            }
        }

        /// <summary>
        /// Reads OverrideElementContainer, and IfcSpatialContainer only when that read returns
        /// false, then matches the text to a level name, ignoring case in the current culture. On a
        /// match the output becomes the level's own spelling of its name, or its IfcName value when
        /// that is set.
        /// </summary>
        private static bool GetLevelNameOverride(List<Level> levels, Element element, out string containerOverrideName)
        {
            containerOverrideName = null; //value is only used in case result is true.

            if (!SharedParameterFactory.GetStringValueSafe(element,
                "OverrideElementContainer", out containerOverrideName))
            {
                SharedParameterFactory.GetStringValueSafe(element,
                "IfcSpatialContainer", out containerOverrideName);
            }
            if (string.IsNullOrEmpty(containerOverrideName))
            {
                return false;
            }

            foreach (var level in levels)
            {
                if (level.Name.Equals(containerOverrideName,
                        StringComparison.CurrentCultureIgnoreCase))
                {
                    containerOverrideName = level.Name;
                    if (GetNameOverride(level, "IfcName", out var nameValue))
                    {
                        containerOverrideName = nameValue;
                    }
                    // The first match wins, so level names that differ only in case resolve to the
                    // one that comes earlier in levels.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets an empty name and returns false when no base level is found; otherwise the name is
        /// the level name or its IfcName value.
        /// </summary>
        private static bool GetLevelByBuiltInParameter(Element element, out string name)
        {
            name = string.Empty;
            if (GetBaseLevelForElement(element, out Level level))
            {
                name = level.Name;
                if (GetNameOverride(level, "IfcName", out var nameValue))
                {
                    name = nameValue;
                }

                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// List entry for a view filter or schedule: ElementFilterId holds the element id value, or -1
    /// for entries built from a name only.
    /// </summary>
    internal class XElementFilterItem
    {
        public string Name { get; set; }

        public long ElementFilterId { get; set; } = -1;

        public XElementFilterItem(Element element)
        {
            ElementFilterId = element.Id.Value;
            // Schedules get a prefix so that a list can tell them apart from filters with the same
            // name.
            if (element is ViewSchedule schedule)
            {
                Name = "<Schedule> " + schedule.Name;
                return;
            }

            Name = element.Name;
        }

        public XElementFilterItem(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Rule parameters are looked up in HostDoc, and their shared-parameter GUIDs are resolved in
    /// LinkDoc.
    /// </summary>
    internal class LinkedElementFilterUtil
    {
        private Autodesk.Revit.DB.Document HostDoc { get; set; }
        private Autodesk.Revit.DB.Document LinkDoc { get; set; }

        public LinkedElementFilterUtil(Autodesk.Revit.DB.Document hostDoc, Autodesk.Revit.DB.Document linkDoc)
        {
            HostDoc = hostDoc;
            LinkDoc = linkDoc;
        }

        /// <summary>
        /// Rebuilds the top-level logical filter of parameterFilterElement child by child:
        /// parameter filters get their rules remapped to the link, and nested And and Or filters
        /// are rebuilt through PopulateFilters. Any child that cannot be remapped fails the whole
        /// call. When the filter is not logical the method returns true with elemLogFilter null, so
        /// callers must check the output as well as the result.
        /// </summary>
        public bool GetLinkedElementsByFilter(ParameterFilterElement parameterFilterElement, out ElementLogicalFilter elemLogFilter)
        {
            elemLogFilter = null;
            if (parameterFilterElement == null)
            {
                return false;
            }
            ElementFilter elementFilter = parameterFilterElement.GetElementFilter();
            if (elementFilter is ElementLogicalFilter logicalFilter)
            {
                IList<ElementFilter> elemFilters = logicalFilter.GetFilters();
                var newFilters = new List<ElementFilter>();
                for (int i = 0; i < elemFilters.Count; i++)
                {
                    if (elemFilters[i] is ElementParameterFilter parameterFilter)
                    {
                        if (!PopulateRules(HostDoc, parameterFilter, out var newRules))
                        {
                            return false;
                        }
                        // A new ElementParameterFilter is built from the remapped rules, and the
                        // host filter is left unchanged.
                        var elemParamFilter = new ElementParameterFilter(newRules);
                        newFilters.Add(elemParamFilter);
                        continue;
                    }

                    // Child filters that are neither parameter nor logical filters are not added
                    // to newFilters.
                    if (elemFilters[i] is ElementLogicalFilter childLogicalFilter)
                    {
                        if (!PopulateFilters(HostDoc, childLogicalFilter, out var filters))
                        {
                            return false;
                        }

                        if (childLogicalFilter is LogicalAndFilter)
                        {
                            var andFilter = new LogicalAndFilter(filters);
                            newFilters.Add(andFilter);
                        }
                        else if (childLogicalFilter is LogicalOrFilter)
                        {
                            var orFilter = new LogicalOrFilter(filters);
                            newFilters.Add(orFilter);
                        }
                        else
                        {
                            // A nested logical filter that is neither And nor Or fails the whole
                            // conversion.
                            return false;
                        }
                    }
                }

                // The rebuilt children keep the combining logic of the original top-level filter.
                if (elementFilter is LogicalAndFilter)
                {
                    elemLogFilter = new LogicalAndFilter(newFilters);
                }
                else if (logicalFilter is LogicalOrFilter)
                {
                    elemLogFilter = new LogicalOrFilter(newFilters);
                }
            }

            return true;
        }

        /// <summary>
        /// Performs the same conversion as the overload above, but for a filter object the caller
        /// already holds rather than a filter element; a null or non-logical filter returns true
        /// with elemLogFilter null.
        /// </summary>
        public bool GetLinkedElementsByFilter(
            ElementFilter elementFilter, out ElementLogicalFilter elemLogFilter)
        {
            elemLogFilter = null;

            if (elementFilter is ElementLogicalFilter logicalFilter)
            {
                IList<ElementFilter> elemFilters = logicalFilter.GetFilters();
                var newFilters = new List<ElementFilter>();
                for (int i = 0; i < elemFilters.Count; i++)
                {
                    if (elemFilters[i] is ElementParameterFilter parameterFilter)
                    {
                        if (!PopulateRules(HostDoc, parameterFilter, out var newRules))
                        {
                            return false;
                        }
                        var elemParamFilter = new ElementParameterFilter(newRules);
                        newFilters.Add(elemParamFilter);
                        continue;
                    }

                    if (elemFilters[i] is ElementLogicalFilter childLogicalFilter)
                    {
                        if (!PopulateFilters(HostDoc, childLogicalFilter, out var filters))
                        {
                            return false;
                        }

                        if (childLogicalFilter is LogicalAndFilter)
                        {
                            var andFilter = new LogicalAndFilter(filters);
                            newFilters.Add(andFilter);
                        }
                        else if (childLogicalFilter is LogicalOrFilter)
                        {
                            var orFilter = new LogicalOrFilter(filters);
                            newFilters.Add(orFilter);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                if (elementFilter is LogicalAndFilter)
                {
                    elemLogFilter = new LogicalAndFilter(newFilters);
                }
                else if (logicalFilter is LogicalOrFilter)
                {
                    elemLogFilter = new LogicalOrFilter(newFilters);
                }
            }

            return true;
        }

        /// <summary>
        /// Recursive step for nested logical filters: it returns the converted children and fails
        /// as soon as any parameter filter at any depth cannot be remapped. Nested logical filters
        /// other than And or Or are not added to elementFilters.
        /// </summary>
        private bool PopulateFilters(Autodesk.Revit.DB.Document hostDoc, 
            ElementLogicalFilter logicalFilter, 
            out List<ElementFilter> elementFilters)
        {
            elementFilters = new List<ElementFilter>();

            IList<ElementFilter> elemFilters = logicalFilter.GetFilters();
            for (int i = 0; i < elemFilters.Count; i++)
            {
                if (elemFilters[i] is ElementParameterFilter parameterFilter)
                {
                    if (!PopulateRules(hostDoc, parameterFilter, out var newRules))
                    {
                        return false;
                    }
                    var elemParamFilter = new ElementParameterFilter(newRules);
                    elementFilters.Add(elemParamFilter);
                    continue;
                }

                if (elemFilters[i] is ElementLogicalFilter childLogicalFilter)
                {
                    if (!PopulateFilters(hostDoc, childLogicalFilter, out var filters))
                    {
                        return false;
                    }
                    if (childLogicalFilter is LogicalAndFilter)
                    {
                        var andFilter = new LogicalAndFilter(filters);
                        elementFilters.Add(andFilter);
                        continue;
                    }

                    if (childLogicalFilter is LogicalOrFilter)
                    {
                        var orFilter = new LogicalOrFilter(filters);
                        elementFilters.Add(orFilter);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Remaps each rule of the filter and fails if the rule list is null. Built-in parameters
        /// have negative ids that are valid in every document, so their rules are kept as they are.
        /// A rule on a shared parameter is rebuilt against the link parameter with the same GUID; a
        /// rule on any other parameter, or on a GUID missing from the link, fails the whole filter.
        /// </summary>
        private bool PopulateRules(Autodesk.Revit.DB.Document hostDoc,
            ElementParameterFilter elementParameterFilter, 
            out List<FilterRule> newRules)
        {
            newRules = new List<FilterRule>();
            IList<FilterRule> rules = elementParameterFilter.GetRules();
            if (rules == null)
            {
                return false;
            }

            foreach (var rule in rules)
            {
                ElementId id = rule.GetRuleParameter();
                var parameterElement = hostDoc.GetElement(id) as ParameterElement;
                if (id.Value < 0)
                {
                    newRules.Add(rule);
                    continue;
                }

                if (parameterElement is SharedParameterElement parameter)
                {
                    // Lookup by GUID works because a shared parameter keeps the same GUID in every
                    // document even when its element id differs.
                    SharedParameterElement spe = SharedParameterElement
                        .Lookup(LinkDoc, parameter.GuidValue);
                    if (spe == null)
                    {
                        return false;
                    }

                    if (GetFilterRulesForLink(spe.Id, rule, out var linkRules))
                    {
                        newRules.AddRange(linkRules);
                        continue;
                    }

                    return false;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the rule with a ParameterValueProvider for idInLink and keeps the original
        /// evaluator and value; double rules also keep their epsilon, and an inverse rule keeps
        /// its copied inner rule. Other rule kinds add nothing to rules, and false is returned.
        /// </summary>
        private bool GetFilterRulesForLink(ElementId idInLink, FilterRule rule, out List<FilterRule> rules)
        {
            rules = new List<FilterRule>();
            if (rule is FilterDoubleRule doubleRule)
            {
                var newProvider = new ParameterValueProvider(idInLink);
                rules.Add(new FilterDoubleRule(newProvider, doubleRule.GetEvaluator(),
                    doubleRule.RuleValue, doubleRule.Epsilon));
            }
            else if (rule is FilterStringRule stringRule)
            {
                var newProvider = new ParameterValueProvider(idInLink);
                rules.Add(new FilterStringRule(newProvider, stringRule.GetEvaluator(),
                    stringRule.RuleString));
            }
            else if (rule is FilterIntegerRule intRule)
            {
                var newProvider = new ParameterValueProvider(idInLink);
                rules.Add(new FilterIntegerRule(newProvider, intRule.GetEvaluator(),
                    intRule.RuleValue));
            }
            else if (rule is FilterElementIdRule idRule)
            {
                var newProvider = new ParameterValueProvider(idInLink);
                rules.Add(new FilterElementIdRule(newProvider, idRule.GetEvaluator(),
                    idRule.RuleValue));
            }
            else if (rule is FilterInverseRule inverseRule && GetFilterRulesForLink(idInLink, inverseRule.GetInnerRule(), out var innerRules))
            {
                rules.Add(new FilterInverseRule(innerRules[0]));
            }

            return rules.Count > 0;
        }
    }
}
