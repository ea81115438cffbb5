namespace Alrinor.Scanning.Data
{
  #region #using Directives

  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;

  #endregion

  [DataContract]
  public class CaATargetScan : TargetScan
  {
    #region Constructors and Destructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CaATargetScan(Target target, Vector guessCenter)
      : base(target, Scanning.Face.I | Scanning.Face.II, guessCenter, (EnvironmentalCorrection)null)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CaATargetScan(Guid id, Target target, Vector guessCenter)
      : base(id, target, Scanning.Face.I | Scanning.Face.II, guessCenter, (EnvironmentalCorrection)null)
    {
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Lacking [DataMember], it is left out by the data contract serializer, and Clone does not
    /// carry it over either.
    /// </summary>
    public int ScanCount { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    #endregion

    #region Public Methods and Operators

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual CaATargetScan Clone()
    {
      // The clone gets a new Target built from the same field values. It shares the GuessCenter
      // instance and receives a fresh Guid through the first constructor.
      Target target = new Target(
        this.Target.Id, 
        this.Target.TypeName, 
        this.Target.FitType, 
        this.Target.Diameter, 
        this.Target.Height, 
        this.Target.Offset);
      return new CaATargetScan(target, this.GuessCenter);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      var guess = this.GuessCenter;
      if ((guess != null) && (guess.VectorOrigin == DataOrigin.Polar))
      {
        // Polar guesses are converted to Cartesian for printing, and a zero distance is replaced
        // by 1 first.
        guess = Vector.FromDirDist(guess.Direction, guess.Distance == 0d ? 1d : guess.Distance);
      }

      return string.Format(
        "ID: {0},  Guess: {1}\t{2}\t{3}", 
        this.Target == null ? null : this.Target.Id, 
        guess == null ? string.Empty : guess.X.ToString("0.00000000"), 
        guess == null ? string.Empty : guess.Y.ToString("0.00000000"), 
        guess == null ? string.Empty : guess.Z.ToString("0.00000000"));
    }

    #endregion
  }
}
