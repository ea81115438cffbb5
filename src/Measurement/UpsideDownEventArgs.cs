using System.Xml.Serialization;

namespace Alrinor.Scanning.Measurement
{
	/// <summary>
	/// enables the customer to determine whether the scan head is upside down or not.
	/// </summary>
	public class UpsideDownEventArgs : PxxEventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UpsideDownEventArgs(bool upsideDown)
		{
			// The setter is private, so the flag is fixed once the event is built. A change of
			// orientation needs a new instance.
			UpsideDown = upsideDown;
		}

		/// <summary>
		/// Indicates if the scanner head is upside down <c>true</c> or not <c>false</c>
		/// </summary>
		public bool UpsideDown { get; private set; }

        /// <summary>
        /// Creates an instance of a UpsideDownChangedData object that represents the event.
        /// </summary>
        /// <param name="subscriptionHandle"></param>
        /// <returns></returns>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            // This turns the local event into bus message data under the given subscription
            // handle. UpsideDownChangedData copies the flag, so the two objects do not share state
            // later.
            return new UpsideDownChangedData(subscriptionHandle, this);
        }
	}
}
