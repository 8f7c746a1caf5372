/*
 * xUnit tests of the line and rectangle shapes, which mostly run on the same host rendering
 * properties as the example program: 25 ns dwell resolution and both axes mapped to DAC 0 to
 * 65535. Helpers build those properties, turn relative coordinates into the DAC values the
 * assertions expect, and copy a render's first point list into an array. Line tests cover setter
 * range checks, the rendered points and scan settings, timing, bounding box and cloning. Rectangle
 * tests cover set-up, validation, rendering at 0 and 90 degrees, timing before any render,
 * bounding box and cloning.
 */
using System;
using System.Drawing;
using System.Linq;
using Rendario.Imaging.Scanning;
using Rendario.Imaging.Scanning.MyManagedPatternShape;
using Xunit;

namespace PatternShapes.Tests
{
    /// <summary>
    /// The jobs of the line and the rectangle, on the host's rendering properties.
    /// </summary>
    public class PatternShapeTests
    {
        /// <summary>
        /// Top of the DAC range both axes are aligned to; ToDac scales by it.
        /// </summary>
        private const int DacEnd = 65535;
        private const double Resolution = 25e-9;

        /// <summary>
        /// A new instance on each call, so two shapes share a properties object only where a test
        /// assigns one.
        /// </summary>
        private static PatternRenderingProperties HostProperties()
        {
            PatternAlignment alignment = new PatternAlignment(new PatternRange(0, DacEnd));
            return new PatternRenderingProperties(Resolution, 1e-6, 0.0, 0.0, 0.0,
                                                  PatternGenerationStrategy.Default, alignment, alignment);
        }

        /// <summary>
        /// Truncates like an int cast: 0.25f gives 16383 (from 16383.75), 0.5f gives 32767 and
        /// 0.75f gives 49151. The assertions expect the shapes to map coordinates the same way.
        /// </summary>
        private static int ToDac(float value)
        {
            return (int)(value * DacEnd);
        }

        /// <summary>
        /// Copies each point out of the list's indexer into an array, so Assert.Equal can compare
        /// two renders element by element and LINQ can run over them.
        /// </summary>
        private static PatternPoint[] Points(ScanDefinition definition)
        {
            PatternPointList list = definition.SubPatternCollection[0].Points;
            return Enumerable.Range(0, list.Count).Select(i => list[i]).ToArray();
        }

        private static MyPatternRectangle Rectangle(double angle)
        {
            MyPatternRectangle rectangle = new MyPatternRectangle(new RectangleF(0.25f, 0.25f, 0.5f, 0.25f), 0.01, 0.02, 1e-6, angle);
            rectangle.RenderingProperties = HostProperties();
            return rectangle;
        }

        #region Line

        [Fact]
        public void LineSettersTakeTheirRangeAndRejectOutsideKeepingTheOldValue()
        {
            MyManagedPatternShape line = new MyManagedPatternShape();
            // These accepted values lie on the edges the test uses: coordinates of 0 and 1, and a
            // pitch of 1.0.
            line.Begin = new PointF(0f, 1f);
            line.End = new PointF(1f, 0f);
            line.DwellTime = 25e-9;
            line.Pitch = 1.0;

            // Only the first rejection is checked for its message; Assert.Throws<Exception>
            // requires exactly Exception, not a subclass.
            Assert.Equal("The parameter is out of range.", Assert.Throws<Exception>(() => line.Begin = new PointF(-0.1f, 0.5f)).Message);
            Assert.Throws<Exception>(() => line.End = new PointF(0.5f, 1.1f));
            Assert.Throws<Exception>(() => line.DwellTime = 26.209e-3);
            Assert.Throws<Exception>(() => line.Pitch = 1.1);
            Assert.Throws<Exception>(() => line.Pitch = 0.0);
            // The read-backs show that a rejected set leaves the last accepted value in place.
            Assert.Equal(new PointF(0f, 1f), line.Begin);
            Assert.Equal(new PointF(1f, 0f), line.End);
            Assert.Equal(25e-9, line.DwellTime);
            Assert.Equal(1.0, line.Pitch);
        }

