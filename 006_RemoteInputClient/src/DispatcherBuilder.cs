/*
 * Starts a named foreground thread that runs its own WPF dispatcher loop and returns that thread's
 * Dispatcher. The caller blocks until the thread has captured its dispatcher, so the returned
 * value is set, and the thread then stays in Dispatcher.Run until that dispatcher is shut down.
 */
using System.Threading;
using System.Windows.Threading;

namespace RemoteInput.Client
{
    public static class DispatcherBuilder
    {
        public static Dispatcher CreateDispatcher(string dispatcherName, bool staThread = false)
        {
            Dispatcher dispatcher = null;

            using (var manualResetEvent = new ManualResetEventSlim(initialState: false))
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;

                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(dispatcher));

                    manualResetEvent.Set();

                    Dispatcher.Run();
                })
                {
                    Name = dispatcherName
                };

                if (staThread)
                {
                    // Apartment state has to be set before Start.
                    thread.SetApartmentState(ApartmentState.STA);
                }

                thread.Start();

                manualResetEvent.Wait();
            }

            return dispatcher;
        }
    }
}
