// Stand-in for the scanning host's SDK: a convex polygon filled with a rectangular raster.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Rendario.Imaging.Scanning
{
    /// <summary>
    /// Raster of rows and points along them, in relative units.
    /// </summary>
    public class ScanningStrategyRectangular
    {
        public ScanningStrategyRectangular(double pitchX, double pitchY)
        {
            PitchX = pitchX;
            PitchY = pitchY;
        }

        public ScanningStrategyRectangular(ScanningStrategyRectangular strategy)
            : this(strategy.PitchX, strategy.PitchY)
        {
        }

        /// <summary>
        /// Spacing of the points along a scan line.
        /// </summary>
        public double PitchX { get; set; }

        /// <summary>
        /// Spacing of the scan lines.
        /// </summary>
        public double PitchY { get; set; }
    }

    /// <summary>
    /// A convex outline in relative units, rastered row by row and put through a matrix.
    /// </summary>
    public class PatternPolygon : Pattern
    {
        /// <summary>
        /// How far a row may pass an edge's end and still cross it, so that rounding in turned
        /// corners drops no point.
        /// </summary>
        private const double RowTolerance = 1e-6;

        private readonly List<PointF> m_points = new List<PointF>();

        public PatternPolygon(PointF p0, PointF p1, PointF p2, double pitchX, double pitchY, double dwellTime)
        {
            m_points.Add(p0);
            m_points.Add(p1);
            m_points.Add(p2);
            ScanStrategy = new ScanningStrategyRectangular(pitchX, pitchY);
            BeginDwellTime = dwellTime;
            EndDwellTime = dwellTime;
            TransformationMatrix = new Matrix();
        }

        #region Properties

        public ScanningStrategyRectangular ScanStrategy { get; set; }

        /// <summary>
        /// Dwell of the first point; the dwell runs straight from here to EndDwellTime.
        /// </summary>
        public double BeginDwellTime { get; set; }

        public double EndDwellTime { get; set; }

        /// <summary>
        /// Applied to each raster point and corner before the DAC mapping.
        /// </summary>
        public Matrix TransformationMatrix { get; set; }

        #endregion

        #region Methods

        public void AddPoint(PointF point)
        {
            m_points.Add(point);
        }

        public void ModifyPoint(int index, PointF point)
        {
            m_points[index] = point;
        }

        /// <summary>
        /// Rows PitchY apart from the lowest point, each filled PitchX apart from where it enters
        /// the outline to where it leaves it, then transformed.
        /// </summary>
        private PointF[] GetRasterPoints()
        {
            float top = m_points.Min(p => p.Y);
            float bottom = m_points.Max(p => p.Y);
            int rows = 1 + (int)((bottom - top) / ScanStrategy.PitchY);
            List<PointF> raster = new List<PointF>();
            for (int row = 0; row < rows; row++)
            {
                double y = Math.Min(top + row * ScanStrategy.PitchY, bottom);
                double enter = double.MaxValue;
                double leave = double.MinValue;
                for (int i = 0; i < m_points.Count; i++)
                {
                    PointF a = m_points[i];
                    PointF b = m_points[(i + 1) % m_points.Count];
                    if ((a.Y != b.Y) && (y >= Math.Min(a.Y, b.Y) - RowTolerance) && (y <= Math.Max(a.Y, b.Y) + RowTolerance))
                    {
                        double t = Math.Max(0.0, Math.Min(1.0, (y - a.Y) / (b.Y - a.Y)));
                        double x = a.X + t * (b.X - a.X);
                        enter = Math.Min(enter, x);
                        leave = Math.Max(leave, x);
                    }
                }
                int columns = 1 + (int)((leave - enter) / ScanStrategy.PitchX);
                for (int column = 0; column < columns; column++)
                {
                    raster.Add(new PointF((float)(enter + column * ScanStrategy.PitchX), (float)y));
                }
            }
            PointF[] points = raster.ToArray();
            TransformationMatrix.TransformPoints(points);
            return points;
        }

        private ushort GetDwellUnits(int index, int count)
        {
            double fraction = (count > 1) ? (double)index / (count - 1) : 0.0;
            double dwellTime = BeginDwellTime + (EndDwellTime - BeginDwellTime) * fraction;
            return (ushort)(dwellTime / RenderingProperties.TargetDwellTimeResolution);
        }

        private Point TransformRelativeToAbsolute(PointF value)
        {
            PatternRange x = RenderingProperties.PatternAlignmentsX.Range;
            PatternRange y = RenderingProperties.PatternAlignmentsY.Range;
            return new Point((int)(value.X * (x.End - x.Begin) + x.Begin), (int)(value.Y * (y.End - y.Begin) + y.Begin));
        }

        #endregion

        #region Overrides

        public override PatternValidationResult Validate()
        {
            string fault = "";
            if (m_points.Count < 3)
            {
                fault = "The polygon has fewer than three points.";
            }
            else if ((ScanStrategy.PitchX <= 0.0) || (ScanStrategy.PitchY <= 0.0))
            {
                fault = "The pitch must be above zero.";
            }
            else if ((BeginDwellTime <= 0.0) || (EndDwellTime <= 0.0))
            {
                fault = "The dwell time must be above zero.";
            }
            return CreatePatternValidationResult(fault.Length == 0, fault);
        }

        public override ScanDefinition Render()
        {
            PatternValidationResult validationResult = Validate();
            if (!validationResult.Valid)
            {
                throw new Exception("Pattern not valid " + validationResult.Description);
            }

            PointF[] raster = GetRasterPoints();
            PatternPointList patternPointList = new PatternPointList(raster.Length);
            for (int i = 0; i < raster.Length; i++)
            {
                Point position = TransformRelativeToAbsolute(raster[i]);
                patternPointList[i].X = (ushort)position.X;
                patternPointList[i].Y = (ushort)position.Y;
                patternPointList[i].DwellTime = GetDwellUnits(i, raster.Length);
                patternPointList[i].Bits = 0x01;
            }

            PatternAlignment alignmentX = RenderingProperties.PatternAlignmentsX;
            PatternAlignment alignmentY = RenderingProperties.PatternAlignmentsY;
            SubPatternCollection subPatternCollection = new SubPatternCollection();
            subPatternCollection.ImageRectangle = new Rectangle(alignmentX.Range.Begin, alignmentY.Range.Begin,
                                                                alignmentX.Range.End - alignmentX.Range.Begin, alignmentY.Range.End - alignmentY.Range.Begin);
            subPatternCollection.DwellTimeBase = RenderingProperties.TargetDwellTimeResolution;
            subPatternCollection.Add(patternPointList, 0, 0, 0, 1);

            int gatePulseIdle = Math.Max((int)Math.Ceiling(RenderingProperties.GatePulseIdleTime / RenderingProperties.TargetDwellTimeResolution), 1);
            return CreateScanDefinition(subPatternCollection, SynchronizationSourceType.None, gatePulseIdle,
                                        (int)(AcquisitionUpdateInterval / BeginDwellTime), false, false);
        }

        /// <summary>
        /// Sum of the dwells of the points that Render gives.
        /// </summary>
        public override double GetLoopTime()
        {
            int count = GetRasterPoints().Length;
            double units = 0.0;
            for (int i = 0; i < count; i++)
            {
                units += GetDwellUnits(i, count);
            }
            return units * RenderingProperties.TargetDwellTimeResolution;
        }

        public override double GetDwellTimeResolution()
        {
            return RenderingProperties.TargetDwellTimeResolution;
        }

        public override double GetMinDwellTime()
        {
            return Math.Min(BeginDwellTime, EndDwellTime);
        }

        public override double GetMaxDwellTime()
        {
            return Math.Max(BeginDwellTime, EndDwellTime);
        }

        /// <summary>
        /// Box around the transformed corners, in DAC units.
        /// </summary>
        public override Rectangle GetDacBoundingBox()
        {
            PointF[] corners = m_points.ToArray();
            TransformationMatrix.TransformPoints(corners);
            Point min = TransformRelativeToAbsolute(new PointF(corners.Min(p => p.X), corners.Min(p => p.Y)));
            Point max = TransformRelativeToAbsolute(new PointF(corners.Max(p => p.X), corners.Max(p => p.Y)));
            return new Rectangle(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }

        public override Pattern Clone()
        {
            PatternPolygon clone = new PatternPolygon(m_points[0], m_points[1], m_points[2],
                                                      ScanStrategy.PitchX, ScanStrategy.PitchY, BeginDwellTime);
            for (int i = 3; i < m_points.Count; i++)
            {
                clone.AddPoint(m_points[i]);
            }
            clone.EndDwellTime = EndDwellTime;
            clone.TransformationMatrix = TransformationMatrix.Clone();
            clone.RenderingProperties = RenderingProperties;
            clone.AcquisitionUpdateInterval = AcquisitionUpdateInterval;
            clone.EnableGatePulse = EnableGatePulse;
            return clone;
        }

        #endregion
    }
}