        [Fact]
        public void LineRendersFromBeginToEndAtThePitch()
        {
            // Only the default geometry, pitch and dwell are used; the acquisition update interval
            // is 1e-3 s.
            MyManagedPatternShape line = new MyManagedPatternShape();
            line.RenderingProperties = HostProperties();
            line.AcquisitionUpdateInterval = 1e-3;

            Assert.True(line.Validate().Valid);
            ScanDefinition definition = line.Render();
            PatternPoint[] points = Points(definition);

            // The default line is expected to give 566 points and to end at (0.7, 0.7) in relative
            // units.
            Assert.Equal(566, points.Length);
            Assert.Equal(ToDac(0.7f), points.Last().X);
            Assert.Equal(ToDac(0.7f), points.Last().Y);
            // 1e-6 / 25e-9 = 40 units on every point, so the default dwell is expected to be 1 µs.
            Assert.All(points, p => Assert.Equal((int)(1e-6 / Resolution), p.DwellTime));
            Assert.All(points, p => Assert.Equal(0x01, p.Bits));
            Assert.Equal(1, definition.SubPatternCollection.Count);
            Assert.Equal(new Rectangle(0, 0, DacEnd, DacEnd), definition.SubPatternCollection.ImageRectangle);
            Assert.Equal(Resolution, definition.SubPatternCollection.DwellTimeBase);
            Assert.Equal(SynchronizationSourceType.None, definition.SynchronizationSource);
            // The 1e-6 s gate pulse idle from HostProperties divided by 25e-9 s gives 40.
            Assert.Equal(40, definition.GatePulseIdle);
            // 1e-3 s divided by the 1e-6 s dwell gives 1000 dwells.
            Assert.Equal((int)(1e-3 / 1e-6), definition.AcquisitionUpdateInterval);
        }

        [Fact]
        public void LineTimingFollowsPointCountAndDwell()
        {
            MyManagedPatternShape line = new MyManagedPatternShape();
            line.RenderingProperties = HostProperties();
            line.DwellTime = 2e-6;

            // 566 × 2e-6 = 1.132e-3 s, compared to 12 decimals; a longer dwell is expected to
            // leave the point count unchanged.
            Assert.Equal(566 * 2e-6, line.GetLoopTime(), 12);
            Assert.Equal(Resolution, line.GetDwellTimeResolution());
            Assert.Equal(2e-6, line.GetMinDwellTime());
            Assert.Equal(2e-6, line.GetMaxDwellTime());
        }

        [Fact]
        public void LineDacBoundingBoxSpansBeginToEnd()
        {
            MyManagedPatternShape line = new MyManagedPatternShape();
            line.RenderingProperties = HostProperties();
            line.Begin = new PointF(0.1f, 0.2f);
            line.End = new PointF(0.9f, 0.6f);

            Rectangle box = line.GetDacBoundingBox();

            Assert.Equal(new Rectangle(ToDac(0.1f), ToDac(0.2f), ToDac(0.9f) - ToDac(0.1f), ToDac(0.6f) - ToDac(0.2f)), box);
            line.Begin = new PointF(0.9f, 0.6f);
            line.End = new PointF(0.1f, 0.2f);
            // Swapping begin and end gives the same box, so the box is expected to use each axis's
            // minimum and maximum.
            Assert.Equal(box, line.GetDacBoundingBox());
        }

        [Fact]
        public void LineCloneKeepsParametersWithItsOwnRenderingProperties()
        {
            MyManagedPatternShape line = new MyManagedPatternShape();
            line.RenderingProperties = HostProperties();
            line.Begin = new PointF(0.1f, 0.8f);
            line.End = new PointF(0.6f, 0.2f);
            line.Pitch = 0.01;
            line.DwellTime = 3e-6;
            line.AcquisitionUpdateInterval = 0.5;

            MyManagedPatternShape clone = (MyManagedPatternShape)line.Clone();

            Assert.Equal(line.Begin, clone.Begin);
            Assert.Equal(line.End, clone.End);
            Assert.Equal(line.Pitch, clone.Pitch);
            Assert.Equal(line.DwellTime, clone.DwellTime);
            // The clone holds its own properties object, yet it renders the same points and the
            // same acquisition interval.
            Assert.NotSame(line.RenderingProperties, clone.RenderingProperties);
            Assert.Equal(Points(line.Render()), Points(clone.Render()));
            Assert.Equal(line.Render().AcquisitionUpdateInterval, clone.Render().AcquisitionUpdateInterval);
        }

        #endregion

        #region Rectangle

        [Fact]
        public void RectangleSetUpReadsBack()
        {
            // The values are changed after construction, and each one must read back exactly.
            MyPatternRectangle rectangle = Rectangle(0.0);
            rectangle.Rectangle = new RectangleF(0.1f, 0.2f, 0.3f, 0.4f);
            rectangle.PitchLine = 0.005;
            rectangle.PitchFrame = 0.05;
            rectangle.DwellTime = 4e-6;
            rectangle.ScanAngle = 45.0;

            Assert.Equal(new RectangleF(0.1f, 0.2f, 0.3f, 0.4f), rectangle.Rectangle);
            Assert.Equal(0.005, rectangle.PitchLine);
            Assert.Equal(0.05, rectangle.PitchFrame);
            Assert.Equal(4e-6, rectangle.DwellTime);
            Assert.Equal(45.0, rectangle.ScanAngle);
        }

