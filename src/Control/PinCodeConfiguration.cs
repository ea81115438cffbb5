namespace Alrinor.Scanning.Control
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// The pin code configuration.
    /// </summary>
    [DataContract]
    public class PinCodeConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PinCodeConfiguration"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PinCodeConfiguration()
        {
            // A new configuration is inactive, has an empty pin and no timeout, and starts with
            // the same attempt count of 5 that a successful Validate restores.
            this.Active = false;
            this.PinCode = string.Empty;
            this.Timeout = 0;
            this.RemainingAttempts = 5;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PinCodeConfiguration"/> class.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PinCodeConfiguration(PinCodeConfiguration other)
        {
            // This is a field-by-field copy. Sharing the PinCode string is harmless because
            // strings are immutable.
            this.Active = other.Active;
            this.PinCode = other.PinCode;
            this.Timeout = other.Timeout;
            this.RemainingAttempts = other.RemainingAttempts;
        }

        /// <summary>
        /// Gets or sets a value indicating whether active.
        /// </summary>
        [DataMember]
        public bool Active
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets or sets the pin code.
        /// </summary>
        [DataMember]
        public string PinCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets or sets the timeout in seconds. 0 means no timeout.
        /// </summary>
        [DataMember]
        public int Timeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets or sets the remaining attempts.
        /// </summary>
        [DataMember]
        public int RemainingAttempts
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// The validate.
        /// </summary>
        /// <param name="pinCode">
        /// The pin code.
        /// </param>
        /// <returns>
        /// The validate.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Validate(string pinCode)
        {
            // The comparison is an ordinal string equality check. A null argument matches only a
            // null PinCode, and it counts as a failed attempt otherwise.
            if (pinCode == this.PinCode)
            {
                // A correct pin restores the full count of 5, so the limit applies only to
                // consecutive failures.
                this.RemainingAttempts = 5;
                return true;
            }

            // The count is decremented with no lower bound, so repeated failures take it below
            // zero. Validate itself does not consult Active, Timeout or the remaining count; the
            // caller decides what a spent count means.
            this.RemainingAttempts -= 1;
            return false;
        }

        /// <summary>
        /// The clone.
        /// </summary>
        /// <returns>
        /// The <see cref="PinCodeConfiguration"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PinCodeConfiguration Clone()
        {
            // Clone goes through the copy constructor, so the two stay identical in content; a
            // field added to one must be added to the other.
            return new PinCodeConfiguration(this);
        }
    }
}
