/*
 * Serializable power settings with a single BaseBoardAutoRun flag that defaults to false.
 */
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class PowerOptionConfiguration
    {
        public PowerOptionConfiguration()
        {
            this.BaseBoardAutoRun = false;
        }
        /// <summary>
        /// Copies the flag from other, which must not be null.
        /// </summary>
        public PowerOptionConfiguration(PowerOptionConfiguration other)
        {
            this.BaseBoardAutoRun = other.BaseBoardAutoRun;
        }

        [DataMember()]
        public bool BaseBoardAutoRun { get; set; }
    }
}
