// Stand-in for the scanning host's SDK: the pattern base classes and what a render hands back.
using System.Drawing;

namespace Rendario.Imaging.Scanning
{
    /// <summary>
    /// Base of every pattern the host renders.
    /// </summary>
    public abstract class Pattern
    {
        #region Properties

        /// <summary>
        /// Rendering properties the host sets before it asks for a render.
        /// </summary>
        public PatternRenderingProperties RenderingProperties { get; set; }

        /// <summary>
        /// Acquisition update interval in seconds.
        /// </summary>
        public double AcquisitionUpdateInterval { get; set; }

        /// <summary>
        /// Gate pulse switch.
        /// </summary>
        public bool EnableGatePulse { get; set; }

        #endregion

        #region Methods

        public abstract PatternValidationResult Validate();
        public abstract ScanDefinition Render();
        public abstract double GetLoopTime();
        public abstract double GetDwellTimeResolution();
        public abstract double GetMinDwellTime();
        public abstract double GetMaxDwellTime();
        public abstract Rectangle GetDacBoundingBox();
        public abstract Pattern Clone();

        protected PatternValidationResult CreatePatternValidationResult(bool valid, string description)
        {
            return new PatternValidationResult(valid, description);
        }

        protected ScanDefinition CreateScanDefinition(SubPatternCollection subPatternCollection,
                                                      SynchronizationSourceType synchronizationSource,
                                                      int gatePulseIdle,
                                                      int acquisitionUpdateInterval,
                                                      bool firstSwitch,
                                                      bool secondSwitch)
        {
            return new ScanDefinition(subPatternCollection, synchronizationSource, gatePulseIdle,
                                      acquisitionUpdateInterval, firstSwitch, secondSwitch);
        }

        #endregion
    }

    /// <summary>
    /// Base of the pattern shapes written outside the host.
    /// </summary>
    public abstract class ManagedPatternShape : Pattern
    {
    }

    /// <summary>
    /// Outcome of a validation.
    /// </summary>
    public class PatternValidationResult
    {
        public PatternValidationResult(bool valid, string description)
        {
            Valid = valid;
            Description = description;
        }

        public bool Valid { get; }
        public string Description { get; }
    }

    /// <summary>
    /// Source the scan waits for.
    /// </summary>
    public enum SynchronizationSourceType
    {
        None
    }

    /// <summary>
    /// What a render hands to the scan generator, as it was made.
    /// </summary>
    public class ScanDefinition
    {
        public ScanDefinition(SubPatternCollection subPatternCollection,
                              SynchronizationSourceType synchronizationSource,
                              int gatePulseIdle,
                              int acquisitionUpdateInterval,
                              bool firstSwitch,
                              bool secondSwitch)
        {
            SubPatternCollection = subPatternCollection;
            SynchronizationSource = synchronizationSource;
            GatePulseIdle = gatePulseIdle;
            AcquisitionUpdateInterval = acquisitionUpdateInterval;
            FirstSwitch = firstSwitch;
            SecondSwitch = secondSwitch;
        }

        public SubPatternCollection SubPatternCollection { get; }
        public SynchronizationSourceType SynchronizationSource { get; }

        /// <summary>
        /// Gate pulse idle time in dwell units.
        /// </summary>
        public int GatePulseIdle { get; }

        /// <summary>
        /// Acquisition update interval in dwells.
        /// </summary>
        public int AcquisitionUpdateInterval { get; }

        /// <summary>
        /// The two switches the callers pass last; what they turn on is the host's matter.
        /// </summary>
        public bool FirstSwitch { get; }
        public bool SecondSwitch { get; }
    }
}
