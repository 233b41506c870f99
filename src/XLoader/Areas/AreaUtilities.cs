/*
 * Fills area, level and project parameters from rooms, areas and optional filled regions in the
 * host document and its loaded links. Execute takes the Area elements of a chosen schedule and
 * finds each one's rooms and regions by matching their ZoneName to the area's name. It writes
 * per-area sums by ZoneCategory, then per-level totals, and resets levels that got no value to
 * zero. The helpers below do the collecting, filtering and summing. All writes happen in one
 * transaction on the host document, and a summary dialog follows the commit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XLoader.Areas
{
    public class AreaUtilities
    {
        /// <summary>
        /// Supplies the schedule id and the IncludeLinks and UseFilledRegions switches read by
        /// Execute.
        /// </summary>
        private AreaStorageEx Settings { get; set; }
        /// <summary>
        /// The host document: the schedule, levels, filled regions and every written parameter come
        /// from it.
        /// </summary>
        private Document Doc { get; set; }

        public AreaUtilities(AreaStorageEx settings, Document doc)
        {
            this.Settings = settings;
            this.Doc = doc;
        }
        /// <summary>
        /// Returns false, after a dialog, when validation fails before the transaction opens;
        /// otherwise commits and returns true.
        /// </summary>
        public bool Execute()
        {
            var viewSchedule = Doc.GetElement(new ElementId(Settings.ViewScheduleId)) as ViewSchedule;
            if (viewSchedule == null)
            {
                TaskDialog.Show("Info", "Current schedule is invalid");
                return false;
            }

            // The query is lazy, so Count, First, the foreach and the GroupBy further down each
            // run it again against the document.
            var areas = new FilteredElementCollector(Doc, viewSchedule.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Areas)
                .OfClass(typeof(SpatialElement))
                .Cast<SpatialElement>()
                .Where(t => t is Area)
                .Where(t => t.Area > 0);

            if (areas.Count() == 0)
            {
                TaskDialog.Show("Info", "Could not find any Areas");
                return false;
            }
            // Only the first area is checked, so this relies on BRA-e and BRA-b being present on
            // all areas alike.
            if (!AreaParametersExist(areas.First())) { return false; }

            List<SpatialElement> rooms = new List<SpatialElement>();
            List<SpatialElement> allAreas = new List<SpatialElement>();
            List<string> paramsMissing = new List<string>();

            // Host rooms; only the first one's ZoneCategory and ZoneName are checked before all
            // are accepted.
            var localRooms = GetSpatialElements(Doc, true);
            if (localRooms.Any())
            {
                if (!RoomParametersExist(localRooms.First())) { return false; }
                rooms.AddRange(localRooms);
            }

            // Every area in the host document, not just those in the schedule; used only for the
            // BTA sums.
            var localAreas = GetSpatialElements(Doc, false);
            allAreas.AddRange(localAreas);

            if (Settings.IncludeLinks)
            {
                // Only links that GetRVTLinkedInstances found loaded; their rooms join the host
                // rooms so zones can span files.
                foreach (RevitLinkInstance linkInstance in GetRVTLinkedInstances(Doc))
                {
                    Document linkedDoc = linkInstance.GetLinkDocument();
                    if (linkedDoc != null)
                    {
                        var roomsC = GetSpatialElements(linkedDoc, true);
                        var areasC = GetSpatialElements(linkedDoc, false);

                        allAreas.AddRange(areasC);

                        if (roomsC.Any())
                        {
                            if (!RoomParametersExist(roomsC.First())) { return false; }
                            rooms.AddRange(roomsC);
                        }
                    }
                }
            }

            // Without rooms no zone can match, so the run stops before anything is written.
            if (rooms.Count == 0)
            {
                TaskDialog.Show("Info", "Could not find any rooms.");
                return false;
            }

            // Host building-story levels only; linked levels are never written.
            List<Level> levels = FindAllLevels(Doc);
            List<string> levelNamesMissing = new List<string>();
            List<FilledRegion> regions = new List<FilledRegion>();
            if (Settings.UseFilledRegions)
            {
                // The exact type test keeps only FilledRegion objects out of the detail-component
                // category.
                var fr = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_DetailComponents).Where(r => r != null && r.GetType() == typeof(FilledRegion)).Cast<FilledRegion>();
                if (fr.Any())
                {
                    if (!ParameterExist(fr.First(), AreaParameterUtil.GuidZoneName))
                    {
                        TaskDialog.Show("Info", "Regions does not have a \"ZoneName\" parameter");
                        return false;
                    }
                }

                //Only add region from views with a level
                var frByViews = new Dictionary<ElementId, List<FilledRegion>>();
                // Regions drawn in any view other than a floor plan or area plan are dropped here.
                foreach (var r in fr)
                {
                    View v = Doc.GetElement(r.OwnerViewId) as View;
                    if (v.ViewType == ViewType.FloorPlan || v.ViewType == ViewType.AreaPlan)
                    {
                        if (frByViews.ContainsKey(r.OwnerViewId))
                        { frByViews[r.OwnerViewId].Add(r); }
                        else
                        { frByViews.Add(r.OwnerViewId, new List<FilledRegion>() { r }); }
                    }
                }
                // Flattens the per-view lists back into one list of plan-view regions.
                regions = frByViews.Values.SelectMany(r => r).ToList();
            }

            // Matched case-insensitively on the area name. Example: 500 under "BTA Bygning" and
            // 300 under "BTA Boligdel" write 800 to the building parameter and 300 to the
            // apartment one.
            double areaBTA_Area = GetBTA_Areas(allAreas, "BTA Bygning");
            double areaBTA_Boligdel = GetBTA_Areas(allAreas, "BTA Boligdel");

            double areaBTA_Total = areaBTA_Area + areaBTA_Boligdel;

            // Counts areas whose matching regions sit in two or more plan views of one level; it
            // only adds a line to the summary.
            int badRegions = 0;
            using (Transaction tx = new Transaction(Doc))
            {
                tx.Start("Sync rooms to zone");
                SetDoubleParameter(areaBTA_Total, Doc.ProjectInformation.get_Parameter(AreaParameterUtil.GuidBTABuilding));
                SetDoubleParameter(areaBTA_Boligdel, Doc.ProjectInformation.get_Parameter(AreaParameterUtil.GuidBTAApartment));

                var outElements = new List<Element>();
                foreach (var area in areas)
                {
                    // When the element is not available, its message is kept for the summary and
                    // the area keeps its old values.
                    if (!XUtils.ElementIsAvailable(area, out var msg))
                    {
                        paramsMissing.Add(msg);
                        continue;
                    }
                    if (string.IsNullOrEmpty(area.get_Parameter(BuiltInParameter.ROOM_NAME).AsString())) { continue; }

                    var roomsInZone = GetRoomsInZone(rooms, area);
                    // An area with no matching rooms is skipped even if regions match it, so its
                    // parameters are not reset.
                    if (roomsInZone.Count == 0) { continue; }
                    var rooms_BRA_b = GetRoomsFiltered(roomsInZone, "BRA-b");

                    // Example: BRA-b rooms of 20 and 15 plus a region of 5 give 40 for BRA-b.
                    // Values are Revit internal square feet.
                    double roomArea = rooms_BRA_b.Select(t => t.Area).Sum();
                    var frs = GetRegionsInZone(regions, area);
                    if (InValidRegions(area.Document, frs)) { badRegions++; }

                    double filledRegionArea = GetRegionArea(frs);

                    double roomAreaBRA_b = roomArea + filledRegionArea;
                    double roomAreaBRA_e = GetRoomsFiltered(roomsInZone, "BRA-e").Select(t => t.Area).Sum();
                    double roomAreaOpenArea = GetRoomsFiltered(roomsInZone, "Åpent areal").Select(t => t.Area).Sum();

                    var param_BRA_e = area.get_Parameter(AreaParameterUtil.GuidBRAe);
                    var param_BRA_b = area.get_Parameter(AreaParameterUtil.GuidBRAb);
                    var param_OpenArea = area.get_Parameter(AreaParameterUtil.GuidOpenArea);

                    SetDoubleParameter(roomAreaBRA_e, param_BRA_e);
                    SetDoubleParameter(roomAreaBRA_b, param_BRA_b);
                    SetDoubleParameter(roomAreaOpenArea, param_OpenArea);

                    // The regions and BRA-b rooms counted here feed the per-level BRA-b totals
                    // below.
                    outElements.AddRange(frs);
                    outElements.AddRange(rooms_BRA_b);
                }

                string levelFailNames = string.Empty;
                var containers = new List<AreaContainer>();
                foreach (var e in outElements)
                {
                    var container = new AreaContainer();
                    if (container.Create(e))
                    {
                        containers.Add(container);
                        continue;
                    }

                    // Elements whose level cannot be found are listed by id and left out of every
                    // level total.
                    levelFailNames += e.Id + Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(levelFailNames))
                {
                    levelFailNames = "Could not find Level for some elements:" + Environment.NewLine + Environment.NewLine + levelFailNames;
                    TaskDialog.Show("Info", levelFailNames);
                }

                // Grouped by name because linked rooms carry levels of their own document; the
                // name is what ties them to host levels.
                var elementsByLevel = containers.GroupBy(t => t.Level.Name);
                List<ElementId> levelsHandled = new List<ElementId>();
                double totalLevelArea_BRA_b = 0;
                foreach (var group in elementsByLevel)
                {
                    double areaByLevel = group.Sum(t => t.Area);
                    // Takes the first host building-story level with that name; names with no
                    // match go to the summary.
                    var levelCheck = levels.Where(t => t.Name == group.Key).FirstOrDefault();
                    if (levelCheck != null)
                    {
                        if (!XUtils.ElementIsAvailable(levelCheck, out var msg))
                        {
                            paramsMissing.Add(msg);
                            // Counted as handled, so the reset below leaves it alone as well.
                            levelsHandled.Add(levelCheck.Id);
                            continue;
                        }
                        SetDoubleParameter(areaByLevel, levelCheck.get_Parameter(AreaParameterUtil.GuidBRAb));
                        totalLevelArea_BRA_b += areaByLevel;
                        levelsHandled.Add(levelCheck.Id);
                    }
                    else
                    { levelNamesMissing.Add(group.Key); }
                }

                // Every building-story level that got no value is set to 0, so values from a
                // previous run do not linger.
                foreach (var id in levels.Select(t => t.Id).Except(levelsHandled))
                {
                    var levelCheck = Doc.GetElement(id) as Level;
                    SetDoubleParameter(0, levelCheck.get_Parameter(AreaParameterUtil.GuidBRAb));
                }

                levelsHandled = new List<ElementId>();
                // All rooms, host and linked, whose ZoneCategory is "Fellesfunksjoner", whatever
                // zone they belong to.
                var areaFiltered = GetRoomsFiltered(rooms, "Fellesfunksjoner");
                var commonAreasByLevel = areaFiltered.GroupBy(t => t.Level.Name);
                double totalArea_Common = 0;
                foreach (var group in commonAreasByLevel)
                {
                    double areaByLevel = group.Sum(t => t.Area);
                    // Added before the level lookup, so areas on unmatched level names still count
                    // toward the project total.
                    totalArea_Common += areaByLevel;
                    var levelCheck = levels.Where(t => t.Name == group.Key).FirstOrDefault();
                    if (levelCheck != null)
                    {
                        SetDoubleParameter(areaByLevel, levelCheck.get_Parameter(AreaParameterUtil.GuidCommonArea));
                        levelsHandled.Add(levelCheck.Id);
                    }
                    else
                    { levelNamesMissing.Add(group.Key); }
                }

                foreach (var id in levels.Select(t => t.Id).Except(levelsHandled))
                {
                    var levelCheck = Doc.GetElement(id) as Level;
                    SetDoubleParameter(0, levelCheck.get_Parameter(AreaParameterUtil.GuidCommonArea));
                }

                levelsHandled = new List<ElementId>();
                // Schedule areas are host elements, so their level id can be looked up directly;
                // this level is not checked for being a building story.
                var areasByLevel = areas.GroupBy(t => t.Level.Id);
                double totalArea_Open = 0;
                foreach (var group in areasByLevel)
                {
                    double areaByLevel = group.Sum(t => t.Area);
                    totalArea_Open += areaByLevel;
                    var levelCheck = Doc.GetElement(group.Key) as Level;
                    SetDoubleParameter(areaByLevel, levelCheck.get_Parameter(AreaParameterUtil.GuidBRAi));
                    levelsHandled.Add(levelCheck.Id);
                }

                foreach (var id in levels.Select(t => t.Id).Except(levelsHandled))
                {
                    var levelCheck = Doc.GetElement(id) as Level;
                    SetDoubleParameter(0, levelCheck.get_Parameter(AreaParameterUtil.GuidBRAi));
                }

                // Example: 1000 from areas, 150 common and 600 BRA-b give 1750 for BRA-s.
                double totalArea_BRA_S = totalArea_Open + totalArea_Common + totalLevelArea_BRA_b;
                SetDoubleParameter(totalArea_BRA_S, Doc.ProjectInformation.get_Parameter(AreaParameterUtil.GuidBRAs));
                tx.Commit();
            }

            string msgPrint = $"Processed {rooms.Count} Rooms and {areas.Count()} Areas" + Environment.NewLine;
            // The same level name can be missing in several groups, so duplicates are removed
            // before listing.
            levelNamesMissing = levelNamesMissing.Distinct().ToList();
            if (levelNamesMissing.Any())
            {
                msgPrint += "Level name mismatch:" + Environment.NewLine;
                foreach (var m in levelNamesMissing)
                { msgPrint += m + Environment.NewLine; }
            }

            paramsMissing = paramsMissing.Distinct().ToList();
            if (paramsMissing.Any())
            {
                msgPrint += Environment.NewLine;
                foreach (var m in paramsMissing)
                { msgPrint += m + " needs to save to central before all elements can update." + Environment.NewLine; }
            }

            if (badRegions != 0)
            {
                msgPrint += "Regions has more than one source View per level." + Environment.NewLine;
            }

            TaskDialog.Show("Info", msgPrint);
            return true;
        }

        /// <summary>
        /// Returns true when the regions sit in two or more plan views on the same level. Two
        /// regions in one view count as one view.
        /// </summary>
        internal bool InValidRegions(Document doc, List<FilledRegion> regions)
        {
            if (regions.Count == 0) { return false; }
            // Example: regions in view A and view B, both on level 1, give true; regions in view A
            // on level 1 and view C on level 2 give false.
            return regions.Select(t => t.OwnerViewId).Distinct().Select(t => Doc.GetElement(t)).Cast<View>()
                .Where(s => s.ViewType == ViewType.AreaPlan || s.ViewType == ViewType.FloorPlan)
                .GroupBy(t => t.LevelId)
                .Any(t => t.Count() > 1);
        }

        /// <summary>
        /// Sums the Area of elements whose name equals toFind, ignoring case; unnamed elements are
        /// skipped and an empty input gives 0.
        /// </summary>
        internal double GetBTA_Areas(IEnumerable<SpatialElement> areas, string toFind)
        {
            double toReturn = 0;
            foreach (var a in areas)
            {
                string areaName = a.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
                if (string.IsNullOrEmpty(areaName)) { continue; }

                if (!areaName.Equals(toFind, StringComparison.InvariantCultureIgnoreCase)) { continue; }
                toReturn += a.Area;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns false for a missing or read-only parameter instead of throwing; callers ignore
        /// the result, so absent parameters are skipped silently. Must run inside an open
        /// transaction.
        /// </summary>
        internal bool SetDoubleParameter(double value, Parameter p)
        {
            if (p == null || p.IsReadOnly) { return false; }
            return p.Set(value);
        }

        internal bool ParameterExist(Element e, Guid paramGuid)
        {
            if (e.get_Parameter(paramGuid) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows a dialog for the first missing parameter only, checking ZoneCategory before
        /// ZoneName.
        /// </summary>
        internal bool RoomParametersExist(Element room)
        {
            if (!ParameterExist(room, AreaParameterUtil.GuidZoneCategory))
            {
                TaskDialog.Show("Info", "Rooms does not have a \"ZoneCategory\" parameter");
                return false;
            }

            if (!ParameterExist(room, AreaParameterUtil.GuidZoneName))
            {
                TaskDialog.Show("Info", "Rooms does not have a \"ZoneName\" parameter");
                return false;
            }

            return true;
        }

        /// <summary>
        /// OpenArea is not checked here; Execute writes it only where SetDoubleParameter finds it.
        /// </summary>
        internal bool AreaParametersExist(Element area)
        {
            if (!ParameterExist(area, AreaParameterUtil.GuidBRAe))
            {
                TaskDialog.Show("Info", "Areas does not have a \"BRA-e\" parameter");
                return false;
            }

            if (!ParameterExist(area, AreaParameterUtil.GuidBRAb))
            {
                TaskDialog.Show("Info", "Areas does not have a \"BRA-b\" parameter");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collects every Level in the document and keeps those IsBuildingStory accepts.
        /// </summary>
        internal List<Level> FindAllLevels(Document document)
        {
            ElementFilter filter = new ElementClassFilter(typeof(Level));
            FilteredElementCollector collector = new FilteredElementCollector(document);
            var levels = collector.WherePasses(filter).Cast<Level>().ToList();
            return levels.Where(t => IsBuildingStory(t)).ToList();
            
        }
        internal bool IsBuildingStory(Level level)
        {
            if (level == null) { return false; }
            Parameter para = level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY);
           
            // A level without the building-story parameter is treated as a story and kept.
            if (para == null) { return true; }
            return para.AsInteger() != 0;
        }

        /// <summary>
        /// The match is made on the ZoneCategory parameter, and it is exact and case-sensitive.
        /// </summary>
        internal List<SpatialElement> GetRoomsFiltered(List<SpatialElement> roomsInZone, string toFilter)
        {
            List<SpatialElement> roomList = new List<SpatialElement>();
            foreach (SpatialElement s in roomsInZone)
            {
                Parameter param_ZoneCategory = s.get_Parameter(AreaParameterUtil.GuidZoneCategory);
                // A room without the parameter ends the scan: rooms gathered so far are returned
                // and later ones are not examined.
                if (param_ZoneCategory == null) { return roomList; }
                string roomZone = param_ZoneCategory.AsString();
                if (string.IsNullOrEmpty(roomZone)) { continue; }

                // Plain string equality, so "bra-b" would not match "BRA-b".
                if (roomZone == toFilter) { roomList.Add(s); }
            }
            return roomList;
        }

        /// <summary>
        /// Returns only instances whose linked document is open, whose type exists and is not
        /// locally unloaded, and whose external reference is neither Unloaded nor NotFound.
        /// </summary>
        internal IList<RevitLinkInstance> GetRVTLinkedInstances(Document doc)
        {
            IEnumerable<RevitLinkInstance> linkInstances = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();
            IList<RevitLinkInstance> linkedRVTInstances = new List<RevitLinkInstance>();

            foreach (RevitLinkInstance li in linkInstances)
            {
                var ldoc = li.GetLinkDocument();
                if (ldoc == null) { continue; }
                var lt = doc.GetElement(li.GetTypeId()) as RevitLinkType;
                if (lt == null || lt.LocallyUnloaded) { continue; }
                if (lt.IsExternalFileReference())
                {
                    var lfStatus = lt.GetExternalFileReference().GetLinkedFileStatus();
                    //The linked file is not loaded. Cannot read geometry
                    if (lfStatus.Equals(LinkedFileStatus.Unloaded) || lfStatus.Equals(LinkedFileStatus.NotFound)) { continue; }
                }
                linkedRVTInstances.Add(li);
            }
            return linkedRVTInstances;
        }

        /// <summary>
        /// Matches each room's ZoneName string exactly against the area's name; an unnamed area
        /// matches nothing.
        /// </summary>
        internal List<SpatialElement> GetRoomsInZone(List<SpatialElement> rooms, SpatialElement area)
        {
            var areaName = area.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
            if (string.IsNullOrEmpty(areaName)) { return new List<SpatialElement>(); }

            return rooms.Where(t => t.get_Parameter(AreaParameterUtil.GuidZoneName).AsString() == areaName).ToList();
        }

        /// <summary>
        /// Same name match as for rooms; returns an empty list early when the area is unnamed or
        /// there are no regions.
        /// </summary>
        internal List<FilledRegion> GetRegionsInZone(List<FilledRegion> regions, SpatialElement area)
        {
            var areaName = area.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();
            if (string.IsNullOrEmpty(areaName) || regions.Count == 0) { return new List<FilledRegion>(); }

            return regions.Where(t => t.get_Parameter(AreaParameterUtil.GuidZoneName).AsString() == areaName).ToList();
        }

        /// <summary>
        /// Sums the computed area each region reports; an empty list gives 0.
        /// </summary>
        internal double GetRegionArea(List<FilledRegion> regions)
        {
            double totalArea = 0;
            foreach (FilledRegion fr in regions)
            {
                double area = fr.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                totalArea += area;
            }
            return totalArea;
        }

        /// <summary>
        /// Returns rooms when getRooms is true, otherwise areas; other spatial elements are
        /// dropped.
        /// </summary>
        internal List<SpatialElement> GetSpatialElements(Document doc, bool getRooms)
        {
            var roomsOrAreas = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(SpatialElement)).Cast<SpatialElement>()
                .Where(t => t.Location != null).Where(t => t.Area > 0);

            List<SpatialElement> spatialElements = new List<SpatialElement>();
            foreach (var s in roomsOrAreas)
            {
                var checkDesignOption = s.DesignOption;
                // Elements in the main model have no design option and are kept; those in an
                // option are kept only if it is the primary one.
                if (checkDesignOption != null)
                {
                    if (!checkDesignOption.IsPrimary) { continue; }
                }

                if (getRooms)
                {
                    if (s is Room)
                    {
                        spatialElements.Add(s);
                    }
                }
                else
                {
                    if (s is Area)
                    {
                        spatialElements.Add(s);
                    }
                }
            }
            return spatialElements;
        }

        /// <summary>
        /// Pairs an element with its area and level so the per-level BRA-b totals can group them;
        /// Execute passes only filled regions and rooms.
        /// </summary>
        internal class AreaContainer
        {
            public double Area { get; set; }
            public Element Element { get; set; }
            public Level Level { get; set; }

            public AreaContainer() { }

            /// <summary>
            /// Returns false when the element or its level cannot be resolved; Execute then lists
            /// the id and discards the container.
            /// </summary>
            public bool Create(Element elem)
            {
                if (elem == null) { return false; }

                Element = elem;
                var filled = elem as FilledRegion;
                if (filled != null)
                {
                    Area = filled.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    Autodesk.Revit.DB.View view = elem.Document.GetElement(filled.OwnerViewId) as Autodesk.Revit.DB.View;
                    if (view == null) { return false; }
                    // A region's level is the level of the plan view that owns it.
                    Level = view.GenLevel;
                    if (Level == null) { return false; }
                }
                else
                {
                    var room = elem as Room;
                    if (room != null)
                    {
                        // Rooms with zero area or no level are rejected; a linked room's level
                        // belongs to the linked document.
                        if (room.Area == 0 || room.Level == null) { return false; }
                        Area = room.Area;
                        Level = room.Level;
                    }
                }
                return true;
            }
        }
    }

}
