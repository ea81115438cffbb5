/*
 * WCF contract for polled events: OpenSession returns a session id that every other call takes,
 * each Subscribe call returns a long subscription id, PullEvents fetches EventData for the
 * session, and ReleaseSubscription and CloseSession take those ids back. IEventServiceFactory
 * opens a service for an address string.
 */
using System.ServiceModel;

namespace Alrinor.Scanning.Measurement
{
    [ServiceContract]
    public interface IEventService
    {
        /// <summary>
        /// Only members marked OperationContract are exposed through WCF, so a new method needs
        /// this attribute to be callable remotely.
        /// </summary>
        [OperationContract]
        long OpenSession();

        [OperationContract]
        void CloseSession(long sessionId);

        [OperationContract]
        EventData[] PullEvents(long sessionId);

        [OperationContract]
        long SubscribeNotificationEvent(long sessionId);

        [OperationContract]
        long SubscribeScanParametersChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeScanControlStateChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeActivePowerSourceChangedEvent(long sessionId);

        [OperationContract]
        long SubscribePowerInfoChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeProgressChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeDiskInfoChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeWakeUpInfoChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeUpsideDownChangedEvent(long sessionId);

        [OperationContract]
        long SubscribeInitMeasurementEvent(long sessionId);

        [OperationContract]
        long SubscribeSetMeasurementParametersEvent(long sessionId);

        [OperationContract]
        void ReleaseSubscription(long sessionId, long subscriptionId);
    }

    public interface IEventServiceFactory
    {
        IEventService Open(string address);
    }
}
