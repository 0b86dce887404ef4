/*
 * Runs request-handler delegates on a WPF dispatcher at data-binding priority and turns their
 * outcome into a RequestResult, where a null result becomes SimpleSuccess and an
 * ApplicationException becomes an error payload. RunHandlers chains several delegates and stops at
 * the first failure, and RunAsync applies the same wrapping to task-returning delegates.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using valvoRix;
using cytaRia;

namespace valvoRix
{
    internal abstract class RequestHandlerBase : RequestProcessor
    {
        private readonly Dispatcher dispatcher;

        protected RequestHandlerBase(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        protected Dispatcher GetDispatcher()
        {
            return dispatcher;
        }

        protected RequestResult RunOnDispatcher(Action a)
        {
            return RunOnDispatcher(() => { a(); return null; });
        }

        protected RequestResult RunOnDispatcher(Func<RequestResult> a)
        {
            // Dispatcher.Invoke blocks the caller until the delegate has run on the dispatcher
            // thread, so the wrapped result can be returned directly.
            return (RequestResult)GetDispatcher().Invoke(new Func<Func<RequestResult>, RequestResult>(GetResultPayload), DispatcherPriority.DataBind, a);
        }

        protected RequestResult RunHandlers(params Delegate[] a)
        {
            RequestResult result = null;
            foreach (var i in a)
            {
                if (i is Action) result = RunOnDispatcher((Action)i);
                else if (i is Func<RequestResult>) result = RunOnDispatcher((Func<RequestResult>)i);
                else throw new InvalidCastException($"Cannot cast {(i ?? new object()).GetType().Name} to Action or Func<IResultPayload>");
                // The result is never null here, since GetResultPayload replaces a null result
                // with SimpleSuccess; the first failing handler ends the chain and later handlers
                // are not run.
                if (!result.IsSuccess) return result;
            }
            // An empty handler list leaves result null and yields SimpleSuccess.
            return result ?? RequestResult.SimpleSuccess;
        }

        private static RequestResult GetResultPayload(Func<RequestResult> a)
        {
            try
            {
                RequestResult payload = a();
                return payload ?? RequestResult.SimpleSuccess;
            }
            catch (ApplicationException e)
            {
                return e.ToErrorPayload();
            }
        }

        protected Task<RequestResult> RunAsync(Func<Task> a)
        {
            return RunAsync(async () => {
                await a();
                return (RequestResult)null;
            });
        }

        protected Task<RequestResult> RunAsync(Func<Task<RequestResult>> a)
        {
            // Invoke returns once the async delegate reaches its first incomplete await; the
            // returned task finishes later with the payload.
            return (Task<RequestResult>)GetDispatcher().Invoke(new Func<Func<Task<RequestResult>>, Task<RequestResult>>(GetResultPayload), DispatcherPriority.DataBind, a);
        }

        private static async Task<RequestResult> GetResultPayload(Func<Task<RequestResult>> a)
        {
            try
            {
                RequestResult payload = await a();
                return payload ?? RequestResult.SimpleSuccess;
            }
            catch (ApplicationException e)
            {
                return e.ToErrorPayload();
            }
        }

        public abstract RequestResult ProcessRequest(RequestMessage context);
    }
}
