// Stand-in for Microsoft.Expression.Shapes.Arc of the Blend SDK assembly Microsoft.Expression.Drawing,
// which no registry here serves. It holds only what the launcher uses: an arc shape and the XAML
// namespace that names it.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    /// <summary>
    /// A ring segment that fills the space it is given, from StartAngle to EndAngle in degrees,
    /// clockwise with 0 at the top, ArcThickness wide from the outer edge inwards.
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(nameof(StartAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(nameof(EndAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(nameof(ArcThickness), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get => (double)GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }

        public double EndAngle
        {
            get => (double)GetValue(EndAngleProperty);
            set => SetValue(EndAngleProperty, value);
        }

        public double ArcThickness
        {
            get => (double)GetValue(ArcThicknessProperty);
            set => SetValue(ArcThicknessProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// With no thickness the arc is a line along the outer edge; a sweep of 360 degrees or more
        /// stops just short of the full circle, which one arc segment can't draw.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                double outerX = Math.Max(0, (RenderSize.Width - StrokeThickness) / 2);
                double outerY = Math.Max(0, (RenderSize.Height - StrokeThickness) / 2);
                double thickness = Math.Min(Math.Max(0, ArcThickness), Math.Min(outerX, outerY));
                double sweep = Math.Min(Math.Abs(EndAngle - StartAngle), 359.999) * Math.Sign(EndAngle - StartAngle);
                Point centre = new Point(RenderSize.Width / 2, RenderSize.Height / 2);

                var figure = new PathFigure { StartPoint = PointAt(centre, outerX, outerY, StartAngle) };
                figure.Segments.Add(ArcTo(centre, outerX, outerY, StartAngle + sweep, sweep, sweep > 0));
                if (thickness > 0)
                {
                    figure.Segments.Add(new LineSegment(PointAt(centre, outerX - thickness, outerY - thickness, StartAngle + sweep), true));
                    figure.Segments.Add(ArcTo(centre, outerX - thickness, outerY - thickness, StartAngle, sweep, sweep < 0));
                    figure.IsClosed = true;
                }
                figure.IsFilled = thickness > 0;

                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                return geometry;
            }
        }

        private static ArcSegment ArcTo(Point centre, double radiusX, double radiusY, double angle, double sweep, bool clockwise)
        {
            return new ArcSegment(PointAt(centre, radiusX, radiusY, angle), new Size(radiusX, radiusY), 0, Math.Abs(sweep) > 180,
                clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true);
        }

        private static Point PointAt(Point centre, double radiusX, double radiusY, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(centre.X + radiusX * Math.Sin(radians), centre.Y - radiusY * Math.Cos(radians));
        }
    }
}
