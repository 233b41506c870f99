/*
 * Creates visible debug geometry in a Revit document: text notes, model and detail curves,
 * line-style subcategories, materials, point markers, adaptive polylines and direct shapes. Most
 * creators record the new element's UniqueId in the shared static storage, and CleanUpDebug later
 * deletes all recorded elements in one transaction. Most public creators take useTransaction: when
 * true they start and commit their own Transaction, and when false the caller must already have
 * one open. Point and polyline markers are instances of small families built on demand from
 * templates under the application's FamilyTemplatePath, then loaded through LoadFamily and renamed
 * so the next call finds them by name. Direct shapes made by CreateDirectShape carry DebugElemName
 * as their name so that DeleteDebugElements can find them by category without the storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using XColor = System.Drawing.Color;

namespace XLoader
{
    // Methods for creating debug elements in a Revit project e.g., materials, lines, points, directshapes, families etc.
    public class XDebugUtils
    {
        #region finals
        /// <summary>
        /// Tolerance used by CreateModelLine and CreatePlane: when |X| + |Y| of a direction is at
        /// or below it, the direction is treated as vertical and a different helper axis is used
        /// for the sketch plane normal.
        /// </summary>
        public const double _eps = 1e-9;

        // used when some debug elements are chosen
        static private XDebugStorageEx storage = new XDebugStorageEx(); // multiple storages can be used where for different colors or display subitems
        /// <summary>
        /// Fixed name given to shapes made by CreateDirectShape; DeleteDebugElements matches on
        /// exactly this string, so changing it leaves shapes created under the old value
        /// undetected.
        /// </summary>
        static private string DebugElemName = "9499B5AA-1067-4BB6-8E04-8947DDC4CF85";

        // a list of view types that are not graphical
        static private List<ViewType> viewTypesNonGrapchical = new List<ViewType>()
        {
            ViewType.CostReport,
            ViewType.ColumnSchedule,
            ViewType.Internal,
            ViewType.LoadsReport,
            ViewType.PanelSchedule,
            ViewType.PresureLossReport,
            ViewType.ProjectBrowser,
            ViewType.Rendering,
            ViewType.Report,
            ViewType.Schedule,
            ViewType.SystemBrowser,
            ViewType.ThreeD,
            ViewType.Undefined,
            ViewType.Walkthrough
        };
        #endregion

        #region utils
        /// <summary>
        /// Deletes every recorded element of this document that still resolves, in a transaction
        /// started here, so this must be called while no other transaction is open on the document.
        /// </summary>
        public static void CleanUpDebug(Document doc)
        {
            var ids = storage.Get(doc);

            var delete = new List<ElementId>();
            foreach (var id in ids)
            {
                Element elem = doc.GetElement(id);
                // Entries whose element was already deleted (for example by the user) resolve to
                // null or an invalid object and are skipped rather than passed to Delete.
                if (elem != null && elem.IsValidObject)
                    delete.Add(elem.Id);
            }
            // When nothing is left to delete the method returns before ReSet, so the stored
            // entries for this document stay in place.
            if (delete.Count == 0)
                return;

            // This transaction is started whatever the caller wants, unlike the creators below,
            // which only start theirs when useTransaction is true.
            using (var t = new Transaction(doc, "clean"))
            {
                t.Start();
                doc.Delete(delete);
                t.Commit();
            }

            // Storage for the document is reset only after the delete has been committed.
            storage.ReSet(doc);
        }

        /// <summary>
        /// Return a material which matches its name and material class subcategory
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="color"></param>
        /// <param name="materialName"></param>
        /// <returns></returns>
        public static Material GetOrCreateMaterial(Document doc, Color color,  string materialName, bool useTransaction, int transparency = 0)
        {
            // The collector and the name filter are lazy, so the query only runs if the else
            // branch below reads result.
            var collm = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>(); // check if material exists
            var result = collm.Where(t => t.Name == materialName);

            // The Transaction object is always created but only started when useTransaction is
            // true; otherwise Material.Create and the property setters need a transaction the
            // caller has already opened.
            using (var sub = new Transaction(doc, "create"))
            {
                if (useTransaction)
                    sub.Start();

                Material tmpmat;
                // A unique name means no element yet carries it, so a new material is created;
                // otherwise the existing one is reused.
                if (Material.IsNameUnique(doc, materialName))
                {
                    ElementId elemId = Material.Create(doc, materialName);
                    tmpmat = doc.GetElement(elemId) as Material; ;

                    // Only a newly created material receives the requested color; a reused one
                    // keeps its color but has shading and transparency overwritten. Example:
                    // asking for "Debug_Transparent" at 90, then again at 50, leaves the first
                    // color with transparency 50.
                    tmpmat.Color = color;
                    tmpmat.UseRenderAppearanceForShading = false;
                    tmpmat.Transparency = transparency;
                }
                else
                {
                    // Picks the first material whose name matches exactly; the name filter already
                    // applied to result is repeated here.
                    tmpmat = result.Where(t => t.Name == materialName).FirstOrDefault();
                    tmpmat.UseRenderAppearanceForShading = false;
                    tmpmat.Transparency = transparency;
                }

                if (useTransaction)
                    sub.Commit();

                return tmpmat;
            }
        }

        /// <summary>
        /// Returns the first GraphicsStyle named exactly "Walls", or null when the document has
        /// none; GetSolidOptions(doc, bool) reads its Id directly.
        /// </summary>
        private static GraphicsStyle GetGraphicStyle(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(GraphicsStyle))
                .Cast<GraphicsStyle>()
                .FirstOrDefault(gs => gs.Name.Equals("Walls"));
        }

        /// <summary>
        /// Add TextNote to the given list of elementIds
        /// </summary>
        /// <param name="view"></param>
        /// <param name="selectedIds"></param>
        /// <param name="tno"></param>
        /// <returns></returns>
        public static List<TextNote> CreateTextElementIDs(View view, ICollection<ElementId> selectedIds, bool useTransaction, TextNoteOptions tno = null)
        {
            // Text notes in a 3D view need the view to be locked; an unlocked 3D view gives null,
            // not an empty list, while every other view type goes on.
            if (view is View3D && !(view as View3D).IsLocked) return null;
            
            var doc = view.Document;
            // Without caller options the notes are centered and use the document's default text
            // note type; options passed in are used unchanged.
            if (tno == null)
            {
                tno = new TextNoteOptions();
                ElementId defaultTypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                tno.HorizontalAlignment = HorizontalTextAlignment.Center;
                tno.TypeId = defaultTypeId;
            }

            List<TextNote> noteList = new List<TextNote>();
            using (var subtrx = new Transaction(doc, "TagElementId"))
            {
                if (useTransaction)
                    subtrx.Start();

                // One note per id, whose text is the ElementId's string form, placed either at the
                // element's location point or at the center of its bounding box in this view.
                foreach (var elemid in selectedIds)
                {
                    Element elem = doc.GetElement(elemid);

                    XYZ location = null;
                    if (elem.Location is LocationPoint loc)
                    {
                        location = loc.Point;
                    } 
                    else
                    {
                        var elembb = elem.get_BoundingBox(view);
                        var bbrange = elembb.Max - elembb.Min;
                        // Center is Min plus half the diagonal. Example: Min (0,0,0) and Max
                        // (4,2,6) give range (4,2,6) and a location of (2,1,3).
                        location = elembb.Min + bbrange / 2.0;
                    }
                    TextNote textnote = TextNote.Create(doc, view.Id, location, elemid.ToString(), tno);
                    noteList.Add(textnote);
                    // Each note's UniqueId goes into storage so CleanUpDebug can remove it.
                    storage.Set(doc, textnote.UniqueId);
                }
                if (useTransaction)
                    subtrx.Commit();
            }
            return noteList;
        }

        /// <summary>
        /// Create Text in the View
        /// </summary>
        /// <param name="view"></param>
        /// <param name="point"></param>
        /// <param name="text"></param>
        /// <param name="tno"></param>
        /// <returns></returns>
        public static TextNote CreateText(View view, XYZ point, string text, bool useTransaction, TextNoteOptions tno = null)
        {
            TextNote note = null;
            // Same locked-3D rule and the same default options as CreateTextElementIDs, but for
            // one note at a caller-given point with caller-given text.
            if (view is View3D && !(view as View3D).IsLocked) return null;

            var doc = view.Document;

            if (tno == null)
            {
                tno = new TextNoteOptions();
                ElementId defaultTypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                tno.HorizontalAlignment = HorizontalTextAlignment.Center;
                tno.TypeId = defaultTypeId;
            }

            using (var subtrx = new Transaction(doc, "TagElementId"))
            {
                if (useTransaction)
                    subtrx.Start();

                // The note is created whether or not the transaction was started here; without it
                // the caller must have a transaction open.
                note = TextNote.Create(doc, view.Id, point, text, tno);
                storage.Set(doc, note.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }
            return note;
        }

        //TextNoteTypes
        public static TextNoteType GetOrCreateTextNoteType(Document doc, string typeName, string fontName = "Arial", double textSize = 5 )
        {
            // Reuses a type only when exactly one type has this exact name; otherwise the first
            // text note type in the document is duplicated under typeName. Nothing here starts a
            // transaction, so the caller must have one open for Duplicate and the parameter
            // writes.
            List<TextNoteType> noteTypes = new FilteredElementCollector(doc).WhereElementIsElementType().OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();

            //Check if it already exist
            if (noteTypes.Where(t => t.Name == typeName).Count() == 1)
            {
                return noteTypes.First(t => t.Name == typeName);
            }

            //If not - duplicate
            TextNoteType newNoteType = noteTypes.First().Duplicate(typeName) as TextNoteType;

            //Set some values
            newNoteType.get_Parameter(BuiltInParameter.LINE_WIDTH ).Set(1);
            // Each get_Parameter result is used without a null check, so every one of these
            // built-in parameters must exist on the duplicated type.
            newNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND ).Set(0);
            newNoteType.get_Parameter(BuiltInParameter.TEXT_HORIZONTAL_ALIGN ).Set(0);
            newNoteType.get_Parameter(BuiltInParameter.TEXT_INDENT ).Set(0);
            newNoteType.get_Parameter(BuiltInParameter.TEXT_TAB_SIZE ).Set(1);
            newNoteType.get_Parameter(BuiltInParameter.TEXT_LEADER_OFFSET ).Set(0);

            //Default font
            newNoteType.get_Parameter(BuiltInParameter.TEXT_FONT ).SetValueString(fontName);

            //Text size
            ForgeTypeId unit = doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
            // textSize is read in the document's current length display unit and converted to
            // internal feet. Example: in a millimetre document the default 5 becomes 5 / 304.8 ≈
            // 0.0164 ft.
            var textSizeDouble = UnitUtils.ConvertToInternalUnits(textSize, unit);
            newNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE ).Set(textSizeDouble);

            //Width factor for text. In "%" - number from 0.75 to 1.25
            newNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE ).Set(1.0);

            //Visibility of a "Leader With Shoulder" display
            newNoteType.get_Parameter(BuiltInParameter.LEADER_SHOULDER_VISIBLE ).Set(1);

            return newNoteType;
        }

        /// <summary>
        /// Flattens every loop; only Line curves are drawn, other curve types are skipped without
        /// notice, and too-short lines that come back as null are left out. With useTransaction
        /// true each line gets its own transaction.
        /// </summary>
        public static List<ModelLine> CreateModelLine(Document doc, IList<CurveLoop> loops, bool useTransaction, string lineTypeName = "", Color color = null, int lineWeight = 1)
        {
            List<ModelLine> allcrvs = new List<ModelLine>();
            foreach (var loop in loops)
            {
                foreach (var crv in loop)
                {
                    if (crv is Line)
                    {
                        ModelLine line = CreateModelLine(doc, (Line)crv, useTransaction, lineTypeName, color, lineWeight);
                        if (line != null)
                            allcrvs.Add(line);
                    }
                }
            }
            return allcrvs;
        }

        /// <summary>
        /// Same rules as the list-of-loops overload, applied to one loop.
        /// </summary>
        public static List<ModelLine> CreateModelLine(Document doc, CurveLoop loop, bool useTransaction, string lineTypeName = "", Color color = null, int lineWeight = 1)
        {
            List<ModelLine> allcrvs = new List<ModelLine>();
            foreach (var crv in loop)
            {
                if (crv is Line)
                {
                    ModelLine line = CreateModelLine(doc, (Line)crv, useTransaction, lineTypeName, color, lineWeight);
                    if (line != null)
                        allcrvs.Add(line);
                }
            }
            return allcrvs;
        }

        /// <summary>
        /// Same rules as the loop overloads, applied to a plain list of curves.
        /// </summary>
        public static List<ModelLine> CreateModelLine(Document doc, List<Curve> loop, bool useTransaction, string lineTypeName = "", Color color = null, int lineWeight = 1)
        {
            List<ModelLine> allcrvs = new List<ModelLine>();
            foreach (var crv in loop)
            {
                if (crv is Line)
                {
                    ModelLine line = CreateModelLine(doc, (Line)crv, useTransaction, lineTypeName, color, lineWeight);
                    if (line != null)
                        allcrvs.Add(line);
                }
            }
            return allcrvs;
        }

        /// <summary>
        /// Same per-curve rules over nested lists; this overload returns nothing, while each
        /// created line is still recorded in storage by the single-curve overload.
        /// </summary>
        public static void CreateModelLine(Document doc, List<List<Curve>> loop, bool useTransaction, string lineTypeName = "", Color color = null, int lineWeight = 1)
        {
            List<ModelLine> allcrvs = new List<ModelLine>();
            foreach (var list in loop)
            {
                foreach (var crv in list)
                {
                    if (crv is Line)
                    {
                        ModelLine line = CreateModelLine(doc, (Line)crv, useTransaction, lineTypeName, color, lineWeight);
                        if (line != null)
                            allcrvs.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the curve on the plan view's own SketchPlane, so the curve is expected to lie in
        /// that plane. Endpoints closer than ShortCurveTolerance give null, which also rejects
        /// closed curves such as full circles whose two endpoints coincide.
        /// </summary>
        public static ModelCurve CreateModelCurve(ViewPlan view, Curve line, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            var doc = ((Element)view).Document;

            XYZ p0 = line.GetEndPoint(0);
            XYZ p1 = line.GetEndPoint(1);
            if (p0.DistanceTo(p1) < doc.Application.ShortCurveTolerance)
                return null;

            // Lines are rebuilt from their endpoints and arcs from start, end and the point at
            // normalized parameter 0.5, which keeps the arc's sweep; any other curve type is
            // passed on unchanged.
            if (line is Line)
                line = Line.CreateBound(p0, p1);
            else if (line is Arc)
                line = Arc.Create(p0, p1, line.Evaluate(0.5, true));

            ModelCurve model = null;
            using (var subtrx = new Transaction(doc, "debug_line"))
            {
                if (useTransaction)
                    subtrx.Start();

                // Family documents need the FamilyCreate factory; project documents use Create.
                model = doc.IsFamilyDocument
                    ? doc.FamilyCreate.NewModelCurve(line, view.SketchPlane)
                    : doc.Create.NewModelCurve(line, view.SketchPlane);

                if (!string.IsNullOrEmpty(lineStyleName))
                {
                    // When a style name is given, the curve takes that style if it is offered for
                    // this curve; otherwise the named style is created and applied.
                    if (!SetLinestyle(model, lineStyleName))
                        SetLineStyle(model, BuiltInCategory.OST_Lines, lineStyleName, color, lineWeight);
                }

                // The UniqueId is recorded before commit, inside the same transaction that created
                // the curve.
                storage.Set(doc, model.UniqueId);

                // HasStarted is true only when useTransaction started the transaction here, so a
                // caller's open transaction is never committed by this method.
                if (subtrx.HasStarted())
                    subtrx.Commit();
            }
            // Lines give a ModelLine and arcs a ModelArc.
            return model;
        }

        /// <summary>
        /// Each curve goes through the single-curve overload, so with useTransaction true each one
        /// gets its own transaction; curves rejected as too short are dropped from the result.
        /// </summary>
        public static List<ModelCurve> CreateModelCurve(ViewPlan view, List<Curve> curves, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            List<ModelCurve> allcrvs = new List<ModelCurve>();
            foreach (var crv in curves)
            {
                ModelCurve model = CreateModelCurve(view, crv, useTransaction, lineStyleName, color, lineWeight);
                if (model != null)
                    allcrvs.Add(model);
            }
            return allcrvs;
        }

        /// <summary>
        /// Assigns the first style offered for this curve whose name matches exactly and returns
        /// true; returns false without changes when none matches. No transaction or subtransaction
        /// is opened here, so the caller must have one running.
        /// </summary>
        public static bool SetLinestyle(CurveElement dc, string name)
        {
            var styles = dc.GetLineStyleIds();
            foreach (ElementId id in styles)
            {
                Element lsElem = dc.Document.GetElement(id);
                if (lsElem.Name == name)
                {
                    dc.LineStyle = lsElem;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any curve is reduced to the straight segment between its endpoints; an arc becomes its
        /// chord. Example: a semicircle from (0,0,0) to (2,0,0) is drawn as a 2 ft line. Endpoints
        /// closer than ShortCurveTolerance give null.
        /// </summary>
        public static ModelLine CreateModelLine(Document doc, Curve line, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            XYZ p0 = line.GetEndPoint(0);
            XYZ p1 = line.GetEndPoint(1);
            if (p0.DistanceTo(p1) < doc.Application.ShortCurveTolerance)
                return null;

            line = Line.CreateBound(p0, p1);

            XYZ rvt = p1 - p0;
            // The sketch plane must contain the line, so its normal is the line direction crossed
            // with a helper axis. Example: direction (3,0,0) with helper Z gives (0,-3,0), normal
            // (0,-1,0), a vertical plane through p0; a vertical direction (0,0,2) has |X| + |Y| =
            // 0, so helper Y is used and gives normal (-1,0,0).
            XYZ ey = Math.Abs(rvt.X) + Math.Abs(rvt.Y) > _eps ? XYZ.BasisZ : XYZ.BasisY;
            Plane plane = Plane.CreateByNormalAndOrigin(rvt.CrossProduct(ey).Normalize(), p0);

            ModelCurve model = null;
            using (var subtrx = new Transaction(doc, "debug_line"))
            {
                if (useTransaction)
                    subtrx.Start();

                // A new SketchPlane element is made on every call; only the curve's UniqueId is
                // put into storage.
                var sketchPlane = SketchPlane.Create(doc, plane);
                model = doc.IsFamilyDocument
                    ? doc.FamilyCreate.NewModelCurve(line, sketchPlane)
                    : doc.Create.NewModelCurve(line, sketchPlane);

                if (!string.IsNullOrEmpty(lineStyleName))
                {
                    // Unlike the ViewPlan overload, this path always goes through SetLineStyle
                    // with OST_Lines, which creates the named subcategory if it is missing, inside
                    // a SubTransaction that needs a running transaction.
                    SetLineStyle(model, BuiltInCategory.OST_Lines, lineStyleName, color, lineWeight);
                }

                storage.Set(doc, model.UniqueId);

                if (subtrx.HasStarted())
                    subtrx.Commit();
            }
            // The geometry handed to NewModelCurve here is always a Line, which is why the result
            // is returned as a ModelLine.
            return model as ModelLine;
        }

        /// <summary>
        /// Builds a NURBS curve through the given points as control points and draws it as a model
        /// curve on a plane fitted at the spline's start. Only the project factory doc.Create is
        /// used here, unlike the other curve creators, which branch on IsFamilyDocument.
        /// </summary>
        public static ModelCurve CreateNurbSpline(Document doc, List<XYZ> points, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            ModelCurve crv;
            // One weight of 1.0 per point, so the weights list always has the same length as the
            // points list.
            List<double> weights = new List<double>();
            foreach (var p in points)
                weights.Add(1.0);

            var spline = NurbSpline.CreateCurve(points, weights) as NurbSpline;
            var pointon = spline.GetEndPoint(0);
            // The plane normal is the cross product of the first and second derivatives at the
            // spline's start, and the plane passes through the start point.
            var derivatives = spline.ComputeDerivatives(0, true);
            var normal = derivatives.BasisX.CrossProduct(derivatives.BasisY).Normalize();

            // The transaction name is given to Start rather than to the constructor, and Start is
            // only called when useTransaction is true.
            using (var trans = new Transaction(doc))
            {
                if (useTransaction)
                    trans.Start("CreateNurbSpline");

                //create new sketchplane & plane on curve termination:
                var myplane = Plane.CreateByNormalAndOrigin(normal, pointon);
                // The sketch plane is built from the normal and start point computed above, before
                // the model curve is created on it.
                var mysketchplane = SketchPlane.Create(doc, myplane);

                //Create Model Curve
                crv = doc.Create.NewModelCurve(spline, mysketchplane);
                if (!string.IsNullOrEmpty(lineStyleName))
                {
                    SetLineStyle(crv, BuiltInCategory.OST_Lines, lineStyleName, color, lineWeight);
                }

                storage.Set(doc, crv.UniqueId);

                if (useTransaction)
                    trans.Commit();
            }
            return crv;
        }

        /// <summary>
        /// Rejects views whose type is in viewTypesNonGrapchical and curves whose length is below
        /// ShortCurveTolerance; because this checks length and not endpoint distance, a full circle
        /// is accepted here, unlike in CreateModelCurve.
        /// </summary>
        public static DetailCurve CreateDetailCurve(View view, Curve curve, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            if (viewTypesNonGrapchical.Contains(view.ViewType))
                return null;

            var doc = ((Element)view).Document;
            // The Element cast above only selects the Document property; the view itself is used
            // unchanged below.
            if (curve.Length < doc.Application.ShortCurveTolerance)
                return null;

            DetailCurve model = null;
            using (var subtrx = new Transaction(doc, "debug_line"))
            {
                if (useTransaction)
                    subtrx.Start();

                // If creation throws, a transaction started here is rolled back and null is
                // returned; under a caller's transaction the exception is swallowed and that
                // transaction is left alone.
                try
                {
                    model = doc.IsFamilyDocument
                        ? doc.FamilyCreate.NewDetailCurve(view, curve)
                        : doc.Create.NewDetailCurve(view, curve);
                }
                catch
                {
                    if (subtrx.HasStarted())
                        subtrx.RollBack();
                    return null;
                }

                storage.Set(doc, model.UniqueId);

                if (subtrx.HasStarted())
                    subtrx.Commit();
            }

            // The style is applied after the creation transaction has committed; SetCurveLineStyle
            // opens its own transactions only when useTransaction is true and returns at once for
            // the default empty style name.
            SetCurveLineStyle(model, lineStyleName, color, lineWeight, useTransaction);

            return model;
        }

        /// <summary>
        /// Each curve of the loop gets its own call, so with useTransaction true each one gets its
        /// own transaction; curves that fail or are too short are left out.
        /// </summary>
        public static List<DetailCurve> CreateDetailCurve(View view, CurveLoop loop, bool useTransaction, string lineStyleName = "", Color color = null, int lineWeight = 1)
        {
            List<DetailCurve> allcrvs = new List<DetailCurve>();
            foreach (var crv in loop)
            {
                DetailCurve line = CreateDetailCurve(view, crv, useTransaction, lineStyleName, color, lineWeight);
                if (line != null)
                    allcrvs.Add(line);
            }
            return allcrvs;
        }

        /// <summary>
        /// Places a view-specific marker of the annotation family "debug_point_detail" in the given
        /// view. The family is fetched or built first, outside this method's transaction, because
        /// building it loads a family and commits its own work.
        /// </summary>
        public static void CreatePoint(View view, XYZ point, bool useTransaction, string comments = "")
        {
            var doc = view.Document;
            var pointFS = GetOrCreateDetailPointFamily(doc, useTransaction);

            FamilyInstance pointInst;
            using (var subtrx = new Transaction(doc, "point"))
            {
                if (useTransaction)
                    subtrx.Start();

                // The view overload of NewFamilyInstance creates an instance that belongs to that
                // one view.
                pointInst = doc.Create.NewFamilyInstance(point, pointFS, view);
                if (useTransaction)
                {
                    doc.Regenerate();// otherwise text overrides

                }

                Parameter p = pointInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable
                // Parameters named "X" and "Y" are looked up by name, and ?. skips the write when
                // the family defines no such parameter; the values are the point's coordinates in
                // internal units.
                pointInst.LookupParameter("X")?.Set(point.X);
                pointInst.LookupParameter("Y")?.Set(point.Y);

                // The marker is recorded in storage for CleanUpDebug.
                storage.Set(doc, pointInst.UniqueId);
                if (useTransaction)
                    subtrx.Commit();
            }
        }

        /// <summary>
        /// Places an instance of the model family "debug_point_model" at the point and returns it;
        /// the symbol is fetched a second time when the first one is no longer a valid object.
        /// </summary>
        public static FamilyInstance CreatePoint(Document doc, XYZ point, bool useTransaction, string comments = "")
        {
            var pointFS = GetOrCreateModelPointFamily(doc, useTransaction);

            if (!pointFS.IsValidObject)
                pointFS = GetOrCreateModelPointFamily(doc, useTransaction);


            FamilyInstance pointInst = null;
            using (var subtrx = new Transaction(doc, "point"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    // The failure preprocessor from IgnoreDuplicateInstance is attached only when
                    // this method owns the transaction; under a caller's transaction the caller's
                    // failure handling applies.
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                // The point overload of NewFamilyInstance places the symbol at the given location
                // with the structural type passed here.
                pointInst = doc.Create.NewFamilyInstance(point, pointFS, Autodesk.Revit.DB.Structure.StructuralType.UnknownFraming);

                // Regenerates whether or not the transaction was started here, unlike the view
                // overload, which only regenerates when useTransaction is true.
                doc.Regenerate();

                Parameter p = pointInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable

                storage.Set(doc, pointInst.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }
            return pointInst;
        }

        public static FamilyInstance CreateTripod(UIDocument uidoc, Face face, XYZ point, bool useTransaction, string comments = "")
        {
            var doc = uidoc.Document;
            FamilySymbol symb = null;

            //No face to attach
            if (symb == null)
                return null;

            FamilyInstance inst = null;
            using (var subtrx = new Transaction(doc, "point"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                inst = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, symb);

                doc.Regenerate();

                var pointids = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(inst);
                var anchor = doc.GetElement(pointids[0]) as ReferencePoint;
                var t = Transform.Identity;
                t.Origin = point;
                anchor.SetCoordinateSystem(t);

                storage.Set(doc, inst.UniqueId);
                if (useTransaction)
                    subtrx.Commit();
            }
            return inst;
        }

        #endregion

        #region generic families
        //get an elementId of a family
        private static bool GetExistingFamily(Document docProject, string familyName, out FamilySymbol symbol)
        {
            //check if family exist - load it otherwise
            Family family = null;
            // Looks for a family with exactly this name and takes its first symbol id. The out
            // symbol is assigned that element even when it is not valid, and true is returned only
            // when it is valid.
            symbol = null;
            // The Where clause and the inner if test the same name, so the loop keeps the first
            // family that matches.
            foreach (Family f in new FilteredElementCollector(docProject).OfClass(typeof(Family)).Cast<Family>().Where(t => t.Name == familyName).ToList())
            {
                if (f.Name == familyName)
                {
                    family = f;
                    break;
                }
            }

            //pair family symbol
            if (family != null)
            {
                FamilySymbol sym;
                if ((sym = symbol = docProject.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol).IsValidObject)
                {
                    symbol = sym;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Must run inside an open transaction on a family document. It places vertexCount adaptive
        /// placement points at (i,0,0), joins each consecutive pair with a reference curve, and
        /// returns the references of those curves. Example: vertexCount 3 gives points at x = 0, 1,
        /// 2, two curves and two references; 0 or 1 gives an empty array.
        /// </summary>
        private static ReferenceArray CreateReferenceArray(Document docfamily, int vertexCount)
        {
            //create a placement array that enables all points to close and all curveByPoints to redraw
            List<CurveByPoints> declarecrvsbypointtmp = new List<CurveByPoints>();
            ReferencePointArray arraypointstmp = new ReferencePointArray();
            for (int i = 0; i < vertexCount; i++)
            {
                ReferencePoint pntref1 = docfamily.FamilyCreate.NewReferencePoint(new XYZ(i, 0, 0));
                AdaptiveComponentFamilyUtils.MakeAdaptivePoint(docfamily, pntref1.Id, AdaptivePointType.PlacementPoint);
                arraypointstmp.Append(pntref1);
            }
            // Index 0 is skipped so that each curve joins point i-1 to point i.
            for (int i = 0; i < arraypointstmp.Size; i++)
            {
                if (i != 0)
                {
                    ReferencePointArray ptArrtmp1 = new ReferencePointArray();
                    ptArrtmp1.Append(arraypointstmp[i - 1]);
                    ptArrtmp1.Append(arraypointstmp[i]);
                    CurveByPoints crv1 = docfamily.FamilyCreate.NewCurveByPoints(ptArrtmp1);
                    crv1.IsReferenceLine = true;
                    declarecrvsbypointtmp.Add(crv1);
                }
            }
            // The array holds the reference of each curve's geometry, in the order the curves were
            // made.
            ReferenceArray placehereArraytmp = new ReferenceArray();
            //sorting "true" curves for a placement array
            foreach (var crv in declarecrvsbypointtmp)
                placehereArraytmp.Append(crv.GeometryCurve.Reference);

            return placehereArraytmp;
        }

        /// <summary>
        /// Looks for the template file named in the code directly under FamilyTemplatePath, then in
        /// all of its subfolders; returns false only when neither search finds it.
        /// </summary>
        private static bool GetFamilyTemplate(Document docProject, string templateName, out string famTemplate)
        {
            //get or until the family template exist
            famTemplate = Path.Combine(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft");
            if (!File.Exists(famTemplate))
            {
                //try one more time
                var templates = Directory.GetFiles(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return false;

                // Directory.GetFiles does not promise any order, so with several matches the first
                // one returned is used.
                famTemplate = templates.ElementAt(0);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Uses a two-point adaptive family and sets its two placement points to the curve's
        /// endpoints, so a curved input is shown as a straight segment.
        /// </summary>
        public static FamilyInstance CreatePolyline(Document doc, Curve line, bool useTransaction, string comments = "")
        {
            var adaptiveFS = GetOrCreate3DPolylineFamily(doc, 2, useTransaction);

            FamilyInstance adaptiveInst = null;
            using (var subtrx = new Transaction(doc, "adaptive_line"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                // The instance is created with the family's own point layout; the anchors are then
                // moved to the requested positions.
                adaptiveInst = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, adaptiveFS);

                var anchors = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(adaptiveInst);
                // Anchors come back in placement order, so index 0 receives the start point and
                // index 1 the end point.
                SetPlacementPoint(doc, line.GetEndPoint(0), anchors[0]);
                SetPlacementPoint(doc, line.GetEndPoint(1), anchors[1]);

                doc.Regenerate(); // otherwise text overrides & textnote type change

                Parameter p = adaptiveInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable

                storage.Set(doc, adaptiveInst.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }

            return adaptiveInst;
        }

        /// <summary>
        /// The family needs one more point than there are curves. The vertex count is part of the
        /// family name, so each distinct count builds its own family once and reuses it after.
        /// </summary>
        public static FamilyInstance CreatePolyline(Document doc, List<Curve> curves, bool useTransaction, string comments = "")
        {
            var adaptiveFS = GetOrCreate3DPolylineFamily(doc, curves.Count + 1, useTransaction);

            FamilyInstance adaptiveInst = null;
            using (var subtrx = new Transaction(doc, "adaptive_point"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                adaptiveInst = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, adaptiveFS);

                doc.Regenerate(); // otherwise text overrides

                var anchors = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(adaptiveInst);
                // Each curve sets its own start and end anchors, so a shared vertex is written
                // twice and the next curve's start wins. Example: A (0→1) and B (1.1→2) give
                // anchors 0, then 1.1, then 2, so consecutive curves are expected to be connected.
                for (int i = 0; i < anchors.Count; i++)
                {
                    if (i < anchors.Count - 1) // because creation have (count + 1) coordinates need to be set accordingly
                    {
                        SetPlacementPoint(doc, curves[i].GetEndPoint(0), anchors[i]);
                        SetPlacementPoint(doc, curves[i].GetEndPoint(1), anchors[i + 1]);
                    }
                }

                Parameter p = adaptiveInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable

                storage.Set(doc, adaptiveInst.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }

            return adaptiveInst;
        }

        /// <summary>
        /// Same layout as the list overload; a closed loop of four curves gives five anchors, with
        /// the last one written to the same spot as the first.
        /// </summary>
        public static FamilyInstance CreatePolyline(Document doc, CurveLoop curves, bool useTransaction, string comments = "")
        {
            // Count() enumerates the loop, and ElementAt below walks it again from the start for
            // each index.
            var adaptiveFS = GetOrCreate3DPolylineFamily(doc, curves.Count() + 1, useTransaction);

            FamilyInstance adaptiveInst = null;
            using (var subtrx = new Transaction(doc, "adaptive_point"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                adaptiveInst = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, adaptiveFS);

                doc.Regenerate(); // otherwise text overrides

                var anchors = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(adaptiveInst);
                for (int i = 0; i < anchors.Count; i++)
                {
                    if (i < anchors.Count - 1) // because creation have (count + 1) coordinates need to be set accordingly
                    {
                        SetPlacementPoint(doc, curves.ElementAt(i).GetEndPoint(0), anchors[i]);
                        SetPlacementPoint(doc, curves.ElementAt(i).GetEndPoint(1), anchors[i + 1]);
                    }
                }

                Parameter p = adaptiveInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable

                storage.Set(doc, adaptiveInst.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }

            return adaptiveInst;
        }

        /// <summary>
        /// One adaptive point per input point, and each anchor takes the point with the same index.
        /// </summary>
        public static FamilyInstance CreatePolyline(Document doc, List<XYZ> points, bool useTransaction, string comments = "")
        {
            var adaptiveFS = GetOrCreate3DPolylineFamily(doc, points.Count, useTransaction);

            FamilyInstance adaptiveInst = null;
            using (var subtrx = new Transaction(doc, "polyline"))
            {
                if (useTransaction)
                {
                    subtrx.Start();
                    FailureHandlingOptions failOpt = subtrx.GetFailureHandlingOptions();
                    failOpt.SetFailuresPreprocessor(new IgnoreDuplicateInstance());
                    subtrx.SetFailureHandlingOptions(failOpt);
                }

                adaptiveInst = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(doc, adaptiveFS);

                doc.Regenerate(); // otherwise text overrides

                var anchors = AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(adaptiveInst);
                // The family was built with points.Count points, so anchors and points line up by
                // index.
                for (int i = 0; i < anchors.Count; i++)
                {
                    SetPlacementPoint(doc, points[i], anchors[i]);
                }

                Parameter p = adaptiveInst.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                p?.Set(comments); // using ?. bc parameter.set raises exceptions and p is not nullable

                storage.Set(doc, adaptiveInst.UniqueId);

                if (useTransaction)
                    subtrx.Commit();
            }

            return adaptiveInst;
        }

        /// <summary>
        /// Matches materials by exact red, green and blue; a material is reused only when exactly
        /// one matches. With none or several matches, a new material is created under a fresh Guid
        /// name, which needs a transaction the caller has already opened. Example: two existing
        /// pure red materials lead to a third one.
        /// </summary>
        private static Material FindMaterialByColor(Document doc, Color color)
        {
            var collm = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>(); // check if material exists
            IEnumerable<Material> sameClrMaterials = collm.Where(x => x.Color.Red == color.Red)
            .Where(x => x.Color.Green == color.Green)
            .Where(x => x.Color.Blue == color.Blue);

            Material clr;
            // Count() runs the whole filtered query once, and First() runs it again.
            if (sameClrMaterials.Count() == 1)
            {
                clr = sameClrMaterials.First();
            }
            else
            {
                //make a new one
                var matid = Material.Create(doc, Guid.NewGuid().ToString());
                clr = doc.GetElement(matid) as Material;
                clr.Color = color;
                clr.UseRenderAppearanceForShading = false;
            }
            return clr;
        }

        #endregion

        #region shapes
        /// <summary>
        /// Visualization of bounding box
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="box"></param>
        /// <param name="useTransaction"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static DirectShape VisualizeBoundingBox(Document doc, BoundingBoxXYZ box, bool useTransaction = false, string comment = "")
        {
            // Only Min and Max are read; the box's Transform is not applied to them.
            XYZ pMin = box.Min;
            XYZ pMax = box.Max;
            var ds = VisualizeBoundingBoxXYZ(doc, pMin, pMax, useTransaction, comment);
            return ds;
        }

        /// <summary>
        /// Combines the "Debug_Transparent" material, created at transparency 90 if it is missing,
        /// with the "Walls" graphics style; a missing material name means GetOrCreateMaterial may
        /// modify the document.
        /// </summary>
        static SolidOptions GetSolidOptions(Document doc, bool useTransaction)
        {
            return new SolidOptions(
                GetOrCreateMaterial(doc, Color.InvalidColorValue.Grey(), "Debug_Transparent", useTransaction, 90).Id,
                GetGraphicStyle(doc).Id);
        }

        /// <summary>
        /// Same material as the overload above, with the caller's graphics style instead of
        /// "Walls".
        /// </summary>
        static SolidOptions GetSolidOptions(Document doc, ElementId styleId, bool useTransaction)
        {
            return new SolidOptions(
                GetOrCreateMaterial(doc, Color.InvalidColorValue.Grey(), "Debug_Transparent", useTransaction, 90).Id,
                styleId);
        }

        /// <summary>
        /// Wraps the two given ids in SolidOptions without looking anything up.
        /// </summary>
        static SolidOptions GetSolidOptions(ElementId materialId, ElementId styleId, bool useTransaction)
        {
            return new SolidOptions(materialId, styleId);
        }

        /// <summary>
        /// Visualization of bounding box in XYZ:
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pMin"></param>
        /// <param name="pMax"></param>
        /// <param name="useTransaction"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public static DirectShape VisualizeBoundingBoxXYZ(Document doc, XYZ pMin, XYZ pMax, bool useTransaction = false, string comment = "")
        {
            // Builds the rectangle at the minimum Z and extrudes it upwards by the Z extent.
            // Example: Min (0,0,0) and Max (2,3,4) give corners (0,0,0), (0,3,0), (2,3,0), (2,0,0)
            // and a height of 4.
            XYZ p1 = pMin;
            XYZ p2 = new XYZ(p1.X, pMax.Y, p1.Z);
            XYZ p3 = new XYZ(pMax.X, pMax.Y, p1.Z);
            XYZ p4 = new XYZ(pMax.X, p1.Y, p1.Z);

            Line l1 = Line.CreateBound(p1, p2) as Line;
            Line l2 = Line.CreateBound(p2, p3) as Line;
            Line l3 = Line.CreateBound(p3, p4) as Line;
            Line l4 = Line.CreateBound(p4, p1) as Line;

            CurveLoop loop = CurveLoop.Create(new List<Curve>() { l1, l2, l3, l4 });
            // If Min and Max share an X or Y value, one edge has zero length and Line.CreateBound
            // throws before any shape is made.
            double height = pMax.Z - pMin.Z;

            // No SolidOptions are passed, so the solid uses the default material and graphics
            // style.
            var solidextr = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>() { loop }, XYZ.BasisZ, height);
            var ds = CreateDirectShapeFromSolid(doc, solidextr, useTransaction, comment);
            return ds;
        }

        /// <summary>
        /// debug directshapes are marked with the same element name - they can be deleted
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="loop"></param>
        /// <param name="height"></param>
        /// <param name="categoryId"></param>
        /// <param name="value"></param>
        /// <param name="directShape"></param>
        /// <returns></returns>
        public static bool CreateDirectShape(Document doc, CurveLoop loop, double height, ElementId categoryId, string value, out DirectShape directShape)
        {
            // Opens no transaction, so the caller must have one running; a zero height returns
            // false with directShape left null.
            directShape = null;
            // Only exactly zero is rejected; a negative height is passed on to the extrusion.
            if (height == 0) return false;

            directShape = DirectShape.CreateElement(doc, categoryId);
            // Naming the shape DebugElemName is what lets DeleteDebugElements find it later.
            directShape.Name = DebugElemName;

            // The "SpatialZone" subcategory of the given category supplies the material and the
            // projection graphics style for the solid; GetOrCreateSubcategory creates it with a
            // grey material at transparency 80 when it is missing.
            if (GetOrCreateSubcategory(doc, "SpatialZone", categoryId, out GraphicsStyle g) is Category dgt)
            {
                var solidOption = GetSolidOptions(dgt.Material.Id, g.Id, false);

                // Any exception from the extrusion, SetShape or the comment write is swallowed and
                // false is returned.
                try
                {
                    var solidextr = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>() { loop }, XYZ.BasisZ, height, solidOption);
                    directShape.SetShape(new GeometryObject[] { solidextr });

                    if (directShape != null)
                        storage.Set(doc, directShape.UniqueId);

                    // The comments parameter carries the caller's value, which lets separate runs
                    // be told apart in the model.
                    directShape.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(value);
                    return true;
                }
                catch
                {

                }
            }
            
            return false;
        }

        /// <summary>
        /// Finds instances of the category named DebugElemName and deletes them in a transaction
        /// started here, so it must be called outside any open transaction. Storage is not updated;
        /// CleanUpDebug later skips entries that no longer resolve.
        /// </summary>
        public static void DeleteDebugElements(Document doc, BuiltInCategory bic)
        {
            var deletes = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .OfCategory(bic)
                .Where(t => t.Name == DebugElemName)
                .Select(t => t.Id).ToList();

            if (!deletes.Any())
                return;

            // Nothing is opened when there is nothing to delete, because of the early return
            // above.
            using (var trans = new Transaction(doc, "Remove Visual Zones"))
            {
                trans.Start();
                doc.Delete(deletes);
                trans.Commit();
            }

        }


        /// <summary>
        /// Create DirectShape from a given solid
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="solid"></param>
        /// <param name="useTransaction"></param>
        /// <param name="commentValue"></param>
        /// <param name="bic"></param>
        /// <param name="name"></param>
        public static DirectShape CreateDirectShapeFromSolid(Document doc, Solid solid, bool useTransaction = false, string commentValue = "", BuiltInCategory bic = BuiltInCategory.OST_GenericModel, string name = "debug_solid")
        {
            // Shapes from this method are named "debug_solid" by default, not DebugElemName, so
            // DeleteDebugElements does not find them; CleanUpDebug removes them through storage.
            DirectShape ds = null;
            using (var subtrx = new Transaction(doc, "debug_solid"))
            {
                if (useTransaction)
                    subtrx.Start();

                ds = DirectShape.CreateElement(doc, new ElementId(bic));
                {
                    ds.SetShape(new GeometryObject[] { solid });
                    ds.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(commentValue);
                    // SetName writes the name through the DirectShape method, while other paths in
                    // this class assign the Name property.
                    ds.SetName(name);
                    storage.Set(doc, ds.UniqueId);
                }

                // Commits only a transaction started here, never one the caller owns.
                if (subtrx.HasStarted())
                    subtrx.Commit();
            }
            return ds;
        }

        /// <summary>
        /// Each solid gets its own call, and therefore its own transaction when useTransaction is
        /// true; the name argument is not passed on, so every shape gets the default name.
        /// </summary>
        public static List<DirectShape> CreateDirectShapeFromSolid(Document doc, List<Solid> solids, bool useTransaction = false, string commentValue = "", BuiltInCategory bic = BuiltInCategory.OST_GenericModel)
        {
            List<DirectShape> directShapes = new List<DirectShape>();
            foreach (var s in solids)
            {
                // Each non-null shape is added to the returned list in input order.
                DirectShape ds = CreateDirectShapeFromSolid(doc, s, useTransaction, commentValue, bic);
                if (ds != null)
                {
                    storage.Set(doc, ds.UniqueId);
                    directShapes.Add(ds);
                }
            }
            return directShapes;
        }

        /// <summary>
        /// Extrudes the loop upwards by height as a generic-model shape, then renames it "DEBUG";
        /// any exception, including from the extrusion, makes the method return false.
        /// </summary>
        public static bool CreateDirectShapeFromSolid(Document doc, CurveLoop loop, double height, bool useTransaction = false, string commentValue = "", BuiltInCategory bic = BuiltInCategory.OST_GenericModel)
        {
            try
            {
                // No SolidOptions are given here, so the default material and style apply.
                var solidextr = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>() { loop }, XYZ.BasisZ, height);
                var directShape = CreateDirectShapeFromSolid(doc, solidextr, useTransaction, commentValue, bic);
                directShape.Name = "DEBUG";
                if (directShape != null)
                    return true;
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns the named subcategory of the given category, creating it if needed, and outputs
        /// its projection GraphicsStyle when one exists. A blank or whitespace name returns null
        /// with a null style.
        /// </summary>
        public static Category GetOrCreateSubcategory(Document doc, string subCategoryName, ElementId categoryId, out GraphicsStyle gstyleId)
        {
            gstyleId = null;
            // Checked before the category lookup, so a blank name never touches the document.
            if (string.IsNullOrWhiteSpace(subCategoryName))
                return null;


            Category g = Category.GetCategory(doc, categoryId);

            //check if category exists
            if (g.SubCategories
                .Cast<Category>()
                .Select(dg => dg)
                .Select(t => t.Name)
                .Where(t => t == subCategoryName)
                .Any())
            {
                var executableCategory = g.SubCategories.Cast<Category>()
                .Select(dg => dg)
                .Where(t => t.Name == subCategoryName)
                .First();

                var gstyleTmp = executableCategory.GetGraphicsStyle(GraphicsStyleType.Projection);
                if (gstyleTmp != null)
                    gstyleId = gstyleTmp;


                return executableCategory;
            }
            else
            {
                // Creating a subcategory and assigning its material changes the document, so the
                // caller must have a transaction open; GetOrCreateMaterial is called with
                // useTransaction false for the same reason.
                var newsubcat = doc.Settings.Categories.NewSubcategory(g, subCategoryName); // creating new category no matter what subtype is

                // The material takes the subcategory's own name and a transparency of 80; if a
                // material of that name already exists it is reused and only its shading and
                // transparency are reset.
                Material m = GetOrCreateMaterial(doc, Color.InvalidColorValue.Grey(), subCategoryName, false, 80);
                newsubcat.Material = m;

                var gstyleTmp = newsubcat.GetGraphicsStyle(GraphicsStyleType.Projection);
                if (gstyleTmp != null)
                    gstyleId = gstyleTmp;

                return newsubcat;
            }
        }

        /// <summary>
        /// Gives the category a material named after subCategoryName at transparency 80, created or
        /// reused by GetOrCreateMaterial without its own transaction.
        /// </summary>
        static void CreateMaterialsForSpecialSubcategories(Document doc, int id, Category category, string subCategoryName)
        {
            Material m = GetOrCreateMaterial(doc, Color.InvalidColorValue.Grey(), subCategoryName, false, 80);
            category.Material = m;
        }

        /// <summary>
        /// Returns null for lines shorter than the tolerance; otherwise builds the same plane
        /// through the start point that CreateModelLine uses, with the same helper-axis rule for
        /// vertical lines.
        /// </summary>
        static Plane CreatePlane(Line line, double shortCurveTolerance)
        {
            XYZ p0 = line.GetEndPoint(0);
            XYZ p1 = line.GetEndPoint(1);
            if (p0.DistanceTo(p1) < shortCurveTolerance)
                return null;

            XYZ rvt = p1 - p0;
            XYZ ey = Math.Abs(rvt.X) + Math.Abs(rvt.Y) > _eps ? XYZ.BasisZ : XYZ.BasisY;
            Plane plane = Plane.CreateByNormalAndOrigin(rvt.CrossProduct(ey).Normalize(), p0);
            return plane;
        }

        /// <summary>
        /// With a non-empty name it creates or updates the named subcategory under OST_Lines, then
        /// assigns it to the curve if the curve offers it. Each step opens its own transaction only
        /// when useTransaction is true.
        /// </summary>
        static void SetCurveLineStyle(CurveElement curve, string lineStyleName, Color color, int lineWeight, bool useTransaction = false)
        {
            Document doc = curve.Document;
            // Only the empty string stops here; the default lineStyleName in the creators is "",
            // so by default no style work is done.
            if (lineStyleName == "")
                return;

            // A null color falls back to black.
            if (color == null)
            {
                var c = XColor.Black; // use black bc revit shows black but has white stored in a color picker
                color = new Color(c.R, c.G, c.B);
            }

            Categories cgs = doc.Settings.Categories;
            var pId = new ElementId(-3000010); // solid line pattern
            Category parent = cgs[BuiltInCategory.OST_Lines]; // always in OST_Lines children i.e "DEBUG_LINE"

            Category multiplyingLines;
            // Contains looks up the subcategory by name under OST_Lines.
            if (!parent.SubCategories.Contains(lineStyleName)) // debuger
            {
                using (var subtrx = new Transaction(doc, "create_style"))
                {
                    if (useTransaction)
                        subtrx.Start();

                    multiplyingLines = cgs.NewSubcategory(parent, lineStyleName);
                    multiplyingLines.LineColor = color;
                    multiplyingLines.SetLinePatternId(pId, GraphicsStyleType.Projection);
                    multiplyingLines.SetLineWeight(lineWeight, GraphicsStyleType.Projection);

                    if (useTransaction)
                        subtrx.Commit();
                }
            }
            else
            {
                // An existing style has its color, pattern and weight overwritten on every call,
                // so the last caller wins. Example: a style drawn red and then requested in blue
                // turns every curve that uses it blue.
                multiplyingLines = parent.SubCategories[lineStyleName];
                using (var subtrx = new Transaction(doc, "create_style"))
                {
                    if (useTransaction)
                        subtrx.Start();

                    multiplyingLines.LineColor = color;
                    multiplyingLines.SetLinePatternId(pId, GraphicsStyleType.Projection);
                    multiplyingLines.SetLineWeight(lineWeight, GraphicsStyleType.Projection);

                    if (useTransaction)
                        subtrx.Commit();
                }
            }

            Element myLineStyle = null;
            // Find the line style
            foreach (ElementId id in curve.GetLineStyleIds())
            {
                // The loop keeps the first offered style whose name matches exactly.
                var lstype = curve.Document.GetElement(id);
                if (lstype.Name.Equals(lineStyleName))
                {
                    myLineStyle = lstype; break;
                }
            }

            // If the curve does not offer the style, the curve is left with its current style and
            // no error is raised.
            if (myLineStyle == null)
                return;

            // Change the line style if the line style was found
            using (var subtrx = new Transaction(curve.Document, "set_style"))
            {
                if (useTransaction)
                    subtrx.Start();

                curve.LineStyle = myLineStyle;

                if (useTransaction)
                    subtrx.Commit();
            }
        }

        /// <summary>
        /// Reuses the first generic annotation symbol whose family name is "debug_point_detail"
        /// while it is still valid. Otherwise it builds that family from the annotation template,
        /// loads it, renames it and activates it; returns null when no template or host sheet is
        /// found.
        /// </summary>
        static FamilySymbol GetOrCreateDetailPointFamily(Document docProject, bool useTransaction = true)
        {
            string familyName = "debug_point_detail";
            // The category id and class filters narrow the search before FamilyName is compared in
            // memory.
            List<FamilySymbol> symbols = new FilteredElementCollector(docProject)
                .OfCategoryId(new ElementId(BuiltInCategory.OST_GenericAnnotation))
                .OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(t => t.FamilyName == familyName).ToList();

            //pair family symbol
            if (symbols.Count > 0 && symbols.First().IsValidObject)
                return symbols.First();

            // or create family, if not exists
            string famTemplate = Path.Combine(docProject.Application.FamilyTemplatePath, "Annotations", "Metric Generic Annotation.rft");
            // The template is first looked for in the "Annotations" subfolder, then by a recursive
            // search of the whole template folder.
            if (!File.Exists(famTemplate))
            {
                var templates = Directory.GetFiles(docProject.Application.FamilyTemplatePath, "Metric Generic Annotation.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return null;

                famTemplate = templates.ElementAt(0);
            }

            #region create a family document
            Document docfamily = docProject.Application.NewFamilyDocument(famTemplate);

            ForgeTypeId unit = docfamily.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
            // 5 is read in the family document's length display unit. Example: in millimetres r =
            // 5 / 304.8 ≈ 0.0164 ft, and scale 1.5 makes the diagonals run from (-0.0246, -0.0246)
            // to (0.0246, 0.0246), past the circle.
            var r = UnitUtils.ConvertToInternalUnits(5, unit);
            double scale = 3 / 2.0;
            // The marker is a full circle of radius r around the origin crossed by two diagonal
            // lines.
            Curve c1 = Arc.Create(XYZ.Zero, r, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
            Curve l1 = Line.CreateBound(new XYZ(r * -scale, r * -scale, 0), new XYZ(r * scale, r * scale, 0));
            Curve l2 = Line.CreateBound(new XYZ(r * -scale, r * scale, 0), new XYZ(r * scale, r * -scale, 0));

            using (var subtrx = new Transaction(docfamily, "curve"))
            {
                subtrx.Start();
                // Text notes that the template already contains are deleted so that only the
                // marker geometry remains.
                var detailnotes = new FilteredElementCollector(docfamily).WhereElementIsNotElementType().OfClass(typeof(TextNote));
                if (detailnotes.Count() > 0)
                    docfamily.Delete(detailnotes.ToElementIds());

                // create calloutpoint in a view
                var views = new FilteredElementCollector(docfamily).OfClass(typeof(ViewSheet)); //Sheet view is Drafting View-like
                // A sheet view is needed to host the detail curves; without one the family
                // transaction is rolled back, the family document is closed unsaved, and null is
                // returned.
                if (views.Count() == 0)
                {
                    subtrx.RollBack();
                    docfamily.Close(false);
                    return null;
                }

                View v = views.FirstElement() as View;
                docfamily.FamilyCreate.NewDetailCurve(v, c1);
                docfamily.FamilyCreate.NewDetailCurve(v, l1);
                docfamily.FamilyCreate.NewDetailCurve(v, l2);

                subtrx.Commit();
            }

            #endregion

            // LoadFamily picks the loading path depending on whether the project has a transaction
            // open.
            Family fam = LoadFamily(docProject, docfamily);

            docfamily.Close(false); // close temp family

            ISet<ElementId> typeids = fam.GetFamilySymbolIds();
            FamilySymbol symb = docProject.GetElement(typeids.First()) as FamilySymbol;

            //rename the symbol and activate the symbol
            using (var subtrx = new Transaction(docProject, "name"))
            {
                // Renaming the family to familyName is what lets the lookup at the top find it on
                // the next call; the symbol must be active before instances of it can be placed.
                if (useTransaction)
                    subtrx.Start();

                fam.Name = familyName;
                symb.Name = familyName;
                if (!symb.IsActive)
                    symb.Activate();

                if (useTransaction)
                    subtrx.Commit();
            }
            return symb;
        }

        /// <summary>
        /// Reuses the first family named "debug_point_model" while its first symbol is valid;
        /// otherwise builds one from the generic model template with a circle and two diagonal
        /// model lines on a horizontal sketch plane, loads it, renames it and activates it.
        /// </summary>
        static FamilySymbol GetOrCreateModelPointFamily(Document docProject, bool useTransaction = true)
        {
            string familyName = "debug_point_model";
            Family family = null;
            // The Where clause and the inner if test the same name, so the first matching family
            // is kept.
            foreach (Family f in new FilteredElementCollector(docProject).OfClass(typeof(Family)).Cast<Family>().Where(t => t.Name == familyName).ToList())
            {
                if (f.Name == familyName)
                {
                    family = f;
                    break;
                }
            }

            if (family != null)
            {
                FamilySymbol symb;
                // Only the first symbol of the family is considered.
                if ((symb = docProject.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol).IsValidObject)
                    return symb;
            }

            string famTemplate = Path.Combine(docProject.Application.FamilyTemplatePath, "Metric Generic Model.rft");
            if (!File.Exists(famTemplate))
            {
                var templates = Directory.GetFiles(docProject.Application.FamilyTemplatePath, "Metric Generic Model.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return null;

                famTemplate = templates.ElementAt(0);
            }

            // Unlike the annotation marker, the size comes from the project's length unit rather
            // than the family's. Example: in a millimetre project r = 40 / 304.8 ≈ 0.131 ft.
            ForgeTypeId unit = docProject.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
            var r = UnitUtils.ConvertToInternalUnits(40, unit);

            // With scale 1 the diagonals end at the corners of the square that encloses the
            // circle.
            double scale = 1;

            Document docfamily = docProject.Application.NewFamilyDocument(famTemplate);

            #region create a family document
            Curve c1 = Arc.Create(XYZ.Zero, r, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
            Curve l1 = Line.CreateBound(new XYZ(r * -scale, r * -scale, 0), new XYZ(r * scale, r * scale, 0));
            Curve l2 = Line.CreateBound(new XYZ(r * -scale, r * scale, 0), new XYZ(r * scale, r * -scale, 0));

            using (var subtrx = new Transaction(docfamily, "create_debug_family"))
            {
                subtrx.Start();

                // create model curves on a horizontal sketch plane
                var views = new FilteredElementCollector(docfamily).OfClass(typeof(SketchPlane)).Cast<SketchPlane>().Where(s => s.GetPlane().Normal.IsAlmostEqualTo(XYZ.BasisZ)).ToList();
                // Only sketch planes whose normal is almost +Z are accepted; when the template has
                // none, nothing is built and null is returned.
                if (views.Count == 0)
                {
                    // The family transaction is rolled back and the family document closed.
                    subtrx.RollBack();
                    docfamily.Close(false);
                    return null;
                }

                SketchPlane v = views.First();
                docfamily.FamilyCreate.NewModelCurve(c1, v);
                docfamily.FamilyCreate.NewModelCurve(l1, v);
                docfamily.FamilyCreate.NewModelCurve(l2, v);
                subtrx.Commit();
            }
            #endregion

            // The family is loaded before the family document is closed, since the load reads from
            // that document.
            family = LoadFamily(docProject, docfamily);

            docfamily.Close(false); // close temp family

            ISet<ElementId> typeids = family.GetFamilySymbolIds();
            FamilySymbol symbol = docProject.GetElement(typeids.First()) as FamilySymbol;

            //rename the symbol and activate the symbol
            using (var subtrx = new Transaction(docProject, "create_debug_symbol"))
            {
                if (useTransaction)
                    subtrx.Start();

                if (family != null)
                    family.Name = familyName;

                // The symbol takes the family's name as well, which the lookup here does not rely
                // on but keeps the two names consistent.
                symbol.Name = familyName;

                if (!symbol.IsActive)
                    symbol.Activate();

                if (useTransaction)
                    subtrx.Commit();
            }

            return symbol;
        }

        /// <summary>
        /// Builds or reuses one adaptive family per vertex count, named "debug_polyline_" plus the
        /// count (for example "debug_polyline_3"), and returns its activated first symbol; returns
        /// null when the adaptive template is not found.
        /// </summary>
        static FamilySymbol GetOrCreate3DPolylineFamily(Document docProject, int vertexCount, bool useTransaction = true)
        {
            // Because the count is part of the name, polylines of different lengths never share a
            // family.
            string familyName = "debug_polyline_" + vertexCount.ToString();
            Family family = null;
            foreach (Family f in new FilteredElementCollector(docProject).OfClass(typeof(Family)).Cast<Family>().Where(t => t.Name == familyName).ToList())
            {
                if (f.Name == familyName)
                {
                    family = f;
                    break;
                }
            }

            //pair family symbol
            if (family != null)
            {
                FamilySymbol symb;
                if ((symb = docProject.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol).IsValidObject)
                    return symb;
            }

            string famTemplate = Path.Combine(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft"); // or system
            if (!File.Exists(famTemplate))
            {
                var templates = Directory.GetFiles(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return null;

                famTemplate = templates.ElementAt(0);
            }

            Document docfamily = docProject.Application.NewFamilyDocument(famTemplate);

            #region Create a family document 
            using (var subtrx = new Transaction(docfamily, "create_debug_family"))
            {
                subtrx.Start();

                //create arrays
                ReferencePointArray ptArr = new ReferencePointArray(); // new points;
                // Points start at (i,0,0) inside the family; each instance later moves them with
                // SetPlacementPoint.
                for (int i = 0; i < vertexCount; i++)
                {
                    ReferencePoint pntref = docfamily.FamilyCreate.NewReferencePoint(new XYZ(i, 0, 0));
                    AdaptiveComponentFamilyUtils.MakeAdaptivePoint(docfamily, pntref.Id, AdaptivePointType.PlacementPoint);
                    ptArr.Append(pntref);
                }

                // Consecutive points are joined by curves, so vertexCount points give vertexCount
                // - 1 segments.
                for (int i = 0; i < ptArr.Size; i++)
                {
                    if (i != 0)
                    {
                        ReferencePointArray ptArrtmp = new ReferencePointArray();
                        ptArrtmp.Append(ptArr[i - 1]);
                        ptArrtmp.Append(ptArr[i]);
                        CurveByPoints crv = docfamily.FamilyCreate.NewCurveByPoints(ptArrtmp);
                    }
                }

                subtrx.Commit();
            }
            #endregion

            // Loading goes through LoadFamily, so it works both inside and outside a transaction
            // on the project.
            family = LoadFamily(docProject, docfamily);

            docfamily.Close(false); // close temp family

            ISet<ElementId> typeids = family.GetFamilySymbolIds();
            FamilySymbol symbol = docProject.GetElement(typeids.First()) as FamilySymbol;

            //rename the symbol and activate the symbol
            using (var subtrx = new Transaction(docProject, "create_debug_symbol"))
            {
                if (useTransaction)
                    subtrx.Start();

                if (family != null)
                    family.Name = familyName;

                symbol.Name = familyName;

                if (!symbol.IsActive)
                    symbol.Activate();

                if (useTransaction)
                    subtrx.Commit();
            }

            return symbol;
        }

        /// <summary>
        /// Builds a mass family whose form is the loop extruded upwards by height, saves it as
        /// "path" plus i plus ".rfa", and closes it; nothing is loaded into any project. Example: i
        /// = 3 saves "path3.rfa", a relative path resolved against the process's current directory.
        /// </summary>
        public static void GetOrCreateMass(Autodesk.Revit.ApplicationServices.Application app, CurveLoop loop, double height, int i, bool useTransaction = true)
        {
            string famTemplate = Path.Combine(app.FamilyTemplatePath, "Metric Mass.rft"); // or system
            if (!File.Exists(famTemplate))
            {
                var templates = Directory.GetFiles(app.FamilyTemplatePath, "Metric Mass.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return;

                famTemplate = templates.ElementAt(0);
            }

            var docfamily = app.NewFamilyDocument(famTemplate);
            using (var subtrx = new Transaction(docfamily, "create_debug_family"))
            {
                subtrx.Start();

                // The profile is drawn on the plane of the first Level in the family document;
                // First throws if the template holds no level.
                Reference levelPlane = new FilteredElementCollector(docfamily).WhereElementIsNotElementType().OfClass(typeof(Level)).Cast<Level>().First().GetPlaneReference();
                SketchPlane levelPlaneSketchPlane = SketchPlane.Create(docfamily, levelPlane);

                // Create the profile curves on the level plane
                List<ModelCurve> modelCurves = new List<ModelCurve>();
                foreach (var crv in loop)
                {
                    ModelCurve modelCurve = docfamily.FamilyCreate.NewModelCurve(crv, levelPlaneSketchPlane);
                    modelCurves.Add(modelCurve);
                }

                // Extrude the profile upwards
                ReferenceArray profileCurves = new ReferenceArray();
                foreach (var curve in modelCurves)
                {
                    profileCurves.Append(curve.GeometryCurve.Reference);
                }

                // The first argument true asks for a solid form rather than a void, extruded along
                // +Z from the profile references.
                Form solidCone = docfamily.FamilyCreate.NewExtrusionForm(true, profileCurves, XYZ.BasisZ);
                solidCone.AreProfilesConstrained = true;

                // sets the height of the extrusion
                Parameter coneHeight = solidCone.get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM);
                // height is written straight into the end parameter in internal units (feet), with
                // no unit conversion.
                coneHeight.Set(height);

                subtrx.Commit();
            }

            // Returns without creating anything when the mass template cannot be found.
            var path = "path" + i.ToString() + ".rfa";
            docfamily.SaveAs(@path);
            docfamily.Close();
        }

        /// <summary>
        /// Follows the same find-or-build pattern as GetOrCreate3DPolylineFamily under the name
        /// "debug_polypipe_" plus the count, and adds a profile arc on the first point's XZ
        /// reference plane.
        /// </summary>
        static FamilySymbol GetOrCreate3DPolyPipeFamily(Document docProject, int vertexCount, bool useTransaction = true)
        {
            string familyName = "debug_polypipe_" + vertexCount.ToString();
            Family family = null;
            foreach (Family f in new FilteredElementCollector(docProject).OfClass(typeof(Family)).Cast<Family>().Where(t => t.Name == familyName).ToList())
            {
                if (f.Name == familyName)
                {
                    family = f;
                    break;
                }
            }

            //pair family symbol
            if (family != null)
            {
                FamilySymbol symb;
                if ((symb = docProject.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol).IsValidObject)
                    return symb;
            }

            string famTemplate = Path.Combine(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft"); // or system
            if (!File.Exists(famTemplate))
            {
                var templates = Directory.GetFiles(docProject.Application.FamilyTemplatePath, "Metric Generic Model Adaptive.rft", SearchOption.AllDirectories);
                if (templates.Count() == 0)
                    return null;

                famTemplate = templates.ElementAt(0);
            }

            Document docfamily = docProject.Application.NewFamilyDocument(famTemplate);

            #region Create a family document 
            //create arrays
            var ptArr = new ReferencePointArray(); // new points;

            using (var subtrx = new Transaction(docfamily, "create_debug_family"))
            {
                subtrx.Start();

                for (int i = 0; i < vertexCount; i++)
                {
                    var pntref = docfamily.FamilyCreate.NewReferencePoint(new XYZ(i, 0, 0));
                    AdaptiveComponentFamilyUtils.MakeAdaptivePoint(docfamily, pntref.Id, AdaptivePointType.PlacementPoint);
                    ptArr.Append(pntref);
                }

                for (int i = 0; i < ptArr.Size; i++)
                {
                    if (i != 0)
                    {
                        ReferencePointArray ptArrtmp = new ReferencePointArray();
                        ptArrtmp.Append(ptArr[i - 1]);
                        ptArrtmp.Append(ptArr[i]);
                        docfamily.FamilyCreate.NewCurveByPoints(ptArrtmp);
                    }
                }

                // profile arc on the first point's XZ plane
                var anchor = ptArr[0];
                // The XZ coordinate plane reference of the first adaptive point hosts the profile
                // sketch plane.
                var refx = anchor.GetCoordinatePlaneReferenceXZ();
                var obj = anchor.GetGeometryObjectFromReference(refx);
                var element = docfamily.GetElement(refx);

                var sketchplane = SketchPlane.Create(docfamily, refx);
                // The arc spans 0 to π, a half circle of radius one internal unit (one foot)
                // centred at the origin.
                docfamily.FamilyCreate.NewModelCurve(Arc.Create(XYZ.Zero, 1, 0, 3.141592653589793, sketchplane.GetPlane().Normal, XYZ.BasisZ), sketchplane);

                subtrx.Commit();
            }
            #endregion

            family = LoadFamily(docProject, docfamily);

            docfamily.Close(false); // close temp family

            ISet<ElementId> typeids = family.GetFamilySymbolIds();
            FamilySymbol symbol = docProject.GetElement(typeids.First()) as FamilySymbol;

            //rename the symbol and activate the symbol
            using (var subtrx = new Transaction(docProject, "create_debug_symbol"))
            {
                if (useTransaction)
                    subtrx.Start();

                if (family != null)
                    family.Name = familyName;

                symbol.Name = familyName;

                if (!symbol.IsActive)
                    symbol.Activate();

                if (useTransaction)
                    subtrx.Commit();
            }

            return symbol;
        }

        /// <summary>
        /// Document.LoadFamily cannot load into a project that has an open transaction, so in that
        /// case the family goes into a temporary imperial project and is copied across. Otherwise
        /// it is loaded directly.
        /// </summary>
        private static Family LoadFamily(Document docProject, Document docfamily)
        {
            Family family;
            //get family - if doc is in modifable state it cannot be loaded (in that state temp doc is loaded to a new doc and then to a current doc)
            if (!docProject.IsModifiable)
            {
                // Direct path, used only when the project has no transaction running.
                family = docfamily.LoadFamily(docProject);
            }
            else
            {
                //if current doc is modifiable - first create a new doc
                Document tmpprojectdoc = docProject.Application.NewProjectDocument(UnitSystem.Imperial);
                // Loading into the temporary project works because nothing is open on that new
                // document.
                family = docfamily.LoadFamily(tmpprojectdoc);

                //then copy the main subelement and load to the current doc
                var these = family.GetFamilySymbolIds();
                these.Add(family.Id);
                // CopyElements brings the family and its symbols into the target project inside
                // the caller's open transaction; the copy returns new ids in the target document.
                var copyids = ElementTransformUtils.CopyElements(tmpprojectdoc, these.ToList(), docProject, Transform.Identity, new CopyPasteOptions());

                //and check if main family exist
                foreach (var copyid in copyids)
                {
                    var e = docProject.GetElement(copyid);
                    if (e is Family)
                    {
                        family = e as Family; break;
                    }
                }
                // The temporary project is closed unsaved once the copied Family has been found in
                // the target.
                tmpprojectdoc.Close(false);
            }
            return family;
        }

        /// <summary>
        /// Moves an adaptive point by assigning it an identity transform with a new origin, so the
        /// point's orientation is reset to the global axes as it moves.
        /// </summary>
        private static void SetPlacementPoint(Document doc, XYZ newpt, ElementId refId)
        {
            //to set a placement point
            ReferencePoint anchor = doc.GetElement(refId) as ReferencePoint;
            // Transform.Identity returns a fresh transform, so setting Origin on it does not
            // affect other callers.
            var t = Transform.Identity;
            t.Origin = newpt;
            anchor.SetCoordinateSystem(t);
        }
        #endregion

        #region other
        /// <summary>
        /// Creates the subcategory under bic only when it is missing, so an existing style keeps
        /// its color and weight, unlike in SetCurveLineStyle. A SubTransaction is used, so a
        /// Transaction must already be running on the document.
        /// </summary>
        static void SetLineStyle(CurveElement curve, BuiltInCategory bic, string lineStyleName, Color color, int lineWeight)
        {
            Document doc = curve.Document;
            Categories cgs = doc.Settings.Categories;
            Category parent = cgs[bic];

            // Color and pattern are only needed on creation, so the black fallback and the pattern
            // id are set up only in this branch.
            if (!parent.SubCategories.Contains(lineStyleName)) // debuger
            {
                if (color == null)
                {
                    var c = XColor.Black; // use black bc revit shows black but has white stored in a color picker
                    color = new Color(c.R, c.G, c.B);
                }

                var pId = new ElementId(-3000010); // solid line pattern

                using (SubTransaction subTransaction = new SubTransaction(doc))
                {
                    subTransaction.Start();

                    Category multiplyingLines = cgs.NewSubcategory(parent, lineStyleName);
                    // The weight is first set to 1 and then overwritten with lineWeight below, so
                    // the caller's value is the one kept.
                    multiplyingLines.SetLineWeight(1, GraphicsStyleType.Projection);
                    multiplyingLines.LineColor = color;
                    multiplyingLines.SetLinePatternId(pId, GraphicsStyleType.Projection);
                    multiplyingLines.SetLineWeight(lineWeight, GraphicsStyleType.Projection);

                    subTransaction.Commit();
                }
            }
            // The result of the two-argument overload is ignored, so a style that the curve does
            // not offer leaves it unchanged without any signal.
            SetLineStyle(curve, lineStyleName);
        }

        /// <summary>
        /// Creates a throwaway model line in a transaction started here, reads the line styles it
        /// offers, and rolls everything back so the document is unchanged. It must be called with
        /// no transaction open; on error a dialog shows the message and an empty list is returned.
        /// </summary>
        static List<GraphicsStyle> GetGraphicsStyles(Document doc)
        {
            ICollection<ElementId> lineStyles = new List<ElementId>();

            using (Transaction transaction = new Transaction(doc, "temp"))
            {
                transaction.Start();
                try
                {
                    // A 10 ft line along X on the XY plane through the origin is only a probe; its
                    // size and position do not affect the result.
                    Line temporaryLine = Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0));
                    var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                    SketchPlane sketchPlane = SketchPlane.Create(doc, plane);
                    ModelCurve temporaryModelCurve = doc.Create.NewModelCurve(temporaryLine, sketchPlane);
                    lineStyles = temporaryModelCurve.GetLineStyleIds();
                    // Rolled back on purpose, so the probe line and its sketch plane never stay in
                    // the document.
                    transaction.RollBack(); // force roll back
                }
                catch (Exception e)
                {
                    // The exception message is shown to the user instead of being rethrown.
                    TaskDialog.Show("Error", e.Message);
                    transaction.RollBack();
                }
            }

            List<GraphicsStyle> output = new List<GraphicsStyle>();
            foreach (var id in lineStyles)
            {
                var style = doc.GetElement(id) as GraphicsStyle;
                output.Add(style);
            }

            return output;
        }

        /// <summary>
        /// An empty or null name counts as success with nothing changed. Otherwise the first
        /// offered style with an exact name match is assigned and true is returned, and false means
        /// the curve does not offer that name.
        /// </summary>
        static bool SetLineStyle(CurveElement curveElem, string lineStyleName)
        {
            if (string.IsNullOrEmpty(lineStyleName))
                return true;

            // Find the line style
            Element myLineStyle = null;
            foreach (ElementId id in curveElem.GetLineStyleIds())
            {
                var lstype = curveElem.Document.GetElement(id);
                if (lstype.Name.Equals(lineStyleName))
                {
                    myLineStyle = lstype;
                    break;
                }
            }

            // Returning false here is what lets callers such as CreateModelCurve go on to create
            // the style.
            if (myLineStyle == null)
                return false;

            // Change the line style if the line style was found
            using (var subtrx = new SubTransaction(curveElem.Document))
            {
                // A SubTransaction is used, so this needs a running Transaction, unlike
                // SetLinestyle, which assigns the style without one.
                subtrx.Start();
                curveElem.LineStyle = myLineStyle;
                subtrx.Commit();
            }

            return true;
        }
        #endregion
    }
}
