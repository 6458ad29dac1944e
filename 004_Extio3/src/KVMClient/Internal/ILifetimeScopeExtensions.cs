/*
 * Extension methods resolve Autofac services on a thread-pool task so callers can await them with
 * a cancellation token. Each ResolveAsync overload throws TaskCanceledException at once if the
 * token is already cancelled. Otherwise it starts the resolve inside Task.Run and hands that task
 * to CancellableTaskRun. That helper races the resolve against a completion source that the
 * token's registration completes. Cancellation therefore ends the caller's wait but not the
 * resolve itself, whose result is then dropped.
 */
namespace KVMClient.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;
    using Autofac.Core;

    internal static class ILifetimeScopeExtensions
    {
        /// <summary>
        /// Completes the passed TaskCompletionSource; because TrySetResult just returns false on a
        /// source that is already completed, calling this a second time does nothing.
        /// </summary>
        private static readonly Action<object> CancellationAction = obj => (obj as TaskCompletionSource<bool>).TrySetResult(true);
        private static async Task<T> CancellableTaskRun<T>(Task<T> task, CancellationToken cancellationToken)
        {
            // A token that can never be cancelled needs no race, so the task is awaited directly
            // and no completion source is allocated.
            if (!cancellationToken.CanBeCanceled)
            {
                return await task.ConfigureAwait(false);
            }

            var cancellationTaskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                // Disposing the registration when the block exits keeps the callback from firing
                // later on a source that nothing waits for.
                using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource))
                {
                    // WhenAny returns whichever task finishes first; awaiting the winning resolve
                    // task again unwraps its result or rethrows its exception.
                    if (await Task.WhenAny(task, cancellationTaskCompletionSource.Task).ConfigureAwait(false) == task)
                    {
                        return await task.ConfigureAwait(false);
                    }
                    // This call is not awaited, so the resolve keeps running in the background
                    // while the caller gets TaskCanceledException; the wrapper observes any
                    // ObjectDisposedException the resolve later throws.
                    AwaitAndCatchException(task);
                    throw new TaskCanceledException();
                }
            }
            finally
            {
                // Completing the source on every exit leaves no pending task behind; if
                // cancellation already completed it, this call has no effect.
                CancellationAction(cancellationTaskCompletionSource);
            }
        }

        /// <summary>
        /// Awaits the task and swallows only ObjectDisposedException; any other exception still
        /// faults the task this method returns.
        /// </summary>
        private static async Task AwaitAndCatchException(Task taskToWrap)
        {
            try
            {
                await taskToWrap.ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                // Ignored
            }
        }

        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, CancellationToken cancellationToken)
        {
            // Checking first means an already cancelled token throws without queuing any work on
            // the thread pool.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve<TService>();
            }), cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, IEnumerable<Parameter> parameters, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve<TService>(parameters);
            }), cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve(serviceType);
            }), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Works like the enumerable-parameter overload above but takes the token before the
        /// parameters; all six overloads differ only in which Resolve call runs inside Task.Run.
        /// </summary>
        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken, IEnumerable<Parameter> parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve(serviceType, parameters);
            }), cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<object> ResolveAsync(this IComponentContext context, Type serviceType, CancellationToken cancellationToken, params Parameter[] parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve(serviceType, parameters);
            }), cancellationToken).ConfigureAwait(false);
        }

        internal static async Task<TService> ResolveAsync<TService>(this IComponentContext context, CancellationToken cancellationToken, params Parameter[] parameters)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            return await CancellableTaskRun(Task.Run(async () =>
            {
                await Task.Yield();
                return context.Resolve<TService>(parameters);
            }), cancellationToken).ConfigureAwait(false);
        }
    }
}
