/*
 * Parses the command line into a line or a rectangle pattern, gives it fixed rendering properties,
 * then validates and renders it. It prints the first sub-pattern's point count and end points, the
 * scan settings, the shape's timing and its DAC box. A clone is then rendered with the same
 * properties and compared point by point with the original. Any exception thrown inside the try
 * block has its message printed and makes Main return 1; success returns 0.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using Rendario.Imaging.Scanning;
using Rendario.Imaging.Scanning.MyManagedPatternShape;

namespace PatternShapes.Example
{
    /// <summary>
    /// Does the scanning host's part: holds its rendering properties, makes a shape from the
    /// arguments, validates and renders it and prints what came back.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: line BX BY EX EY PITCH DWELL | rectangle X Y WIDTH HEIGHT PITCHLINE PITCHFRAME DWELL ANGLE";

        public static int Main(string[] args)
        {
            // Output of doubles then uses a dot whatever the machine's locale; parsing passes
            // InvariantCulture on its own.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // One alignment serves both axes, spanning relative 0 to 1 onto DAC 0 to 65535.
            PatternAlignment alignment = new PatternAlignment(new PatternRange(0, 65535));
            // Resolution 25 ns, gate pulse idle 1 µs, no pre or post blanking and no start
            // asymmetry; a 1 µs dwell thus comes to 1e-6 / 25e-9 = 40 dwell units.
            PatternRenderingProperties properties = new PatternRenderingProperties(25e-9, 1e-6, 0.0, 0.0, 0.0,
                                                                                   PatternGenerationStrategy.Default,
                                                                                   alignment, alignment);
            try
            {
                Pattern shape = CreateShape(args);
                shape.RenderingProperties = properties;
                // The result is only printed: an invalid shape still goes on to Render, and for
                // the rectangle that throws "Pattern not valid " plus the description, which the
                // catch prints.
                PatternValidationResult validation = shape.Validate();
                Console.WriteLine("valid: {0} {1}", validation.Valid, validation.Description);

                ScanDefinition definition = shape.Render();
                PatternPointList points = definition.SubPatternCollection[0].Points;
                Console.WriteLine("points: {0}", points.Count);
                Console.WriteLine("first point: {0}", Describe(points[0]));
                Console.WriteLine("last point: {0}", Describe(points[points.Count - 1]));
                Console.WriteLine("image rectangle: {0}", definition.SubPatternCollection.ImageRectangle);
                Console.WriteLine("gate pulse idle: {0} dwell units", definition.GatePulseIdle);
                Console.WriteLine("acquisition update interval: {0} dwells", definition.AcquisitionUpdateInterval);
                Console.WriteLine("DAC bounding box: {0}", shape.GetDacBoundingBox());
                Console.WriteLine("loop time: {0} s", shape.GetLoopTime());
                Console.WriteLine("dwell resolution: {0} s", shape.GetDwellTimeResolution());
                Console.WriteLine("dwell: {0} s to {1} s", shape.GetMinDwellTime(), shape.GetMaxDwellTime());

                // The properties are assigned again so the comparison does not depend on Clone
                // carrying them over.
                Pattern clone = shape.Clone();
                clone.RenderingProperties = properties;
                PatternPointList clonePoints = clone.Render().SubPatternCollection[0].Points;
                // The counts are checked first so the index stays in range; points are compared
                // only through the fields Describe prints.
                bool same = (clonePoints.Count == points.Count) &&
                            Enumerable.Range(0, points.Count).All(i => Describe(clonePoints[i]) == Describe(points[i]));
                Console.WriteLine("clone renders the same points: {0}", same);
                return 0;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                return 1;
            }
        }

        private static Pattern CreateShape(string[] args)
        {
            double[] values = args.Skip(1).Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            // Seven arguments are the name plus BX BY EX EY PITCH DWELL.
            if ((args.Length == 7) && (args[0] == "line"))
            {
                MyManagedPatternShape line = new MyManagedPatternShape();
                line.Begin = new PointF((float)values[0], (float)values[1]);
                line.End = new PointF((float)values[2], (float)values[3]);
                line.Pitch = values[4];
                line.DwellTime = values[5];
                return line;
            }
            // Nine arguments are the name plus eight values, passed in Usage order: the rectangle,
            // pitch line, pitch frame, dwell and angle.
            if ((args.Length == 9) && (args[0] == "rectangle"))
            {
                return new MyPatternRectangle(new RectangleF((float)values[0], (float)values[1], (float)values[2], (float)values[3]),
                                              values[4], values[5], values[6], values[7]);
            }
            // Main's catch prints this usage text and returns 1.
            throw new ArgumentException(Usage);
        }

        private static string Describe(PatternPoint point)
        {
            // Bits print as two hex digits, so a value of 1 shows as 0x01.
            return string.Format("X={0} Y={1} dwell={2} bits=0x{3:X2}", point.X, point.Y, point.DwellTime, point.Bits);
        }
    }
}
