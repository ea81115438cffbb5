/*
 * Serves scanner and measurement events to remote clients that poll for them. A client opens a
 * session, subscribes to the event kinds it wants, calls PullEvents repeatedly and finally closes
 * the session. The injected scan-control and measurement-control sources raise events into the On*
 * handlers, which trace them and emit them on the matching PxxEvent field; callbacks connected
 * there by SubscribeEventHelper convert the args into EventData tagged with the subscription id
 * and push it onto that session's queue. Source handlers stay attached only while at least one
 * session is open.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using Alrinor.Scanning.BackendAdapter;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF use one object of this class for all calls from all
    /// clients, which is why sessions, subscriptions and event fields live in instance fields
    /// shared by everyone.
    /// </summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
    public class EventService : IEventService
    {
        #region Types

        /// <summary>
        /// One instance exists per subscription, created by SubscribeEventHelper with both fields
        /// set before its Notification method is handed to a PxxEvent. Each call converts the args
        /// through CreateEventData, stamping them with this subscription id, and pushes the result
        /// onto the owning session's queue for a later PullEvents.
        /// </summary>
        private sealed class EmitNotification<EventArgsTypeT> where EventArgsTypeT : PxxEventArgs
        {
            public ServerSession session;
            public long subscription;

            public void Notification(object sender, EventArgsTypeT args)
            {
                session.EventQueue.Push(args.CreateEventData(subscription));
            }
        }

        /// <summary>
        /// Trace output from this class goes through the source named EventService, so its level
        /// and listeners are configured under that name.
        /// </summary>
        private static readonly TraceSource m_tracer = new TraceSource("EventService");

        #endregion Types

        #region Construction / Destruction

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EventService( Alrinor.Scanning.Control.IScanControlEvents scanControlEvents,
                             Alrinor.Scanning.BackendAdapter.IMeasurementControlEvents measurementControlEvents )
        {
            // Either source may be null; every attach and detach below checks for that, so the
            // service can run with only one of them.
            m_pScanControlEvents = scanControlEvents;
            m_pMeasurementControlEvents = measurementControlEvents;
            m_pSessionRepository = new ObjectRepository<ServerSession>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        ~EventService()
        {
            // Only the scan-control source is detached here; measurement-control handlers are
            // detached only by CloseSession.
            if (m_pScanControlEvents != null) 
            {
                DisconnectFromScanControlEvents();
            }
        }

        #endregion Construction / Destruction

        #region Public methods

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long OpenSession()
        {
            // Handlers are attached only when the first session opens, and only for the sources
            // that are present, so each handler is added once however many sessions follow.
            if (m_pSessionRepository.Size() == 0)
            {
                if (m_pScanControlEvents != null)
                {
                    ConnectToScanControlEvents();
                }

                if (m_pMeasurementControlEvents != null)
                {
                    ConnectToMeasurementControlEvents();
                }
            }

            // The session is registered after the size check, so it is the first session, seen
            // while the size is still zero, that triggers the attach; the returned id is what the
            // client passes to every other call.
            return m_pSessionRepository.Register(new ServerSession(200));
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CloseSession(long sessionId)
        {
            // Unregister's result is not checked, so an unknown id still reaches the size check
            // below.
            m_pSessionRepository.Unregister(sessionId);

            // Once no session remains the source handlers are removed; a later OpenSession finds
            // the repository empty again and reattaches them.
            if (m_pSessionRepository.Size() < 1)
            {
                if (m_pScanControlEvents != null)
                {
                    DisconnectFromScanControlEvents();
                }

                if (m_pMeasurementControlEvents != null)
                {
                    DisconnectFromMeasurementControlEvents();
                }
            }
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EventData[] PullEvents(long sessionId)
        {
            // An unknown session gives null, which differs from the empty array returned on
            // timeout or a failed Pop, so a client can tell a lost session from a quiet one.
            ServerSession session = GetSession(sessionId);
            if (session == null)
            {
                return null;
            }

            EventQueue<EventData> queue = session.EventQueue;

            if (queue.Empty())
            {
                bool bHasEventData = queue.WaitForEvent();     // blocks until an event occures or client timeout

                // if the queue is still empty we assume a timeout happened to give the
                // client a chance to check if the connection still exists
                if ( !bHasEventData )
                {
                    return new EventData[] { };
                }
            }

            // We have at least one event in the queue now.
            // Try to push multiple events at once a reduce tcp roundtrips

            EventData eventData;
            // A Pop that throws is traced as a warning and answered like a timeout, with an empty
            // array, so the client simply polls again.
            try
            {
                eventData = queue.Pop();
            }
            catch (Exception e)
            {
                m_tracer.TraceEvent(TraceEventType.Warning, 0, "PullEvents:  Error: {0} ", e.Message);
                return new EventData[] { };
            }

            var events = new List<EventData>();

            events.Add(eventData);
            // After the first event, TryPop drains whatever else is queued into the same reply;
            // for example with three events waiting, Pop takes one, TryPop succeeds twice and then
            // returns false, and all three go back in one array.
            while (queue.TryPop(ref eventData))
            {
                events.Add(eventData);
            }

            m_tracer.TraceEvent(TraceEventType.Verbose, 0, "PullEvents:  sending {0} events", events.Count);

            return events.ToArray();
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeNotificationEvent(long sessionId)
        {
            // Each Subscribe method differs only in which PxxEvent field it passes; the id it
            // returns appears as SubscriptionHandle on every EventData this subscription produces
            // and is the handle ReleaseSubscription expects, while 0 means the session id was
            // unknown.
            return SubscribeEventHelper(sessionId, m_NotificationEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeScanParametersChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_ScanParametersChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeScanControlStateChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_ScanControlStateChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeActivePowerSourceChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_ActivePowerSourceChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribePowerInfoChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_PowerInfoChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeProgressChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_ProgressChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeDiskInfoChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_DiskInfoChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeWakeUpInfoChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_WakeUpInfoChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeUpsideDownChangedEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_UpsideDownChangedEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeInitMeasurementEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_InitMeasurementEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long SubscribeSetMeasurementParametersEvent(long sessionId)
        {
            return SubscribeEventHelper(sessionId, m_SetMeasurementParametersEvent);
        }

        ///////////////////////////////////////////////////////
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReleaseSubscription(long sessionId, long subscriptionId)
        {
            // For an unknown session GetSession has already traced an error, so this returns
            // without further notice.
            ServerSession session = GetSession(sessionId);
            if (session == null)
            {
                return;
            }

            // Only the session's Subscriptions registry is updated here; the outcome is reported
            // through tracing alone, since the method returns nothing to the caller.
            if (session.Subscriptions.Unregister(subscriptionId))
            {
                m_tracer.TraceEvent(TraceEventType.Verbose, 0, "Subscription {0} from session {1} released",
                    subscriptionId, sessionId);
            }
            else
            {
                m_tracer.TraceEvent(TraceEventType.Warning, 0, "Cannot release Subscription handle {0} from session {1}",
                    subscriptionId, sessionId);
            }
        }

        #endregion Public methods

        #region Helpers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ServerSession GetSession(long iSessionId)
        {
            // Every public method that takes a session id resolves it here, and an unknown id is
            // traced as an error in this one place; callers turn the null into their own result:
            // null from PullEvents, 0 from the subscribe methods, and nothing from
            // ReleaseSubscription.
            ServerSession session = m_pSessionRepository.Find(iSessionId);
            if (session == null)
            {
                m_tracer.TraceEvent(TraceEventType.Error, 0, "Bad session Id {0}", iSessionId);
            }
            return session;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private long SubscribeEventHelper<EventArgsTypeT>(long iSessionId, PxxEvent<EventArgsTypeT> myEvent) where EventArgsTypeT : PxxEventArgs
        {
            // Find the session this subscription should be added to
            ServerSession session = GetSession(iSessionId);
            if (session == null)
            {
                // Return an invalid subscription id, so that the caller is able to handle the problem
                return 0;
            }

            // Add a subscription entry with a new id to the session
            var pSubscription = new Subscription<EventArgsTypeT>();
            // The Subscription object is registered under the session first, so the id exists
            // before the emitter that carries it is connected.
            long iSubscriptionId = session.Subscriptions.Register(pSubscription);

            // connect to event
            var eventEmitter = new EmitNotification<EventArgsTypeT>();
            eventEmitter.subscription = iSubscriptionId;
            eventEmitter.session = session;
            // The emitter's Notification method is the handler given to the event, so events of
            // this kind reach this session's queue tagged with iSubscriptionId.
            myEvent.Connect(ref pSubscription, eventEmitter.Notification);
            return iSubscriptionId;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConnectToScanControlEvents()
        {
            // Each event of the scan-control source is wired to the On* handler of the same kind;
            // DisconnectFromScanControlEvents must remove exactly the same list, and a new event
            // kind also needs a PxxEvent field, a Subscribe method, a handler and an EventData
            // type listed in EventDataKnownTypes.
            m_pScanControlEvents.ScanControlStateChanged += OnScanControlStateChanged;
            m_pScanControlEvents.NotificationEvent += OnNotificationEvent;
            m_pScanControlEvents.ScanParametersChangedEvent += OnScanParametersChanged;
            m_pScanControlEvents.ActivePowerSourceChanged += OnActivePowerSourceChanged;
            m_pScanControlEvents.PowerInfoChanged += OnPowerInfoChanged;
            m_pScanControlEvents.ProgressChangedEvent += OnProgressChanged;
            m_pScanControlEvents.DiskInfoChanged += OnDiskInfoChanged;
            m_pScanControlEvents.WakeUpInfoChanged += OnWakeUpInfoChanged;
            m_pScanControlEvents.UpsideDownChanged += OnUpsideDownChanged;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DisconnectFromScanControlEvents()
        {
            // Removing works because delegates made from the same instance method on the same
            // object compare equal, so each -= finds the delegate that ConnectToScanControlEvents
            // added.
            m_pScanControlEvents.ScanControlStateChanged -= OnScanControlStateChanged;
            m_pScanControlEvents.NotificationEvent -= OnNotificationEvent;
            m_pScanControlEvents.ScanParametersChangedEvent -= OnScanParametersChanged;
            m_pScanControlEvents.ActivePowerSourceChanged -= OnActivePowerSourceChanged;
            m_pScanControlEvents.PowerInfoChanged -= OnPowerInfoChanged;
            m_pScanControlEvents.ProgressChangedEvent -= OnProgressChanged;
            m_pScanControlEvents.DiskInfoChanged -= OnDiskInfoChanged;
            m_pScanControlEvents.WakeUpInfoChanged -= OnWakeUpInfoChanged;
            m_pScanControlEvents.UpsideDownChanged -= OnUpsideDownChanged;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ConnectToMeasurementControlEvents()
        {
            // The measurement-control source supplies only these two events, attached and detached
            // together with the scan-control ones by OpenSession and CloseSession.
            m_pMeasurementControlEvents.InitMeasurementEvent += OnInitMeasurementEvent;
            m_pMeasurementControlEvents.SetMeasurementParametersEvent += OnSetMeasurementParameters;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DisconnectFromMeasurementControlEvents()
        {
            m_pMeasurementControlEvents.InitMeasurementEvent -= OnInitMeasurementEvent;
            m_pMeasurementControlEvents.SetMeasurementParametersEvent -= OnSetMeasurementParameters;
        }

        #endregion Helpers

        #region Event-Handler Methods

        /// <summary>
        /// Each handler ignores the sender, traces the event (progress and wake-up info are
        /// forwarded without tracing) and hands the args to the PxxEvent of the same kind, whose
        /// connected subscriptions turn them into queued EventData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnScanControlStateChanged(object _, ScanControlStateChangedArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnScanControlStateChanged: state {0}.", args.State);
            m_ScanControlStateChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnNotificationEvent(object _, Notification notification)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnNotificationEvent: code {0} severity {1}", 
                notification.Code,
                notification.Severity);
            m_NotificationEvent.Emit(notification);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnScanParametersChanged(object _, ScanParametersChangedEventArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnScanParametersChanged: Field360ScanParameterChanged {0}",
                args.Field360ScanParameterChanged);
            m_ScanParametersChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnActivePowerSourceChanged(object _, ActivePowerSourceChangedArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnActivePowerSourceChanged: New Source {0}",
                args.ActivePowerSource);
            m_ActivePowerSourceChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnPowerInfoChanged(object _, PowerInfoChangedArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnPowerInfoChanged: Event received");
            m_PowerInfoChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProgressChanged(object _, ProgressEventArgs args)
        {
            m_ProgressChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDiskInfoChanged(object _, DiskInfoChangedEventArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnDiskInfoChanged: Disk Info changed for Location: {0}",
            args.Location);
            m_DiskInfoChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnWakeUpInfoChanged(object _, WakeUpInfoChangedEventArgs args)
        {
            m_WakeUpInfoChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnUpsideDownChanged(object _, UpsideDownEventArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnUpsideDownChanged: UpsideDown changed to: {0}",
                                                                             args.UpsideDown);
            m_UpsideDownChangedEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnInitMeasurementEvent(object _, InitMeasurementEventArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnInitMeasurementEvent: ProjectId {0} SetupId {1}",
                                                                             args.ProjectId, args.SetupId);
            m_InitMeasurementEvent.Emit(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSetMeasurementParameters(object _, SetMeasurementParametersEventArgs args)
        {
            m_tracer.TraceEvent(TraceEventType.Information, 0, "OnSetMeasurementParameters: ScanParameterChanged {0}",
                                                                             args.ScanParameterChanged);
            m_SetMeasurementParametersEvent.Emit(args);
        }

        #endregion Event-Handler Methods

        #region Data Members

        private Alrinor.Scanning.Control.IScanControlEvents m_pScanControlEvents;
        private IMeasurementControlEvents m_pMeasurementControlEvents;

        /// <summary>
        /// Holds the open sessions; with one service instance for all clients, this repository is
        /// shared by every client, and its size drives attaching and detaching the source handlers.
        /// </summary>
        private ObjectRepository<ServerSession> m_pSessionRepository;

        /// <summary>
        /// One PxxEvent per event kind; each collects the callbacks connected by
        /// SubscribeEventHelper for that kind across all sessions, and the matching On* handler
        /// emits into it.
        /// </summary>
        private PxxEvent<Notification> m_NotificationEvent = new PxxEvent<Notification>();
        private PxxEvent<ScanParametersChangedEventArgs> m_ScanParametersChangedEvent = new PxxEvent<ScanParametersChangedEventArgs>();
        private PxxEvent<ScanControlStateChangedArgs> m_ScanControlStateChangedEvent = new PxxEvent<ScanControlStateChangedArgs>();
        private PxxEvent<ActivePowerSourceChangedArgs> m_ActivePowerSourceChangedEvent = new PxxEvent<ActivePowerSourceChangedArgs>();
        private PxxEvent<PowerInfoChangedArgs> m_PowerInfoChangedEvent = new PxxEvent<PowerInfoChangedArgs>();
        private PxxEvent<ProgressEventArgs> m_ProgressChangedEvent = new PxxEvent<ProgressEventArgs>();
        private PxxEvent<DiskInfoChangedEventArgs> m_DiskInfoChangedEvent = new PxxEvent<DiskInfoChangedEventArgs>();
        private PxxEvent<WakeUpInfoChangedEventArgs> m_WakeUpInfoChangedEvent = new PxxEvent<WakeUpInfoChangedEventArgs>();
        private PxxEvent<UpsideDownEventArgs> m_UpsideDownChangedEvent = new PxxEvent<UpsideDownEventArgs>();

        /// <summary>
        /// These two carry the events of the measurement-control source, the fields above those of
        /// the scan-control source.
        /// </summary>
        private PxxEvent<InitMeasurementEventArgs> m_InitMeasurementEvent = new PxxEvent<InitMeasurementEventArgs>();
        private PxxEvent<SetMeasurementParametersEventArgs> m_SetMeasurementParametersEvent = new PxxEvent<SetMeasurementParametersEventArgs>();

        #endregion Data Members
    }
}
