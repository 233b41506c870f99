/*
 * Static helpers for a Revit add-in that work on the model, its parameters and the ribbon.
 * Geometry helpers turn a zone-like element into a single CurveLoop, choosing a strategy from its
 * runtime type. They also reorder curves end to start and measure boxes and orientations with
 * fixed tolerances in Revit's internal feet. Parameter helpers read values as display-ready
 * objects, or write loosely typed values by converting them to the parameter's storage type and
 * then calling one typed setter, which can also refuse elements another worksharing user holds.
 * Selection, view and link collectors, browser-organization lookups and ribbon builders complete
 * the set, and the class keeps no state apart from its static fields.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using windows = System.Windows;
using Autodesk.Revit.UI.Selection;
using System.Reflection;
using Autodesk.Revit.DB.Architecture;
using ZoneApp;

namespace XLoader
{
    public class XUtils
    {
        /// <summary>
        /// Public, mutable list of built-in categories, given partly as named enum members and
        /// partly as raw negative ids cast to BuiltInCategory; a Contains test against it is a
        /// linear scan over every entry.
        /// </summary>
        public static ICollection<BuiltInCategory> ValidCategories = new List<BuiltInCategory>()
        {
(BuiltInCategory)(-2006202),
(BuiltInCategory)(-2006203),
(BuiltInCategory)(-2006204),
(BuiltInCategory)(-2006205),
(BuiltInCategory)(-2009003),
(BuiltInCategory)(-2001055),
(BuiltInCategory)(-2006130),
(BuiltInCategory)(-2006134),
(BuiltInCategory)(-2006138),
(BuiltInCategory)(-2006133),
(BuiltInCategory)(-2006135),
(BuiltInCategory)(-2006136),
(BuiltInCategory)(-2006241),
(BuiltInCategory)(-2006245),
(BuiltInCategory)(-2006246),
(BuiltInCategory)(-2006248),
(BuiltInCategory)(-2006137),
(BuiltInCategory)(-2006131),
(BuiltInCategory)(-2006132),
(BuiltInCategory)(-2001263),
BuiltInCategory.OST_CableTray,
BuiltInCategory.OST_CableTrayFitting,
BuiltInCategory.OST_Casework,
BuiltInCategory.OST_Ceilings,
BuiltInCategory.OST_Columns,
BuiltInCategory.OST_CommunicationDevices,
BuiltInCategory.OST_Conduit,
BuiltInCategory.OST_ConduitFitting,
(BuiltInCategory)(-2000181),
(BuiltInCategory)(-2009060),
BuiltInCategory.OST_CurtaSystem,
BuiltInCategory.OST_CurtainWallMullions,
BuiltInCategory.OST_CurtainWallPanels,
BuiltInCategory.OST_DataDevices,
BuiltInCategory.OST_Doors,
BuiltInCategory.OST_DuctAccessory,
BuiltInCategory.OST_DuctCurves,
BuiltInCategory.OST_DuctFitting,
(BuiltInCategory)(-2008124),
(BuiltInCategory)(-2008015),
(BuiltInCategory)(-2008123),
BuiltInCategory.OST_DuctTerminal,
(BuiltInCategory)(-2001392),
BuiltInCategory.OST_ElectricalCircuit,
BuiltInCategory.OST_ElectricalEquipment,
BuiltInCategory.OST_ElectricalFixtures,
(BuiltInCategory)(-2001026),
BuiltInCategory.OST_Entourage,
(BuiltInCategory)(-2006271),
(BuiltInCategory)(-2009017),
(BuiltInCategory)(-2009016),
(BuiltInCategory)(-2009027),
(BuiltInCategory)(-2008212),
(BuiltInCategory)(-2008193),
(BuiltInCategory)(-2008198),
(BuiltInCategory)(-2008220),
(BuiltInCategory)(-2008203),
(BuiltInCategory)(-2008208),
(BuiltInCategory)(-2008221),
(BuiltInCategory)(-2001390),
BuiltInCategory.OST_FireAlarmDevices,
(BuiltInCategory)(-2001049),
BuiltInCategory.OST_FlexDuctCurves,
BuiltInCategory.OST_FlexPipeCurves,
BuiltInCategory.OST_Floors,
(BuiltInCategory)(-2001043),
BuiltInCategory.OST_Furniture,
BuiltInCategory.OST_FurnitureSystems,
BuiltInCategory.OST_GenericModel,
(BuiltInCategory)(-2001391),
(BuiltInCategory)(-2001036),
BuiltInCategory.OST_LightingDevices,
BuiltInCategory.OST_LightingFixtures,
(BuiltInCategory)(-2001008),
(BuiltInCategory)(-2001021),
(BuiltInCategory)(-2001023),
(BuiltInCategory)(-2001009),
(BuiltInCategory)(-2003413),
(BuiltInCategory)(-2003403),
(BuiltInCategory)(-2003415),
(BuiltInCategory)(-2003412),
(BuiltInCategory)(-2003416),
(BuiltInCategory)(-2003411),
BuiltInCategory.OST_MechanicalEquipment,
(BuiltInCategory)(-2000985),
(BuiltInCategory)(-2001046),
BuiltInCategory.OST_NurseCallDevices,
BuiltInCategory.OST_Parking,
(BuiltInCategory)(-2000269),
(BuiltInCategory)(-2009009),
(BuiltInCategory)(-2006219),
(BuiltInCategory)(-2006221),
(BuiltInCategory)(-2006225),
(BuiltInCategory)(-2006229),
BuiltInCategory.OST_PipeAccessory,
BuiltInCategory.OST_PipeCurves,
BuiltInCategory.OST_PipeFitting,
(BuiltInCategory)(-2008043),
(BuiltInCategory)(-2008122),
(BuiltInCategory)(-2008160),
(BuiltInCategory)(-2008161),
BuiltInCategory.OST_Planting,
BuiltInCategory.OST_PlumbingFixtures,
(BuiltInCategory)(-2000947),
(BuiltInCategory)(-2000948),
(BuiltInCategory)(-2000949),
(BuiltInCategory)(-2000946),
BuiltInCategory.OST_Ramps,
BuiltInCategory.OST_Rebar,
BuiltInCategory.OST_Roads,
(BuiltInCategory)(-2001393),
BuiltInCategory.OST_Roofs,
BuiltInCategory.OST_SecurityDevices,
(BuiltInCategory)(-2001058),
BuiltInCategory.OST_Site,
BuiltInCategory.OST_SpecialityEquipment,
BuiltInCategory.OST_Sprinklers,
BuiltInCategory.OST_Stairs,
(BuiltInCategory)(-2000920),
BuiltInCategory.OST_StairsRailing,
(BuiltInCategory)(-2000919),
(BuiltInCategory)(-2009039),
(BuiltInCategory)(-2009041),
(BuiltInCategory)(-2009045),
(BuiltInCategory)(-2009047),
(BuiltInCategory)(-2009042),
(BuiltInCategory)(-2009038),
(BuiltInCategory)(-2009044),
(BuiltInCategory)(-2009046),
(BuiltInCategory)(-2009030),
BuiltInCategory.OST_StructuralColumns,
BuiltInCategory.OST_StructuralFoundation,
BuiltInCategory.OST_StructuralFraming,
(BuiltInCategory)(-2001327),
BuiltInCategory.OST_StructuralStiffener,
(BuiltInCategory)(-2006274),
BuiltInCategory.OST_StructuralTruss,
(BuiltInCategory)(-2008101),
BuiltInCategory.OST_TelephoneDevices,
(BuiltInCategory)(-2001039),
BuiltInCategory.OST_Topography,
(BuiltInCategory)(-2001052),
(BuiltInCategory)(-2006263),
(BuiltInCategory)(-2006265),
(BuiltInCategory)(-2006261),
BuiltInCategory.OST_Walls,
BuiltInCategory.OST_Windows,
BuiltInCategory.OST_Wire,
(BuiltInCategory)(-2001010)

        };
        /// <summary>
        /// ReplaceIllegalCharacters replaces each character here with an underscore; the verbatim
        /// string keeps the backslash as a literal character.
        /// </summary>
        private static string illegalChars = @"\:{}[]|;<>?`~";
        /// <summary>
        /// Panel name used by the one-argument GetOrCreateRibbonPanel overload, so every caller of
        /// that overload shares the same panel.
        /// </summary>
        private static readonly string xLabName = @"[X]LAB";
        private const double _inch = 0.08333333333333333;
        /// <summary>
        /// One sixteenth of an inch expressed in feet (1/192), Revit's internal length unit;
        /// SortCurvesContiguous treats endpoints closer than this as touching.
        /// </summary>
        private const double _sixteenth = 0.005208333333333333;
        public const double _eps = 1.0E-09;
        public static void CreateManifest(LabFeatureId feature)
        {
            string text = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"no\"?>" + Environment.NewLine;
            text = text + "<RevitAddIns>" + Environment.NewLine;
            text = text + "  <AddIn Type=\"Application\">" + Environment.NewLine;
            text = text + "    <Name>XLoader</Name>" + Environment.NewLine;
            text = text + "    <Assembly>" + feature.ToString() + ".dll</Assembly>" + Environment.NewLine;
            text = text + "\t<FullClassName>XLoader.App</FullClassName>" + Environment.NewLine;
            text = text + "    <ClientId>" + Guid.NewGuid().ToString() + "</ClientId>" + Environment.NewLine;
            text = text + "    <VendorId>XLoader</VendorId>" + Environment.NewLine;
            text = text + "\t<VendorDescription>XLoader</VendorDescription>" + Environment.NewLine;
            text = text + "  </AddIn>" + Environment.NewLine;
            text += "</RevitAddIns>";
        }
        /// <summary>
        /// Builds a bound line centred on p that runs 1000 times v to each side: the translation
        /// moves p forward by 1000·v and its inverse moves it back. For p = (0,0,0) and v = (1,0,0)
        /// the line goes from (-1000,0,0) to (1000,0,0), so the total length is 2000 times the
        /// length of v.
        /// </summary>
        public static Line CreateIntersectLine(XYZ p, XYZ v)
        {
            Transform transform = Transform.CreateTranslation(v * 1000.0);
            XYZ start = transform.Inverse.OfPoint(p);
            XYZ end = transform.OfPoint(p);
            return Line.CreateBound(start, end);
        }
        /// <summary>
        /// Reorders curves in place so each one starts where the previous one ends, for chains made
        /// of lines and arcs. For every position i it searches the later curves for one whose start
        /// or end lies within a sixteenth of an inch of curve i's end. It swaps that curve into
        /// position i+1 and reverses it when its end was the match. The first curve fixes the
        /// direction of the chain, and closure back to the first curve is not checked.
        /// </summary>
        public static void SortCurvesContiguous(IList<Curve> curves)
        {
            int count = curves.Count;
            for (int i = 0; i < count; i++)
            {
                XYZ endPoint = curves[i].GetEndPoint(1);
                // The last curve has no successor to find, so found starts true only when i is the
                // final index.
                bool found = i + 1 >= count;
                for (int j = i + 1; j < count; j++)
                {
                    double distance = curves[j].GetEndPoint(0).DistanceTo(endPoint);
                    // Start-to-end match: the candidate already runs the right way and only needs
                    // to move to the next slot. Example: curves A (0,0→1,0), B (1,1→2,0), C
                    // (1,0→2,0); for A the end (1,0) matches C's start, so C and B swap, giving A,
                    // C, B.
                    if (_sixteenth > distance)
                    {
                        if (i + 1 != j)
                        {
                            Curve curve = curves[i + 1];
                            curves[i + 1] = curves[j];
                            curves[j] = curve;
                        }
                        found = true;
                        break;
                    }
                    // The end is tested only when the start did not match; a hit means the
                    // candidate runs backwards and is stored reversed.
                    distance = curves[j].GetEndPoint(1).DistanceTo(endPoint);
                    if (_sixteenth > distance)
                    {
                        // When the candidate already sits at i+1 it is simply replaced by its
                        // reversal; otherwise the displaced curve moves to the candidate's old
                        // slot. Continuing the example, B (1,1→2,0) now sits right after C, and
                        // C's end (2,0) matches B's end, so B is stored as (2,0→1,1).
                        if (i + 1 == j)
                        {
                            curves[i + 1] = CreateReversedCurve(curves[j]);
                        }
                        else
                        {
                            Curve curve = curves[i + 1];
                            curves[i + 1] = CreateReversedCurve(curves[j]);
                            curves[j] = curve;
                        }
                        found = true;
                        break;
                    }
                }
                // A gap larger than the tolerance after curve i stops the sort with an exception,
                // leaving the list partly reordered.
                if (!found)
                {
                    throw new Exception("SortCurvesContiguous: non-contiguous input curves");
                }
            }
        }
        /// <summary>
        /// Builds a copy of a line or arc with its ends exchanged. The arc is rebuilt through its
        /// own midpoint, taken at normalized parameter 0.5, so it keeps the same shape while
        /// running the other way. Any other curve type raises NotImplementedException.
        /// </summary>
        private static Curve CreateReversedCurve(Curve orig)
        {
            if (!IsSupported(orig))
            {
                throw new NotImplementedException("CreateReversedCurve for type " + orig.GetType().Name);
            }
            if (orig is Line)
            {
                return Line.CreateBound(orig.GetEndPoint(1), orig.GetEndPoint(0));
            }
            if (orig is Arc)
            {
                return Arc.Create(orig.GetEndPoint(1), orig.GetEndPoint(0), orig.Evaluate(0.5, true));
            }
            // Reached only if IsSupported accepts a curve type that neither branch above handles.
            throw new Exception("CreateReversedCurve - Unreachable");
        }
        /// <summary>
        /// Lines and arcs are the only curve types CreateReversedCurve, and so
        /// SortCurvesContiguous, can reverse.
        /// </summary>
        public static bool IsSupported(Curve curve)
        {
            return curve is Line || curve is Arc;
        }
        /// <summary>
        /// Turns a possibly rotated or moved box into an axis-aligned box in model coordinates.
        /// Each of the eight corners of the local Min/Max box is mapped through bbox.Transform, and
        /// the extremes of the mapped points become the new Min and Max. Example: a box from
        /// (0,0,0) to (2,1,1) under a 90° turn about Z maps to x from -1 to 0 and y from 0 to 2.
        /// Null input gives null.
        /// </summary>
        public static BoundingBoxXYZ BoundingBoxInModelCoordinate(BoundingBoxXYZ bbox)
        {
            if (bbox == null)
            {
                return null;
            }
            double[] xValues = new double[]
            {
                bbox.Min.X,
                bbox.Max.X
            };
            double[] yValues = new double[]
            {
                bbox.Min.Y,
                bbox.Max.Y
            };
            double[] zValues = new double[]
            {
                bbox.Min.Z,
                bbox.Max.Z
            };
            // The chained assignments start every minimum at double.MaxValue and every maximum at
            // double.MinValue, so the first corner replaces them all.
            double minZ = double.MaxValue;
            double minX = minZ;
            double minY = minZ;
            double maxZ = double.MinValue;
            double maxX = maxZ;
            double maxY = maxZ;
            // Three nested two-way loops visit all 2×2×2 combinations of min and max per axis,
            // that is, the eight corners.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        XYZ point = bbox.Transform.OfPoint(new XYZ(xValues[i], yValues[j], zValues[k]));
                        minX = Math.Min(minX, point.X);
                        minY = Math.Min(minY, point.Y);
                        minZ = Math.Min(minZ, point.Z);
                        maxX = Math.Max(maxX, point.X);
                        maxY = Math.Max(maxY, point.Y);
                        maxZ = Math.Max(maxZ, point.Z);
                    }
                }
            }
            return new BoundingBoxXYZ
            {
                Max = new XYZ(maxX, maxY, maxZ),
                Min = new XYZ(minX, minY, minZ)
            };
        }
        

        /// <summary>
        /// Finds one boundary loop for an element, choosing the method by the element's runtime
        /// type and reporting success through the return value. Spatial elements use boundary
        /// options read from the document's area and volume settings. Site subregions and building
        /// pads use their own stored boundaries, levels go to GetLoopFromLevel, and anything else
        /// falls back to a face of its solid geometry. When several loops exist, only the first one
        /// is returned.
        /// </summary>
        public static bool GetCurveLoop(View3D view, Element zone, Options options, out CurveLoop loop)
        {
            loop = null;
            SpatialElement spatialElement = zone as SpatialElement;
            if (spatialElement != null)
            {
                SpatialElementBoundaryOptions spatialElementBoundaryOptions = GetSpatialElementBoundaryOptions(spatialElement);
                // For elements in either of these two category ids, the boundary location taken
                // from the settings is overridden with Center.
                if (zone.Category.Id == new ElementId((BuiltInCategory)(-2000160L)) || zone.Category.Id == new ElementId((BuiltInCategory)(-2003600L)))
                {
                    spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
                }
                // If the boundary query fails for a spatial element, none of the other strategies
                // are tried and the method returns false.
                if (GetSpatialBoundaries(spatialElement, spatialElementBoundaryOptions, out loop))
                {
                    return true;
                }
            }
            else
            {
                TopographySurface topographySurface = zone as TopographySurface;
                if (topographySurface != null && topographySurface.IsSiteSubRegion)
                {
                    IList<CurveLoop> boundary = topographySurface.AsSiteSubRegion().GetBoundary();
                    loop = boundary[0];
                    return true;
                }
                BuildingPad buildingPad = zone as BuildingPad;
                if (buildingPad != null)
                {
                    IList<CurveLoop> padBoundary = buildingPad.GetBoundary();
                    loop = padBoundary[0];
                    return true;
                }
                Level level = zone as Level;
                if (level != null)
                {
                    return GetLoopFromLevel(view, level, out loop);
                }
                // Fallback for other elements: take the largest-volume solid from the element's
                // geometry, then its largest downward-facing planar face, then the first loop of
                // that face's edges. Empty geometry, or a solid without such a face, gives false.
                List<Solid> list = GetElementSolids(zone.get_Geometry(options));
                if (list == null || list.Count == 0)
                {
                    return false;
                }
                // OrderBy is ascending, so Last() picks the solid with the greatest volume.
                PlanarFace bottomFace = GetBottomFace(list.OrderBy(t => t.Volume).Last());
                if (bottomFace == null)
                {
                    return false;
                }
                IList<CurveLoop> edgesAsCurveLoops = bottomFace.GetEdgesAsCurveLoops();
                if (edgesAsCurveLoops != null && edgesAsCurveLoops.Count > 0)
                {
                    loop = edgesAsCurveLoops[0];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Asks the IFC exporter utility for the element's boundary loops and keeps the first one;
        /// any exception thrown by that call becomes false, as does an empty result.
        /// </summary>
        private static bool GetSpatialBoundaries(SpatialElement spatialElement, SpatialElementBoundaryOptions options, out CurveLoop loop)
        {
            loop = null;
            IList<CurveLoop> list = new List<CurveLoop>();
            try
            {
                list = Autodesk.Revit.DB.IFC.ExporterIFCUtils.GetRoomBoundaryAsCurveLoopArray(spatialElement, options, true);
            }
            catch
            {
                return false;
            }
            if (list.Count > 0)
            {
                loop = list[0];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the level's geometry as seen in the given 3D view, with non-visible objects
        /// included; a null geometry element makes the method return false.
        /// </summary>
        private static bool GetLoopFromLevel(View3D view, Level level, out CurveLoop loop)
        {
            loop = null;
            GeometryElement geometryElement = level.get_Geometry(new Options
            {
                View = view,
                IncludeNonVisibleObjects = true
            });
            if (geometryElement == null)
            {
                string stableRepresentation = level.GetPlaneReference().ConvertToStableRepresentation(level.Document);
                Reference reference = Reference.ParseFromStableRepresentation(level.Document, stableRepresentation);
                level.GetGeometryObjectFromReference(reference);
                return false;
            }
            level.GetCurvesInView(DatumExtentType.ViewSpecific, view);
            level.GetCurvesInView(DatumExtentType.Model, view);
            IList<CurveLoop> edgesAsCurveLoops = ((geometryElement.Where(t => t is Solid).FirstOrDefault() as Solid).Faces[0] as PlanarFace).GetEdgesAsCurveLoops();
            if (edgesAsCurveLoops != null && edgesAsCurveLoops.Count > 0)
            {
                loop = edgesAsCurveLoops[0];
                return true;
            }
            return true;
        }

        /// <summary>
        /// Collects link instances whose linked document is open and whose link type is not locally
        /// unloaded. File-based links must also not be marked Unloaded or NotFound in their
        /// external file reference; instances failing any of these tests are left out.
        /// </summary>
        public static IList<RevitLinkInstance> GetRVTLinkedInstances(Document doc)
        {
            IEnumerable<RevitLinkInstance> linkInstances = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();
            IList<RevitLinkInstance> list = new List<RevitLinkInstance>();
            foreach (RevitLinkInstance revitLinkInstance in linkInstances)
            {
                // A null linked document means the link has nothing loaded, so such instances are
                // skipped before their type is even read.
                if (revitLinkInstance.GetLinkDocument() != null)
                {
                    // Any type element that is not a RevitLinkType gives null here and the
                    // instance is skipped.
                    RevitLinkType revitLinkType = doc.GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
                    if (revitLinkType != null && !revitLinkType.LocallyUnloaded)
                    {
                        if (revitLinkType.IsExternalFileReference())
                        {
                            LinkedFileStatus linkedFileStatus = revitLinkType.GetExternalFileReference().GetLinkedFileStatus();
                            if (linkedFileStatus.Equals(LinkedFileStatus.Unloaded) || linkedFileStatus.Equals(LinkedFileStatus.NotFound))
                            {
                                continue;
                            }
                        }
                        list.Add(revitLinkInstance);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Tells whether the current user may edit element under worksharing. Null gives false, and
        /// a document that is not workshared always allows edits and leaves owner empty. Otherwise
        /// the element is refused when another user has it checked out, or when central holds a
        /// newer version or a deletion of it; owner receives the name reported by the checkout
        /// query.
        /// </summary>
        public static bool ElementIsAvailable(Element element, out string owner)
        {
            owner = "";
            if (element == null)
            {
                return false;
            }
            bool result = true;
            if (!element.Document.IsWorkshared)
            {
                return true;
            }
            if (WorksharingUtils.GetCheckoutStatus(element.Document, element.Id, out owner) == CheckoutStatus.OwnedByOtherUser)
            {
                result = false;
            }
            // This test runs even after a checkout refusal, so result only ever moves from true to
            // false and never back.
            switch (WorksharingUtils.GetModelUpdatesStatus(element.Document, element.Id))
            {
                case ModelUpdatesStatus.UpdatedInCentral:
                case ModelUpdatesStatus.DeletedInCentral:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Clears a parameter according to its storage type: strings become empty, integers and
        /// doubles become zero, and element ids become the invalid id. No worksharing check is
        /// done, and any other storage type returns false.
        /// </summary>
        public static bool ReSetParameter(Parameter p)
        {
            if (p.StorageType == StorageType.String)
            {
                return SetStringParameter(string.Empty, p, false);
            }
            if (p.StorageType == StorageType.Integer)
            {
                return SetIntParameter(0, p, false);
            }
            if (p.StorageType == StorageType.Double)
            {
                return SetDoubleParameter(0.0, p, false);
            }
            if (p.StorageType != StorageType.ElementId)
            {
                return false;
            }
            try
            {
                // SetElementIdParameter refuses the invalid id, which is what clears the value.
                return !p.IsReadOnly && p.Set(ElementId.InvalidElementId);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Writes a string, treating null as empty. Returns false for a null or read-only
        /// parameter, or, when checkWS is true, for an element ElementIsAvailable refuses;
        /// otherwise returns the result of Parameter.Set.
        /// </summary>
        public static bool SetStringParameter(string value, Parameter p, bool checkWS = false)
        {
            if (p == null)
            {
                return false;
            }
            if (value == null)
            {
                value = "";
            }
            if (checkWS && !ElementIsAvailable(p.Element, out string _))
            {
                return false;
            }
            return !p.IsReadOnly && p.Set(value);
        }
        /// <summary>
        /// Uses the same guard order as SetStringParameter: null parameter, optional worksharing
        /// check, then the read-only check before writing.
        /// </summary>
        public static bool SetIntParameter(int value, Parameter p, bool checkWS = false)
        {
            if (p == null)
            {
                return false;
            }
            if (checkWS && !ElementIsAvailable(p.Element, out string _))
            {
                return false;
            }
            return !p.IsReadOnly && p.Set(value);
        }
        /// <summary>
        /// Writes the double as given, so the value must already be in Revit's internal units, such
        /// as feet for lengths.
        /// </summary>
        public static bool SetDoubleParameter(double value, Parameter p, bool checkWS = false)
        {
            if (p == null)
            {
                return false;
            }
            if (checkWS && !ElementIsAvailable(p.Element, out string _))
            {
                return false;
            }
            return !p.IsReadOnly && p.Set(value);
        }
        /// <summary>
        /// Refuses null and the invalid element id up front, so this method cannot clear a value;
        /// ReSetParameter sets the invalid id directly for that. Exceptions from Parameter.Set are
        /// swallowed and reported as false.
        /// </summary>
        public static bool SetElementIdParameter(ElementId value, Parameter p, bool checkWS = false)
        {
            if (p == null || value == null)
            {
                return false;
            }
            if (value == ElementId.InvalidElementId)
            {
                return false;
            }
            if (checkWS && !ElementIsAvailable(p.Element, out string _))
            {
                return false;
            }
            if (p.IsReadOnly)
            {
                return false;
            }
            bool result = false;
            try
            {
                result = p.Set(value);
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Gathers every solid with nonzero volume from a geometry element, including solids one
        /// level down inside geometry instances, and never returns null.
        /// </summary>
        public static List<Solid> GetElementSolids(GeometryElement geomElem)
        {
            List<Solid> list = new List<Solid>();
            if (geomElem == null)
            {
                return list;
            }
            // The identity transform leaves coordinates unchanged; only the returned geometry
            // element is walked afterwards.
            geomElem = geomElem.GetTransformed(Transform.Identity);
            foreach (GeometryObject geometryObject in geomElem)
            {
                GeometryInstance geometryInstance = geometryObject as GeometryInstance;
                if (null != geometryInstance)
                {
                    // GetInstanceGeometry gives the instance's geometry already placed in model
                    // coordinates; solids nested in a further instance inside it are not expanded.
                    foreach (GeometryObject instanceObject in geometryInstance.GetInstanceGeometry())
                    {
                        Solid solid = instanceObject as Solid;
                        // Solids whose absolute volume is below 1e-9 fail this test and are
                        // dropped.
                        if (!(solid == null) && !IsZero(solid.Volume))
                        {
                            list.Add(solid);
                        }
                    }
                }
                else
                {
                    Solid solid = geometryObject as Solid;
                    if (!(solid == null) && !IsZero(solid.Volume))
                    {
                        list.Add(solid);
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Copies the value from the source of data.ParameterPair[i] into the target parameter on
        /// element, converting it to the target's storage type. Ids arrive as long values: a string
        /// target receives the named element's name, and an ElementId target receives the id itself
        /// when it is not negative. Doubles written into a string target are shown in the
        /// document's length display unit, rounded to a whole number. Missing items, a parameter
        /// that cannot be found, or an unsupported combination of storage type and value give
        /// false.
        /// </summary>
        public static bool SetParameterItem(Element element, ZoneApp.ZoneData data, int i)
        {
            ZoneApp.ParameterItem target = data.ParameterPair[i].Target;
            ZoneApp.ParameterItem source = data.ParameterPair[i].Source;
            if (target == null || source == null)
            {
                return false;
            }
            object sourceValue = source.Value;
            // A null source value becomes an empty string, which a string target stores as is,
            // while the integer and double branches fail to parse it and return false.
            if (sourceValue == null)
            {
                sourceValue = string.Empty;
            }
            // The target parameter is looked up on element by key; GetParameter explains how the
            // key is read.
            if (!GetParameter(element, target.ParameterKey, out Parameter parameter))
            {
                return false;
            }
            if (parameter.StorageType == StorageType.String)
            {
                if (sourceValue is long)
                {
                    long id = (long)sourceValue;
                    ElementId elementId = new ElementId(id);
                    Element namedElement = element.Document.GetElement(elementId);
                    if (namedElement == null)
                    {
                        return false;
                    }
                    return SharedParameterFactory.SetStringParameter(namedElement.Name, parameter, false);
                }
                if (sourceValue is double)
                {
                    // The double is treated as an internal length in feet and converted to the
                    // unit the project uses to format lengths. Example: 10.0 with millimetres as
                    // the length unit becomes 3048; Math.Round rounds halves to the even
                    // neighbour, so 2.5 becomes 2.
                    double feet = (double)sourceValue;
                    FormatOptions formatOptions = element.Document.GetUnits().GetFormatOptions(SpecTypeId.Length);
                    double rounded = UnitUtils.ConvertFromInternalUnits(feet, formatOptions.GetUnitTypeId());
                    rounded = Math.Round(rounded, 0);
                    return SharedParameterFactory.SetStringParameter(rounded.ToString(), parameter, false);
                }
                return SharedParameterFactory.SetStringParameter(sourceValue.ToString(), parameter, false);

            }
            else if (parameter.StorageType == StorageType.Integer)
            {
                if (sourceValue is int)
                {
                    int intValue = (int)sourceValue;
                    return SharedParameterFactory.SetIntParameter(intValue, parameter, false);
                }
                // Any other value is converted through its text form, so a long such as 42 or a
                // numeric string such as "42" is accepted, while "4.2" fails TryParse and returns
                // false.
                int parsedInt;
                return int.TryParse(sourceValue.ToString(), out parsedInt) && SharedParameterFactory.SetIntParameter(parsedInt, parameter, false);

            }
            else if (parameter.StorageType == StorageType.Double)
            {
                if (sourceValue is double)
                {
                    double doubleValue = (double)sourceValue;
                    return SharedParameterFactory.SetDoubleParameter(doubleValue, parameter, false);
                }
                double parsedDouble;
                // Parsed text is stored without unit conversion, so "3.5" becomes 3.5 in internal
                // units; double.TryParse follows the current culture's decimal separator.
                return double.TryParse(sourceValue.ToString(), out parsedDouble) && SharedParameterFactory.SetDoubleParameter(parsedDouble, parameter, false);
            }
            else if (parameter.StorageType == StorageType.ElementId && sourceValue is long)
            {
                long id = (long)sourceValue;
                // Negative ids are refused here, which also rules out the invalid id of -1 before
                // SetElementIdParameter sees it.
                if (id < 0L)
                {
                    return false;
                }
                ElementId value = new ElementId(id);
                bool result = false;
                try
                {
                    result = SharedParameterFactory.SetElementIdParameter(value, parameter, false);
                }
                catch
                {
                    return false;
                }
                return result;

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves a parameter on element from a single long key. -1 never matches, other negative
        /// keys are taken as BuiltInParameter values, and non-negative keys are element ids of
        /// ParameterElements whose definition is then looked up on element. Returns whether a
        /// parameter was found.
        /// </summary>
        public static bool GetParameter(Element element, long parameterKey, out Parameter parameter)
        {
            parameter = null;
            // -1 is the value of BuiltInParameter.INVALID, so it is rejected before the cast below
            // could use it.
            if (parameterKey == -1L)
            {
                return false;
            }
            if (element == null)
            {
                return false;
            }
            if (parameterKey < 0L)
            {
                BuiltInParameter builtInParameter = (BuiltInParameter)parameterKey;
                parameter = element.get_Parameter(builtInParameter);
            }
            else
            {
                ParameterElement parameterElement = element.Document.GetElement(new ElementId(parameterKey)) as ParameterElement;
                if (parameterElement != null)
                {
                    parameter = element.get_Parameter(parameterElement.GetDefinition());
                }
            }
            return parameter != null;
        }
        /// <summary>
        /// Builds boundary options that default to Finish. Rooms, areas and spaces instead take the
        /// location configured for their type in the document's AreaVolumeSettings. A null element,
        /// or any other SpatialElement subtype, keeps Finish.
        /// </summary>
        public static SpatialElementBoundaryOptions GetSpatialElementBoundaryOptions(SpatialElement spatialElement)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            if (spatialElement == null)
            {
                return spatialElementBoundaryOptions;
            }
            // The Room value assigned here is only a starting value; every path that reaches the
            // settings lookup sets type again.
            SpatialElementType type = SpatialElementType.Room;
            if (spatialElement is Autodesk.Revit.DB.Architecture.Room)
            {
                type = SpatialElementType.Room;
            }
            else if (spatialElement is Autodesk.Revit.DB.Area)
            {
                type = SpatialElementType.Area;
            }
            else if (spatialElement is Autodesk.Revit.DB.Mechanical.Space)
            {
                type = SpatialElementType.Space;
            }
            else
            {
                return spatialElementBoundaryOptions;
            }
            AreaVolumeSettings areaVolumeSettings = AreaVolumeSettings.GetAreaVolumeSettings(spatialElement.Document);
            if (areaVolumeSettings != null)
            {
                spatialElementBoundaryOptions.SpatialElementBoundaryLocation = areaVolumeSettings.GetSpatialElementBoundaryLocation(type);
            }
            return spatialElementBoundaryOptions;
        }
        /// <summary>
        /// Computes an axis-aligned box around the points that loop.ToPoints() yields, sorting each
        /// coordinate separately and taking the first and last values. height is added only to the
        /// top, so points all at z = 0 with height 10 give Max.Z = 10. An empty point list makes
        /// First() throw InvalidOperationException.
        /// </summary>
        public static BoundingBoxXYZ GetCurveLoopBounds(CurveLoop loop, double height = 0.0)
        {
            List<XYZ> points = loop.ToPoints();
            IOrderedEnumerable<double> xs = points.Select(t => t.X).OrderBy(t => t);
            IOrderedEnumerable<double> ys = points.Select(t => t.Y).OrderBy(t => t);
            IOrderedEnumerable<double> zs = points.Select(t => t.Z).OrderBy(t => t);
            XYZ min = new XYZ(xs.First(), ys.First(), zs.First());
            XYZ max = new XYZ(xs.Last(), ys.Last(), zs.Last() + height);
            return new BoundingBoxXYZ
            {
                Min = min,
                Max = max
            };
        }
        /// <summary>
        /// Returns the largest planar face whose normal points straight down (almost equal to -Z),
        /// or null when the solid has none; sloped or curved faces are never chosen.
        /// </summary>
        public static PlanarFace GetBottomFace(Solid solid)
        {
            List<PlanarFace> bottomFaces = new List<PlanarFace>();
            List<Face> faces = solid.Faces.Cast<Face>().ToList();
            for (int i = 0; i < faces.Count; i++)
            {
                PlanarFace planarFace = faces[i] as PlanarFace;
                if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ.Negate()))
                {
                    bottomFaces.Add(planarFace);
                }
            }
            if (bottomFaces.Count > 0)
            {
                return bottomFaces.OrderBy(t => t.Area).Last();
            }
            return null;
        }
        /// <summary>
        /// Replaces every character listed in illegalChars with an underscore, one character at a
        /// time. Example: "A:B[1]" becomes "A_B_1_".
        /// </summary>
        public static string ReplaceIllegalCharacters(string stringWithIllegalChar)
        {
            string result = stringWithIllegalChar;
            for (int i = 0; i < illegalChars.Length; i++)
            {
                char illegalChar = illegalChars[i];
                result = result.Replace(illegalChar.ToString(), "_");
            }
            return result;
        }
        /// <summary>
        /// Lazily collects spatial elements visible in the active graphical view whose category id
        /// equals bic and whose area is positive; each enumeration runs the collector again.
        /// </summary>
        public static IEnumerable<Element> GetRooms(UIDocument uidoc, BuiltInCategory bic)
        {
            return new FilteredElementCollector(uidoc.Document, uidoc.ActiveGraphicalView.Id).OfClass(typeof(SpatialElement)).Cast<SpatialElement>()
                .Where(t => t.Category.Id == new ElementId(bic)).Where(r => r.Area > 0.0);
        }
        /// <summary>
        /// Lists the distinct type elements used by the non-type elements in the view that pass
        /// filter. Ids that do not resolve to an ElementType, such as the invalid id of an element
        /// with no type, are skipped.
        /// </summary>
        public static IEnumerable<Element> GetElementTypes(Document doc, ElementId idView, ElementMulticategoryFilter filter)
        {
            IEnumerable<ElementId> typeIds = new FilteredElementCollector(doc, idView).WhereElementIsNotElementType().WherePasses(filter)
                .Select(t => t.GetTypeId()).Distinct();
            List<Element> list = new List<Element>();
            foreach (ElementId id in typeIds)
            {
                ElementType elementType = doc.GetElement(id) as ElementType;
                if (elementType != null)
                {
                    list.Add(elementType);
                }
            }
            return list;
        }
        /// <summary>
        /// Searches the current selection for the first element in either of two fixed category ids
        /// and returns that category in bic. rooms receives the selected spatial elements of that
        /// category with positive area. bic stays -1 and the result is false when the selection is
        /// empty or contains neither category. The returned sequence is lazy, and a true result
        /// means at least one element qualified.
        /// </summary>
        public static bool GetPreselectRooms(UIDocument uidoc, out BuiltInCategory bic, out IEnumerable<Element> rooms)
        {
            rooms = new List<Element>();
            bic = (BuiltInCategory)(-1L);
            ICollection<ElementId> elementIds = uidoc.Selection.GetElementIds();
            if (!elementIds.Any())
            {
                return false;
            }
            BuiltInCategory builtInCategory = (BuiltInCategory)(-1L);
            foreach (ElementId id in elementIds)
            {
                Element element = uidoc.Document.GetElement(id);
                if (element != null && element.Category != null)
                {
                    if (element.Category.Id == new ElementId((BuiltInCategory)(-2000160L)))
                    {
                        builtInCategory = (BuiltInCategory)(-2000160L);
                        bic = builtInCategory;
                        break;
                    }
                    if (element.Category.Id == new ElementId((BuiltInCategory)(-2003600L)))
                    {
                        builtInCategory = (BuiltInCategory)(-2003600L);
                        bic = builtInCategory;
                        break;
                    }
                }
            }
            // -1 is the sentinel set above; it remains when no selected element matched either
            // category.
            if ((long)builtInCategory == -1L)
            {
                return false;
            }
            // Scoping the collector to the selected ids limits the result to the selection, and
            // elements of the other category are dropped even when both categories were selected.
            rooms = new FilteredElementCollector(uidoc.Document, elementIds).OfClass(typeof(SpatialElement)).Cast<SpatialElement>()
                .Where(t => t.Category.Id == new ElementId(builtInCategory)).Where(r => r.Area > 0.0);
            return rooms.Any();
        }
        /// <summary>
        /// Runs the same selection scan as GetPreselectRooms but does not return the matched
        /// category.
        /// </summary>
        public static bool GetPreselected(UIDocument uidoc, out IEnumerable<Element> rooms)
        {
            rooms = new List<Element>();
            ICollection<ElementId> elementIds = uidoc.Selection.GetElementIds();
            if (!elementIds.Any())
            {
                return false;
            }
            BuiltInCategory builtInCategory = (BuiltInCategory)(-1L);
            foreach (ElementId id in elementIds)
            {
                Element element = uidoc.Document.GetElement(id);
                if (element != null && element.Category != null)
                {
                    if (element.Category.Id == new ElementId((BuiltInCategory)(-2000160L)))
                    {
                        builtInCategory = (BuiltInCategory)(-2000160L);
                        break;
                    }
                    if (element.Category.Id == new ElementId((BuiltInCategory)(-2003600L)))
                    {
                        builtInCategory = (BuiltInCategory)(-2003600L);
                        break;
                    }
                }
            }
            if ((long)builtInCategory == -1L)
            {
                return false;
            }
            rooms = new FilteredElementCollector(uidoc.Document, elementIds).OfClass(typeof(SpatialElement)).Cast<SpatialElement>()
                .Where(t => t.Category.Id == new ElementId(builtInCategory)).Where(r => r.Area > 0.0);
            return rooms.Any();
        }
        /// <summary>
        /// Reads a parameter as a value for display, with DBNull for a null parameter or for an
        /// element id whose element cannot be found. Yes/No integers become 1 or 0, and the
        /// parameter named "Workset" becomes the workset name in a workshared document. Other
        /// integers become their formatted string when that string is not numeric, and the integer
        /// otherwise. Doubles become their formatted string, strings are never null, and element
        /// ids become the element's name.
        /// </summary>
        public static void GetParameterValue(Document doc, Parameter para, WorksetTable wsTable, out object retValue)
        {
            retValue = DBNull.Value;
            if (para == null)
            {
                return;
            }
            switch (para.StorageType)
            {
                case StorageType.Integer:
                    {
                        if (SpecTypeId.Boolean.YesNo.Equals(para.Definition.GetDataType()))
                        {
                            if (para.AsInteger() == 1)
                            {
                                retValue = 1;
                            }
                            else
                            {
                                retValue = 0;
                            }
                        }
                        else if (para.Definition.Name == "Workset")
                        {
                            if (doc.IsWorkshared)
                            {
                                WorksetId id = doc.GetWorksetId(para.Element.Id);
                                Workset workset = wsTable.GetWorkset(id);
                                if (workset != null)
                                {
                                    retValue = workset.Name;
                                    break;
                                }
                            }
                            // A workset that cannot be found, or a document that is not
                            // workshared, falls through to the same formatting used for other
                            // integers.
                            if (!double.TryParse(para.AsValueString(), out _))
                            {
                                retValue = para.AsValueString();
                                retValue = (retValue ?? string.Empty);
                            }
                            else
                            {
                                retValue = para.AsInteger();
                            }
                        }
                        else
                        {
                            if (!double.TryParse(para.AsValueString(), out _))
                            {
                                retValue = para.AsValueString();
                                retValue = (retValue ?? string.Empty);
                            }
                            else
                            {
                                retValue = para.AsInteger();
                            }
                        }
                        break;
                    }
                case StorageType.Double:
                    {
                        // Unset doubles give DBNull; set ones are returned as the
                        // document-formatted string rather than as a number.
                        if (!para.HasValue)
                        {
                            retValue = DBNull.Value;
                            return;
                        }
                        retValue = para.AsValueString();
                        break;
                    }
                case StorageType.String:
                    {
                        retValue = para.AsString();
                        retValue = (retValue ?? string.Empty);
                        break;
                    }
                case StorageType.ElementId:
                    {
                        ElementId elementId = para.AsElementId();
                        if (elementId != null)
                        {

                            Element element = doc.GetElement(elementId);
                            if (element == null)
                            {
                                return;
                            }
                            retValue = element.Name;
                            break;
                        }
                        break;
                    }
                default:
                    retValue = string.Empty;
                    break;
            }
        }
        /// <summary>
        /// Variant of GetParameterValue that returns true only when the parameter holds a
        /// meaningful value. Unset parameters, zero integers and doubles, empty strings and the
        /// invalid element id all give false. Unlike GetParameterValue, it returns doubles as raw
        /// internal values and element ids as ElementId objects rather than names. A Yes/No
        /// parameter that has a value counts as set even when it is 0.
        /// </summary>
        public static bool GetParameterValueIfSet(Document doc, Parameter para, WorksetTable wsTable, out object retValue)
        {
            retValue = DBNull.Value;
            if (para == null)
            {
                return false;
            }
            switch (para.StorageType)
            {
                case StorageType.Integer:
                    {
                        if (!para.HasValue)
                        {
                            return false;
                        }
                        if (SpecTypeId.Boolean.YesNo.Equals(para.Definition.GetDataType()))
                        {
                            if (para.AsInteger() == 0)
                            {
                                retValue = 0;
                            }
                            else
                            {
                                retValue = 1;
                            }
                        }
                        else
                        {
                            // In a workshared document the workset name is returned, and a workset
                            // that cannot be found gives false rather than falling back to the
                            // integer.
                            if (para.Definition.Name == "Workset" && doc.IsWorkshared)
                            {
                                WorksetId id = doc.GetWorksetId(para.Element.Id);
                                Workset workset = wsTable.GetWorkset(id);
                                if (workset != null)
                                {
                                    retValue = workset.Name;
                                    break;
                                }
                                return false;
                            }
                            if (!double.TryParse(para.AsValueString(), out _))
                            {
                                string text = para.AsValueString();
                                if (string.IsNullOrEmpty(text))
                                {
                                    return false;
                                }
                                retValue = text;
                            }
                            else
                            {
                                // A numeric integer of zero is treated as unset.
                                if (para.AsInteger() == 0)
                                {
                                    return false;
                                }
                                retValue = para.AsInteger();
                            }
                        }
                        break;
                    }
                case StorageType.Double:
                    {
                        if (!para.HasValue)
                        {
                            retValue = DBNull.Value;
                            return false;
                        }
                        // A stored zero counts as unset, so a double that is exactly zero is
                        // reported as not set.
                        if (para.AsDouble() == 0.0)
                        {
                            return false;
                        }
                        retValue = para.AsDouble();
                        break;
                    }
                case StorageType.String:
                    {
                        string text = para.AsString();
                        if (string.IsNullOrEmpty(text))
                        {
                            return false;
                        }
                        retValue = text;
                        break;
                    }
                case StorageType.ElementId:
                    {
                        ElementId elementId = para.AsElementId();
                        if (elementId == null || elementId == ElementId.InvalidElementId)
                        {
                            return false;
                        }
                        retValue = para.AsElementId();
                        break;
                    }
                default:
                    retValue = string.Empty;
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Writes a loosely typed value into p, converting it to p's storage type first. For a
        /// string parameter, element ids give the element's name, doubles become whole numbers in
        /// the project's length display unit, and other values use ToString. Integers and doubles
        /// accept their own type or parse the value's text, and element ids must be valid and
        /// non-negative. Unlike SetParameterItem, it takes ElementId objects instead of long ids
        /// and calls the setters in this class.
        /// </summary>
        public static bool SetParameter(Parameter p, object value)
        {
            if (p == null)
            {
                return false;
            }
            if (value == null)
            {
                value = string.Empty;
            }
            if (p.StorageType == StorageType.String)
            {
                ElementId elementId = value as ElementId;
                if (elementId != null)
                {
                    Element element = p.Element.Document.GetElement(elementId);
                    if (element == null)
                    {
                        return false;
                    }
                    return SetStringParameter(element.Name, p, false);
                }
                else if (value is double)
                {
                    // Example: 10.0 feet with millimetres as the length display unit is written as
                    // "3048".
                    double feet = (double)value;
                    FormatOptions formatOptions = p.Element.Document.GetUnits().GetFormatOptions(SpecTypeId.Length);
                    double rounded = UnitUtils.ConvertFromInternalUnits(feet, formatOptions.GetUnitTypeId());
                    rounded = Math.Round(rounded, 0);
                    return SetStringParameter(rounded.ToString(), p, false);
                }
                return SetStringParameter(value.ToString(), p, false);
            }
            else
            {
                int intValue;
                if (p.StorageType == StorageType.Integer)
                {
                    if (value is int)
                    {
                        intValue = (int)value;
                        return SetIntParameter(intValue, p, false);
                    }
                    return int.TryParse(value.ToString(), out intValue) && SetIntParameter(intValue, p, false);
                }
                else if (p.StorageType == StorageType.Double)
                {
                    double doubleValue;
                    if (value is double)
                    {
                        doubleValue = (double)value;
                        return SetDoubleParameter(doubleValue, p, false);
                    }
                    return double.TryParse(value.ToString(), out doubleValue) && SetDoubleParameter(doubleValue, p, false);
                }
                else
                {
                    if (p.StorageType != StorageType.ElementId)
                        return false;
                    ElementId idValue = value as ElementId;
                    if (idValue == null || idValue == ElementId.InvalidElementId)
                    {
                        return false;
                    }
                    // Negative ids, which include built-in element ids, are refused even though
                    // they are not the invalid id.
                    if (idValue.Value < 0L)
                    {
                        return false;
                    }
                    bool result = false;
                    try
                    {
                        result = SetElementIdParameter(idValue, p, false);
                    }
                    catch
                    {
                        return false;
                    }
                    return result;
                }
            }
        }


        /// <summary>
        /// Writes BrowserSort into the parameter of elem that defBrowserSort identifies. An empty
        /// string or a null definition gives false, and so does a parameter whose id equals the one
        /// built-in parameter compared below; otherwise the result of Parameter.Set is returned.
        /// </summary>
        public static bool SetBrowserSortParameter(Element elem, Definition defBrowserSort, string BrowserSort)
        {
            if (string.IsNullOrEmpty(BrowserSort))
            {
                return false;
            }
            if (defBrowserSort == null)
            {
                return false;
            }
            Parameter parameter = elem.get_Parameter(defBrowserSort);
            return !(parameter.Id == new ElementId((BuiltInParameter)(-1007401L))) && parameter.Set(BrowserSort);
        }
        /// <summary>
        /// Uses the document's current browser organization for schedules to find the first folder
        /// parameter present on the schedule.
        /// </summary>
        public static Definition GetScheduleBrowserParameter(ViewSchedule schedule)
        {
            return GetFirstBrowserSortParameter(BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(schedule.Document), schedule);
        }
        public static List<Definition> GetScheduleBrowserParameters(ViewSchedule schedule)
        {
            return GetBrowserSortParameters(BrowserOrganization.GetCurrentBrowserOrganizationForSchedules(schedule.Document), schedule);
        }
        /// <summary>
        /// Works like the schedule variant but uses the sheet browser organization.
        /// </summary>
        public static Definition GetSheetBrowserParameter(ViewSheet schedule)
        {
            return GetFirstBrowserSortParameter(BrowserOrganization.GetCurrentBrowserOrganizationForSheets(schedule.Document), schedule);
        }
        /// <summary>
        /// Walks the folder items the browser organization applies to elem, in order, and returns
        /// the definition of the first one elem actually has. A folder item's id is either a
        /// ParameterElement, whose definition is looked up on elem, or a built-in parameter id cast
        /// directly, with -1 skipped. Returns null when no item matches.
        /// </summary>
        public static Definition GetFirstBrowserSortParameter(BrowserOrganization bo, Element elem)
        {
            foreach (FolderItemInfo folderItemInfo in bo.GetFolderItems(elem.Id))
            {
                ParameterElement parameterElement = elem.Document.GetElement(folderItemInfo.ElementId) as ParameterElement;
                Parameter parameter = null;
                if (parameterElement != null)
                {
                    parameter = elem.get_Parameter(parameterElement.GetDefinition());
                }
                else
                {
                    // Built-in parameters carry negative ids, so the id's value is reinterpreted
                    // as a BuiltInParameter.
                    BuiltInParameter builtInParameter = (BuiltInParameter)folderItemInfo.ElementId.Value;
                    if (builtInParameter != (BuiltInParameter)(-1L))
                    {
                        parameter = elem.get_Parameter(builtInParameter);
                    }
                }
                if (parameter != null)
                {
                    return parameter.Definition;
                }
            }
            return null;
        }
        /// <summary>
        /// Collects the definitions of all folder parameters present on elem, in folder order, but
        /// keeps only string-stored ones, so numeric or id-valued grouping parameters are left out.
        /// </summary>
        public static List<Definition> GetBrowserSortParameters(BrowserOrganization bo, Element elem)
        {
            IList<FolderItemInfo> folderItems = bo.GetFolderItems(elem.Id);
            List<Definition> list = new List<Definition>();
            foreach (FolderItemInfo folderItemInfo in folderItems)
            {
                ParameterElement parameterElement = elem.Document.GetElement(folderItemInfo.ElementId) as ParameterElement;
                Parameter parameter = null;
                if (parameterElement != null)
                {
                    parameter = elem.get_Parameter(parameterElement.GetDefinition());
                }
                else
                {
                    BuiltInParameter builtInParameter = (BuiltInParameter)folderItemInfo.ElementId.Value;
                    if (builtInParameter != (BuiltInParameter)(-1L))
                    {
                        parameter = elem.get_Parameter(builtInParameter);
                    }
                }
                if (parameter != null && parameter.StorageType == StorageType.String)
                {
                    list.Add(parameter.Definition);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the raw folder item ids in order, with an empty list instead of null.
        /// </summary>
        public static List<ElementId> GetBrowserSortElementIds(BrowserOrganization bo, Element elem)
        {
            IList<FolderItemInfo> folderItems = bo.GetFolderItems(elem.Id);
            if (folderItems == null)
            {
                return new List<ElementId>();
            }
            return folderItems.Select(t => t.ElementId).ToList();
        }
        /// <summary>
        /// True when v equals vCompare or its negation within 1e-9. No normalization is done, so
        /// (1,0,0) and (2,0,0) count as not parallel; callers should pass unit vectors.
        /// </summary>
        public static bool IsParallel(XYZ v, XYZ vCompare)
        {
            return v.IsAlmostEqualTo(vCompare, 1E-09) || v.IsAlmostEqualTo(vCompare.Negate(), 1E-09);
        }
        /// <summary>
        /// A plane is horizontal when its normal is vertical, hence the crossed call.
        /// </summary>
        public static bool IsHorizontal(PlanarFace f)
        {
            return XUtils.IsVertical(f.FaceNormal);
        }
        /// <summary>
        /// A plane is vertical when its normal has no Z component, hence the crossed call.
        /// </summary>
        public static bool IsVertical(PlanarFace f)
        {
            return XUtils.IsHorizontal(f.FaceNormal);
        }
        /// <summary>
        /// Compares the line's direction with +Z and -Z using IsAlmostEqualTo's default tolerance.
        /// </summary>
        public static bool IsVertical(Line line)
        {
            return XYZ.BasisZ.IsAlmostEqualTo(line.Direction) || XYZ.BasisZ.IsAlmostEqualTo(line.Direction.Negate());
        }
        /// <summary>
        /// Tests only the absolute Z component against 1e-9, so the result depends on the vector's
        /// length: (1,0,5e-10) is horizontal, and a steeper vector scaled down far enough would
        /// pass too.
        /// </summary>
        public static bool IsHorizontal(XYZ v)
        {
            return IsZero(v.Z);
        }
        /// <summary>
        /// Both horizontal components must be below 1e-9 in absolute terms.
        /// </summary>
        public static bool IsVertical(XYZ v)
        {
            return IsZero(v.X) && IsZero(v.Y);
        }
        public static bool IsVertical(XYZ v, double tolerance)
        {
            return IsZero(v.X, tolerance) && IsZero(v.Y, tolerance);
        }
        /// <summary>
        /// Compares only the two ends of the edge, at normalized parameters 0 and 1, so a curved
        /// edge whose ends share a Z value counts as horizontal.
        /// </summary>
        public static bool IsHorizontal(Edge e)
        {
            XYZ start = e.Evaluate(0.0);
            return XUtils.IsHorizontal(e.Evaluate(1.0) - start);
        }
        /// <summary>
        /// Applies the same end-to-end test to a line.
        /// </summary>
        public static bool IsHorizontal(Line l)
        {
            XYZ endPoint = l.GetEndPoint(0);
            return XUtils.IsHorizontal(l.GetEndPoint(1) - endPoint);
        }
        public static bool IsZero(double a)
        {
            return IsZero(a, 1E-09);
        }
        /// <summary>
        /// Strict comparison: a magnitude exactly equal to tolerance is not zero.
        /// </summary>
        public static bool IsZero(double a, double tolerance)
        {
            return tolerance > Math.Abs(a);
        }
        /// <summary>
        /// Equality within the fixed 1e-9 absolute tolerance; no relative scaling is applied to
        /// large values.
        /// </summary>
        public static bool IsEqual(double a, double b)
        {
            return IsZero(b - a);
        }
        /// <summary>
        /// Gives the grid a fixed layout: whole-row selection, columns filling the width, and no
        /// row headers. Users cannot add, delete or resize rows, or reorder columns.
        /// </summary>
        public static void InitializeDGV(DataGridView dgv)
        {
            dgv.RowHeadersVisible = false;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.AllowUserToResizeRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToOrderColumns = false;
        }
        /// <summary>
        /// Adds a pulldown with a random GUID as its internal name and one push button per
        /// dictionary entry, the key being the visible text and the value the command type. The
        /// image goes on the pulldown, and the same image and tooltip go on every child button;
        /// buttons appear in the dictionary's enumeration order.
        /// </summary>
        public static PulldownButton AddPullDownButtons(RibbonPanel panel, Dictionary<string, Type> types, string pullDownName, object image = null, string tooltip = "")
        {
            PulldownButton pulldownButton = panel.AddItem(new PulldownButtonData(Guid.NewGuid().ToString(), pullDownName)) as PulldownButton;
            // Bitmaps are converted to a BitmapSource, BitmapSource images are used as given, and
            // any other object, including null, leaves the image unset.
            if (image is System.Drawing.Bitmap)
            {
                pulldownButton.LargeImage = GetImageSource(image as System.Drawing.Bitmap);
            }
            else if (image is System.Windows.Media.Imaging.BitmapSource)
            {
                pulldownButton.LargeImage = (image as System.Windows.Media.Imaging.BitmapSource);
            }
            foreach (KeyValuePair<string, Type> keyValuePair in types)
            {
                pulldownButton.AddPushButton(CreatePushButtonData(keyValuePair.Value, keyValuePair.Key, image, tooltip));
            }
            return pulldownButton;
        }
        /// <summary>
        /// Adds one push button bound to type; Revit locates the command by the type's assembly
        /// path and full name. The internal name is a fresh GUID, so repeated calls never clash. An
        /// empty visibleName is derived from the type name with SplitOnFirstCapital.
        /// </summary>
        public static bool AddPushButton(RibbonPanel panel, Type type, out PushButton pushButton, string visibleName = "", object image = null, string tooltip = "")
        {
            if (visibleName == "")
            {
                visibleName = SplitOnFirstCapital(type.Name);
            }
            PushButtonData itemData = new PushButtonData(Guid.NewGuid().ToString(), visibleName, type.Assembly.Location, type.FullName);
            pushButton = (panel.AddItem(itemData) as PushButton);
            pushButton.ToolTip = tooltip;
            if (image is System.Drawing.Bitmap)
            {
                pushButton.LargeImage = GetImageSource(image as System.Drawing.Bitmap);
            }
            else if (image is System.Windows.Media.Imaging.BitmapSource)
            {
                pushButton.LargeImage = (image as System.Windows.Media.Imaging.BitmapSource);
            }
            return pushButton != null;
        }
        /// <summary>
        /// Builds the same button description without adding it to a panel, for use inside
        /// pulldowns.
        /// </summary>
        public static PushButtonData CreatePushButtonData(Type type, string visibleName = "", object image = null, string tooltip = "")
        {
            if (visibleName == "")
            {
                visibleName = SplitOnFirstCapital(type.Name);
            }
            PushButtonData pushButtonData = new PushButtonData(Guid.NewGuid().ToString(), visibleName, type.Assembly.Location, type.FullName);
            pushButtonData.ToolTip = tooltip;
            if (image is System.Drawing.Bitmap)
            {
                pushButtonData.LargeImage = GetImageSource(image as System.Drawing.Bitmap);
            }
            else if (image is System.Windows.Media.Imaging.BitmapSource)
            {
                pushButtonData.LargeImage = (image as System.Windows.Media.Imaging.BitmapSource);
            }
            return pushButtonData;
        }
        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapSource through a GDI bitmap handle. GetHbitmap
        /// creates a new handle owned by the caller. The finally block frees it with DeleteObject
        /// even if the conversion throws, since CreateBitmapSourceFromHBitmap keeps its own copy of
        /// the pixels.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource GetImageSource(System.Drawing.Bitmap image)
        {
            IntPtr hBitmap = image.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Splits a name into two lines at the first capital letter found at index 3 or later, for
        /// ribbon captions. Example: "ZoneMapper" becomes "Zone\nMapper" and "ABCDef" becomes
        /// "ABC\nDef". A name without such a capital, such as "Zone", becomes "Zone\n" with an
        /// empty second line.
        /// </summary>
        public static string SplitOnFirstCapital(string inputString)
        {
            string firstLine = "";
            string secondLine = "";
            bool split = false;
            for (int i = 0; i < inputString.Length; i++)
            {
                if (split)
                {
                    secondLine += inputString[i].ToString();
                }
                else if (i < 3 || !char.IsUpper(inputString[i]))
                {
                    firstLine += inputString[i].ToString();
                }
                else
                {
                    secondLine += inputString[i].ToString();
                    split = true;
                }
            }
            return firstLine + "\n" + secondLine;
        }
        
        /// <summary>
        /// Finds the panel named by xLabName among the Add-Ins tab panels and creates it when it is
        /// missing, so repeated calls return the same panel.
        /// </summary>
        public static RibbonPanel GetOrCreateRibbonPanel(UIControlledApplication uiapp)
        {
            RibbonPanel ribbonPanel = uiapp.GetRibbonPanels().FirstOrDefault(t => t.Name == xLabName);
            if (ribbonPanel == null)
            {
                ribbonPanel = uiapp.CreateRibbonPanel(xLabName);
            }
            return ribbonPanel;
        }
        /// <summary>
        /// Works like the overload above, but the caller chooses the panel name.
        /// </summary>
        public static RibbonPanel GetOrCreateRibbonPanel(UIControlledApplication uiapp, string panelName)
        {
            RibbonPanel ribbonPanel = uiapp.GetRibbonPanels().FirstOrDefault(t => t.Name == panelName);
            if (ribbonPanel == null)
            {
                ribbonPanel = uiapp.CreateRibbonPanel(panelName);
            }
            return ribbonPanel;
        }
        /// <summary>
        /// Ensures the named tab exists before searching its panels, because creating a panel in a
        /// missing tab throws.
        /// </summary>
        public static RibbonPanel GetOrCreateRibbonPanel(UIControlledApplication uiapp, string tabName, string panelName)
        {
            XUtils.GetOrCreateTab(uiapp, tabName);
            RibbonPanel ribbonPanel = uiapp.GetRibbonPanels(tabName).FirstOrDefault(t => t.Name == panelName);
            if (ribbonPanel == null)
            {
                ribbonPanel = uiapp.CreateRibbonPanel(tabName, panelName);
            }
            return ribbonPanel;
        }
        /// <summary>
        /// Searches the AdWindows ribbon for a tab with this title and creates one through the
        /// Revit API only when none matches, because creating a tab that already exists throws.
        /// </summary>
        public static bool GetOrCreateTab(UIControlledApplication uiapp, string tabName)
        {
            Autodesk.Windows.RibbonTab ribbonTab = Autodesk.Windows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Title == tabName);
            if (ribbonTab == null)
            {
                uiapp.CreateRibbonTab(tabName);
            }
            return false;
        }
    }
}
