// Stand-in for the scanning host's SDK: pattern points, sub-patterns and rendering properties.
using System.Collections.Generic;
using System.Drawing;

namespace Rendario.Imaging.Scanning
{
    /// <summary>
    /// One point of the scan generator, in DAC units.
    /// </summary>
    public struct PatternPoint
    {
        public ushort X;
        public ushort Y;
        public ushort DwellTime;
        public byte Bits;
        public byte Reserved;
    }

    /// <summary>
    /// A fixed number of points, written in place through the indexer.
    /// </summary>
    public class PatternPointList
    {
        private readonly PatternPoint[] m_points;

        public PatternPointList(int count)
        {
            m_points = new PatternPoint[count];
        }

        public int Count
        {
            get
            {
                return m_points.Length;
            }
        }

        public ref PatternPoint this[int index]
        {
            get
            {
                return ref m_points[index];
            }
        }
    }

    /// <summary>
    /// A point list with where and how often the scan generator plays it.
    /// </summary>
    public class SubPattern
    {
        public SubPattern(PatternPointList points, int bufferIndex, int delayX, int delayY, int repetitions)
        {
            Points = points;
            BufferIndex = bufferIndex;
            DelayX = delayX;
            DelayY = delayY;
            Repetitions = repetitions;
        }

        public PatternPointList Points { get; }
        public int BufferIndex { get; }
        public int DelayX { get; }
        public int DelayY { get; }
        public int Repetitions { get; }
    }

    /// <summary>
    /// The sub-patterns of one scan, with their image rectangle and dwell base.
    /// </summary>
    public class SubPatternCollection
    {
        private readonly List<SubPattern> m_subPatterns = new List<SubPattern>();

        public Rectangle ImageRectangle { get; set; }

        /// <summary>
        /// Seconds of one dwell unit.
        /// </summary>
        public double DwellTimeBase { get; set; }

        public int Count
        {
            get
            {
                return m_subPatterns.Count;
            }
        }

        public SubPattern this[int index]
        {
            get
            {
                return m_subPatterns[index];
            }
        }

        public void Add(PatternPointList points, int bufferIndex, int delayX, int delayY, int repetitions)
        {
            m_subPatterns.Add(new SubPattern(points, bufferIndex, delayX, delayY, repetitions));
        }
    }

    /// <summary>
    /// How the host generates a pattern.
    /// </summary>
    public enum PatternGenerationStrategy
    {
        Default
    }

    /// <summary>
    /// A DAC range of one axis.
    /// </summary>
    public struct PatternRange
    {
        public PatternRange(int begin, int end)
        {
            Begin = begin;
            End = end;
        }

        public int Begin { get; }
        public int End { get; }
    }

    /// <summary>
    /// Alignment of one axis: the DAC range that relative units 0 to 1 span.
    /// </summary>
    public class PatternAlignment
    {
        public PatternAlignment(PatternRange range)
        {
            Range = range;
        }

        public PatternRange Range { get; }
    }

    /// <summary>
    /// The host's settings for rendering a pattern; times in seconds.
    /// </summary>
    public class PatternRenderingProperties
    {
        public PatternRenderingProperties(double targetDwellTimeResolution,
                                          double gatePulseIdleTime,
                                          double preBlankingTime,
                                          double postBlankingTime,
                                          double patternStartAsymmetryTime,
                                          PatternGenerationStrategy generationStrategy,
                                          PatternAlignment patternAlignmentsX,
                                          PatternAlignment patternAlignmentsY)
        {
            TargetDwellTimeResolution = targetDwellTimeResolution;
            GatePulseIdleTime = gatePulseIdleTime;
            PreBlankingTime = preBlankingTime;
            PostBlankingTime = postBlankingTime;
            PatternStartAsymmetryTime = patternStartAsymmetryTime;
            GenerationStrategy = generationStrategy;
            PatternAlignmentsX = patternAlignmentsX;
            PatternAlignmentsY = patternAlignmentsY;
        }

        public double TargetDwellTimeResolution { get; }
        public double GatePulseIdleTime { get; }
        public double PreBlankingTime { get; }
        public double PostBlankingTime { get; }
        public double PatternStartAsymmetryTime { get; }
        public PatternGenerationStrategy GenerationStrategy { get; }
        public PatternAlignment PatternAlignmentsX { get; }
        public PatternAlignment PatternAlignmentsY { get; }
    }
}
