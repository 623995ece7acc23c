/*
 * Keeps a single running instance through a named mutex; a second launch sets a named auto-reset
 * event and shuts itself down. The first instance creates that event, queues a thread-pool
 * listener that waits on it and marshals a ShowWindow call onto the UI dispatcher, then shows the
 * main window. Unhandled exceptions from the AppDomain and the dispatcher go to error.txt under
 * the roaming application data folder. OnExit clears the listening flag, sets the event to wake
 * the listener, then releases the mutex.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace sidekick
{
    public partial class App : Application
    {
        /// <summary>
        /// Created with initial ownership in OnStartup and released in OnExit.
        /// </summary>
        private static Mutex? _mutex = null;
        /// <summary>
        /// Auto-reset: each Set releases one waiting listener and then resets by itself.
        /// </summary>
        private static EventWaitHandle? _showEvent = null;
        /// <summary>
        /// Loop condition for the listener thread; OnExit clears it so the loop ends.
        /// </summary>
        private static bool _isListening = false;

        public App()
        {
            // Registered in the constructor, before OnStartup runs, so failures during startup are
            // logged too.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            this.DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // createdNew is false when a mutex with this name already exists, meaning another
            // instance owns it.
            _mutex = new Mutex(true, "SideKick_SingleInstance_Mutex", out createdNew);

            if (!createdNew)
            {
                // Instance is already running, signal it to show
                try
                {
                    // OpenExisting throws if the first instance has not yet created the event; the
                    // error is logged and this instance exits anyway.
                    using (EventWaitHandle waitHandle = EventWaitHandle.OpenExisting("SideKick_ShowEvent"))
                    {
                        waitHandle.Set();
                    }
                }
                catch (Exception ex)
                {
                    OnUnhandledException(ex, "Failed to signal existing instance");
                }
                // Returning before base.OnStartup means no window is created in the second
                // instance.
                Shutdown();
                return;
            }

            // We are the primary instance
            _showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, "SideKick_ShowEvent");
            // Set before queueing so the worker sees true at its first loop check.
            _isListening = true;
            ThreadPool.QueueUserWorkItem(ListenForShowSignal);

            base.OnStartup(e);

            var mainWindow = new MainWindow();
            this.MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _isListening = false;
            if (_showEvent != null)
            {
                try
                {
                    // Set wakes the listener so it can see the cleared flag; Close can make a
                    // pending wait throw ObjectDisposedException, which the listener catches.
                    _showEvent.Set(); // Signal the listener thread to wake up and exit
                    _showEvent.Close();
                }
                catch { }
            }
            if (_mutex != null)
            {
                try
                {
                    _mutex.ReleaseMutex();
                    _mutex.Close();
                }
                catch { }
            }
            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            OnUnhandledException(e.Exception, "Dispatcher");
            // Marking it handled keeps the dispatcher running after the exception is logged.
            e.Handled = true; // Prevent the app from crashing
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the as-cast then gives null and nothing is
            // written.
            OnUnhandledException(e.ExceptionObject as Exception, "AppDomain");
        }

        private void OnUnhandledException(Exception? ex, string source)
        {
            if (ex == null) return;

            try
            {
                string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "sideKick");
                if (!Directory.Exists(appDataFolder))
                {
                    Directory.CreateDirectory(appDataFolder);
                }
                string filePath = Path.Combine(appDataFolder, "error.txt");
                string logMessage = $"[{DateTime.Now}] [Source: {source}]\n{ex.ToString()}\nInner Exception: {ex.InnerException?.ToString()}";
                // WriteAllText replaces the file, so only the most recent exception is kept.
                File.WriteAllText(filePath, logMessage);
            }
            catch 
            {
                // Ignore if logging fails
            }
        }

        private void ListenForShowSignal(object? state)
        {
            try
            {
                while (_isListening)
                {
                    // The 2000 ms timeout makes the loop re-check _isListening at least every two
                    // seconds even with no signal.
                    if (_showEvent != null && _showEvent.WaitOne(2000))
                    {
                        // OnExit also sets the event, so the flag is checked again to tell
                        // shutdown apart from a show request.
                        if (!_isListening) break;
                        
                        // BeginInvoke moves the window call onto the UI thread without blocking
                        // this worker.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Skips the call if no main window exists yet or it is another type.
                            if (MainWindow is MainWindow win)
                            {
                                win.ShowWindow();
                            }
                        }));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Expected if closed while waiting
            }
            catch (Exception ex)
            {
                OnUnhandledException(ex, "ListenForShowSignal");
            }
        }
    }
}
