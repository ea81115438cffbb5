namespace Alrinor.Scanning
{
    /// <summary>Interface for a cancellation/suspend/resume token source.</summary>
    public interface ICancellationTokenSourceEx
    {
        /// <summary>Gets the token.</summary>
        ICancellationTokenEx Token { get; }

        /// <summary>Cancels the operation.</summary>
        void Cancel();

        /// <summary>Suspends the operations.</summary>
        void Suspend();

        /// <summary>Resumes the operation.</summary>
        void Resume();
    }
}
