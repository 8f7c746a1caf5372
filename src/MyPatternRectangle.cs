using System.Drawing;
using System.Drawing.Drawing2D;

namespace Rendario.Imaging.Scanning.MyManagedPatternShape
{
    /// <summary>
    /// Describes a rectangle as a four-corner polygon and hands rendering, validation and timing to
    /// it, adding rotation about the rectangle centre.
    /// </summary>
    public class MyPatternRectangle : ManagedPatternShape
    {
        private PatternPolygon m_polygon;
        private RectangleF m_rectangle;
        private double m_angle;

        /// <summary>
        /// Private constructor.
        /// </summary>
        private MyPatternRectangle() { }

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="rectangle">Rectangle</param>
        /// <param name="pitchLine">Line pitch</param>
        /// <param name="pitchFrame">Frame pitch</param>
        /// <param name="dwellTime">Dwell time</param>
        /// <param name="angle">Angle</param>
        public MyPatternRectangle(RectangleF rectangle, 
                                  double pitchLine,
	                              double pitchFrame,
			                      double dwellTime,
			                      double angle)
        {
            // copy the rectangle
            m_rectangle = rectangle;

            // determine rectangle corner points
            PointF[] list = new PointF[] 
            {
                new PointF(m_rectangle.Left, m_rectangle.Top),
                new PointF(m_rectangle.Right, m_rectangle.Top),
                new PointF(m_rectangle.Right, m_rectangle.Bottom),
                new PointF(m_rectangle.Left, m_rectangle.Bottom)
            };

            // instantiate the polygon retrieved by the first three corner points
            m_polygon = new PatternPolygon(list[0],
                                            list[1],
                                            list[2],
                                            pitchLine,
                                            pitchFrame,
                                            dwellTime);
            // insert forth corner point
            m_polygon.AddPoint(list[3]);
            
            // store angle
            m_angle = angle;
        }

        #region Overrides

        /// <summary>
        /// Clones the pattern.
        /// </summary>
        public override Pattern Clone()
        {
            // The clone is rebuilt from the stored rectangle, pitches and begin dwell, so only
            // those values and the angle carry over; its rendering properties are not copied.
            return new MyPatternRectangle(m_rectangle,
                                         m_polygon.ScanStrategy.PitchX, 
                                         m_polygon.ScanStrategy.PitchY, 
                                         m_polygon.BeginDwellTime, 
                                         m_angle);
        }

        /// <summary>
        /// Returns the dwell time resolution.
        /// </summary>
        public override double GetDwellTimeResolution()
        {
            // call polygon
            UpdatePolygon();
            return m_polygon.GetDwellTimeResolution();
        }

        /// <summary>
        /// Returns the acquisition loop time.
        /// </summary>
        public override double GetLoopTime()
        {
            // call polygon
            UpdatePolygon();
            return m_polygon.GetLoopTime();
        }

        /// <summary>
        /// Returns the maximum dwell time.        
        /// </summary>
        public override double GetMaxDwellTime()
        {
            // call polygon
            return m_polygon.GetMaxDwellTime();
        }

        /// <summary>
        /// Returns the minimum dwell time.
        /// </summary>
        public override double GetMinDwellTime()
        {
            // call polygon
            return m_polygon.GetMinDwellTime();
        }

        /// <summary>
        /// Returns the bounding box of all pattern shapes for cropping/rendering (raw unit).
        /// </summary>
        public override Rectangle GetDacBoundingBox()
        {
            // call polygon
            UpdatePolygon();

            // return bounding box
            return m_polygon.GetDacBoundingBox();
        }

        /// <summary>
        /// Renders the pattern to pattern definition.
        /// </summary>
        public override ScanDefinition Render()
        {
            // call polygon
            UpdatePolygon();

            // return pattern definition
            return m_polygon.Render();
        }

