/*
 * Turns events from a remote event service into local callbacks. OpenSession gets a session handle
 * from the service and starts a long-running task that keeps pulling batches of event data for
 * that session and routes each item, by its service subscription handle, to the matching local
 * event. The Subscribe methods ask the service for a subscription only while that kind's handle
 * field is zero, and they always register a new local subscription, whose repository handle
 * callers later pass to Unsubscribe. Unsubscribe and CloseSession release service subscriptions
 * through cancel, which zeroes the field so the next Subscribe asks the service again.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using Alrinor.Scanning;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Each event kind has a pair of fields: a service subscription handle, which is zero while the
    /// service holds no subscription for that kind, and a local event that the pull loop emits to.
    /// </summary>
    public class ClientEventManager
    {
        ///<summary>
        /// Turn on/off TraceSource
        ///</summary>
        static readonly TraceSource trace = new TraceSource("ClientEventManager");

        /// <summary>
        /// The remote service used for session, subscription and pull calls; it is set once, in the
        /// constructor.
        /// </summary>
        readonly IEventService proxy;
        /// <summary>
        /// Zero means no open session. SessionAvailable reads this field, and it is set back to
        /// zero both by OpenSession when the endpoint is missing and by CloseSession.
        /// </summary>
        long sessionHandle = 0;
        /// <summary>
        /// Replaced on every OpenSession call before the service is contacted, so after the first
        /// call it is non-null even if the endpoint was missing; CloseSession cancels it to stop
        /// the pull loop.
        /// </summary>
        CancellationTokenSource cancelPulling;
        /// <summary>
        /// Holds the local subscriptions made by registerSubscription; the handles it gives out go
        /// back to callers and into Unsubscribe, and they are separate from the service handles
        /// below.
        /// </summary>
        ObjectRepository<ISubscription> subscriptions; 

        /// <summary>
        /// Service-side subscription handles, one per event kind, where zero means none;
        /// PullEventsLoop compares each incoming handle with these fields to choose the local
        /// event.
        /// </summary>
        long subscriptionNotification = 0;
        long subscriptionScanParametersChanged = 0;
        long subscriptionScanControlStateChanged = 0;

        long subscriptionActivePowerSourceChanged = 0;
        long subscriptionPowerInfoChanged = 0;
        long subscriptionProgressChanged = 0;

        long subscriptionDiskInfoChanged = 0;
        long subscriptionWakeUpInfoChanged = 0;
        long subscriptionUpsideDownChanged = 0;

        long subscriptionInitMeasurement = 0;
        long subscriptionSetMeasurementParameter = 0;

        /// <summary>
        /// Local events that the pull loop emits to; each is connected to the callbacks registered
        /// for its kind.
        /// </summary>
        readonly PxxEvent<Notification>                  eventNotification = new PxxEvent<Notification>();
        readonly PxxEvent<ScanParametersChangedEventArgs> eventScanParametersChanged = new PxxEvent<ScanParametersChangedEventArgs>();
        readonly PxxEvent<ScanControlStateChangedArgs>    eventScanControlStateChanged = new PxxEvent<ScanControlStateChangedArgs>();

        readonly PxxEvent<ActivePowerSourceChangedArgs>    eventActivePowerSourceChanged = new PxxEvent<ActivePowerSourceChangedArgs>();
        readonly PxxEvent<PowerInfoChangedArgs>            eventPowerInfoChanged = new PxxEvent<PowerInfoChangedArgs>();
        readonly PxxEvent<ProgressEventArgs>               eventProgressChanged = new PxxEvent<ProgressEventArgs>();

        readonly PxxEvent<DiskInfoChangedEventArgs>        eventDiskInfoChanged = new PxxEvent<DiskInfoChangedEventArgs>();
        readonly PxxEvent<WakeUpInfoChangedEventArgs>      eventWakeUpInfoChanged = new PxxEvent<WakeUpInfoChangedEventArgs>();
        readonly PxxEvent<UpsideDownEventArgs>             eventUpsideDownChanged = new PxxEvent<UpsideDownEventArgs>();

        readonly PxxEvent<InitMeasurementEventArgs>        eventInitMeasurement = new PxxEvent<InitMeasurementEventArgs>();
        readonly PxxEvent<SetMeasurementParametersEventArgs> eventSetMeasurementParameters = new PxxEvent<SetMeasurementParametersEventArgs>();

        /// <summary>
        /// Counts of the notification and scan-parameter events the pull loop has passed on; these
        /// public fields are incremented on the pull task's thread.
        /// </summary>
        public int CountOnNotificationEvent = 0;
        public int CountOnScanParametersChanged = 0;
        //----------------------------------------------------------------------
        public ClientEventManager(IEventService eventService)
        {
            this.proxy = eventService;
            this.subscriptions = new ObjectRepository<ISubscription>();
        }

        //----------------------------------------------------------------------
        public void OpenSession()
        {
            // A new source for each session, created first so that the token exists even if the
            // service call below fails.
            this.cancelPulling = new CancellationTokenSource();
            try
            {
                this.sessionHandle = this.proxy.OpenSession();
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                // A missing endpoint is not treated as an error here: the session handle stays
                // zero, no pull task starts, and SessionAvailable reports false. Any other
                // exception from the service reaches the caller.
                trace.TraceInformation("Event Service not available...");
                this.sessionHandle = 0;
                return;
            }

            // LongRunning asks the scheduler for a dedicated thread, since the loop runs until the
            // token is cancelled.
            var pullEvents = new Task(this.PullEventsLoop,
                                      this.cancelPulling.Token,
                                      TaskCreationOptions.LongRunning);
            // Start returns at once, so OpenSession does not wait for the first pull.
            pullEvents.Start();
        }

        //----------------------------------------------------------------------
        public void CloseSession()
        {
            // unbind objects
            this.subscriptions.Clear();

            // reset all eventHandles

            this.cancel(ref this.subscriptionNotification);
            // These releases must run while sessionHandle still holds the open session, because
            // cancel passes it to ReleaseSubscription; cancel skips any handle that is already
            // zero.
            this.cancel(ref this.subscriptionScanControlStateChanged);
            this.cancel(ref this.subscriptionScanParametersChanged);

            this.cancel(ref this.subscriptionActivePowerSourceChanged);
            this.cancel(ref this.subscriptionPowerInfoChanged);
            this.cancel(ref this.subscriptionProgressChanged);

            this.cancel(ref this.subscriptionDiskInfoChanged);
            this.cancel(ref this.subscriptionWakeUpInfoChanged);
            this.cancel(ref this.subscriptionUpsideDownChanged);

            this.cancel(ref this.subscriptionInitMeasurement);
            this.cancel(ref this.subscriptionSetMeasurementParameter);

            // release client resources
            if (this.cancelPulling != null)
                this.cancelPulling.Cancel();
            // This is reset last, after the releases and after the pull loop is cancelled; the
            // loop closes the service session itself, with the handle it captured, once it sees
            // the cancellation between pulls.
            this.sessionHandle = 0;
        }

        #region PublicEvents
        //----------------------------------------------------------------------
        public bool SessionAvailable { get { return this.sessionHandle != 0; } }

        //----------------------------------------------------------------------
        public long SubscribeScanParametersChanged(EventHandler<ScanParametersChangedEventArgs> callback)
        {
            // Only the first subscriber of a kind creates a service subscription, and later
            // callers reuse the stored handle: two calls make one service call but return two
            // different local handles.
            if (this.subscriptionScanParametersChanged == 0)
                this.subscriptionScanParametersChanged =
                   this.proxy.SubscribeScanParametersChangedEvent(this.sessionHandle);
            // The returned value is the local repository handle, not the service handle.
            return this.registerSubscription<ScanParametersChangedEventArgs>(this.eventScanParametersChanged, callback);
        }

        //----------------------------------------------------------------------
        public long SubscribeNotification(EventHandler<Notification> callback)
        {
            // Notifications follow the same reuse rule, and the pull loop also counts them in
            // CountOnNotificationEvent.
            if (this.subscriptionNotification == 0)
                this.subscriptionNotification =
                   this.proxy.SubscribeNotificationEvent(this.sessionHandle);
            return this.registerSubscription<Notification>(this.eventNotification, callback);
        }

        //----------------------------------------------------------------------
        public long SubscribeScanControlStateChanged(EventHandler<ScanControlStateChangedArgs> callback)
        {
            // Scan control state changes use the same first-subscriber rule.
            if (this.subscriptionScanControlStateChanged == 0)
                this.subscriptionScanControlStateChanged =
                   this.proxy.SubscribeScanControlStateChangedEvent(this.sessionHandle);
            return this.registerSubscription<ScanControlStateChangedArgs>(this.eventScanControlStateChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeActivePowerSourceChanged(EventHandler<ActivePowerSourceChangedArgs> callback)
        {
            // The current sessionHandle is passed as it is, including zero when no session is
            // open.
            if (this.subscriptionActivePowerSourceChanged == 0)
                this.subscriptionActivePowerSourceChanged =
                   this.proxy.SubscribeActivePowerSourceChangedEvent(this.sessionHandle);
            return this.registerSubscription<ActivePowerSourceChangedArgs>(this.eventActivePowerSourceChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribePowerInfoChanged(EventHandler<PowerInfoChangedArgs> callback)
        {
            // If the service returned zero here, the next call would ask again, since zero marks a
            // missing subscription.
            if (this.subscriptionPowerInfoChanged == 0)
                this.subscriptionPowerInfoChanged =
                   this.proxy.SubscribePowerInfoChangedEvent(this.sessionHandle);
            return this.registerSubscription<PowerInfoChangedArgs>(this.eventPowerInfoChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeProgressChanged(EventHandler<ProgressEventArgs> callback)
        {
            // The callback is connected even when a service subscription for progress already
            // exists.
            if (this.subscriptionProgressChanged == 0)
                this.subscriptionProgressChanged =
                   this.proxy.SubscribeProgressChangedEvent(this.sessionHandle);
            return this.registerSubscription<ProgressEventArgs>(this.eventProgressChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeDiskInfoChanged(EventHandler<DiskInfoChangedEventArgs> callback)
        {
            // Disk info events are subscribed at the service at most once while any local callback
            // remains.
            if (this.subscriptionDiskInfoChanged == 0)
                this.subscriptionDiskInfoChanged =
                   this.proxy.SubscribeDiskInfoChangedEvent(this.sessionHandle);
            return this.registerSubscription<DiskInfoChangedEventArgs>(this.eventDiskInfoChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeWakeUpInfoChanged(EventHandler<WakeUpInfoChangedEventArgs> callback)
        {
            if (this.subscriptionWakeUpInfoChanged == 0)
                this.subscriptionWakeUpInfoChanged =
                   this.proxy.SubscribeWakeUpInfoChangedEvent(this.sessionHandle);
            return this.registerSubscription<WakeUpInfoChangedEventArgs>(this.eventWakeUpInfoChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeUpsideDownChanged(EventHandler<UpsideDownEventArgs> callback)
        {
            if (this.subscriptionUpsideDownChanged == 0)
                this.subscriptionUpsideDownChanged =
                   this.proxy.SubscribeUpsideDownChangedEvent(this.sessionHandle);
            return this.registerSubscription<UpsideDownEventArgs>(this.eventUpsideDownChanged, callback);
        }
        //----------------------------------------------------------------------
        public long SubscribeInitMeasurement(EventHandler<InitMeasurementEventArgs> callback)
        {
            // The init-measurement subscription is shared the same way by all callers of this
            // method.
            if (this.subscriptionInitMeasurement == 0)
                this.subscriptionInitMeasurement =
                   this.proxy.SubscribeInitMeasurementEvent(this.sessionHandle);
            return this.registerSubscription<InitMeasurementEventArgs>(this.eventInitMeasurement, callback);
        }

        //----------------------------------------------------------------------
        public long SubscribeSetMeasurementParameters(EventHandler<SetMeasurementParametersEventArgs> callback)
        {
            // The set-measurement-parameters handle field is tested and assigned without locking,
            // like the others.
            if (this.subscriptionSetMeasurementParameter == 0)
                this.subscriptionSetMeasurementParameter =
                   this.proxy.SubscribeSetMeasurementParametersEvent(this.sessionHandle);
            return this.registerSubscription<SetMeasurementParametersEventArgs>(this.eventSetMeasurementParameters, callback);
        }
        /// <summary>
        /// Unsubscripe given event
        /// </summary>
        public void Unsubscribe(long subscriptionHandle)
        {
            // remove and destruct object
            this.subscriptions.Unregister(subscriptionHandle);

            // destruct event object
            if (!this.eventNotification.IsSubscribed())
                this.cancel(ref this.subscriptionNotification);

            // Every kind is checked after the unregistration, not only the kind the handle
            // belonged to, so any kind that IsSubscribed reports as having no callbacks releases
            // its service subscription; kinds already at zero are ignored by cancel.
            if (!this.eventScanParametersChanged.IsSubscribed())
                this.cancel(ref this.subscriptionScanParametersChanged);

            if (!this.eventScanControlStateChanged.IsSubscribed())
                this.cancel(ref this.subscriptionScanControlStateChanged);

            if (!this.eventActivePowerSourceChanged.IsSubscribed())
                this.cancel(ref this.subscriptionActivePowerSourceChanged);

            if (!this.eventPowerInfoChanged.IsSubscribed())
                this.cancel(ref this.subscriptionPowerInfoChanged);

            if (!this.eventProgressChanged.IsSubscribed())
                this.cancel(ref this.subscriptionProgressChanged);

            if (!this.eventDiskInfoChanged.IsSubscribed())
                this.cancel(ref this.subscriptionDiskInfoChanged);

            if (!this.eventWakeUpInfoChanged.IsSubscribed())
                this.cancel(ref this.subscriptionWakeUpInfoChanged);

            if (!this.eventUpsideDownChanged.IsSubscribed())
                this.cancel(ref this.subscriptionUpsideDownChanged);

            if (!this.eventInitMeasurement.IsSubscribed())
                this.cancel(ref this.subscriptionInitMeasurement);

            if (!this.eventSetMeasurementParameters.IsSubscribed())
                this.cancel(ref this.subscriptionSetMeasurementParameter);
        }

        //----------------------------------------------------------------------
        void cancel(ref long subscriptionHandle)
        {
            // Zero means not subscribed at the service, so repeated releases do nothing.
            if (subscriptionHandle == 0)
                return;
            // Uses the current session handle, which is why CloseSession zeroes sessionHandle only
            // after the releases.
            this.proxy.ReleaseSubscription(this.sessionHandle, subscriptionHandle);
            // Written through ref, so this zeroes the caller's field: the next Subscribe of that
            // kind asks the service again, and the pull loop stops matching events to it.
            subscriptionHandle = 0;
        }
        #endregion PublicEvents

        #region InternalHandler
        //----------------------------------------------------------------------
        void onNotificationEvent(Notification arg)
        {
            this.eventNotification.Emit(arg);
            // Incremented only after Emit returns, so the count does not yet include an event
            // whose callbacks are still running.
            CountOnNotificationEvent++;
        }

        //----------------------------------------------------------------------
        void onScanParametersChangedEvent(ScanParametersChangedEventArgs arg)
        {
            this.eventScanParametersChanged.Emit(arg);

            // Counted after the callbacks return, on the pull thread.
            CountOnScanParametersChanged++;
        }

        //----------------------------------------------------------------------
        long registerSubscription<EventArgsType>(PxxEvent<EventArgsType> ev, EventHandler<EventArgsType> callback)
            where EventArgsType : PxxEventArgs
        {
            // A new Subscription for each call, so the same callback registered twice gets two
            // handles.
            var subscription = new Subscription<EventArgsType>();
            // This repository handle is the value the Subscribe methods return.
            var handle = this.subscriptions.Register(subscription);
            // Passes the subscription by ref, together with the callback, to this kind's event.
            ev.Connect(ref subscription, callback);
            return handle;
        }

        #endregion InternalHandler

        #region PullEvents
        //----------------------------------------------------------------------
        void PullEventsLoop()
        {
            // CloseSession resets the handle and OpenSession replaces the source, so the loop keeps
            // the ones it pulls for.
            long session = this.sessionHandle;
            CancellationToken cancelled = this.cancelPulling.Token;
            // Cancellation is checked only between pulls, so a PullEvents call already in progress
            // finishes before the loop ends.
            while (!cancelled.IsCancellationRequested)
            {
                // Each call returns a batch of events for the captured session, and the next call
                // is made as soon as the batch has been dispatched.
                EventData[] events = this.proxy.PullEvents(session);

                // The trace event id is the session handle narrowed to int; empty batches are
                // logged as well.
                trace.TraceEvent(TraceEventType.Information, (int)session,
                    "Received {0} events", events.Length);

                foreach (var eventData in events)
                {
                    // Routing compares against the current field values, so an event whose handle
                    // was released after it was queued no longer matches once the field is zero
                    // and is dropped, like any event whose handle matches no field.
                    if (eventData.SubscriptionHandle == this.subscriptionScanParametersChanged)
                    {
                        // The as cast gives null when the payload is of another type, and that
                        // null is what gets passed on.
                        this.onScanParametersChangedEvent(eventData.EventArgs as ScanParametersChangedEventArgs);
                    }

                    else if (eventData.SubscriptionHandle == this.subscriptionNotification)
                    {
                        // Notifications also go through a handler that counts them.
                        this.onNotificationEvent(eventData.EventArgs as Notification);
                    }

                    else if (eventData.SubscriptionHandle == this.subscriptionScanControlStateChanged)
                        this.eventScanControlStateChanged.Emit(eventData.EventArgs as ScanControlStateChangedArgs);

                    else if (eventData.SubscriptionHandle == this.subscriptionActivePowerSourceChanged)
                        this.eventActivePowerSourceChanged.Emit(eventData.EventArgs as ActivePowerSourceChangedArgs);

                    else if (eventData.SubscriptionHandle == this.subscriptionPowerInfoChanged)
                        this.eventPowerInfoChanged.Emit(eventData.EventArgs as PowerInfoChangedArgs);

                    else if (eventData.SubscriptionHandle == this.subscriptionProgressChanged)
                        this.eventProgressChanged.Emit(eventData.EventArgs as ProgressEventArgs);

                    else if (eventData.SubscriptionHandle == this.subscriptionDiskInfoChanged)
                        this.eventDiskInfoChanged.Emit(eventData.EventArgs as DiskInfoChangedEventArgs);

                    else if (eventData.SubscriptionHandle == this.subscriptionWakeUpInfoChanged)
                        this.eventWakeUpInfoChanged.Emit(eventData.EventArgs as WakeUpInfoChangedEventArgs);

                    else
                    {
                        // These three are separate ifs, not an else-if chain, so one event is
                        // emitted to each of these kinds whose handle equals it; reaching this
                        // block also means none of the earlier handles matched.
                        if (eventData.SubscriptionHandle == this.subscriptionUpsideDownChanged)
                            this.eventUpsideDownChanged.Emit(eventData.EventArgs as UpsideDownEventArgs);

                        if (eventData.SubscriptionHandle == this.subscriptionInitMeasurement)
                            this.eventInitMeasurement.Emit(eventData.EventArgs as InitMeasurementEventArgs);

                        if (eventData.SubscriptionHandle == this.subscriptionSetMeasurementParameter)
                            this.eventSetMeasurementParameters.Emit(eventData.EventArgs as SetMeasurementParametersEventArgs);
                    }
                }
            }

            // Reached only after cancellation; it closes the session captured at the start, not
            // whatever sessionHandle holds now.
            this.proxy.CloseSession(session);
        }
        #endregion PullEvents
    }
}
