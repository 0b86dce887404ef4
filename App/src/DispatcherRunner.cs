/*
 * Runs command work on a WPF Dispatcher at DataBind priority and turns the outcome into an
 * ApiResponse. The synchronous helpers pass the delegate through Dispatcher.Invoke into Execute.
 * Execute turns a null result into OkResponse and maps an ApplicationException through
 * ExceptionMapper; other exceptions are not caught. RunAll runs a batch of delegates in order. The
 * async helpers do the same through ExecuteAsync but return its task.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
internal abstract class DispatcherRunner : IProcessor
{
    private readonly Dispatcher dispatcher;

    public abstract ApiResponse Process(CommandRequest request);

    protected DispatcherRunner(Dispatcher dispatcher)
    {
        this.dispatcher = dispatcher;
    }

    protected Dispatcher GetDispatcher()
    {
        return dispatcher;
    }

    protected ApiResponse RunOnDispatcher(Action action)
    {
        // The Action is wrapped in a func that returns null, so Execute reports it as OkResponse.
        return RunOnDispatcher(delegate
        {
            action();
            return null;
        });
    }

    protected ApiResponse RunOnDispatcher(Func<ApiResponse> func)
    {
        // Invoke blocks the caller until Execute has finished on the dispatcher thread, so the
        // cast result is already final.
        return (ApiResponse)GetDispatcher().Invoke(new Func<Func<ApiResponse>, ApiResponse>(Execute), DispatcherPriority.DataBind, new object[1]
        {
            func
        });
    }

    protected ApiResponse RunAll(Delegate[] delegates)
    {
        ApiResponse result = null;
        // Each element must be an Action or a Func<ApiResponse>.
        foreach (Delegate obj in delegates)
        {
            Action action = obj as Action;
            Func<ApiResponse> func = obj as Func<ApiResponse>;
            if (action != null)
            {
                result = RunOnDispatcher(action);
            }
            else
            {
                if (func == null)
                {
                    // Any other delegate type throws with its type name, and a null element is
                    // reported as Object.
                    throw new InvalidCastException(string.Format(ResourceStrings4.GetString(-194570540), (obj ?? new object()).GetType().Name));
                }
                result = RunOnDispatcher(func);
            }
            // The result is never null here, since Execute substitutes OkResponse. The first
            // failure is returned at once and the later delegates never run.
            if (!result.Succeeded)
            {
                return result;
            }
        }
        // The null case only arises for an empty array, which yields OkResponse.
        return result ?? ApiResponse.OkResponse;
    }

    private static ApiResponse Execute(Func<ApiResponse> func)
    {
        ApiResponse result;
        try
        {
            ApiResponse response = func();
            if (response == null)
            {
                response = ApiResponse.OkResponse;
            }
            result = response;
        }
        catch (ApplicationException ex)
        {
            // Only ApplicationException and its subclasses are mapped, and any other exception
            // escapes to the caller of Invoke.
            result = ExceptionMapper.MapException(ex);
        }
        return result;
    }

    protected Task<ApiResponse> RunTaskOnDispatcher(Func<Task> taskFunc)
    {
        return RunTaskOnDispatcher(async delegate
        {
            await taskFunc();
            return null;
        });
    }

    protected Task<ApiResponse> RunTaskOnDispatcher(Func<Task<ApiResponse>> taskFunc)
    {
        // The returned task is not awaited here, so the caller gets it as soon as ExecuteAsync
        // yields on the dispatcher.
        return (Task<ApiResponse>)GetDispatcher().Invoke(new Func<Func<Task<ApiResponse>>, Task<ApiResponse>>(ExecuteAsync), DispatcherPriority.DataBind, new object[1] { taskFunc });
    }

    private static async Task<ApiResponse> ExecuteAsync(Func<Task<ApiResponse>> taskFunc)
    {
        ApiResponse result;
        try
        {
            // Exceptions thrown while awaiting land in the same catch, and a null result becomes
            // OkResponse.
            result = await taskFunc() ?? ApiResponse.OkResponse;
        }
        catch (ApplicationException ex)
        {
            result = ExceptionMapper.MapException(ex);
        }
        return result;
    }
}