        [Fact]
        public void RectangleIsInvalidWithoutPositivePitchOrDwellAndThenDoesNotRender()
        {
            Assert.True(Rectangle(0.0).Validate().Valid);

            // Starting from a valid rectangle, each copy has exactly one parameter set to zero.
            MyPatternRectangle noPitch = Rectangle(0.0);
            noPitch.PitchFrame = 0.0;
            MyPatternRectangle noDwell = Rectangle(0.0);
            noDwell.DwellTime = 0.0;

            foreach (MyPatternRectangle rectangle in new[] { noPitch, noDwell })
            {
                PatternValidationResult result = rectangle.Validate();
                Assert.False(result.Valid);
                // Render's message is "Pattern not valid " followed by the validation description.
                Assert.Equal("Pattern not valid " + result.Description, Assert.Throws<Exception>(() => rectangle.Render()).Message);
            }
            // Each fault is expected to report its own text.
            Assert.NotEqual(noPitch.Validate().Description, noDwell.Validate().Description);
        }

        [Fact]
        public void RectangleRendersRowsTimesColumnsAtAngleZero()
        {
            PatternPoint[] points = Points(Rectangle(0.0).Render());

            // 0.5 / 0.01 gives 50, so 51 columns; 0.25 / 0.02 gives 12.5, truncated to 12, so 13
            // rows; 663 points in all.
            int columns = 1 + (int)(0.5f / 0.01);
            int rows = 1 + (int)(0.25f / 0.02);
            Assert.Equal(rows * columns, points.Length);
            // The first point is the top-left corner at DAC (16383, 16383), and the first row
            // keeps one Y while X rises, so at angle 0 rows run along X.
            Assert.Equal(ToDac(0.25f), points[0].X);
            Assert.Equal(ToDac(0.25f), points[0].Y);
            Assert.Equal(points[0].Y, points[columns - 1].Y);
            Assert.True(points[1].X > points[0].X);
            Assert.All(points, p => Assert.Equal(40, p.DwellTime));
        }

        [Fact]
        public void RectangleTurnsItsScanLinesInsideItsOutline()
        {
            // At 90 degrees the points must stay within the bounding box.
            MyPatternRectangle rectangle = Rectangle(90.0);
            PatternPoint[] points = Points(rectangle.Render());
            Rectangle box = rectangle.GetDacBoundingBox();

            Assert.All(points, p => Assert.InRange(p.X, box.Left, box.Right));
            Assert.All(points, p => Assert.InRange(p.Y, box.Top, box.Bottom));
            // Consecutive points keep X within 1 and differ in Y by more than 100 DAC units (a
            // 0.01 pitch is about 655), so the scan lines run along Y.
            Assert.InRange(points[1].X, points[0].X - 1, points[0].X + 1);
            Assert.True(Math.Abs(points[1].Y - points[0].Y) > 100);
        }

        [Fact]
        public void RectangleTimingBeforeAnyRenderIsThatOfTheRender()
        {
            MyPatternRectangle rectangle = Rectangle(30.0);

            // The loop time is taken before the first render and must equal the render's summed
            // dwell units times the resolution.
            double loopTime = rectangle.GetLoopTime();
            Assert.Equal(Resolution, rectangle.GetDwellTimeResolution());
            PatternPoint[] points = Points(rectangle.Render());
            Assert.Equal(points.Sum(p => p.DwellTime) * Resolution, loopTime, 12);
            // With a single dwell time, the minimum and maximum are both 1e-6.
            Assert.Equal(1e-6, rectangle.GetMinDwellTime());
            Assert.Equal(1e-6, rectangle.GetMaxDwellTime());
        }

        [Fact]
        public void RectangleDacBoundingBoxIsTheRectangleWhateverTheAngle()
        {
            Rectangle box = Rectangle(30.0).GetDacBoundingBox();

            // At 30 degrees this is Rectangle(16383, 16383, 32768, 16384), the unturned rectangle.
            Assert.Equal(new Rectangle(ToDac(0.25f), ToDac(0.25f), ToDac(0.75f) - ToDac(0.25f), ToDac(0.5f) - ToDac(0.25f)), box);
        }

        [Fact]
        public void RectangleCloneKeepsItsParametersAndPoints()
        {
            MyPatternRectangle rectangle = Rectangle(30.0);
            // The value changed after construction is what the clone must carry, not the
            // constructor's 0.01.
            rectangle.PitchLine = 0.02;

            MyPatternRectangle clone = (MyPatternRectangle)rectangle.Clone();
            // Setting the same properties leaves only the shape's own parameters to decide the
            // comparison.
            clone.RenderingProperties = rectangle.RenderingProperties;

            Assert.Equal(rectangle.Rectangle, clone.Rectangle);
            Assert.Equal(0.02, clone.PitchLine);
            Assert.Equal(rectangle.PitchFrame, clone.PitchFrame);
            Assert.Equal(rectangle.DwellTime, clone.DwellTime);
            Assert.Equal(30.0, clone.ScanAngle);
            Assert.Equal(Points(rectangle.Render()), Points(clone.Render()));
        }

        #endregion
    }
}
