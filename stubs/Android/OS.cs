// Stand-in for Android.OS: the bundle, the storage folder names, and the main looper: one thread that runs
// posted work in order, with a synchronisation context so awaits on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        public static string DirectoryDcim => "DCIM";
    }

    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;
        int _pending;

        Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(action);
        }

        public T Run<T>(Func<T> work)
        {
            if (IsCurrentThread)
                return work();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Run(Action work) => Run(() => { work(); return true; });

        /// <summary>Waits until nothing posted is left to run.</summary>
        public void WaitIdle()
        {
            while (Volatile.Read(ref _pending) > 0)
                Thread.Sleep(5);
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                // An exception from posted work is printed and the loop goes on, whereas Android
                // would crash the app on a fatal exception on its main thread.
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e); }
                finally { Interlocked.Decrement(ref _pending); }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _looper.Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
