// Stand-in for Silverlight's UI dispatcher and its timer. The plug-in (PluginHost.Run) runs the
// queued operations and the due timers on its own thread, in real time.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Queue<Action> _Queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal readonly AutoResetEvent Signal = new AutoResetEvent(false);

        /// <summary>
        /// Queues action for the UI thread; callable from any thread.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (_Queue)
                _Queue.Enqueue(a);
            Signal.Set();
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// The next queued operation, or null.
        /// </summary>
        internal Action Next()
        {
            lock (_Queue)
                return _Queue.Count > 0 ? _Queue.Dequeue() : null;
        }
    }

    /// <summary>
    /// Posts to the dispatcher: the UI thread's context, so that BackgroundWorker reports there.
    /// </summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _Dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _Dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _Dispatcher.BeginInvoke(() => d(state));
        }
    }

    public class DispatcherTimer
    {
        /// <summary>
        /// When the next Tick is due.
        /// </summary>
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Dispatcher dispatcher = Deployment.Current.Host.Dispatcher;
            Due = DateTime.UtcNow + Interval;
            dispatcher.Timers.Add(this);
            dispatcher.Signal.Set();
        }

        internal void RaiseTick()
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
