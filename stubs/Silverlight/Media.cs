// Stand-in for Silverlight's media types: the visual tree walk, brushes, colours and transforms.
// Nothing is drawn.
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            FrameworkElement element = reference as FrameworkElement;
            return element == null ? 0 : element.VisualChildren().Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).VisualChildren().ElementAt(childIndex);
        }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    /// <summary>
    /// A translation: the only transform that the element tree gives.
    /// </summary>
    public struct Matrix
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public Point Transform(Point point)
        {
            return new Point(point.X + OffsetX, point.Y + OffsetY);
        }
    }

    public abstract class GeneralTransform
    {
        public abstract Point Transform(Point point);
    }

    public class MatrixTransform : GeneralTransform
    {
        public Matrix Matrix { get; set; }

        public override Point Transform(Point point)
        {
            return Matrix.Transform(point);
        }
    }
}

// Silverlight namespaces that the application's files name in a using directive and take nothing
// from: each holds one type of Silverlight's so that the directive compiles.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
    }
}

namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}
