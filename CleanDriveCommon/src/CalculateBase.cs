using System;
using System.Collections.Generic;
using System.Threading;
using ToolboxCommon;

namespace CleanDriveCommon
{
    /// <summary>
    /// Measures something on a worker thread: calculate() resets Size, raises CalculationStarted
    /// and runs calculateInternal(), which reports through onCalculationProgress() and ends with
    /// onCalculationFinished(). The events are raised on the UI thread.
    /// </summary>
    public abstract class CalculateBase
    {
        #region Fields
        protected readonly object _guard = new object();
        protected readonly object _workGuard = new object();
        protected Thread _workingThread;
        long _size;
        #endregion Fields

        #region Properties
        public event Action CalculationStarted;
        public event Action CalculationProgress;
        public event Action CalculationFinished;

        public long Size
        {
            get { lock (_guard) { return _size; } }
            protected set { lock (_guard) { _size = value; } }
        }

        /// <summary>Bytes per disk root (lower-case, e.g. "c:\").</summary>
        public Dictionary<string, double> StoredDisks { get; set; } = new Dictionary<string, double>();
        #endregion Properties

        #region Public methods
        public abstract void calculateInternal();

        /// <summary>Starts a calculation on a worker thread; does nothing while one runs.</summary>
        public void calculate()
        {
            lock (_workGuard)
            {
                if (_workingThread != null && _workingThread.IsAlive)
                    return;
                Size = 0;
                onCalculationStarted();
                _workingThread = new Thread(calculateInternal) { IsBackground = true, Name = GetType().Name };
                _workingThread.Start();
            }
        }

        /// <summary>Stops the running calculation or clean; true when one was running.</summary>
        public bool terminate()
        {
            Thread thread;
            lock (_workGuard)
            {
                thread = _workingThread;
                _workingThread = null;
            }
            if (thread == null || !thread.IsAlive)
                return false;
            thread.Abort();
            return true;
        }
        #endregion Public methods

        #region Protected methods
        protected virtual void onCalculationStarted() => raise(() => CalculationStarted);

        protected virtual void onCalculationProgress() => raise(() => CalculationProgress);

        protected virtual void onCalculationFinished()
        {
            finishWork();
            raise(() => CalculationFinished);
        }

        /// <summary>The worker is done: a new calculation or clean may start.</summary>
        protected void finishWork()
        {
            lock (_workGuard)
            {
                if (_workingThread == Thread.CurrentThread)
                    _workingThread = null;
            }
        }

        static void raise(Func<Action> handler) => Utils.execInDispatcher(() => handler()?.Invoke());
        #endregion Protected methods
    }
}
