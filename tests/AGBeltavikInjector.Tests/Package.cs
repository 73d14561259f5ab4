using System;
using System.Windows;

namespace AGBeltavikInjector.Tests
{
    /// <summary>
    /// The types that the test assembly adds to the package, and its app.xaml uses.
    /// </summary>
    public class Resource
    {
    }

    public class Sample : FrameworkElement
    {
        public string this[int index]
        {
            get { return null; }
        }
    }

    public class Throwing : FrameworkElement
    {
        public Throwing()
        {
            throw new InvalidOperationException("not made");
        }
    }
}
