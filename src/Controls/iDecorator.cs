/*
 * Draws a speech-bubble shape behind a single child. The child sits inside padding, and OnRender
 * fills a rounded body that has a curved tail at one bottom corner. Direction picks the side and
 * colour: true gives a green bubble with its tail at the bottom right, false a blue bubble with
 * its tail at the bottom left. MeasureOverride adds the padding and enforces a minimum height of
 * 35, rewriting the vertical padding so ArrangeOverride centres the child. The geometry is rebuilt
 * from ActualWidth and ActualHeight on every render.
 */
namespace PhoneBrowseUI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class iDecorator : Decorator
    {
        /// <summary>
        /// Mutable: MeasureOverride may overwrite Top and Bottom, and ArrangeOverride reads the
        /// updated values. WPF measures before it arranges, and the rewritten values carry over
        /// into later measures.
        /// </summary>
        private Thickness padding = new Thickness(25.0, 6.0, 25.0, 6.0);
        /// <summary>
        /// Defaults to true. AffectsRender makes any change to this property trigger OnRender,
        /// which redraws the bubble with the other tail side and colour.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(bool), typeof(iDecorator), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(iDecorator.OnDirectionPropertyChangedCallback)));

        /// <summary>
        /// Places the child at its desired size, offset by the left and top padding, and claims the
        /// whole arrangeSize. ActualWidth and ActualHeight, and so the drawn bubble, therefore
        /// match the arranged slot rather than the child.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (base.Child != null)
            {
                base.Child.Arrange(new Rect(new Point(this.padding.Left, this.padding.Top), base.Child.DesiredSize));
            }
            return arrangeSize;
        }

        /// <summary>
        /// Builds one figure that starts on the bottom edge and returns to its start point. The
        /// body corners have radius 17, and the body is inset 6.375 from each side so the tail can
        /// reach the control's edge. left=true puts the tail tip at (0, h-2.125); false puts it at
        /// (w, h-2.125). Returns null when there is no child.
        /// </summary>
        private Geometry CreateGeometryTailAtRight(bool left)
        {
            PathGeometry geometry = null;
            if (base.Child != null)
            {
                geometry = new PathGeometry();
                double actualWidth = base.ActualWidth;
                double actualHeight = base.ActualHeight;
                double num3 = 17.0;
                // The body inset is 3*17/8 = 6.375; the tail uses this strip between the body and
                // the control edge.
                double num4 = (3.0 * num3) / 8.0;
                PathFigure figure = new PathFigure {
                    StartPoint = new Point(num4 + num3, actualHeight)
                };
                if (left)
                {
                    // 0.293 is 1 - cos 45°, so this point lies halfway round a radius-17 corner
                    // arc. From there the next arc sweeps out to the tail tip, and the one after
                    // comes back in to the body's left side at height h-17.
                    ArcSegment segment = new ArcSegment {
                        Point = new Point(num4 + (num3 * 0.293), actualHeight - (num3 * 0.293)),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    // The wider ellipse (25.5 by 42.5) gives the tail's outer curve a flatter
                    // sweep than the corner arcs.
                    ArcSegment segment2 = new ArcSegment {
                        Point = new Point(0.0, actualHeight - (num3 / 8.0)),
                        Size = new Size((3.0 * num3) / 2.0, (5.0 * num3) / 2.0),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    ArcSegment segment3 = new ArcSegment {
                        Point = new Point(num4, actualHeight - num3),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Counterclockwise
                    };
                    LineSegment segment4 = new LineSegment {
                        Point = new Point(num4, num3)
                    };
                    ArcSegment segment5 = new ArcSegment {
                        Point = new Point(num3 + num4, 0.0),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment6 = new LineSegment {
                        Point = new Point((actualWidth - num3) - num4, 0.0)
                    };
                    ArcSegment segment7 = new ArcSegment {
                        Point = new Point(actualWidth - num4, num3),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment8 = new LineSegment {
                        Point = new Point(actualWidth - num4, actualHeight - num3)
                    };
                    ArcSegment segment9 = new ArcSegment {
                        Point = new Point((actualWidth - num3) - num4, actualHeight),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment10 = new LineSegment {
                        Point = new Point(num4 + num3, actualHeight)
                    };
                    figure.Segments.Add(segment);
                    figure.Segments.Add(segment2);
                    figure.Segments.Add(segment3);
                    figure.Segments.Add(segment4);
                    figure.Segments.Add(segment5);
                    figure.Segments.Add(segment6);
                    figure.Segments.Add(segment7);
                    figure.Segments.Add(segment8);
                    figure.Segments.Add(segment9);
                    figure.Segments.Add(segment10);
                }
                else
                {
                    // The bottom-left corner is a plain rounded arc here; the bottom-right corner
                    // is replaced by the tail below.
                    ArcSegment segment11 = new ArcSegment {
                        Point = new Point(num4, actualHeight - num3),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment12 = new LineSegment {
                        Point = new Point(num4, num3)
                    };
                    ArcSegment segment13 = new ArcSegment {
                        Point = new Point(num3 + num4, 0.0),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment14 = new LineSegment {
                        Point = new Point((actualWidth - num3) - num4, 0.0)
                    };
                    ArcSegment segment15 = new ArcSegment {
                        Point = new Point(actualWidth - num4, num3),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment16 = new LineSegment {
                        Point = new Point(actualWidth - num4, actualHeight - num3)
                    };
                    // The tail tip sits on the right edge, 17/8 = 2.125 above the bottom. The
                    // following arc comes back in through the 45° point of the corner, mirroring
                    // the left-tail branch.
                    ArcSegment segment17 = new ArcSegment {
                        Point = new Point(actualWidth, actualHeight - (num3 / 8.0)),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Counterclockwise
                    };
                    ArcSegment segment18 = new ArcSegment {
                        Point = new Point((actualWidth - num4) - (num3 * 0.293), actualHeight - (num3 * 0.293)),
                        Size = new Size((3.0 * num3) / 2.0, (5.0 * num3) / 2.0),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    ArcSegment segment19 = new ArcSegment {
                        Point = new Point((actualWidth - num3) - num4, actualHeight),
                        Size = new Size(num3, num3),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    LineSegment segment20 = new LineSegment {
                        Point = new Point(num4 + num3, actualHeight)
                    };
                    figure.Segments.Add(segment11);
                    figure.Segments.Add(segment12);
                    figure.Segments.Add(segment13);
                    figure.Segments.Add(segment14);
                    figure.Segments.Add(segment15);
                    figure.Segments.Add(segment16);
                    figure.Segments.Add(segment17);
                    figure.Segments.Add(segment18);
                    figure.Segments.Add(segment19);
                    figure.Segments.Add(segment20);
                }
                geometry.Figures.Add(figure);
            }
            return geometry;
        }

        public bool Direction
        {
            get
            {
                return (bool) base.GetValue(DirectionProperty);
            }
            set
            {
                base.SetValue(DirectionProperty, value);
            }
        }

        /// <summary>
        /// Measures the child in the constraint minus the padding, with each side clamped at 0,
        /// then adds the padding back to the child's desired size. Returns a zero size when there
        /// is no child.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size;
            size = new Size();
            if (base.Child != null)
            {
                base.Child.Measure(new Size(System.Math.Max(0.0, constraint.Width - this.padding.Left - this.padding.Right), System.Math.Max(0.0, constraint.Height - this.padding.Top - this.padding.Bottom)));
                size.Width = base.Child.DesiredSize.Width + this.padding.Left + this.padding.Right;
                size.Height = base.Child.DesiredSize.Height + this.padding.Top + this.padding.Bottom;
                // Worked example: a child 20 high gives 20+6+6 = 32, which is under 35. The height
                // becomes 35 and both Top and Bottom become (35-20)/2 = 7.5. Left and Right stay
                // at 25.
                if (size.Height < 35.0)
                {
                    size.Height = 35.0;
                    this.padding.Bottom = (size.Height - base.Child.DesiredSize.Height) / 2.0;
                    this.padding.Top = this.padding.Bottom;
                }
            }
            return size;
        }

        /// <summary>
        /// Draws only when there is a child. The pen is transparent, so only the fill is visible.
        /// The geometry is built at render time, so it follows the current ActualWidth and
        /// ActualHeight.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (base.Child != null)
            {
                Geometry geometry = null;
                Brush brush = null;
                Pen pen = new Pen {
                    Brush = new SolidColorBrush(Colors.Transparent),
                    Thickness = 1.0
                };
                if (this.Direction)
                {
                    // Direction true asks for the tail on the right, so it passes left=false.
                    geometry = this.CreateGeometryTailAtRight(false);
                    brush = new SolidColorBrush {
                        Color = Color.FromRgb(0x48, 0xc9, 0x36)
                    };
                }
                else
                {
                    geometry = this.CreateGeometryTailAtRight(true);
                    brush = new SolidColorBrush {
                        Color = Color.FromRgb(0x38, 0xa6, 0xf9)
                    };
                }
                dc.DrawGeometry(brush, pen, geometry);
            }
        }

        public static void OnDirectionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
