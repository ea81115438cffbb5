/*
 * Simulates formatting a drive. The constructor validates the letter and stores the drive as the
 * letter plus a colon, and Run walks a fixed 100-step progress loop, tracing and raising
 * ProgressChanged on each step before raising Exited. Start does nothing, so all work and both
 * events happen synchronously on the thread that calls Run.
 */
namespace Alrinor.Scanning
{
  #region #using Directives

  using System;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Threading;

  #endregion

  internal class DriveFormatterSim : IDriveFormatter
  {
    #region Constructors and Destructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DriveFormatterSim(char driveLetter, string label = "")
    {
      if (!Char.IsLetter(driveLetter))
      {
        // Any character that is not a letter is rejected before the drive string is built; 'E'
        // becomes "E:".
        throw new ArgumentException("driveLetter");
      }
      this.Drive = driveLetter + ":";
      this.Label = label;
      
      this.TotalProgress = 100;
    }

    #endregion

    #region Public Events

    public event EventHandler Exited;

    public event EventHandler<ProgressEventArgs> ProgressChanged;

    #endregion

    #region Public Properties

    public int TotalProgress { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public string FileSystem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public string Label { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public string Drive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    #endregion

    #region Public Methods and Operators

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Run()
    {
      
      // Steps 0 through 99 are reported, so the last ProgressChanged carries 99 of 100 and only
      // Exited signals completion. With a 10 ms sleep per step, a run takes roughly one second.
      for (int index = 0; index < this.TotalProgress; index++)
      {
        Tracer.TraceInformation("Simulate formatting drive {0}, progress: {1} %", this.Drive, index);
        this.OnProgressChanged(new ProgressEventArgs(index, this.TotalProgress, index, this.TotalProgress, null));
        Thread.Sleep(10);
      }

      this.OnExited();
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnExited()
    {
      // Handlers are invoked only when at least one is attached, so no call is made on a null
      // delegate.
      if (this.Exited != null)
      {
        this.Exited(this, EventArgs.Empty);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnProgressChanged(ProgressEventArgs e)
    {
      if (this.ProgressChanged != null)
      {
        this.ProgressChanged(this, e);
      }
    }

    #endregion

    public static TraceSource Tracer = new TraceSource("SYSTEM");
  }
}
