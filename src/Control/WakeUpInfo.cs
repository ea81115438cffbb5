/*
 * Serializable data holder with two boolean flags and an estimated TimeSpan, each exposed as a
 * get/set property with no validation or logic.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class WakeUpInfo
    {
        private	bool		_isWakeUpActive;
        private bool		_isWakeUpRunning;
        private	TimeSpan	_estimatedTime;

        /// <summary>
        /// DataMember sits on the properties, not the fields, so the data contract serializer reads
        /// and writes through these accessors and uses the property names as member names.
        /// </summary>
        [DataMember]
        public bool IsWakeUpActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isWakeUpActive;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isWakeUpActive = value;
            }
        }

        [DataMember]
        public bool IsWakeUpRunning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isWakeUpRunning;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isWakeUpRunning = value;
            }
        }

        /// <summary>
        /// A default instance carries TimeSpan.Zero here and false for both flags.
        /// </summary>
        [DataMember]
        public TimeSpan EstimatedTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _estimatedTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _estimatedTime = value;
            }
        }
    }
}
