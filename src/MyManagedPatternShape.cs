/*
 * Renders a straight line of evenly spaced scan points between two positions given as fractions (0
 * to 1) of the deflection range. Begin, End, DwellTime and Pitch are range-checked on set and
 * stored in fields. Render reads those fields: it runs Validate, builds the point list in
 * RenderMyPattern and wraps it in a sub-pattern collection covering the full alignment range. It
 * then hands that collection to CreateScanDefinition. Every coordinate and timing conversion reads
 * RenderingProperties for the DAC ranges and the dwell time resolution.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Rendario.Imaging.Scanning.MyManagedPatternShape
{
    public class MyManagedPatternShape : ManagedPatternShape
    {
        /// <summary>
        /// Begin and end of the line as fractions of the X and Y alignment ranges; the setters keep
        /// both axes within 0 to 1 inclusive.
        /// </summary>
        private PointF m_begin;
        private PointF m_end;
        /// <summary>
        /// Dwell time per point in seconds, converted to resolution units only at render time.
        /// </summary>
        private double m_dwellTime;
        /// <summary>
        /// Distance between neighbouring points, in the same 0 to 1 relative units as the end
        /// points.
        /// </summary>
        private double m_pitch;

        /// <summary>
        /// Defaults give a diagonal from (0.3, 0.3) to (0.7, 0.7) with 1 µs per point and a pitch
        /// of one thousandth of the range.
        /// </summary>
        public MyManagedPatternShape()
        {
            m_begin.X = 0.3f;
            m_begin.Y = 0.3f;
            m_end.X = 0.7f;
            m_end.Y = 0.7f;
            m_dwellTime = 1e-6;
            m_pitch = 1e-3;
        }

        #region Properties

        /// <summary>
        /// Begin point.
        /// </summary>
        public PointF Begin
        {
            get
            {
                return m_begin;
            }
            set
            {
                // Both bounds are inclusive, so a point exactly on the range edge (0 or 1) is
                // accepted.
                if ((value.X >= 0f) && (value.X <= 1f) && 
                    (value.Y >= 0f) && (value.Y <= 1f))
                {
                    m_begin = value;
                }
                else
                {
                    throw new Exception("The parameter is out of range.");
                }
            }
        }

        /// <summary>
        /// End point.
        /// </summary>
        public PointF End
        {
            get
            {
                return m_end;
            }
            set
            {
                if ((value.X >= 0f) && (value.X <= 1f) &&
                    (value.Y >= 0f) && (value.Y <= 1f))
                {
                    m_end = value;
                }
                else
                {
                    throw new Exception("The parameter is out of range.");
                }
            }
        }

        /// <summary>
        /// Dwell time.
        /// </summary>
        public double DwellTime
        {
            get
            {
                return m_dwellTime;
            }
            set
            {
                // Values outside 25 ns to 26.208 ms are rejected and the stored dwell time is left
                // unchanged.
                if ( (value < 25e-9) || (value > 26.208e-3))
                {
                    throw new Exception("The parameter is out of range.");
                }
                m_dwellTime = value;
            }
        }

        /// <summary>
        /// Pitch.
        /// </summary>
        public double Pitch
        {
            get
            {
                return m_pitch;
            }
            set
            {
                // A pitch of zero is rejected, as the point count divides by it.
                if ((value <= 0.0) || (value > 1.0))
                {
                    throw new Exception("The parameter is out of range.");
                }
                m_pitch = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Points are laid out backwards from End: the last point lands on End, and the first is
        /// placed count - 1 whole steps before it.
        /// </summary>
        private PatternPointList RenderMyPattern()
        {
            // Get the pattern count.
            int count = GetPatternPointCount();

            // Calculate the step the dac.
            double angle = Math.Atan2((m_end.Y - m_begin.Y), (m_end.X - m_begin.X));
            // The relative pitch is split along the line direction and scaled to DAC units, then
            // truncated to an integer. For example, on a 45° line over an X range of 0 to 10000,
            // 1e-3 · cos 45° · 10000 = 7.07 becomes 7.
            PointF step = new PointF(TransformPitchXToDac(m_pitch * Math.Cos(angle)), 
                                     TransformPitchYToDac(m_pitch * Math.Sin(angle)));

            // Calculate the end point of pattern, which will be the begin pattern point two.
            Point end = TransformRelativeToAbsolute(m_end);
            // Stepping back from End by whole steps keeps End exact; the first point can differ
            // from m_begin because each step was truncated.
            Point begin = new Point((int)(end.X - (count - 1) * step.X), (int)(end.Y - (count - 1) * step.Y));

            // Create a pointer list.
            PatternPointList patternPointList = new PatternPointList(count);            

            // Calculate the dwell time units.
            ushort dwellTimeUnits = (ushort)(m_dwellTime / RenderingProperties.TargetDwellTimeResolution);

            // Set pattern points.
            PointF position = new PointF(begin.X, begin.Y);
            // The position is accumulated in floating point and cast to ushort only when stored,
            // so each point's coordinate is truncated separately.
            for (int i = 0; i < count; i++)
            {
                patternPointList[i].X = (ushort)position.X;
                patternPointList[i].Y = (ushort)position.Y;
                patternPointList[i].DwellTime = dwellTimeUnits;
                // Each point is written with the same bit flags and the same dwell units.
                patternPointList[i].Bits = 0x01;
                patternPointList[i].Reserved = 0x00;

                position.X += step.X;
                position.Y += step.Y;
            }

            return patternPointList;
        }

        private void ApplyImageRectangle(ref SubPatternCollection subPatternCollection)
        {
            // The image rectangle spans the full X and Y alignment ranges, not just the line's
            // bounding box.
            subPatternCollection.ImageRectangle = new Rectangle(RenderingProperties.PatternAlignmentsX.Range.Begin,
                                                                RenderingProperties.PatternAlignmentsY.Range.Begin,
                                                                RenderingProperties.PatternAlignmentsX.Range.End - RenderingProperties.PatternAlignmentsX.Range.Begin,
                                                                RenderingProperties.PatternAlignmentsY.Range.End - RenderingProperties.PatternAlignmentsY.Range.Begin);
        }

        private Int32 GetGatePulseIdleDwellUnits()
        {
            // Rounds the idle time up to whole dwell units and never returns less than one unit.
            return Math.Max((Int32)Math.Ceiling(RenderingProperties.GatePulseIdleTime / RenderingProperties.TargetDwellTimeResolution), 1);
        }

        private Int32 GetPatternPointCount()
        {
            // With the defaults, length = √(0.4² + 0.4²) ≈ 0.5657, and 0.5657 / 0.001 = 565.7
            // truncates to 565, which gives 566 points.
            double length = Math.Sqrt( (m_end.X - m_begin.X) * (m_end.X - m_begin.X) + 
                                       (m_end.Y - m_begin.Y) * (m_end.Y - m_begin.Y));
            // Truncation drops any partial step, so the spacing never exceeds the pitch.
            return 1 + (int)(length / m_pitch);
        }

        /// <summary>
        /// Scales a relative distance by the width of the X alignment range, without adding the
        /// range's offset, because it converts a step rather than a position.
        /// </summary>
        private int TransformPitchXToDac(double pitch)
        {
            return (Int32)(pitch * (RenderingProperties.PatternAlignmentsX.Range.End - RenderingProperties.PatternAlignmentsX.Range.Begin));
        }

        private int TransformPitchYToDac(double pitch)
        {
            return (Int32)(pitch * (RenderingProperties.PatternAlignmentsY.Range.End - RenderingProperties.PatternAlignmentsY.Range.Begin));
        }

        private Point TransformRelativeToAbsolute(PointF value)
        {
            // Maps 0 to Range.Begin and 1 to Range.End on each axis. For example, 0.3 on a range
            // of 1000 to 3000 gives 1000 + 0.3 · 2000 = 1600.
            return new Point((Int32)(value.X * (RenderingProperties.PatternAlignmentsX.Range.End - RenderingProperties.PatternAlignmentsX.Range.Begin) + RenderingProperties.PatternAlignmentsX.Range.Begin), 
                             (Int32)(value.Y * (RenderingProperties.PatternAlignmentsY.Range.End - RenderingProperties.PatternAlignmentsY.Range.Begin) + RenderingProperties.PatternAlignmentsY.Range.Begin));
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Validates a pattern.
        /// </summary>
        /// <returns>Validation result</returns>
        public override PatternValidationResult Validate()
        {
            // Every parameter is checked in its setter, so this result is always valid.
            return CreatePatternValidationResult(true, "");
        }

        /// <summary>
        /// Renders a pattern to patternDefinition.
        /// </summary>
        public override ScanDefinition Render()
        {
            // validate the pattern
            PatternValidationResult validationResult = Validate();
            // An invalid result stops rendering before any points are built.
            if (!validationResult.Valid)
            {
                throw new Exception("Pattern not valid " + validationResult.Description);
            }

            // render the pattern points
            PatternPointList patternPointList = RenderMyPattern();

            // build subpattern collection
            SubPatternCollection subPatternCollection = new SubPatternCollection();
            ApplyImageRectangle(ref subPatternCollection);
            // The dwell time units written into each point are counts of this base. The scan
            // definition's acquisition update interval is given in whole dwell periods
            // (AcquisitionUpdateInterval / m_dwellTime, truncated).
            subPatternCollection.DwellTimeBase = RenderingProperties.TargetDwellTimeResolution;

            // add the subpattern
            subPatternCollection.Add(patternPointList, 0 /* buffer index */, 0 /* delay X */, 0 /* delay Y */, 1);

            // apply scan definition 
            return CreateScanDefinition(subPatternCollection,
                                        SynchronizationSourceType.None, 
                                        GetGatePulseIdleDwellUnits() /* gate pulse idle */,
                                        (int)(AcquisitionUpdateInterval / m_dwellTime),  // acquisition update interval in dwelltime
                                        false, false);
        }

        ///<summary>
        ///Gets the loop time.
        ///</summary>
        public override double GetLoopTime()
        {
            // Loop time is one dwell per point, for example 566 · 1 µs ≈ 566 µs with the defaults.
            return m_dwellTime * GetPatternPointCount();
        }

        /// <summary>
        /// Returns the dwell time resolution.
        /// </summary>
        public override double GetDwellTimeResolution()
        {
            return RenderingProperties.TargetDwellTimeResolution;
        }
                
        /// <summary>
        /// Returns the minimum dwell time.
        /// </summary>
        public override double GetMinDwellTime()
        {
            // Every point uses the same dwell time, so the minimum and the maximum both equal it.
            return m_dwellTime;
        }
        
        /// <summary>
        /// Returns the maximum dwell time.
        /// </summary>
        public override double GetMaxDwellTime()
        {
            // Same value as GetMinDwellTime, since the dwell time is uniform along the line.
            return m_dwellTime;
        }

        /// <summary>
        /// Returns the bounding box of all pattern shapes for cropping/rendering (raw unit).
        /// </summary>
        public override Rectangle GetDacBoundingBox()
        {
            Point begin = TransformRelativeToAbsolute(m_begin);
            Point end = TransformRelativeToAbsolute(m_end);
            // The box starts at the smaller coordinate of each axis, so End may lie left of or above
            // Begin.
            return new Rectangle(Math.Min(begin.X, end.X), Math.Min(begin.Y, end.Y), Math.Abs(end.X - begin.X), Math.Abs(end.Y - begin.Y));
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        public override Pattern Clone()
        {
            MyManagedPatternShape clone = new MyManagedPatternShape();
            // The properties are copied through their setters, so their range checks run again on
            // the clone.
            clone.AcquisitionUpdateInterval = AcquisitionUpdateInterval;
            clone.Begin = Begin;
            clone.DwellTime = DwellTime;
            clone.EnableGatePulse = EnableGatePulse;
            clone.End = End;
            clone.Pitch = Pitch;
            // The clone receives its own PatternRenderingProperties instance built from the same
            // values, instead of sharing the source's object.
            clone.RenderingProperties = new PatternRenderingProperties(RenderingProperties.TargetDwellTimeResolution,
                                                                       RenderingProperties.GatePulseIdleTime,
                                                                       RenderingProperties.PreBlankingTime,
                                                                       RenderingProperties.PostBlankingTime,
                                                                       RenderingProperties.PatternStartAsymmetryTime,
                                                                       RenderingProperties.GenerationStrategy,
                                                                       RenderingProperties.PatternAlignmentsX,
                                                                       RenderingProperties.PatternAlignmentsY);
            return clone;
        }

        #endregion
    }
}
