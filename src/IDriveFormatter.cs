namespace Alrinor.Scanning
{
    using System;

    /// <summary>
    /// Interface for the formatter form.
    /// </summary>
    public interface IDriveFormatter
    {
        /// <summary>
        /// Gets total progress value.
        /// </summary>
        int TotalProgress { get; }

        /// <summary>
        /// Gets file system.
        /// </summary>
        string FileSystem { get; }

        /// <summary>
        /// Gets label.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Gets drive.
        /// </summary>
        string Drive { get; }

        /// <summary>
        /// Run the form.
        /// </summary>
        void Run();
        
        /// <summary>
        /// Starts the process.
        /// </summary>
        void Start();

        /// <summary>
        /// Occurs when process exited.
        /// </summary>
        event EventHandler Exited;

        /// <summary>
        /// Occurs when progress changed.
        /// </summary>
        event EventHandler<ProgressEventArgs> ProgressChanged;
    }
}
