/*
 * Creates an instance of a given type through its parameterless constructor and shows it as this
 * control's content; an instance that is not a UIElement leaves the content null.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace AGBeltavikInjector
{
    public partial class AppHost : UserControl
    {
        public AppHost()
        {
            InitializeComponent();
        }

        public void Boot(Type toCreate)
        {
            object newInst = Activator.CreateInstance(toCreate);
            this.Content = newInst as UIElement;
        }
    }
}
