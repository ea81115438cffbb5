/*
 * Checks the control side of the scanner library by what its public calls do: per-session queuing
 * of subscribed events in EventService, delivery and unsubscribing through ClientEventManager,
 * DataContract round trips of event payloads, the bounded EventQueue, handles in ObjectRepository,
 * service URLs and bindings, and several configuration and value types. AllEventArgs returns one
 * argument object for each of the eleven event kinds, in the same order as the Subscribe calls of
 * the first test, so handles and payload types can be compared index by index. Each test builds
 * its own ScannerEventSource and services, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Threading;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Measurement.Decoders;
using Alrinor.Scanning.Stubs;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// The order here matches the subscribe array below, and the tests index into it: args[0]
        /// is the notification and args[8] the upside-down event.
        /// </summary>
        static PxxEventArgs[] AllEventArgs()
        {
            var battery = new PowerSourceInfo(PowerSourceType.Battery, true, true, true, 80, 3600, false);
            return new PxxEventArgs[]
            {
                new Notification(NotificationCode.PowerLow, NotificationCategory.General, NotificationSeverity.Info),
                new ScanParametersChangedEventArgs(true),
                new ScanControlStateChangedArgs(ScanControlState.SensorReady | ScanControlState.Scanning),
                new ActivePowerSourceChangedArgs(PowerSourceSelectedId.IntBat2),
                new PowerInfoChangedArgs(new PowerInfo(battery, battery, battery)),
                new ProgressEventArgs(Guid.NewGuid(), 5, 10, 50, 200, TimeSpan.FromSeconds(3), true, false, true),
                new DiskInfoChangedEventArgs(StorageLocation.UsbMemoryStick, new DiskInfo { Available = true, TotalBytes = 1 << 30 }),
                new WakeUpInfoChangedEventArgs(new WakeUpInfo { IsWakeUpActive = true, EstimatedTime = TimeSpan.FromMinutes(2) }),
                new UpsideDownEventArgs(true),
                new InitMeasurementEventArgs(Guid.NewGuid(), Guid.NewGuid()),
                new SetMeasurementParametersEventArgs(true),
            };
        }

        /// <summary>
        /// Serializes one EventData with DataContractSerializer and returns it as UTF-8 text, so
        /// that two payloads can be compared as plain strings.
        /// </summary>
        static string Xml(EventData data)
        {
            var serializer = new DataContractSerializer(typeof(EventData));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public void EventServiceQueuesSubscribedEventsPerSession()
        {
            // The same source is passed twice; the scanOnly service further down passes null as
            // the second one.
            var source = new ScannerEventSource();
            var service = new EventService(source, source);
            long session = service.OpenSession();
            // Subscriptions are made in the order of AllEventArgs, so the handle at index i
            // belongs to the event raised at index i.
            var subscribe = new Func<long, long>[]
            {
                service.SubscribeNotificationEvent, service.SubscribeScanParametersChangedEvent,
                service.SubscribeScanControlStateChangedEvent, service.SubscribeActivePowerSourceChangedEvent,
                service.SubscribePowerInfoChangedEvent, service.SubscribeProgressChangedEvent,
                service.SubscribeDiskInfoChangedEvent, service.SubscribeWakeUpInfoChangedEvent,
                service.SubscribeUpsideDownChangedEvent, service.SubscribeInitMeasurementEvent,
                service.SubscribeSetMeasurementParametersEvent,
            };
            long[] ids = subscribe.Select(s => s(session)).ToArray();
            // A session id that was never opened gets handle 0 rather than an exception.
            Assert.Equal(0, service.SubscribeNotificationEvent(-1));

            var args = AllEventArgs();
            foreach (var a in args)
                source.Raise(a);
            // One pull returns every queued event of the session in raising order, each tagged
            // with the handle of the subscription it matched.
            EventData[] events = service.PullEvents(session);
            Assert.Equal(ids, events.Select(e => e.SubscriptionHandle));
            Assert.Equal(args.Select(a => a.GetType()), events.Select(e => e.EventArgs.GetType()));

            // After the notification subscription is released, a new notification is dropped,
            // while the upside-down event still queues under ids[8].
            service.ReleaseSubscription(session, ids[0]);
            source.Raise(args[0]);
            source.Raise(args[8]);
            Assert.Equal(new[] { ids[8] }, service.PullEvents(session).Select(e => e.SubscriptionHandle));
            // An empty queue gives an empty array, but an unknown session (-1) or a closed one
            // gives null, so callers have to tell the two apart.
            Assert.Empty(service.PullEvents(session));
            Assert.Null(service.PullEvents(-1));

            service.CloseSession(session);
            Assert.Null(service.PullEvents(session));

            // With null as the second source, a notification raised on the first source still
            // reaches the subscribed session.
            var scanOnly = new EventService(source, null);
            long only = scanOnly.OpenSession();
            long handle = scanOnly.SubscribeNotificationEvent(only);
            source.Raise(args[0]);
            Assert.Equal(new[] { handle }, scanOnly.PullEvents(only).Select(e => e.SubscriptionHandle));
        }

        [Fact]
        public void ClientEventManagerDeliversUntilUnsubscribed()
        {
            var source = new ScannerEventSource();
            // Every service call goes through CloseRecorder, so the test can count the sessions
            // closed on the service, including the close that follows the reopen at the end.
            var recorder = new CloseRecorder(new EventService(source, source));
            var client = new ClientEventManager((IEventService)recorder.GetTransparentProxy());
            client.OpenSession();
            Assert.True(client.SessionAvailable);

            var received = new List<string>();
            var state = new AutoResetEvent(false);
            ScanControlStateChangedArgs stateArgs = null;
            long first = client.SubscribeNotification((s, n) => received.Add("first " + n.Code));
            long second = client.SubscribeNotification((s, n) => received.Add("second " + n.Code));
            // The state handler signals an AutoResetEvent. The state event is raised after the
            // notification, and the test relies on delivery in raising order, so a successful wait
            // also shows that the notification has been handled.
            client.SubscribeScanControlStateChanged((s, a) => { stateArgs = a; state.Set(); });
            // Removing the first handler leaves the second one, so notifications must keep
            // arriving for it.
            client.Unsubscribe(first);

            var sent = new ScanControlStateChangedArgs(ScanControlState.Moving);
            source.Raise(new Notification(NotificationCode.TiltOutOfRange, NotificationCategory.Measurement, NotificationSeverity.Info));
            source.Raise(sent);
            Assert.True(state.WaitOne(5000));
            Assert.Equal(new[] { "second TiltOutOfRange" }, received);
            // The handler gets a separate object from the one raised, yet it carries the same
            // state.
            Assert.NotSame(sent, stateArgs);
            Assert.Equal(ScanControlState.Moving, stateArgs.State);

            // With no local handler left, the service subscription is released too.
            client.Unsubscribe(second);
            // The state event is raised again after this notification and waited for, which gives
            // the notification time to pass through before the count is read.
            source.Raise(new Notification(NotificationCode.PowerLow, NotificationCategory.General, NotificationSeverity.Info));
            source.Raise(sent);
            Assert.True(state.WaitOne(5000));
            Assert.Equal(1, client.CountOnNotificationEvent);

            client.CloseSession();
            Assert.False(client.SessionAvailable);

            // Reopened at once, the old session's loop still ends and closes that session.
            client.OpenSession();
            // Polls for up to 5 s, reading the list under the same lock that Invoke takes when it
            // adds to it; exactly one close, the old session's, is expected.
            Assert.True(SpinWait.SpinUntil(() => { lock (recorder.Closed) return recorder.Closed.Count == 1; }, 5000));
            client.CloseSession();
        }

        // Hands every call on to the service and records the sessions closed on it.
        class CloseRecorder : System.Runtime.Remoting.Proxies.RealProxy
        {
            readonly IEventService service;
            /// <summary>
            /// Invoke adds to this list on whatever thread makes the call, so every reader has to
            /// lock it.
            /// </summary>
            public readonly List<long> Closed = new List<long>();
            public CloseRecorder(IEventService service) : base(typeof(IEventService)) { this.service = service; }
            /// <summary>
            /// Each message is a method call on IEventService. For CloseSession, the first argument
            /// (the session id) is recorded under the lock. The call is then made on the real
            /// service by reflection, and its return value is wrapped in a ReturnMessage with no
            /// out arguments.
            /// </summary>
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName == "CloseSession") lock (Closed) Closed.Add((long)call.Args[0]);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(call.MethodBase.Invoke(service, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void EventPayloadsRoundTripThroughDataContracts()
        {
            // One serializer, declared for EventData, reads every copy back. The IsType check
            // therefore only passes if each concrete argument type is known to DataContract
            // serialization of EventData.
            var serializer = new DataContractSerializer(typeof(EventData));
            foreach (var args in AllEventArgs())
            {
                EventData data = args.CreateEventData(42);
                string xml = Xml(data);
                EventData copy;
                using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                    copy = (EventData)serializer.ReadObject(stream);
                Assert.Equal(42, copy.SubscriptionHandle);
                Assert.IsType(args.GetType(), copy.EventArgs);
                // A new EventData built from the copy serializes to the same XML, which shows that
                // every data member of each argument type survives the round trip.
                Assert.Equal(xml, Xml(((PxxEventArgs)copy.EventArgs).CreateEventData(42)));
            }
        }

        [Fact]
        public void EventQueueDropsOldestAndTimesOut()
        {
            // Capacity 2 with a 20 ms wait. Pushing 1, 2 and 3 overflows on the third push and
            // drops the oldest item, so the first pop returns 2 and TryPop then gets 3.
            var queue = new EventQueue<int>(2);
            queue.SetWaitTimeout(TimeSpan.FromMilliseconds(20));
            queue.Push(1);
            queue.Push(2);
            Assert.False(queue.HasOverflown());
            queue.Push(3);
            Assert.True(queue.HasOverflown());
            Assert.Equal(2, queue.Pop());
            int e = 0;
            Assert.True(queue.TryPop(ref e));
            Assert.Equal(3, e);
            // Once the queue is empty, TryPop returns false, WaitForEvent returns false after the
            // 20 ms timeout, and Pop throws TimeoutException instead of blocking.
            Assert.False(queue.TryPop(ref e));
            Assert.False(queue.WaitForEvent());
            Assert.Throws<TimeoutException>(() => queue.Pop());
        }

        [Fact]
        public void ObjectRepositoryHandlesAndReleases()
        {
            // Each subscription is registered and then connected to the same event, so the
            // repository ends up holding three subscriptions of one event.
            var repository = new ObjectRepository<ISubscription>();
            var ev = new PxxEvent<UpsideDownEventArgs>();
            var subscriptions = new List<long>();
            for (int i = 0; i < 3; i++)
            {
                var subscription = new Subscription<UpsideDownEventArgs>();
                subscriptions.Add(repository.Register(subscription));
                ev.Connect(ref subscription, (s, a) => { });
                // ObjectToHandle returns the handle that Register returned for that same object.
                Assert.Equal(subscriptions.Last(), repository.ObjectToHandle(subscription));
            }
            // Handles are positive and all three are distinct.
            Assert.All(subscriptions, h => Assert.True(h > 0));
            Assert.Equal(3, subscriptions.Distinct().Count());

            // Unregister succeeds only once per handle; after that, Find no longer knows the
            // handle. The two remaining subscriptions keep the event subscribed.
            Assert.True(repository.Unregister(subscriptions[0]));
            Assert.False(repository.Unregister(subscriptions[0]));
            Assert.Null(repository.Find(subscriptions[0]));
            Assert.Equal(2, repository.Size());
            Assert.True(ev.IsSubscribed());
            // Clear removes the rest. Removing a subscription calls its OnSessionTimeout, which
            // disconnects it from its event, so the event is left with no subscriber.
            repository.Clear();
            Assert.False(ev.IsSubscribed());
        }

        [Fact]
        public void ServiceUrlsBindingsAndChannels()
        {
            // net.tcp uses port 10000 and http port 14845, while named pipes carry no port. A null
            // host gives a null URL.
            Assert.Equal("net.tcp://scanner:10000/ScanControl", ScanControlFactory.GetServiceURL("scanner", ScanControlFactory.GetNetTcpBinding()));
            Assert.Equal("net.pipe://scanner/ScanControl", ScanControlFactory.GetServiceURL("scanner", ScanControlFactory.GetNamedPipeBinding()));
            Assert.Equal("http://scanner:14845/ScanControl", ScanControlFactory.GetServiceURL("scanner", ScanControlFactory.GetRestBinding()));
            Assert.Null(ScanControlFactory.GetServiceURL(null, ScanControlFactory.GetNetTcpBinding()));
            // The two factories fail differently on an unknown binding type:
            // NotImplementedException for ScanControl and NotSupportedException for the event
            // service.
            Assert.Throws<NotImplementedException>(() => ScanControlFactory.GetServiceURL("scanner", new BasicHttpBinding()));
            Assert.Equal("net.tcp://scanner:10000/EventService", EventServiceFactory.GetServiceUrl("scanner", EventServiceFactory.GetNetTcpBinding()));
            Assert.Equal("net.pipe://scanner/EventService", EventServiceFactory.GetServiceUrl("scanner", EventServiceFactory.GetNamedPipeBinding()));
            Assert.Equal("http://scanner:14845/EventService", EventServiceFactory.GetServiceUrl("scanner", EventServiceFactory.GetRestBinding()));
            Assert.Throws<NotSupportedException>(() => EventServiceFactory.GetServiceUrl("scanner", new BasicHttpBinding()));

            // These assertions pin the binding settings: the control binding streams its
            // responses, and both net.tcp bindings run with SecurityMode.None.
            var tcp = (NetTcpBinding)ScanControlFactory.GetNetTcpBinding();
            Assert.Equal(TransferMode.StreamedResponse, tcp.TransferMode);
            Assert.Equal(SecurityMode.None, tcp.Security.Mode);
            Assert.Equal(SecurityMode.None, ((NetTcpBinding)EventServiceFactory.GetNetTcpBinding()).Security.Mode);

            // Mono connects a net.tcp channel when it is created; an http channel is created unconnected.
            var http = new BasicHttpBinding();
            var control = ChannelFactory<IScanControl>.CreateChannel(http, new EndpointAddress(ScanControlFactory.GetServiceURL("127.0.0.1", ScanControlFactory.GetRestBinding())));
            Assert.Equal(CommunicationState.Created, ((ICommunicationObject)control).State);
            var events = ChannelFactory<IEventService>.CreateChannel(http, new EndpointAddress(EventServiceFactory.GetServiceUrl("127.0.0.1", EventServiceFactory.GetRestBinding())));
            Assert.Equal(CommunicationState.Created, ((ICommunicationObject)events).State);
        }

        [Fact]
        public void ScannerConfigurationDefaultsCopyAndCompensatorRule()
        {
            var config = new ScannerConfiguration();
            Assert.Equal(TiltCompensation.On, config.TiltCompensation);
            Assert.Equal(Baudrate.Baudrate4800, config.PpsBaudrate);
            Assert.Equal(true, config.CalibrateConpensatorBeforeFirstScan);

            // CompensatorCalibrationRequired stays true only while
            // CalibrateConpensatorBeforeFirstScan is true; setting the latter to false clears the
            // former.
            config.CompensatorCalibrationRequired = true;
            config.CalibrateConpensatorBeforeFirstScan = true;
            Assert.True(config.CompensatorCalibrationRequired);
            config.CalibrateConpensatorBeforeFirstScan = false;
            Assert.False(config.CompensatorCalibrationRequired);

            config.BaseBoardAutoRun = true;
            config.AzimuthMotorSwitch = null;
            config.LaserPlummetIntensity = 40;
            // The copy constructor carries every value over, except that a null AzimuthMotorSwitch
            // comes out as true in the copy.
            var copy = new ScannerConfiguration(config);
            Assert.True(copy.BaseBoardAutoRun);
            Assert.Equal(true, copy.AzimuthMotorSwitch);
            Assert.Equal(40, copy.LaserPlummetIntensity);
            Assert.Equal(false, copy.CalibrateConpensatorBeforeFirstScan);
        }

        [Fact]
        public void PinCodeValidationCountsAttempts()
        {
            // One failed attempt leaves 4 remaining, and a correct PIN sets the count back to 5.
            var pin = new PinCodeConfiguration { PinCode = "1234" };
            Assert.False(pin.Validate("0000"));
            Assert.Equal(4, pin.RemainingAttempts);
            Assert.True(pin.Validate("1234"));
            Assert.Equal(5, pin.RemainingAttempts);
        }

        [Fact]
        public void ScanControlStateFlags()
        {
            // CheckFlag requires every bit of its argument. Scanning is set, but Scanning | Paused
            // is not fully set, so that check is false.
            var state = ScanControlState.SensorReady | ScanControlState.Scanning;
            Assert.True(state.CheckFlag(ScanControlState.Scanning));
            Assert.False(state.CheckFlag(ScanControlState.Scanning | ScanControlState.Paused));
            Assert.True(state.CheckFlagAndNoError(ScanControlState.SensorReady));
            // CheckFlagAndNoError also fails as soon as Faulted is set, even though SensorReady is
            // still present.
            Assert.False((state | ScanControlState.Faulted).CheckFlagAndNoError(ScanControlState.SensorReady));
        }

        [Fact]
        public void CameraSettingPicksExposureTypeAndCopies()
        {
            // A zero exposure time selects Auto and a non-zero time selects SemiAuto. The face
            // defaults to I.
            Assert.Equal(ImageExposureType.Auto, new CameraSetting(TimeSpan.Zero, ImagingMode.HDR).ExposureType);
            var semi = new CameraSetting(TimeSpan.FromMilliseconds(8), ImagingMode.HDR);
            Assert.Equal(ImageExposureType.SemiAuto, semi.ExposureType);
            Assert.Equal(Face.I, semi.Face);

            // Each Set method returns a new setting and leaves semi unchanged. Equals compares
            // settings by value.
            var changed = semi.SetFace(Face.II).SetType(ImageExposureType.Manual).SetTime(TimeSpan.FromMilliseconds(2)).SetImagingMode(ImagingMode.Normal);
            Assert.True(changed.Equals(new CameraSetting(TimeSpan.FromMilliseconds(2), ImageExposureType.Manual, ImagingMode.Normal, Face.II)));
            Assert.Equal(ImageExposureType.SemiAuto, semi.ExposureType);
        }

        [Theory]
        [InlineData(true, Face.I, -10.0)]
        [InlineData(true, Face.II, 10.0)]
        [InlineData(false, Face.I, 10.0)]
        [InlineData(false, Face.II, -10.0)]
        public void LiveImageRotationFollowsFaceAndCameraSide(bool right, Face face, double expected)
        {
            // The expected angle has size 10, the second value given to Direction. Its sign flips
            // when either the camera side or the face changes.
            var image = new LiveImage(right) { Face = face, Center = new Direction(1.0, 10.0) };
            Assert.Equal(expected, image.RotationAngle);
        }

        [Fact]
        public void LookupTableFileInfoParsesItsName()
        {
            // The four-argument name carries scan resolution, cube map resolution, azimuth step
            // and temperature, and LookupTableFileInfo parses each of them back. A name not in
            // that form throws.
            string name = PiCiLookupTableDecoderExtensions.GetLookupTableName(12.5, 2048, 4, LookupTableTemperature.CalTemp);
            var info = new LookupTableFileInfo(name, 99);
            Assert.Equal(12.5, info.ScanResolutionAt10M);
            Assert.Equal(2048, info.CubemapResolution);
            Assert.Equal(4, info.AzStep);
            Assert.Equal(LookupTableTemperature.CalTemp, info.Temperature);
            Assert.ThrowsAny<Exception>(() => new LookupTableFileInfo("notes.txt", 1));
        }

        [Fact]
        public void WakeUpSessionBuildsActivityGroup()
        {
            var session = new WakeUpSessionConfiguration { StationId = "S1" };
            // With station S1, the session yields a group named "Wake Up Session" that has at
            // least one member.
            ActivityGroup group = session.GetActivityGroup(0.0, true, true);
            Assert.Equal("Wake Up Session", group.Name);
            Assert.NotEmpty(group.Members);
        }

        [Theory]
        [InlineData("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47", NmeaType.GGA, 48.1173, 11.516667, true)]
        [InlineData("$GPGLL,4916.45,N,12311.12,W,225444,A*31", NmeaType.GLL, 49.274167, -123.185333, true)]
        [InlineData("$GPGLL,4916.45,N,12311.12,E*63", NmeaType.GLL, 49.274167, 123.185333, true)]
        [InlineData("$GPRMB,A,0.66,L,003,004,4917.24,N,12309.57,W,001.3,052.5,000.5,V*20", NmeaType.RMB, 49.287333, -123.1595, true)]
        [InlineData("$GPRMC,123519,A,4807.038,S,01131.000,E,022.4,084.4,230394,003.1,W*6A", NmeaType.RMC, -48.1173, 11.516667, false)]
        [InlineData("$GPZDA,201530.00,04,07,2002,00,00*60", NmeaType.ZDA, 0.0, 0.0, true)]
        public void NmeaSentencesDecode(string sentence, NmeaType type, double lat, double lon, bool valid)
        {
            // Positions follow the NMEA degree-minute form. For example, 4807.038 N is 48 + 7.038
            // / 60 = 48.1173° and 01131.000 E is 11 + 31 / 60 = 11.516667°; S and W make the value
            // negative. ZDA carries no position and decodes to 0, 0. The RMC row is expected to
            // fail its checksum, and GpsPosition.IsValid follows the checksum result.
            NmeaResult result = NmeaDecoder.Decode(sentence);
            Assert.Equal(type, result.NmeaType);
            Assert.Equal(lat, result.Northing.Degree, 5);
            Assert.Equal(lon, result.Easting.Degree, 5);
            Assert.Equal(valid, result.ValidChecksum);
            var position = new GpsPosition(sentence, default(GpsPositionSource));
            Assert.Equal(valid, position.IsValid);
            Assert.Equal(lat, position.Latitude.Degree, 5);
        }

        [Fact]
        public void WorkflowProgressIsScaledByEstimatedTimes()
        {
            var progress = new ScanControlProgress();
            var groupProgress = new List<long>();
            progress.ProgressChangedEvent += (s, e) => groupProgress.Add(e.GroupProgress);
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            progress.ResetTaskGroupProgress(null);
            // The estimated times 30, 70 and 100 weight the tasks, so the group runs to 200. Each
            // task reports 500, 503 and 1000 of 1000. Task one gives 15 and 30, task two gives 30
            // + 35 = 65 and 100, task three gives 150 and 200. The 503 steps still come to 15, 65
            // and 150 (for example 30 + 70 × 0.503 = 65.21), and the expected list shows they
            // raise no event.
            progress.SetEstimatedActivityTimes(new Dictionary<Guid, int> { { ids[0], 30 }, { ids[1], 70 }, { ids[2], 100 } });
            foreach (var id in ids)
            {
                progress.ResetTaskProgress(id, 1000, null);
                progress.SetTaskProgress(500);
                progress.SetTaskProgress(503);
                progress.SetTaskProgress(1000);
            }
            Assert.Equal(new long[] { 15, 30, 65, 100, 150, 200 }, groupProgress);
            Assert.Equal(200, progress.GroupEnd);
        }
    }
}
