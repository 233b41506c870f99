/*
 * Copies parameter values from zone elements (levels, rooms, spaces, areas or other elements with
 * a boundary) onto the model elements that lie inside each zone. Execute gets a ZoneData for each
 * zone from GetZoneData: a bottom curve loop, a height and two boxes. It collects candidate
 * elements through a parameter filter or a schedule, narrows them per zone with bounding-box
 * filters, a 2D point-in-polygon test and a Z-range check, and then writes the zone's source
 * values to the target parameters. Each id that has been written joins the exclusion filter, so
 * later zones skip it, and elements that no zone wrote get their targets reset in a second
 * transaction. Visualize reuses GetZoneData to draw each zone as a DirectShape.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using XLoader;
using static XLoader.StringExtensionMethods;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace ZoneApp
{
    /// <summary>
    /// Holds the document, the UI application and the zone settings from construction; Execute and
    /// Visualize make their model changes inside transactions they open themselves.
    /// </summary>
    class SpatialDivisionCalculator
    {
        /// <summary>
        /// Taken once from the active UI document in the constructor, so every later call works on
        /// that document.
        /// </summary>
        private Document Doc { get; set; }
        /// <summary>
        /// Used by Execute to read the user's current selection again for each zone.
        /// </summary>
        private UIApplication m_app { get; set; }
        /// <summary>
        /// Supplies the element filter id, the source and target parameter lists and the height
        /// mode that drive Execute and GetZoneData.
        /// </summary>
        private ZoneStorageEx ZoneSettings { get; set; }

        /// <summary>
        /// Point-in-polygon helper used by IsContained on the zone boundary in plan.
        /// </summary>
        PointInPoly pp = new PointInPoly();

        /// <summary>
        /// Ids from the filtered candidate set that no zone wrote; Execute fills it after the zone
        /// loop and resets their target parameters.
        /// </summary>
        IEnumerable<ElementId> LeftOvers { get; set; } = new List<ElementId>();

        public SpatialDivisionCalculator(UIApplication uiapp, ZoneStorageEx zoneSettings)
        {
            m_app = uiapp;
            Doc = uiapp.ActiveUIDocument.Document;
            ZoneSettings = zoneSettings;
        }

        /// <summary>
        /// transform is applied to each zone boundary loop before containment is tested;
        /// createViews is passed on to GetZoneData.
        /// </summary>
        public void Execute(IList<Element> zones, Transform transform, bool createViews)
        {
            // Holds the zone id and loop index, then each element id of that zone appended with
            // "___" separators, so the error dialog can name where a failure happened; e.g. zone
            // 101 at index 0 with elements 5 and 7 gives "101___0___5___7".
            string currentElementId = "";
            // The maximum is the zone count, and both GetZoneData and the division loop below
            // advance the bar by one for each zone.
            using (ProgressDialog progress = new ProgressDialog("3D Zone Division", "Analyze 3D Zones", 0, 1, zones.Count(), false, true))
            {
                progress.RunDialog();
                List<string> reportData = new List<string>();
                try
                {
                    // Returning inside the try still runs the finally block, which closes the
                    // dialog, but the report at the end is then not shown.
                    if (zones.Count == 0) { return; }

                    ElementMulticategoryFilter categoriesFilter = null;
                    ElementLogicalFilter logicalFilter = null;
                    // The stored filter id is expected to name either a ParameterFilterElement or
                    // a ViewSchedule; each one takes a different branch below.
                    Element filterElement = Doc.GetElement(new ElementId(ZoneSettings.ElementFilter));
                    ParameterFilterElement parameterFilterElement = filterElement as ParameterFilterElement;

                    if (parameterFilterElement != null)
                    {
                        // The "as" cast gives null when the filter's rules are not an
                        // ElementLogicalFilter; the collectors below then fall back to the
                        // category filter.
                        logicalFilter = parameterFilterElement.GetElementFilter() as ElementLogicalFilter;
                        categoriesFilter = new ElementMulticategoryFilter(parameterFilterElement.GetCategories());
                    }
                    else
                    {
                        ViewSchedule schedule = filterElement as ViewSchedule;
                        if (schedule != null)
                        {
                            // A schedule has no categories of its own here, so they are taken from
                            // the elements it shows, keeping only model categories that are
                            // visible in the UI.
                            List<ElementId> categoryIds = new FilteredElementCollector(Doc, schedule.Id)
                                .WhereElementIsNotElementType()
                                .Where(t => t.Category != null)
                                .Where(t => t.Category.CategoryType == CategoryType.Model)
                                .Where(t => t.Category.IsVisibleInUI == true)
                                .Select(t => t.Category.Id).ToList();
                            // A schedule that shows no such elements ends the run without a
                            // report.
                            if (!categoryIds.Any()) { return; }
                            categoriesFilter = new ElementMulticategoryFilter(categoryIds);
                        }
                    }

                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    // reportData gathers one line for each zone whose geometry fails; Distinct
                    // drops repeated lines.
                    List<ZoneData> zoneData = GetZoneData(Doc, progress, ZoneSettings, zones, transform, createViews, reportData);
                    reportData = reportData.Distinct().ToList();

                    if (zoneData.Count == 0)
                    {
                        TaskDialog.Show("ZoneDivision", "Could not get valid zones. This might be due to invalid geometry or no zone value");
                        return;
                    }
                    if (zoneData[0].Zone is Level) { zoneData.Select(t => t.Zone).Cast<Level>().ToList(); }

                    // The zone elements themselves are excluded so that a room or level is never
                    // written as its own content.
                    List<ElementId> idsToExclude = zones.Select(t => t.Id).ToList();
                    IEnumerable<ElementId> idsInsideZones = zoneData.SelectMany(t => t.ElementIdsInside);       // e.g. doors and windows belongs to host walls (already selected)
                    idsToExclude.Concat(idsInsideZones);

                    // Replaced after each zone by UpdateExclusionFilter, so later zones skip
                    // elements that earlier zones have already written.
                    ExclusionFilter exclusionFilter = new ExclusionFilter(idsToExclude);

                    List<ElementId> validElements = new List<ElementId>();

                    List<ZoneData> calculatedZoneData = new List<ZoneData>();
                    FilteredElementCollector fec = null;
                    // fec is the full candidate set, later used to find LeftOvers; it excludes
                    // only the initial ids, and elements written later are removed from it by the
                    // Except below.
                    if (filterElement is ParameterFilterElement)
                    {
                        // A filter of categories alone has no rules, so its categories stand in.
                        fec = new FilteredElementCollector(Doc).WhereElementIsNotElementType()
                            .WherePasses(exclusionFilter)
                            .WherePasses((ElementFilter)logicalFilter ?? categoriesFilter)
                            .WherePasses(categoriesFilter);
                    }
                    else if (filterElement is ViewSchedule)
                    {
                        fec = new FilteredElementCollector(Doc, filterElement.Id).WhereElementIsNotElementType()
                            .WherePasses(exclusionFilter)
                            .WherePasses(categoriesFilter);
                    }
                    bool pickFirst = false;
                    // A filter id of a deleted element, or of one that is neither a parameter
                    // filter nor a schedule, ends the run without a report.
                    if (fec == null) { return; }
                    // Forces the collector to run once.
                    int elCount = fec.Count();

                    // All zone writes share one transaction, so a cancel rolls back every zone
                    // processed so far.
                    using (Transaction t = new Transaction(Doc, "Calculate Zone Divisions"))
                    {
                        t.Start();

                        WorksetTable wsTable = Doc.GetWorksetTable();

                        for (int i = 0; i < zoneData.Count; i++)
                        {
                            // Cancelling rolls back, closes the dialog and returns, so no report
                            // and no reset of leftovers take place.
                            if (progress.CancelPending)
                            {
                                progress.CloseIt();
                                t.RollBack();
                                return;
                            }
                            progress.ProgressIncrement(1, true);

                            // Restarted for each zone, so only the current zone's element ids
                            // accumulate.
                            currentElementId = zoneData[i].Zone.Id + "___" + i.ToString();

                            // Elements whose boxes lie inside or cross the zone outline pass the
                            // combined filter; this is only a coarse pass, and IsContained makes
                            // the exact plan test.
                            BoundingBoxIsInsideFilter insideFilter = new BoundingBoxIsInsideFilter(zoneData[i].Outline, Doc.Application.ShortCurveTolerance);
                            BoundingBoxIntersectsFilter boxIntersectsFilter = new BoundingBoxIntersectsFilter(zoneData[i].Outline, Doc.Application.ShortCurveTolerance);
                            LogicalOrFilter orFilter = new LogicalOrFilter(insideFilter, boxIntersectsFilter);

                            List<Element> selection = new List<Element>();

                            // If the current selection has any element that passes the filters for
                            // this zone, it replaces the filter-based collection for this zone
                            // only; otherwise the next branch collects from the element filter,
                            // and pickFirst later turns off the leftover reset.
                            if (GetPickFirstSelection(m_app.ActiveUIDocument, orFilter, exclusionFilter, out selection)) { pickFirst = true; }
                            else
                            {
                                if (filterElement is ParameterFilterElement)
                                {
                                    // Same filters as fec, narrowed to the current zone's box.
                                    selection = new FilteredElementCollector(Doc)
                                    .WhereElementIsNotElementType()
                                    .WherePasses(exclusionFilter)
                                    .WherePasses(categoriesFilter)
                                    .WherePasses((ElementFilter)logicalFilter ?? categoriesFilter)
                                    .WherePasses(orFilter).ToList();
                                }
                                else if (filterElement is ViewSchedule)
                                {
                                    selection = new FilteredElementCollector(Doc, filterElement.Id).WhereElementIsNotElementType()
                                    .WherePasses(exclusionFilter)
                                    .WherePasses(categoriesFilter)
                                    .WherePasses(orFilter).ToList();
                                }
                            }

                            if (selection.Any())
                            {
                                List<ElementData> idsInside = new List<ElementData>();
                                foreach (Element el in selection)
                                {
                                    XYZ point;
                                    // The element's test point must fall inside the zone's bottom
                                    // polygon in plan; elements without a test point are skipped.
                                    if (IsContained(el, zoneData[i], out point))
                                    {
                                        // Ensure elevation do not match zone floor to get correct host for slab edge
                                        XYZ elevatedPoint = point.Add(new XYZ(0, 0, Doc.Application.ShortCurveTolerance));
                                        idsInside.Add(new ElementData(el, elevatedPoint));
                                    }
                                }

                                if (idsInside.Any())
                                {
                                    // Each source value is read from the zone element itself,
                                    // converted by GetParameterValue.
                                    for (int p = 0; p < ZoneSettings.SourceParameters.Count; p++)
                                    {
                                        ParameterItem sp = ZoneSettings.SourceParameters[p];
                                        Parameter parameter;
                                        if (GetParameter(zoneData[i].Zone, sp.ParameterKey, out parameter))
                                        {
                                            object value;
                                            GetParameterValue(Doc, parameter, wsTable, out value);
                                            sp.Value = value;
                                        }
                                        else { sp.Value = null; }
                                        // A pair is added for every source parameter, even when
                                        // the zone lacks it. This keeps pair index p aligned with
                                        // TargetParameters[p]. sp is the shared settings item, so
                                        // its Value is cleared when this zone has no such
                                        // parameter, and the target is written empty.
                                        zoneData[i].ParameterPair.Add(new ParameterPair(sp, null));
                                    }

                                    // The zone's box from GetZoneData; for rooms, spaces and areas
                                    // it was lowered by 100 mm.
                                    BoundingBoxXYZ bb = zoneData[i].BoundingBox;
                                    for (int j = 0; j < idsInside.Count; j++)
                                    {
                                        Element el = idsInside.ElementAt(j).Element;

                                        // Adds the element id to the error context. The following
                                        // check requires the raised test point's Z to lie strictly
                                        // between the box's Min.Z and Max.Z; e.g. a box from 0 to
                                        // 10 ft takes a point at 0 plus the tolerance but rejects
                                        // one at exactly 10 ft.
                                        currentElementId = (currentElementId + "___" + el.Id);
                                        // Only include if inside zone. Uses slab filter relative up axis for rooms
                                        if (bb.Min.Z < idsInside.ElementAt(j).Point.Z && (idsInside.ElementAt(j).Point.Z < bb.Max.Z))
                                        {
                                            // Targets are paired with the source pairs by index;
                                            // when there are more targets than pairs, the loop
                                            // breaks and the extra targets are ignored.
                                            for (int p = 0; p < ZoneSettings.TargetParameters.Count; p++)
                                            {
                                                if (zoneData[i].ParameterPair.Count <= p) { break; }
                                                zoneData[i].ParameterPair[p].Target = ZoneSettings.TargetParameters[p];
                                            }
                                            // Writes the pairs to the element and records its id
                                            // in the zone's ElementIdsInside for each successful
                                            // write.
                                            SetParameters(zoneData, i, el);
                                        }
                                    }
                                    // Gathers the zones that had at least one element passing the
                                    // plan test.
                                    calculatedZoneData.Add(zoneData[i]);
                                    // Because excluded ids grow after each zone, an element
                                    // written by a zone earlier in the list is not written again
                                    // by a later one.
                                    exclusionFilter = UpdateExclusionFilter(exclusionFilter, zoneData);
                                }
                            }
                        }
                        t.Commit();
                    }

                    // Reset target(s) of elements in the filter that was not in any zone
                    var idsInsideZonesAfter = zoneData.SelectMany(t => t.ElementIdsInside).Distinct();
                    // Enumerates fec again; e.g. 10 candidates with 7 written by zones leave 3
                    // leftovers whose targets are reset.
                    LeftOvers = fec.Select(t => t.Id).Except(idsInsideZonesAfter).ToList();  // Not inside any zone
                    LeftOvers = LeftOvers.Distinct().ToList();

                    // When a user selection drove the run, elements outside it are left untouched,
                    // so nothing is reset.
                    if (pickFirst) { LeftOvers = new List<ElementId>(); }

                    // A separate transaction, committed after the zone transaction, so a failure
                    // here does not undo the zone writes.
                    using (Transaction t1 = new Transaction(Doc, "Reset"))
                    {
                        t1.Start();
                        foreach (ElementId id in LeftOvers)
                        {
                            Element element = Doc.GetElement(id);
                            string retValue;
                            // Elements that fail XUtils.ElementIsAvailable are skipped without a
                            // reset.
                            if (XUtils.ElementIsAvailable(element, out retValue))
                            {
                                for (int p = 0; p < ZoneSettings.TargetParameters.Count; p++)
                                {
                                    ParameterItem pi = ZoneSettings.TargetParameters[p];
                                    Parameter parameter;
                                    // Only target parameters that actually exist on the element
                                    // are reset.
                                    if (GetParameter(element, pi.ParameterKey, out parameter)) { XUtils.ReSetParameter(parameter); }
                                }
                            }
                        }
                        t1.Commit();
                    }

                    // Except also removes duplicates, so an element recorded once for each
                    // parameter pair is counted once, and the zone elements are left out of the
                    // count.
                    IEnumerable<ElementId> affectedIds = zoneData.SelectMany(t => t.ElementIdsInside).Except(idsToExclude);
                    reportData.Add(affectedIds.Count().ToString() + " element(s) in the element filter was updated");
                    if (LeftOvers.Any()) { reportData.Add(LeftOvers.Count().ToString() + " element(s) in the element filter was not in any zone. Target parameter(s) was reset"); }

                    stopwatch.Stop();
                    // Truncates to whole seconds; e.g. 12.8 s is reported as "12 seconds to
                    // process".
                    string timeInfo = ((int)stopwatch.Elapsed.TotalSeconds).ToString() + " seconds to process";
                    reportData.Add(timeInfo);
                }
                catch (Exception ex)
                {
                    // The message carries the zone and element context from currentElementId;
                    // returning here skips the report.
                    TaskDialog.Show("Error", ex.Message + System.Environment.NewLine + currentElementId);
                    progress?.CloseIt();
                    return;
                }
                finally
                {
                    progress?.CloseIt();
                }
                // Reached only after a run that did not return early, so the report lists skipped
                // zones, counts and timing.
                Report rep = new Report(reportData);
                rep.ShowDialog();
            }
        }

        /// <summary>
        /// Builds zone data without a progress dialog and draws each zone as a Mass-category
        /// DirectShape named after its zone; a zone whose shape fails to build is skipped silently.
        /// </summary>
        public void Visualize(IList<Element> zones, Transform transform)
        {
            List<string> reportData = new List<string>();
            List<ZoneData> zoneData = GetZoneData(Doc, null, ZoneSettings, zones, transform, true, reportData);
            if (zoneData.Count == 0)
            {
                TaskDialog.Show("ZoneDivision", "Could not get valid zones. This might be due to invalid geometry or no zone value");
                return;
            }

            using (Transaction t = new Transaction(Doc, "Visualize Zones"))
            {
                t.Start();
                for (int i = 0; i < zoneData.Count; i++)
                {
                    try
                    {
                        DirectShape ds;
                        XDebugUtils.CreateDirectShape(Doc, zoneData[i].ZoneBottomBoundary, zoneData[i].Height, new ElementId(BuiltInCategory.OST_Mass), zoneData[i].Zone.Name, out ds);
                    }
                    catch { }
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Converts a zone parameter into the object written to targets: a Double gives its raw
        /// internal value or null when empty, an ElementId gives its numeric Value, and a String
        /// gives its text; any other storage type gives an empty string.
        /// </summary>
        private void GetParameterValue(Document doc, Parameter para, WorksetTable wsTable, out object retValue)
        {
            retValue = null;

            switch (para.StorageType)
            {
                case StorageType.Double:
                    if (!para.HasValue) { retValue = null; return; }
                    retValue = para.AsDouble();
                    break;
                case StorageType.ElementId:
                    retValue = para.AsElementId().Value;
                    break;
                case StorageType.Integer:
                    {
                        // Yes/No integers are normalised to 0 or 1.
                        if (Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo == para.Definition.GetDataType())
                        {
                            if (para.AsInteger() == 0) { retValue = 0; }
                            else { retValue = 1; }
                        }
                        else
                        {
                            // A parameter named Workset in a workshared document yields the name
                            // of the owning element's workset rather than its integer id.
                            if (para.Definition.Name == "Workset" && doc.IsWorkshared)
                            {
                                WorksetId id = doc.GetWorksetId(para.Element.Id);
                                Workset ws = wsTable.GetWorkset(id);
                                if (ws != null)
                                {
                                    retValue = ws.Name;
                                    break;
                                }
                            }
                            double result;
                            // If the display string does not parse as a number, the display string
                            // is kept; e.g. an enum shown as text stays text, while "3" gives the
                            // integer 3.
                            if (!double.TryParse(para.AsValueString(), out result))
                            {
                                retValue = para.AsValueString();
                                break;
                            }
                            retValue = para.AsInteger();
                        }
                    }
                    break;
                case StorageType.String:
                    retValue = para.AsString();
                    string ifcName;
                    // For a parameter named Name, an override found by LevelUtil.GetNameOverride
                    // with key "IfcName" replaces the plain string.
                    if (para.Definition.Name == "Name")
                    {
                        if (LevelUtil.GetNameOverride(para.Element, "IfcName", out ifcName))
                        {
                            retValue = ifcName;
                        }
                    }
                    break;
                default:
                    retValue = string.Empty;
                    break;
            }
        }
        /// <summary>
        /// Resolves a stored key to a parameter on the element: -1 means no parameter, other
        /// negative keys are cast to BuiltInParameter, and non-negative keys are looked up as the
        /// id of a ParameterElement whose definition is then read; returns true only when a
        /// parameter is found.
        /// </summary>
        private bool GetParameter(Element element, long parameterKey, out Parameter parameter)
        {
            parameter = null;

            if (parameterKey == -1L) { return false; }
            if (element == null) { return false; }

            if (parameterKey < 0L)
            {
                BuiltInParameter par = (BuiltInParameter)parameterKey;
                parameter = element.get_Parameter(par);
            }
            else
            {
                ParameterElement pe = element.Document.GetElement(new ElementId(parameterKey)) as ParameterElement;
                if (pe != null) { parameter = element.get_Parameter(pe.GetDefinition()); }
            }
            return parameter != null;
        }
        /// <summary>
        /// Builds one ZoneData for each zone: a boundary loop offset by the short-curve tolerance
        /// and moved by transform, a height chosen by the settings' height mode, and the matching
        /// boxes. A zone whose geometry fails is skipped with a report line, while any height
        /// failure, a cancel or a level check failure returns an empty list for all zones. progress
        /// may be null, as Visualize passes.
        /// </summary>
        private List<ZoneData> GetZoneData(Document doc, ProgressDialog progress, ZoneStorageEx zoneSettings, IList<Element> zones, Transform transform, bool createViews, List<string> reportData)
        {
            List<ZoneData> zoneData = new List<ZoneData>();

            // Fine detail is used when the boundary loop is read from the zone geometry.
            Options opt = new Options { DetailLevel = ViewDetailLevel.Fine };

            WorksetTable wsTable = doc.GetWorksetTable();

            if (zones.Count == 0) { return new List<ZoneData>(); }

            List<Level> levels = new List<Level>();
            // The first zone alone decides whether the zones are handled as levels.
            bool levelBased = zones[0] is Level;

            View3D view = null;
            if (levelBased)
            {
                // Levels have no height of their own, so the ActualHeight mode is refused for
                // them.
                if (zoneSettings.SpatialHeight == ZoneHeight.ActualHeight)
                {
                    TaskDialog.Show("Zone Height", ZoneHeight.ActualHeight.ToString() + "\" is not valid for Levels. Use  \"" + ZoneHeight.NextBuildingStorey.ToString() + "\" or a parameter on Levels called \"ZoneHeight\"");
                    return zoneData;
                }
                // Sorted by elevation and passed on to the next-storey height lookup.
                levels = zones.Cast<Level>().OrderBy(t => t.ProjectElevation).ToList();

                View3D v3d;
                // Level boundaries need a 3D view in which every level shows; for zones that are
                // not levels, view stays null.
                if (!GetValid3DView(doc, levels, out v3d))
                {
                    TaskDialog.Show("Error", "Could not find suitable 3D view for Level geometry.");
                    return zoneData;
                }
                view = v3d;

                // Check if we can get geometry
                foreach (Level level in levels)
                {
                    // Every level must give a solid in that view, or the whole run stops before
                    // any zone is built.
                    GeometryElement geomElem = level.get_Geometry(new Options { View = v3d, IncludeNonVisibleObjects = true });
                    if (geomElem == null)
                    {
                        TaskDialog.Show("Error", "Could not get geometry for " + level.Name + ".");
                        return zoneData;
                    }
                    Solid solid = geomElem.Where(t => t is Solid).FirstOrDefault() as Solid;
                    if (solid == null)
                    {
                        TaskDialog.Show("Error", "Could not get solid from " + level.Name + ".");
                        return zoneData;
                    }
                }
            }

            double tol = doc.Application.ShortCurveTolerance;

            for (int i = 0; i < zones.Count; i++)
            {
                if (progress != null)
                {
                    if (progress.CancelPending)
                    {
                        progress.CloseIt();
                        return new List<ZoneData>();
                    }
                    progress.ProgressIncrement(1, true);
                }

                CurveLoop cl = null;
                try
                {
                    // Any zone whose loop cannot be built is reported and skipped rather than
                    // ending the run.
                    bool curveLoopCreated = XUtils.GetCurveLoop(view, zones[i], opt, out cl);
                    if (!curveLoopCreated)
                    {
                        reportData.Add("Could not create zone geometry: " + zones[i].Id);
                        continue;
                    }

                    try
                    {
                    // Offsets the loop by the short-curve tolerance; if the offset throws, the
                    // loop is kept as it is.
                    cl = CurveLoop.CreateViaOffset(cl, tol, XYZ.BasisZ);
                    }
                    catch { };

                    // Applied after the offset; an exception here also skips the zone with a
                    // report line.
                    cl.Transform(transform);
                }
                catch
                {
                    reportData.Add("Could not create zone geometry: " + zones[i].Id);
                    continue;
                }

                double height = 0.0;
                // Get slab height
                if (zoneSettings.SpatialHeight == ZoneHeight.ZoneHeightParameter)
                {
                    // A missing or non-positive ZoneHeight on any zone returns an empty list, so
                    // Execute reports that no valid zones were found.
                    if (!GetZoneHeight(zones[i], out height)) { TaskDialog.Show("Zone height", "Could not find length parameter \"ZoneHeight\""); return new List<ZoneData>(); }
                }
                else if (zoneSettings.SpatialHeight == ZoneHeight.ActualHeight)
                {
                    // Uses the zone's own box height; a zone without a box stops the run.
                    BoundingBoxXYZ bb = zones[i].get_BoundingBox(null);
                    if (bb != null) { height = bb.Max.Z - bb.Min.Z; }
                    else { TaskDialog.Show("Zone height", "Zone has no BoundingBox/Height"); return new List<ZoneData>(); }
                }
                else if (zoneSettings.SpatialHeight == ZoneHeight.NextBuildingStorey)
                {
                    // Height runs from the loop's center Z up to the next storey; e.g. a loop at
                    // 3.0 ft below a next storey at 13.0 ft gives 10.0 ft.
                    XYZ levelZ = cl.Center();
                    height = LevelUtil.GetElevationOfNextBuildingStorey(doc, transform, levelZ.Z, levels, levelBased) - levelZ.Z;
                }
                // Zero or negative heights, including the default when no mode matched, stop the
                // whole run.
                if (height <= 0) { TaskDialog.Show("Zone height", "Invalid zone height"); return new List<ZoneData>(); }

                BoundingBoxXYZ outline = XLoader.XUtils.GetCurveLoopBounds(cl, height);
                XYZ min = outline.Min;
                XYZ max = outline.Max;
                // For rooms, spaces and areas, both Min.Z and Max.Z drop by 100 mm (about 0.328
                // ft), so the box keeps its height; e.g. 0 to 10 ft becomes -0.328 to 9.672 ft.
                if (IsSpatialCategory(zones[i].Category.Id))
                {
                    min = new XYZ(min.X, min.Y, min.Z - UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Millimeters));
                    max = new XYZ(max.X, max.Y, max.Z - UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Millimeters));
                    outline.Min = min;
                    outline.Max = max;
                }
                // Outline feeds the bounding-box filters in Execute, while BoundingBox feeds its
                // Z-range check.
                Outline transformedOutline = new Outline(min, max);
                ZoneData data = new ZoneData
                {
                    Zone = zones[i],
                    ZoneBottomBoundary = cl,
                    Height = height,
                    BoundingBox = outline,
                    Outline = transformedOutline
                };
                zoneData.Add(data);
            }

            return zoneData;
        }
        /// <summary>
        /// Returns the first 3D view, in collector order, that passes IsInvalidView and in which
        /// none of the given levels is hidden; returns false when no view qualifies.
        /// </summary>
        internal bool GetValid3DView(Document doc, List<Level> levels, out View3D view3D)
        {
            view3D = null;
            IEnumerable<View3D> v3d = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>();
            List<View3D> valid3Ds = new List<View3D>();

            foreach (View3D v in v3d)
            {
                if (!IsInvalidView(v)) { valid3Ds.Add(v); }
            }
            if (!valid3Ds.Any()) { return false; }

            //  Use the first view where none of the levels is hidden
            foreach (View3D view in valid3Ds)
            {
                if (levels.Where(t => t.IsHidden(view)).Any()) { continue; }
                view3D = view;
                return true;
            }
            return false;
        }
        /// <summary>
        /// A view is rejected if it is a template, hides annotation categories, has an active
        /// section box, uses wireframe display or hides the Levels category.
        /// </summary>
        internal bool IsInvalidView(View3D view)
        {
            return view.AreAnnotationCategoriesHidden || view.IsTemplate || view.IsSectionBoxActive || view.DisplayStyle == DisplayStyle.Wireframe
                || view.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Levels));
        }
        /// <summary>
        /// Reads a parameter named ZoneHeight; it must be a Length or Distance spec and hold a
        /// value greater than zero, otherwise the result is false and height stays 0 when the
        /// parameter has no value.
        /// </summary>
        private bool GetZoneHeight(Element e, out double height)
        {
            height = 0.0;
            Parameter p = e.LookupParameter("ZoneHeight");
            if (p == null) { return false; }
            Autodesk.Revit.DB.ForgeTypeId forgeTypeId = p.Definition.GetDataType();
            if (!(forgeTypeId == Autodesk.Revit.DB.SpecTypeId.Length || forgeTypeId == Autodesk.Revit.DB.SpecTypeId.Distance)) { return false; }
            if (p.HasValue)
            {
                height = p.AsDouble();
            }
            return height > 0.0;
        }
        /// <summary>
        /// True for the MEP Spaces, Rooms and Areas categories, the zones whose boxes GetZoneData
        /// lowers.
        /// </summary>
        private bool IsSpatialCategory(ElementId idCategory)
        {
            return (idCategory == new ElementId(BuiltInCategory.OST_MEPSpaces) ||
                idCategory == new ElementId(BuiltInCategory.OST_Rooms) ||
                idCategory == new ElementId(BuiltInCategory.OST_Areas));
        }
        /// <summary>
        /// Filters the current UI selection by XUtils.ValidCategories, the exclusion filter and the
        /// zone box; an empty selection returns false with an empty list, as does a selection in
        /// which nothing passes.
        /// </summary>
        private bool GetPickFirstSelection(UIDocument uidoc, LogicalOrFilter orFilter, ExclusionFilter exclusionFilter, out List<Element> pickFirst)
        {
            pickFirst = new List<Element>();
            ICollection<ElementId> ids = uidoc.Selection.GetElementIds();
            if (ids.Count == 0) { return false; }

            ElementMulticategoryFilter catFilter = new ElementMulticategoryFilter(XUtils.ValidCategories);

            pickFirst = new FilteredElementCollector(uidoc.Document, ids)
                .WhereElementIsNotElementType().WherePasses(catFilter)
                .WherePasses(exclusionFilter)
                .WherePasses(orFilter).ToList();

            return pickFirst.Any();
        }
        /// <summary>
        /// Each pair index p is written by XUtils.SetParameterItem, and each success adds the
        /// element id again, so an id can appear once for every written pair.
        /// </summary>
        private void SetParameters(List<ZoneData> zoneData, int i, Element element)
        {
            for (int p = 0; p < zoneData[i].ParameterPair.Count(); p++)
            {
                string retValue;
                if (!XUtils.ElementIsAvailable(element, out retValue)) { continue; }

                if (XUtils.SetParameterItem(element, zoneData[i], p)) { zoneData[i].ElementIdsInside.Add(element.Id); }
            }
        }
        /// <summary>
        /// Returns a new filter holding the old ids together with every id recorded in any zone so
        /// far, with duplicates removed.
        /// </summary>
        private ExclusionFilter UpdateExclusionFilter(ExclusionFilter filter, List<ZoneData> zoneData)
        {
            ICollection<ElementId> oldIds = filter.GetIdsToExclude();
            IEnumerable<ElementId> newIds = zoneData.SelectMany(x => x.ElementIdsInside);
            List<ElementId> ids = new List<ElementId>();
            ids.AddRange(newIds);
            ids.AddRange(oldIds);
            return new ExclusionFilter(ids.Distinct().ToList());
        }
        /// <summary>
        /// Converts the zone boundary to UV points on each call and tests only the element's plan
        /// position; the 3D point is returned for the Z check in Execute.
        /// </summary>
        private bool IsContained(Element element, ZoneData zone, out XYZ point)
        {
            List<UV> polygonUV = zone.ZoneBottomBoundary.ToUVPoints();

            UV puv;
            if (!GetTestPoint(element, out puv, out point)) { return false; }

            return pp.PolygonContains(polygonUV, puv);
        }
        /// <summary>
        /// Picks one representative point for an element, trying in order: for point-based
        /// elements, a point inside a hosting exterior wall, then the location point; for
        /// curve-based elements, a point inside an exterior wall, then the curve midpoint; for
        /// elements without a location, a point inside a hosting exterior wall; and otherwise the
        /// center of the element's box in model coordinates. With no box at all it returns false.
        /// </summary>
        private bool GetTestPoint(Element element, out UV testPoint, out XYZ point)
        {
            testPoint = null;
            point = null;

            LocationPoint lp = element.Location as LocationPoint;
            if (lp != null)
            {
                {
                    // Target inside top surface of potentially sloped wall
                    FamilyInstance fi = element as FamilyInstance;
                    // Hosted instances in exterior walls are placed just inside the wall, so they
                    // follow the zone on that side rather than their own location.
                    if (fi != null && GetPointAtInsideOfExteriorWall(fi, out point))
                    {
                        testPoint = new UV(point.X, point.Y);
                        return true;
                    }
                }
                point = lp.Point;
                {
                    // Component objects fail with bboxcenter filter and solid filter for some reason
                    FamilyInstance fi = element as FamilyInstance;
                    // For in-place families, the location point is replaced by the origin of the
                    // united solid's bounding-box transform; any failure keeps the location point.
                    if (fi != null && fi.Symbol.Family.IsInPlace)
                    {
                        try
                        {
                            List<Solid> solids = GetElementSolids(element.get_Geometry(new Options()));
                            if (solids != null && solids.Count > 0)
                            {
                                Solid s = UniteSolids(solids);
                                point = s.GetBoundingBox().Transform.Origin;
                            }
                        }
                        catch { }
                    }
                }
                testPoint = new UV(point.X, point.Y);
                return true;
            }

            LocationCurve lc = element.Location as LocationCurve;
            if (lc != null)
            {
                {
                    Wall wall = element as Wall;
                    if (wall != null && GetPointAtInsideOfExteriorWall(wall, out point))
                    {
                        testPoint = new UV(point.X, point.Y);
                        return true;
                    }
                }
                // Normalised parameter 0.5 gives the curve's midpoint.
                point = lc.Curve.Evaluate(0.5, true);
                testPoint = new UV(point.X, point.Y);
                return true;
            }

            if (element.Location == null)
            {
                // Check if exterior wall family instance
                FamilyInstance fi = element as FamilyInstance;
                if (fi != null && GetPointAtInsideOfExteriorWall(fi, out point))
                {
                    testPoint = new UV(point.X, point.Y);
                    return true;
                }
            }


            // Elements with other location types, or without a location that are not wall-hosted,
            // fall through to the box center.
            BoundingBoxXYZ bb = element.get_BoundingBox(null);
            if (bb == null) { return false; }

            bb = XUtils.BoundingBoxInModelCoordinate(bb);
            point = bb.Center();

            testPoint = new UV(point.X, point.Y);
            return true;
        }
        /// <summary>
        /// Needs a host wall whose type function is Exterior. The instance's plan center is lifted
        /// to the Z of the offset curve's midpoint, a line is built along the facing orientation by
        /// XUtils.CreateIntersectLine, and the first intersection with the offset curve becomes the
        /// point; with no overlap it returns false.
        /// </summary>
        private bool GetPointAtInsideOfExteriorWall(FamilyInstance fi, out XYZ point)
        {
            point = null;

            Wall wall = fi.Host as Wall;
            if (wall == null) { return false; }
            if (wall.WallType.Function != WallFunction.Exterior) { return false; }

            Curve curve = GetOffsetCurveAtInsideOfWall(wall);
            XYZ pointXY = fi.get_BoundingBox(null).Center();
            pointXY = new XYZ(pointXY.X, pointXY.Y, curve.Evaluate(0.5, true).Z);
            Line line = XUtils.CreateIntersectLine(pointXY, fi.FacingOrientation);

            IntersectionResultArray intersections;
            if (curve.Intersect(line, out intersections) == SetComparisonResult.Overlap)
            {
                IntersectionResult result = intersections[0];
                point = result.XYZPoint;
                return true;
            }
            return false;
        }
        /// <summary>
        /// For exterior walls, returns the midpoint of the offset curve; walls of any other
        /// function return false.
        /// </summary>
        private bool GetPointAtInsideOfExteriorWall(Wall wall, out XYZ point)
        {
            point = null;

            if (wall.WallType.Function != WallFunction.Exterior)
            {
                return false;
            }
            Curve curve = GetOffsetCurveAtInsideOfWall(wall);
            point = curve.Evaluate(0.5, true);
            return true;
        }
        /// <summary>
        /// The offset is half the type width plus 0.5 m for curtain walls or 0.05 m for other
        /// walls, converted to internal units; e.g. a 300 mm wall gives 150 + 50 = 200 mm, applied
        /// to the location curve in the plane normal to Z.
        /// </summary>
        private Curve GetOffsetCurveAtInsideOfWall(Wall wall)
        {
            LocationCurve lc = wall.Location as LocationCurve;
            double offsetValue = wall.WallType.Width / 2;
            if (wall.WallType.Kind == WallKind.Curtain)
            {
                offsetValue += UnitUtils.ConvertToInternalUnits(0.5, UnitTypeId.Meters);
            }
            else
            {
                offsetValue += UnitUtils.ConvertToInternalUnits(0.05, UnitTypeId.Meters);
            }
            return lc.Curve.CreateOffset(offsetValue, XYZ.BasisZ);
        }

        /// <summary>
        /// A single solid is returned as it is; otherwise the first two are united into a new solid
        /// and each further one is merged into it in place. The caller ensures the list is not
        /// empty.
        /// </summary>
        private Solid UniteSolids(List<Solid> solidsToMerge)
        {
            if (solidsToMerge.Count == 1) { return solidsToMerge[0]; }
            Solid union = BooleanOperation_Union(solidsToMerge[0], solidsToMerge[1]);
            if (solidsToMerge.Count > 2)
            {
                for (int i = 2; i < solidsToMerge.Count; i++)
                {
                    BooleanOperation_Union(ref union, solidsToMerge[i]);
                }
            }
            return union;
        }
        private Solid BooleanOperation_Union(Solid solid1, Solid solid2) => BooleanOperationsUtils.ExecuteBooleanOperation(solid1, solid2, BooleanOperationsType.Union);
        private void BooleanOperation_Union(ref Solid solid1, Solid solid2) => BooleanOperationsUtils.ExecuteBooleanOperationModifyingOriginalSolid(solid1, solid2, BooleanOperationsType.Union);
        /// <summary>
        /// Gathers solids with non-zero volume from the top level of the geometry, expanding each
        /// geometry instance through GetSymbolGeometry with the instance's own transform so its
        /// solids come out in model coordinates; only one level of nesting is expanded.
        /// </summary>
        private List<Solid> GetElementSolids(GeometryElement geomElem)
        {
            List<Solid> resultSolids = new List<Solid>();
            Solid tmpSolid;
            foreach (GeometryObject curGeomObject in geomElem)
            {
                GeometryInstance curGeomInstance = curGeomObject as GeometryInstance;
                geomElem = geomElem.GetTransformed(Transform.Identity);

                if (null != curGeomInstance)
                {
                    foreach (GeometryObject curGeomObjectInst in curGeomInstance.GetSymbolGeometry(curGeomInstance.Transform))
                    {
                        tmpSolid = curGeomObjectInst as Solid;
                        if (tmpSolid == null) { continue; }
                        if (tmpSolid.Volume.IsZero()) { continue; }
                        if (null != tmpSolid)
                            resultSolids.Add(tmpSolid);
                    }
                }
                else
                {
                    tmpSolid = curGeomObject as Solid;
                    if (tmpSolid == null) { continue; }
                    if (tmpSolid.Volume.IsZero()) { continue; }
                    if (null != tmpSolid)
                        resultSolids.Add(tmpSolid);
                }
            }
            return resultSolids;
        }
    }
}
