/*
 * Turns provision family instances into openings cut in the floor they sit in. Elements come from
 * the current selection, kept only if ProvisionFilter allows them, or else from a single pick.
 * Each is checked against the elements its bounding box meets, then the upward top face of its
 * first solid gives the opening outline. All openings are made in one transaction, each in its own
 * sub-transaction, and a report lists the count followed by a line per skipped or failed element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Selection = Autodesk.Revit.UI.Selection;


namespace XLoader
{
	[Transaction( TransactionMode.Manual )]
#pragma warning disable 618
	public class CmdConvertProvisionToOpening : IExternalCommand
	{
		public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
		{
			List<string> report = new List<string>();
			var filter = new ProvisionFilter();

			UIDocument uidoc = commandData.Application.ActiveUIDocument;

			List<Element> fecList = new List<Element>();
			if(uidoc.Selection.GetElementIds().Count > 0)
			{
				var floors =
					new FilteredElementCollector( uidoc.Document, uidoc.Selection.GetElementIds() )
						.WhereElementIsNotElementType();

				fecList = floors.Where(t => filter.AllowElement(t)).ToList();
			}

			// Reached both when nothing is selected and when no selected element passes the
			// filter.
			if(!fecList.Any())
			{
				Reference r = null;

				// PickObject throws when the user cancels; the command then ends quietly with no
				// report.
				try
				{
					r = uidoc.Selection.PickObject( Selection.ObjectType.Element, filter );
				}
				catch { return Result.Succeeded; }

				// A pick that does not resolve to a FamilyInstance leaves the list empty, so the
				// report shows 0 openings.
				if(uidoc.Document.GetElement(r) is FamilyInstance fi)
				{
					fecList.Add( fi );
				}
			}

			int nbrCreated = 0;
			using(var tr = new Transaction( uidoc.Document, "Convert Provision to Opening" ))
			{
				tr.Start();
				foreach(Element element in fecList)
				{
					BoundingBoxXYZ bb = element.get_BoundingBox( null );

					// The filter tests outlines, so any floor or opening whose bounding box
					// touches the provision's box counts, not only ones its solid meets.
					var filter1 = new BoundingBoxIntersectsFilter( new Outline( bb.Min, bb.Max ) );

					List<Element> list = new FilteredElementCollector( element.Document )
						.WherePasses( filter1 ).ToList();

					var hosts = new List<HostObject>();

					int nbrFound = 0;
					foreach(Element t in list)
					{
						if(t is Floor) { hosts.Add( t as HostObject ); }
						else if(t is Opening) { nbrFound++; }
					}

					// An intersecting opening is checked first, so an element is reported as
					// already converted even when several floors are found.
					if(nbrFound > 0) { report.Add( $"[{element.Id.ToString()}] Opening already created." ); }
					else if(hosts.Count() != 1) { report.Add( $"[{element.Id.ToString()}] No valid host object (or more than one) detected." ); }
					else
					{
						GeometryElement ge = element.get_Geometry( new Options() );
						IEnumerable<Solid> solids = ge
							.Where(t => t is Solid)
							.Cast<Solid>()
							.Where(t => t.Volume > 0);

						// Nested instance geometry is searched only when the element has no direct
						// solid with positive volume.
						if(!solids.Any())
						{
							// Look inside geometry instance
							var geinst = ge.Where(t => t is GeometryInstance).Cast<GeometryInstance>();
							foreach(GeometryInstance geometryInstance in geinst)
							{
								// Each pass adds the instance's solids to those found before.
								solids = solids.Concat(geometryInstance.GetInstanceGeometry()
									.Where(t => t is Solid)
									.Cast<Solid>()
									.Where(t => t.Volume > 0));
							}
						}

						if(solids == null || solids.Count() == 0)
						{
							report.Add( $"[{element.Id.ToString()}] No solids in provision detected." );
						}
						else
						{
							Solid so = solids.First();
							var host = hosts.First();
							PlanarFace top = so.Faces.Cast<Face>().Where(elem => elem is PlanarFace)
								.Cast<PlanarFace>().Where(t => t.FaceNormal.IsAlmostEqualTo( XYZ.BasisZ ))
								.FirstOrDefault();

							if(top == null) { report.Add( $"[{element.Id.ToString()}] Failed to get planar top face." ); }
							else
							{
								// Only the first edge loop of the top face becomes the opening
								// profile.
								IEnumerable<Curve> curveLoop = top.GetEdgesAsCurveLoops().First()
									.Select(t => t);

								var curves = new CurveArray();
								foreach(Curve curve in curveLoop)
								{
									curves.Append( curve );
								}

								// The sub-transaction lets a failed NewOpening roll back alone
								// while openings made for other elements stay in the outer
								// transaction.
								SubTransaction sub = new SubTransaction( uidoc.Document );
								sub.Start();
								try
								{
									uidoc.Document.Create.NewOpening( host, curves, false );
									sub.Commit();
									nbrCreated++;
								}
								catch
								{
									report.Add( $"[{element.Id.ToString()}] Failed to create opening." );
									sub.RollBack();
								}
							}
						}
					}
				}
				tr.Commit();
			}

			report.Insert(0, $"{nbrCreated.ToString()} opening(s) created" );
			var repo = new Report( report );
			repo.ShowDialog();

			return Result.Succeeded;
		}
	}
}
