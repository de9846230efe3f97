// Stand-in for the Blend SDK's Arc shape (assembly Microsoft.Expression.Drawing), which no
// registry serves. It holds only what GPUOC_APP's gauge uses: a band drawn inside the element's
// box from StartAngle to EndAngle, in degrees clockwise from 12 o'clock, ArcThickness wide.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public enum UnitType
    {
        /// <summary>
        /// Only Pixel exists here, while the Blend SDK's UnitType also has Percent, which sizes the
        /// thickness relative to the element.
        /// </summary>
        Pixel
    }

    public class Arc : Shape
    {
        // Measure is invalidated too, because Shape keeps its geometry until the next arrange.
        private const FrameworkPropertyMetadataOptions Redraw =
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender;

        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            "StartAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
            "EndAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(90.0, Redraw));

        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(
            "ArcThickness", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));

        public static readonly DependencyProperty ArcThicknessUnitProperty = DependencyProperty.Register(
            "ArcThicknessUnit", typeof(UnitType), typeof(Arc), new FrameworkPropertyMetadata(UnitType.Pixel, Redraw));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public double ArcThickness
        {
            get { return (double)GetValue(ArcThicknessProperty); }
            set { SetValue(ArcThicknessProperty, value); }
        }

        public UnitType ArcThicknessUnit
        {
            get { return (UnitType)GetValue(ArcThicknessUnitProperty); }
            set { SetValue(ArcThicknessUnitProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double start = Math.Min(StartAngle, EndAngle);
                double sweep = Math.Min(Math.Abs(EndAngle - StartAngle), 359.99);
                double outer = Math.Min(RenderSize.Width, RenderSize.Height) / 2;
                // ArcThicknessUnit is never read, so ArcThickness always counts as pixels here
                // whatever unit is set.
                double inner = Math.Max(outer - ArcThickness, 0);
                if (sweep <= 0 || outer <= 0)
                {
                    return Geometry.Empty;
                }
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                bool large = sweep > 180;
                var geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(PointAt(center, outer, start), true, true);
                    context.ArcTo(PointAt(center, outer, start + sweep), new Size(outer, outer), 0, large, SweepDirection.Clockwise, true, false);
                    context.LineTo(PointAt(center, inner, start + sweep), true, false);
                    context.ArcTo(PointAt(center, inner, start), new Size(inner, inner), 0, large, SweepDirection.Counterclockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double radius, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }
}
