/*
 * Builds an axis-aligned rectangle in the XY plane from curves, min/max values, boxes or outlines,
 * optionally grown by an offset and moved by a Revit Transform. Each constructor first calls
 * SetBounds, which fixes the four corners at Z = 0 and derives midpoints, sizes, area and
 * perimeter. It then calls CreateGeometry, which draws the four edge lines and the CurveLoop from
 * those corners. SetBounds must run first because the lines are built from the corner fields. When
 * a transform is given, the moved lines are measured again through GetMinMax so the stored bounds
 * describe the transformed extent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Linq.Enumerable;
using Autodesk.Revit.DB;



namespace XLoader.RoomSchedules
{
    public class RVTRectangle
    {
        public Line topLine { get; set; }
        public Line bottomLine { get; set; }
        public Line leftLine { get; set; }
        public Line rightLine { get; set; }
        public CurveLoop curveloop { get; set; }

        public double width { get; set; }
        public double metric_width { get; set; }
        public double height { get; set; }
        public double metric_height { get; set; }
        public double hypotenus { get; set; }
        public double area { get; set; }
        public double perimeter { get; set; }


        public XYZ bottomLeft { get; set; } = XYZ.Zero;
        public XYZ bottomRight { get; set; } = XYZ.Zero; 
        public XYZ topRight { get; set; } = XYZ.Zero; 
        public XYZ topLeft { get; set; } = XYZ.Zero; 
        public XYZ center { get; set; } = XYZ.Zero;
        public XYZ middleLeft { get; set; } = XYZ.Zero;
        public XYZ middleRight { get; set; } = XYZ.Zero;
        public XYZ middleBottom { get; set; } = XYZ.Zero;
        public XYZ middleTop { get; set; } = XYZ.Zero;

        public RVTRectangle Other { get; set; }
        

        public RVTRectangle() { }
        /// <summary>
        /// If any curve is null it returns at once, leaving every corner at XYZ.Zero and the lines
        /// and loop null. The curves are transformed before they are sorted, so left/right and
        /// bottom/top are decided in transformed coordinates.
        /// </summary>
        public RVTRectangle(Curve v1, Curve v2, Curve h1, Curve h2, Transform transform = null, double offset = 0)
        {
            if (v1 == null || v2 == null || h1 == null || h2 == null)
                return;

            Transform cTransform = Transform.Identity;
            if (transform != null)
                cTransform = transform;

            v1 = v1.CreateTransformed(cTransform);
            v2 = v2.CreateTransformed(cTransform);
            h1 = h1.CreateTransformed(cTransform);
            h2 = h2.CreateTransformed(cTransform);

            Curve cLeft, cRight;
            // Only start points are compared: with v1 starting at X = 2 and v2 at X = 10, v1
            // becomes the left side.
            if (v1.GetEndPoint(0).X < v2.GetEndPoint(0).X)
            {
                cLeft = v1;
                cRight = v2;
            }
            else
            {
                cLeft = v2;
                cRight = v1;
            }
            Curve cTop, cBottom;
            if (h1.GetEndPoint(0).Y < h2.GetEndPoint(0).Y)
            {
                cBottom = h1;
                cTop = h2;
            }
            else
            {
                cBottom = h2;
                cTop = h1;
            }
            // Each extreme is taken over all four endpoints of a pair, so X bounds come only from
            // the vertical pair and Y bounds only from the horizontal pair; left sides at X = 2
            // and right sides at X = 10 give minX = 2, maxX = 10.
            double maxX = GetMinMax(true, true, cLeft, cRight);
            double minX = GetMinMax(false, true, cLeft, cRight);
            double maxY = GetMinMax(true, false, cBottom, cTop);
            double minY = GetMinMax(false, false, cBottom, cTop);
            SetBounds(maxX, minX, maxY, minY, offset);
            CreateGeometry();
        }

        public RVTRectangle(double maxX, double minX, double maxY, double minY, double offset = 0)
        {
            SetBounds(maxX, minX, maxY, minY, offset);
            CreateGeometry();
        }

        /// <summary>
        /// Anchors the rectangle at the origin: width 4, height 2, offset 1 gives corners (-1,-1)
        /// and (5,3).
        /// </summary>
        public RVTRectangle(double width, double height, double offset = 0)
        {
            SetBounds(width, 0, height, 0, offset);
            CreateGeometry();
        }

        public RVTRectangle(double maxX, double minX, double maxY, double minY, Transform transform, double offset = 0)
        {
            SetBounds(maxX, minX, maxY, minY, offset);
            CreateGeometry(transform);

            // Offset is passed as 0 here because it was already applied before the transform. Only
            // the corner fields and sizes are reset; the lines stay as transformed. Rotating a
            // 0..4 by 0..2 rectangle 90° about the origin gives X -2..0, Y 0..4, width 2, height
            // 4.
            double realmaxX = GetMinMax(true, true, leftLine, rightLine);
            double realminX = GetMinMax(false, true, leftLine, rightLine);
            double realmaxY = GetMinMax(true, false, bottomLine, topLine);
            double realminY = GetMinMax(false, false, bottomLine, topLine);
            SetBounds(realmaxX, realminX, realmaxY, realminY, 0);
        }

        public RVTRectangle(XYZ min, XYZ max, Transform transform, double offset = 0)
        {
            SetBounds(max.X, min.X, max.Y, min.Y, offset);
            CreateGeometry(transform);
            RecalculateBounds();
        }

        public RVTRectangle(XYZ min, XYZ max, double offset = 0)
        {
            SetBounds(max.X, min.X, max.Y, min.Y, offset);
            CreateGeometry();
        }

        public RVTRectangle(BoundingBoxXYZ box, double offset = 0)
        {
            XYZ min = box.Min;
            XYZ max = box.Max;
            SetBounds(max.X, min.X, max.Y, min.Y, offset);
            CreateGeometry();
        }

        public RVTRectangle(Outline box, double offset = 0)
        {
            XYZ min = box.MinimumPoint;
            XYZ max = box.MaximumPoint;
            SetBounds(max.X, min.X, max.Y, min.Y, offset);
            CreateGeometry();
        }

        /// <summary>
        /// Width, height, hypotenus, center and midpoints are not assigned here and keep their
        /// defaults (zero or XYZ.Zero).
        /// </summary>
        public RVTRectangle(RVTRectangle r)
        {
            bottomLeft = r.bottomLeft;
            bottomRight = r.bottomRight;
            topLeft = r.topLeft;
            topRight = r.topRight;

            bottomLine = r.bottomLine;
            leftLine = r.leftLine;
            topLine = r.topLine;
            rightLine = r.rightLine;
            curveloop = r.curveloop;
            area = r.area;
            perimeter = r.perimeter;
            metric_height = r.metric_height;
            metric_width = r.metric_width;
        }

        public RVTRectangle(RVTRectangle r, Transform transform, double offset = 0)
        {
            // Only r's bottom-left and top-right corners are read; r's lines and loop are ignored.
            SetBounds(r.topRight.X, r.bottomLeft.X, r.topRight.Y, r.bottomLeft.Y, offset);
            CreateGeometry(transform);
            RecalculateBounds();
        }

        /// <summary>
        /// The edges run bottom-left, top-left, top-right, bottom-right, back to bottom-left, so
        /// each line ends where the next begins. If creation throws, curveloop keeps its previous
        /// value.
        /// </summary>
        void CreateCurveLoop()
        {
            IList<Curve> curveList = new List<Curve>() { leftLine, topLine, rightLine, bottomLine };
            try
            {
                curveloop = Autodesk.Revit.DB.CurveLoop.Create(curveList);
            }
            catch
            {

            }
        }

        /// <summary>
        /// A zero width or height makes two corners coincide, and Line.CreateBound then throws; the
        /// exception is swallowed, lines built before the failure keep their new values and the
        /// rest keep their old ones.
        /// </summary>
        void CreateGeometry()
        {
            try
            {
                leftLine = Line.CreateBound(bottomLeft, topLeft);
                topLine = Line.CreateBound(topLeft, topRight);
                rightLine = Line.CreateBound(topRight, bottomRight);
                bottomLine = Line.CreateBound(bottomRight, bottomLeft);
            }
            catch
            {

            }
            CreateCurveLoop();
        }

        /// <summary>
        /// Unlike the overload without a transform, this has no try, so a degenerate rectangle
        /// throws to the caller.
        /// </summary>
        void CreateGeometry(Transform transform)
        {
            leftLine = Line.CreateBound(bottomLeft, topLeft);
            leftLine = leftLine.CreateTransformed(transform) as Line;
            topLine = Line.CreateBound(topLeft, topRight);
            topLine = topLine.CreateTransformed(transform) as Line;
            rightLine = Line.CreateBound(topRight, bottomRight);
            rightLine = rightLine.CreateTransformed(transform) as Line;
            bottomLine = Line.CreateBound(bottomRight, bottomLeft);
            bottomLine = bottomLine.CreateTransformed(transform) as Line;
            CreateCurveLoop();
        }

        void SetBounds(XYZ min, XYZ max, double offset = 0)
        {
            SetBounds(max.X, min.X, max.Y, min.Y, offset);
        }

        /// <summary>
        /// A positive offset pushes every side outward by that amount and a negative one pulls it
        /// inward. Each corner, midpoint and the center get Z = 0 whatever the input Z.
        /// </summary>
        void SetBounds(double maxX, double minX, double maxY, double minY, double offset = 0)
        {
            maxX = maxX + offset;
            minX = minX - offset;
            maxY = maxY + offset;
            minY = minY - offset;

            bottomLeft = new XYZ(minX, minY, 0);
            topLeft = new XYZ(minX, maxY, 0);
            topRight = new XYZ(maxX, maxY, 0);
            bottomRight = new XYZ(maxX, minY, 0);

            center = bottomLeft + ((topRight - bottomLeft) / 2);
            middleLeft = new XYZ(minX, center.Y, 0);
            middleRight = new XYZ(maxX, center.Y, 0);
            middleTop = new XYZ(center.X, maxY, 0);
            middleBottom = new XYZ(center.X, minY, 0);

            width = (maxX - minX);
            height = (maxY - minY);

            hypotenus = GetDiagonalLength(width, height);
            
            // Only these two values are in millimetres; width, height, area and perimeter stay in
            // Revit internal units, so an internal width of 1 gives metric_width 304.8.
            metric_width = UnitUtils.ConvertFromInternalUnits(width, UnitTypeId.Millimeters);
            metric_height = UnitUtils.ConvertFromInternalUnits(height, UnitTypeId.Millimeters);
            area = width * height;
            perimeter = (width + height) * 2;
        }

        /// <summary>
        /// Passes offset 0 because the bounds are read from lines that already include the offset.
        /// </summary>
        void RecalculateBounds()
        {
            double maxX = GetMinMax(true, true, leftLine, rightLine);
            double minX = GetMinMax(false, true, leftLine, rightLine);
            double maxY = GetMinMax(true, false, bottomLine, topLine);
            double minY = GetMinMax(false, false, bottomLine, topLine);
            SetBounds(maxX, minX, maxY, minY, 0);
        }

        /// <summary>
        /// Returns 0 when either curve is null, and that 0 is then used as a bound. Axis 0 reads X
        /// and 1 reads Y through the XYZ indexer.
        /// </summary>
        double GetMinMax(bool getMax, bool getX, Curve c1, Curve c2)
        {
            if (c1 == null || c2 == null)
                return 0;
            int axis = getX ? 0 : 1;
            double v1 = c1.GetEndPoint(0)[axis];
            double v2 = c1.GetEndPoint(1)[axis];
            double v3 = c2.GetEndPoint(0)[axis];
            double v4 = c2.GetEndPoint(1)[axis];

            var list = new List<double>() { v1, v2, v3, v4 };

            if (getMax)
                return list.Max();
            return list.Min();
        }

        /// <summary>
        /// Width 3 and height 4 give 5.
        /// </summary>
        double GetDiagonalLength(double uvX, double uvY)
        {
            return Math.Sqrt((Math.Pow(uvX, 2) + (Math.Pow(uvY, 2))));
        }
    }
}
