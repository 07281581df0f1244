/*
 * Supplies already-completed tasks, and an AggregateException extension that flattens nested
 * aggregates and passes each leaf exception, in order, to a handler.
 */
using System.Threading.Tasks;

using BrideMex.Common.Extensions;

namespace BrideMex.Common.Threading.Tasks
{
    public static class TaskUtil
    {
        public static Task Empty => Task.FromResult(0);
        public static Task<bool> True => Task.FromResult(true);
        public static Task<bool> False => Task.FromResult(false);

        public static void Handle(this AggregateException ex, Action<Exception> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);

            if (ex is null)
            {
                return;
            }

            AggregateException flatEx = ex.Flatten();

            // The framework's instance Handle is chosen over this extension; its predicate accepts
            // every exception, so nothing is thrown and the collection is unchanged.
            flatEx.Handle(_ => true);

            if (flatEx.InnerExceptions.IsEmpty())
            {
                return;
            }

            foreach (Exception ie in flatEx.InnerExceptions)
            {
                handler(ie);
            }
        }
    }
}
