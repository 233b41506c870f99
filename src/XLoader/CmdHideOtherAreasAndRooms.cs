/*
 * Hides, in one or more area plans, every room and area that does not belong to that plan's zone.
 * The zone is either an area picked in the active area plan or an area whose Department value ends
 * the plan's name. Plans come from the active view first and otherwise from area plans in the
 * selection. Rooms stay visible when their ZoneName text equals the zone's Department, and the
 * number of hidden elements is shown at the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace XLoader
{
    [Transaction(TransactionMode.Manual)]
    public class CmdHideOtherAreasAndRooms : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uidoc = commandData.Application.ActiveUIDocument;

            // Keys are area plan ids and values are the zone area of that plan; the dictionary is
            // filled from one source only, the active view or else the selection.
            var plansWithAreas = new Dictionary<ElementId, Area>();
            KeyValuePair<ElementId, Area> pair;
            if (GetAreaInCurrentView(uidoc, out pair))
            {
                plansWithAreas.Add(pair.Key, pair.Value);
            }

            // Falls back when the active view is not an area plan or gives no zone area, for
            // example when several area plans are selected in the project browser.
            if (plansWithAreas.Count == 0)
                plansWithAreas = GetPlansWithAreas(uidoc);

            // Rooms and areas are gathered together so that the areas of other zones are hidden
            // along with rooms of other zones.
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(
                    new List<ElementId>
                    {
                        new ElementId(BuiltInCategory.OST_Rooms),
                        new ElementId(BuiltInCategory.OST_Areas)
                    });

            int hiddenCount = 0;
            // One transaction covers every plan, so the whole run is a single undo step.
            using (Transaction tx = new Transaction(uidoc.Document, "Isolate Zones"))
            {
                tx.Start();

                foreach (var kvp in plansWithAreas)
                {
                    List<ElementId> hideIds = new List<ElementId>();
                    var fp = uidoc.Document.GetElement(kvp.Key) as ViewPlan;
                    var zone = kvp.Value;
                    // If Department is missing or unset, zoneName stays empty and the plan is
                    // still processed, so only rooms whose ZoneName equals the empty string stay
                    // visible; a set but empty value skips the plan.
                    string zoneName = "";
                    var zoneNameParam = zone.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT);
                    if (zoneNameParam != null && zoneNameParam.HasValue)
                    {
                        zoneName = zoneNameParam.AsString();

                        if (string.IsNullOrEmpty(zoneName))
                            continue;
                    }

                    // The view-scoped collector returns only elements visible in this plan, so
                    // hiding acts only on what the plan shows.
                    var otherElements = new FilteredElementCollector(uidoc.Document, fp.Id)
                        .WhereElementIsNotElementType()
                        .WherePasses(filter);

                    if (otherElements.Any())
                    {
                        foreach (var otherElement in otherElements)
                        {
                            if (zone.Id == otherElement.Id)
                                continue;

                            var otherRoom = otherElement as Room;
                            if (otherRoom != null)
                            {
                                // ZoneName is looked up by name, so it must exist on rooms; for
                                // example, department Zone A keeps rooms whose ZoneName is Zone A.
                                var param = otherRoom.LookupParameter("ZoneName");
                                if (param == null)
                                {
                                    TaskDialog.Show("Error", "Parameter ZoneName does not exist on Rooms");
                                    // Returning here leaves the transaction uncommitted, so
                                    // disposing it rolls back hides already applied to earlier
                                    // plans.
                                    return Result.Failed;
                                }

                                if (param.AsString() != zoneName)
                                {
                                    hideIds.Add(otherRoom.Id);
                                }
                            }
                            else
                            {
                                // Every area other than the zone area arrives here and is hidden.
                                hideIds.Add(otherElement.Id);
                            }
                        }

                        if (hideIds.Count != 0)
                        {
                            fp.HideElements(hideIds);
                            hiddenCount += hideIds.Count;
                        }
                    }
                }

                tx.Commit();
            }

            System.Windows.Forms.MessageBox.Show(hiddenCount.ToString() + " elements hidden");

            return Result.Succeeded;
        }

        /// <summary>
        /// Succeeds only in an area plan: one selected area is taken as the zone without a name
        /// check, no selection searches the view by name, and two or more selected elements return
        /// false.
        /// </summary>
        private bool GetAreaInCurrentView(UIDocument uidoc, out KeyValuePair<ElementId, Area> pair)
        {
            pair = new KeyValuePair<ElementId, Area>();
            var ids = uidoc.Selection.GetElementIds();
            if (uidoc.ActiveGraphicalView.ViewType != ViewType.AreaPlan)
                return false;

            if (ids.Count == 1)
            {
                var area = uidoc.Document.GetElement(ids.First()) as Area;
                if (area != null)
                {
                    pair = new KeyValuePair<ElementId, Area>(uidoc.ActiveGraphicalView.Id, area);
                    return true;
                }
            }
            else if (ids.Count == 0)
            {
                Area area;
                if (GetAreaFromView(uidoc.ActiveGraphicalView, out area))
                {
                    pair = new KeyValuePair<ElementId, Area>(uidoc.ActiveGraphicalView.Id, area);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the selection as views, skipping anything that is not an area plan, and keeps each
        /// plan only when one of its areas matches its name.
        /// </summary>
        private Dictionary<ElementId, Area> GetPlansWithAreas(UIDocument uidoc)
        {
            var retVal = new Dictionary<ElementId, Area>();

            var ids = uidoc.Selection.GetElementIds();

            foreach (var id in ids)
            {
                var fp = uidoc.Document.GetElement(id) as ViewPlan;
                if (fp == null || fp.ViewType != ViewType.AreaPlan) continue;

                Area area;
                if (GetAreaFromView(fp, out area))
                {
                    retVal.Add(fp.Id, area);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks for a placed area of positive size whose Department value ends the view name; for
        /// example, view Level 2 Zone B matches department Zone B, and the first match in collector
        /// order wins.
        /// </summary>
        private bool GetAreaFromView(View view, out Area area)
        {
            area = null;
            var areas = new FilteredElementCollector(view.Document, view.Id)
                   .WhereElementIsNotElementType()
                   .OfCategory(BuiltInCategory.OST_Areas)
                   .OfClass(typeof(SpatialElement))
                   .Cast<SpatialElement>()
                   .Where(t => t is Area)
                   .Where(t => t.Area > 0);

            foreach (var item in areas)
            {
                var parameter = item.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT);
                if (parameter != null)
                {
                    var name = parameter.AsString();

                    // A parameter with no value gives a null or empty name, which matches no view.
                    if (!string.IsNullOrEmpty(name) && view.Name.EndsWith(name))
                    {
                        area = (Area)item;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
