/*
 * Hooks the application's startup, exit and unhandled-exception events in the constructor. At
 * startup it shows the snoop main page as the root visual. On an unhandled exception it swaps the
 * root visual for a crash page that shows the exception message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace AGBeltavikInjector
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new SilverlightSnoop.MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            CrashPage crash = new CrashPage();
            this.RootVisual = crash;
            // The page is made the root visual before the message is set, and CrashPage fills its
            // text box only if that box already exists.
            crash.CrashDetails = e.ExceptionObject.Message;
            // Marking the exception handled keeps the application running, so the crash page stays
            // on screen.
            e.Handled = true;

        }
    }
}
