/*
 * Adds ObserveOn and SubscribeOn overloads that take a WPF Dispatcher. Each wraps the dispatcher
 * in a DispatcherSynchronizationContext and hands off to the Rx Synchronization operators built on
 * SynchronizationContext. Work is posted through that context to the dispatcher's thread, at the
 * given DispatcherPriority or at the context's default when none is passed. Arguments are checked
 * when the operator is applied, not when it is subscribed.
 */
using System;
using System.Reactive.Concurrency;
using System.Windows.Threading;

namespace Portal.Concurrency;

/// <summary>
/// Helper methods to support ReactiveExtensions for the WPF Dispatcher
/// </summary>
public static class DispatcherObservable
{
    /// <summary>
    /// Specifies the context on which the source propagates notifications.
    /// </summary>
    /// <typeparam name="TSource">The type of source.</typeparam>
    /// <param name="source">Source sequence.</param>
    /// <param name="dispatcher">Dispatcher to notify observers on.</param>
    /// <returns>The source sequence whose observations happen on the specified dispatcher.</returns>
    public static IObservable<TSource> ObserveOn<TSource>(this IObservable<TSource> source, Dispatcher dispatcher)
    {
        // Throwing here reports a null source or dispatcher at the call site, rather than later
        // when a subscription would fail.
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(dispatcher);

        // Every OnNext, OnError and OnCompleted is posted to the dispatcher in order, so observers
        // may touch UI elements. The source itself still produces values on its own thread.
        return Synchronization.ObserveOn(source, new DispatcherSynchronizationContext(dispatcher));
    }

    /// <summary>
    /// Specifies the context on which the source propagates notifications.
    /// </summary>
    /// <typeparam name="TSource">The type of source.</typeparam>
    /// <param name="source">Source sequence.</param>
    /// <param name="dispatcher">Dispatcher to notify observers on.</param>
    /// <param name="priority">Priority to notify observers at.</param>
    /// <returns>The source sequence whose observations happen on the specified dispatcher.</returns>
    public static IObservable<TSource> ObserveOn<TSource>(this IObservable<TSource> source, Dispatcher dispatcher, DispatcherPriority priority)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(dispatcher);

        // The priority sets where the posted notifications queue among other dispatcher work; at
        // Background, for example, they wait behind input and rendering.
        return Synchronization.ObserveOn(source, new DispatcherSynchronizationContext(dispatcher, priority));
    }

    /// <summary>
    /// Specifies the context on which the subscription and unsubscription actions happen.
    /// </summary>
    /// <typeparam name="TSource">The type of source.</typeparam>
    /// <param name="source">Source sequence.</param>
    /// <param name="dispatcher">Dispatcher to perform subscription and unsubscription actions on.</param>
    /// <returns>The source sequence whose subscriptions and unsubscriptions happen on the specified dispatcher.</returns>
    public static IObservable<TSource> SubscribeOn<TSource>(this IObservable<TSource> source, Dispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(dispatcher);

        // Only the Subscribe call and the disposal of the subscription run on the dispatcher.
        // Notifications still arrive on whatever thread the source uses, so pair this with
        // ObserveOn when observers need the UI thread.
        return Synchronization.SubscribeOn(source, new DispatcherSynchronizationContext(dispatcher));
    }

    /// <summary>
    /// Specifies the context on which the subscription and unsubscription actions happen.
    /// </summary>
    /// <typeparam name="TSource">The type of source.</typeparam>
    /// <param name="source">Source sequence.</param>
    /// <param name="dispatcher">Dispatcher to perform subscription and unsubscription actions on.</param>
    /// <param name="priority">Priority to perform subscription and unsubscription actions at.</param>
    /// <returns>The source sequence whose subscriptions and unsubscriptions happen on the specified dispatcher.</returns>
    public static IObservable<TSource> SubscribeOn<TSource>(this IObservable<TSource> source, Dispatcher dispatcher, DispatcherPriority priority)
    {
        ArgumentNullException.ThrowIfNull(source);

        ArgumentNullException.ThrowIfNull(dispatcher);

        return Synchronization.SubscribeOn(source, new DispatcherSynchronizationContext(dispatcher, priority));
    }
}
