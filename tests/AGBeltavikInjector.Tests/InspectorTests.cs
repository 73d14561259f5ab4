/*
 * Checks the visual tree inspector on the main page. It checks that its list of VisualStructure
 * nodes mirrors the element tree, and that the list is rebuilt after a change, on Refresh or for a
 * new VisualRoot, but kept otherwise. It checks that selecting a node draws an outline popup over
 * the element, and that InspectorHelpers finds an element by hash code and places it by summing
 * margins. The properties below look each control up by name on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SilverlightSnoop;
using VisualTreeInspector;
using Xunit;

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// The visual tree inspector of the main page's right column.
    /// </summary>
    public class InspectorTests : PluginTests
    {
        private Inspector Inspector
        {
            get { return (Inspector)Page.FindName("inspectorGadget"); }
        }

        private TreeView Tree
        {
            get { return (TreeView)Inspector.FindName("TreeV"); }
        }

        private List<VisualStructure> Shown
        {
            get { return (List<VisualStructure>)Tree.ItemsSource; }
        }

        [Fact]
        public void TheTreeFollowsTheElementsAndLeavesTheInspectorOut()
        {
            // The list is null until the inspector first fills it, so the test waits for it.
            RunUntil(() => Shown != null);
            List<VisualStructure> first = Shown;
            VisualStructure root = first[0];
            Assert.Equal("LayoutRoot", root.Name);
            Assert.Equal(new[] { "Button", "TreeView", "TabControl" }, root.Children.Select(c => c.Type.Split('.').Last()));
            // TotalChildren counts all descendants: if the three children held 2, 5 and 0, the
            // root would give 3 + 7 = 10.
            Assert.Equal(3 + root.Children.Sum(c => c.TotalChildren), root.TotalChildren);
            Assert.Equal(1, root.Children[1].TotalItems);

            _Host.Run(TimeSpan.FromSeconds(1.2));
            // With no change to the elements, the same list instance is kept.
            Assert.Same(first, Shown);
            Tabs.Items.Add(new TabItem { Content = new Sample() });
            RunUntil(() => Shown != first);
            Assert.Equal(1, Shown[0].Children[2].TotalItems);
            // The path is TabControl, its single item, then that item's content.
            Assert.Equal(typeof(Sample).FullName, Shown[0].Children[2].Children[0].Children[0].Type);

            first = Shown;
            _Host.Click(Find<Button>(Inspector, b => "Refresh".Equals(b.Content)));
            _Host.Run(TimeSpan.FromMilliseconds(100));
            Assert.NotSame(first, Shown);

            Inspector.VisualRoot = Tabs;
            _Host.Run(TimeSpan.FromMilliseconds(100));
            Assert.Equal("tabCurrentXAPs", Shown[0].Name);
        }

        [Fact]
        public void SelectingANodeOutlinesItsElement()
        {
            Select("AGBeltavikInjector.AppHost");
            ClickCreate();
            // The only element 8 wide is the tab's close button.
            Button close = Find<Button>(Page, b => b.Width == 8);
            Func<TreeViewItem> node = () => Find<TreeViewItem>(Tree, i => ((VisualStructure)i.DataContext).HashCode == close.GetHashCode());
            RunUntil(() => node() != null);

            node().IsSelected = true;

            VisualStructure selected = Assert.IsType<VisualStructure>(Inspector.SelectedItem);
            Assert.Equal(8.0, selected.Properties.Single(p => p.Name == "Width").Value);
            // The outline is an 8x8 Border in a popup at 4,4, the size and absolute position of
            // the button.
            Assert.Contains("Popup at 4,4\n  Border [8x8]", _Host.Screen().Replace("\r", ""));
        }

        [Fact]
        public void ElementsAreFoundByHashCodeAndPlacedByTheirMargins()
        {
            Button button = new Button { Margin = new Thickness(4) };
            Border border = new Border { Margin = new Thickness(10, 20, 0, 0), Child = button };
            Tabs.Items.Add(new TabItem { Content = border });

            Assert.Same(button, InspectorHelpers.FindElementByHashCode(Page, button.GetHashCode()));
            // The search only goes down from the given root, so the page is not found under the
            // border.
            Assert.Null(InspectorHelpers.FindElementByHashCode(border, Page.GetHashCode()));
            Point position = InspectorHelpers.GetPositionAbsolute(button);
            // The position adds the margins on the way up: 10 + 4 and 20 + 4.
            Assert.Equal(new Point(14, 24), position);
        }
    }
}
