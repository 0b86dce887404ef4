/// <summary>
/// Answers command requests and keeps one MotionCaptureSession built on the UI dispatcher. Process
/// packs this instance and the request into an argument array and hands them, with a method key, to
/// ResourceLoader's invoker, casting the result to ApiResponse. GetSession returns the cached
/// session under the lock. Otherwise it polls the factory on the dispatcher thread until the
/// factory yields an initialized session, then caches that session.
/// </summary>
internal sealed class DataContextFactory : IProcessor {
    private readonly System.Windows.Threading.Dispatcher dispatcher;
    private readonly System.Func<MotionCaptureSession> sessionFactory;
    private MotionCaptureSession session;
    private readonly object sync = new object();
    public DataContextFactory(System.Windows.Threading.Dispatcher dispatcher, System.Func<MotionCaptureSession> sessionFactory) {
        this.dispatcher = dispatcher;
        this.sessionFactory = sessionFactory;
    }
    public static readonly string AssemblyTitle = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<System.Reflection.AssemblyTitleAttribute>(typeof(DataContextFactory).Assembly).Title;
    private static readonly cytaRia.TraceWriter trace = new cytaRia.TraceWriter(typeof(DataContextFactory));
    public ApiResponse Process(CommandRequest request) {
        object[] arguments = new object[2];
        arguments[0] = this;
        arguments[1] = request;
        return (ApiResponse)ResourceLoader.GetInvoker().InvokeMethod(ResourceLoader.GetResourceStream(), "0=SC!Yd(K6", arguments);
    }
    private MotionCaptureSession GetSession() {
        lock (sync) {
            if (session != null) {
                return session;
            }
        }
        // Gives up and returns null after 100 tries with 100 ms sleeps, about ten seconds plus
        // dispatcher time. The lock is not held while the factory runs.
        for (int attempt = 0; attempt < 100; attempt++) {
            MotionCaptureSession candidate = dispatcher.Invoke<MotionCaptureSession>(sessionFactory);
            if (candidate != null && candidate.IsInitialized) {
                lock (sync) {
                    session = candidate;
                }
                return candidate;
            }
            System.Threading.Thread.Sleep(100);
        }
        return null;
    }
}