        /// <summary>
        /// Updates or creates the pattern polygon.
        /// </summary>
        private void UpdatePolygon()
        {
            // The polygon is refreshed from the current rectangle, angle and rendering properties
            // before each render, bounding box, loop time or dwell resolution, because the property
            // setters only store values.
            m_polygon.RenderingProperties = RenderingProperties;

            // determine rectangle corner points
            PointF[] list = new PointF[] 
            {
                new PointF(m_rectangle.Left, m_rectangle.Top),
                new PointF(m_rectangle.Right, m_rectangle.Top),
                new PointF(m_rectangle.Right, m_rectangle.Bottom),
                new PointF(m_rectangle.Left, m_rectangle.Bottom)
            };

            // calculate rectangle center point
            PointF rotationCenter = new PointF(0.5f * (m_rectangle.Left + m_rectangle.Right),
                                               0.5f * (m_rectangle.Top + m_rectangle.Bottom));

            // rotate by means of transformation 
            Matrix matrix = new Matrix();
            // The corners are rotated by the negative angle here and the transformation matrix
            // below applies the positive angle, so the two rotations cancel when the polygon
            // applies its matrix.
            matrix.RotateAt((float)-m_angle, rotationCenter);
            matrix.TransformPoints(list);
            matrix.Dispose();

            // modify polygon points
            m_polygon.ModifyPoint(0, list[0]);
            // Corner order must match the order used in the constructor, since points are replaced
            // by index 0 to 3.
            m_polygon.ModifyPoint(1, list[1]);
            m_polygon.ModifyPoint(2, list[2]);
            m_polygon.ModifyPoint(3, list[3]);

            Matrix transformationMatrix = new Matrix();
            transformationMatrix.RotateAt((float)m_angle, rotationCenter);
            m_polygon.TransformationMatrix = transformationMatrix;
        }

        /// <summary>
        /// Validates the pattern.
        /// </summary>
        public override PatternValidationResult Validate()
        {
            // validate polygon
            return m_polygon.Validate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the rectangle.
        /// </summary>
        public RectangleF Rectangle
        {
            get
            {
                return m_rectangle;
            }
            set
            {
                // Only the stored rectangle changes here; the polygon corners follow at the next
                // call to UpdatePolygon.
                m_rectangle = value;
            }
        }

        /// <summary>
        /// Gets or sets the pitch between two points on a line.
        /// </summary>
        public double PitchLine
        {
            get
            {
                return m_polygon.ScanStrategy.PitchX;
            }
            set
            {
                // ensure the correct scan strategy
                ScanningStrategyRectangular strategy = new ScanningStrategyRectangular(m_polygon.ScanStrategy);
                // set x pitch
                strategy.PitchX = value;
                // set polygon strategy
                m_polygon.ScanStrategy = strategy;
            }
        }

        /// <summary>
        /// Gets or sets the pitch between two lines.
        /// </summary>
        public double PitchFrame
        {
            get
            {
                return m_polygon.ScanStrategy.PitchY;
            }
            set
            {
                // ensure the correct scan strategy
                ScanningStrategyRectangular strategy = new ScanningStrategyRectangular(m_polygon.ScanStrategy);
                // set y pitch
                strategy.PitchY = value;
                // set polygon strategy
                m_polygon.ScanStrategy = strategy;
            }
        }

        /// <summary>
        /// Gets or sets the dwell time.
        /// </summary>
        public double DwellTime
        {
            get
            {
                return m_polygon.BeginDwellTime;
            }
            set
            {
                // Begin and end dwell are set together so the dwell stays constant across the
                // pattern; the getter reads only the begin value.
                m_polygon.BeginDwellTime = value;
                m_polygon.EndDwellTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the scan angle.
        /// </summary>
        public double ScanAngle
        {
            get
            {
                return m_angle;
            }
            set
            {
                // The angle is used only when UpdatePolygon runs, so a new value takes effect at
                // the next render or bounding box request.
                m_angle = value;
            }
        }
        #endregion
    }
}
