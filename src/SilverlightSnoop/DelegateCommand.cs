using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;


namespace SilverlightSnoop
{
    /// <summary>
    /// A ICommand interface that allows you to specify your own execute commands and a predicate.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region ctor
        public DelegateCommand() { }
        public DelegateCommand(Action<object> execute) : this(null, execute) { }
        public DelegateCommand(Predicate<object> canExecute, Action<object> execute)
        {
            _CanExecute = canExecute;
            _Execute = execute;
        }
        #endregion
        #region worker
        private BackgroundWorker _Runner;
        #endregion
        #region handlers
        public event EventHandler CanExecuteChanged;
        #endregion
        #region fields
        protected Predicate<object> _CanExecute = null;
        protected Action<object> _Execute = null;
        #endregion
        #region methods
        public bool CanExecute(object parameter)
        {
            // While the worker is busy the command reports it cannot run, so a second click cannot
            // call RunWorkerAsync on a busy worker, which would throw.
            if (_Runner != null && _Runner.IsBusy)
                return false;

            if (_CanExecute == null)
                return true;
            return _CanExecute(parameter);
        }
        public void Execute(object parameter)
        {
            // Without an execute action the command does nothing and starts no worker.
            if (_Execute != null)
            {
                // One worker is made on first use and reused for every later run.
                if (_Runner == null)
                {
                    _Runner = new BackgroundWorker();
                    _Runner.DoWork += RunExecuteAsBackgroundWorker;
                    _Runner.RunWorkerCompleted += RunExecuteCompleted;
                }
                _Runner.RunWorkerAsync(parameter);
                // Raised right after the start so bound buttons turn disabled while the work runs.
                UpdateCanExecute();

            }
        }
        /// <summary>
        /// This is a way to perform a long running command in a backgroundworker.
        /// Not sure if its working or not (kind of pre alpha).
        /// But consider it a start on performing actions threaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunExecuteAsBackgroundWorker(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread, so the action must not touch UI objects directly.
            _Execute(e.Argument);
        }
        private void RunExecuteCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised again when the work finishes so bound buttons can enable again.
            UpdateCanExecute();
        }
        public void UpdateCanExecute()
        {            
            // Queued on the UI dispatcher because it is also called from the worker's completion
            // and from other threads, and handlers update controls.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, new EventArgs());
            });
        }
        #endregion
    }
    /// <summary>
    /// Implementing DelegateCommand by hand gets very tedious. This allows you not to. 
    /// Its an abstract class that implements constructors for you, all you need to do is override the methods. 
    /// For an example look at CreateTypeDelegateCommand.
    /// </summary>
    public abstract class AbstractDelegateCommand : DelegateCommand
    {
        #region methods
        /// <summary>
        /// Determine if the param specified can be used to execute the command.
        /// If you return true, the action below will be called -- if false nothing will be called.
        /// </summary>
        /// <param name="param">The parameters for the command.</param>
        /// <returns>True if the command can execute -- false otherwise.</returns>
        protected abstract bool CanExecute(object param);
        /// <summary>
        /// Performs the command.
        /// </summary>
        /// <param name="param">Parameter specified in the command.</param>
        protected abstract void Execute(object param);

        #endregion
        #region ctor
        public AbstractDelegateCommand()
            : base()
        {
            // The base fields point at the overrides, so the DelegateCommand logic, including the
            // busy check and the background run, calls the subclass.
            _CanExecute = new Predicate<object>(CanExecute);
            _Execute = new Action<object>(Execute);
        }
        #endregion
    }
}
