using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisualTreeInspector
{
    /// <summary>
    /// There are all sorts of functios that operate on visual trees. They're all put here.
    /// 
    /// </summary>
    public static class InspectorHelpers
    {
        private static Point _Zero = new Point(0, 0);
        public static Point Zero
        {
            get { return _Zero; }
        }

        /// <summary>
        /// Returns the position of the element relative to the application's root visual.
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        public static Point GetPositionAbsolute(FrameworkElement visual)
        {
            GeneralTransform localTransform = visual.TransformToVisual(Application.Current.RootVisual);
            // Transforming the origin gives the element's top-left corner in root coordinates; for
            // example, an element offset by 10 and 20 returns (10, 20).
            Point absPosition = localTransform.Transform(Zero);
            return absPosition;
        }
        /// <summary>
        /// Performs a visual tree traversal, looking for the element that belongs to a certain hashcode.
        /// This allows us to safely prevent leaks in silverlight by not using weakrefs, and NOT whacking out strong 
        /// references when they are no longer need.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        public static DependencyObject FindElementByHashCode(DependencyObject root, int hash)
        {
            // Checks are done depth first with the node before its children, so if two elements
            // share a hash code the first one reached is returned.
            if (root.GetHashCode() == hash)
                return root;

            int count = VisualTreeHelper.GetChildrenCount(root);
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                DependencyObject fndObj = FindElementByHashCode(VisualTreeHelper.GetChild(root, i), hash);
                if (fndObj != null)
                    return fndObj;
            }
            return null;
        }
    }
}
