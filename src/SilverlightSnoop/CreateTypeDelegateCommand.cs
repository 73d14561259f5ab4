/*
 * A command that creates an instance of an assembly type chosen in the snoop UI and hands the
 * result to ObjectCreated subscribers. It can run only when its parameter is a XapAssemblyType.
 * Creation is queued on the UI dispatcher. Any failure is reported in a message box that gives the
 * type name and then one line for each exception in the inner-exception chain.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Text;

namespace SilverlightSnoop
{
    public class CreateTypeDelegateCommand : AbstractDelegateCommand
    {
        #region events
        public event OnObjectCreatedEvent ObjectCreated;
        #endregion
        #region Command overrides
        protected override bool CanExecute(object param)
        {
            return param is XapAssemblyType;
        }
        protected override void Execute(object param)
        { // Performing this in the backgroundworker was causing problems. 
            // Doing it in the dispatcher, combined with the BeginInvoke call in create seems to fix it. 
            // Not sure why.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    XapAssemblyType type = (XapAssemblyType)param;
                    // The returned element is a hosting control that wraps the new instance, not
                    // the instance itself.
                    UIElement newObj = type.GetNewTypeInstance();

                    // With no subscriber, the created element is simply dropped.
                    if (ObjectCreated != null)
                        ObjectCreated(this, newObj);
                }
                catch (Exception e)
                {
                    StringBuilder stb = new StringBuilder();
                    stb.AppendLine(string.Format("Could not create an instance of {0}. The following exceptions occured:", (param as XapAssemblyType).Name));
                    stb.AppendLine();
                    // Follows InnerException from the outermost exception down, so every nested
                    // failure gets its own line in order.
                    Exception currentE = e;
                    while (currentE != null)
                    {
                        stb.AppendLine(string.Format("Exception: {0}", currentE.Message));
                        currentE = currentE.InnerException;
                    }
                    MessageBox.Show(stb.ToString());
                }
            });
        }
        #endregion
    }
}
