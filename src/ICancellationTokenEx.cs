namespace Alrinor.Scanning
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>Interface for a cancellation/suspend/resume token.</summary>
    public interface ICancellationTokenEx
    {
        /// <summary>Event for cancellation.</summary>
        event Action CancellationRequested;

        /// <summary>Event for suspend.</summary>
        event Action SuspendRequested;
        
        /// <summary>Event for resume.</summary>
        event Action ResumeRequested;

        /// <summary>Gets a value indicating whether cancellation was requested or not.</summary>
        bool IsCancellationRequested { get; }

        /// <summary>Gets a value indicating whether suspend was requested or not.</summary>
        bool IsSuspendRequested { get; }

        /// <summary>Throws an exception if cancellation was requested.</summary>
        /// <exception cref="OperationCanceledException">If cancellation was requested.</exception>
        void ThrowIfCancellationRequested();

        /// <summary>Waits for a cancellation request to resume.</summary>
        /// <remarks>Must be called after a suspendation request was received.</remarks>
        void WaitForCancel();

        /// <summary>Waits for a resume request to resume.</summary>
        /// <remarks>Must be called after a suspendation request was received.</remarks>
        void WaitForResume();
    }
}
