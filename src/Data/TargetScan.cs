/*
 * Holds one scan of a target: the face, the target, a guessed center, an optional range scan mode
 * and an optional environmental correction, all serialized as data members. The constructors chain
 * to three core forms. Each stores the fields and keeps a correction only when it is non-null and
 * IsSignificant, storing its CloneT result; otherwise the property is null. Scans take part in the
 * activity visitor scheme through Accept.
 */
namespace Alrinor.Scanning.Data
{
  #region #using Directives

  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;

  using Alrinor.Scanning.Measurement;

  #endregion

  /// <summary>
  ///   The target scan.
  /// </summary>
  [DataContract]
  public class TargetScan : Activity
  {
    #region Constructors and Destructors

    /// <summary>
    /// Without an explicit correction, LsaCorrection is passed on, but it is still dropped if it is
    /// not significant.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TargetScan(Target target, Face face, Vector guessCenter)
      : this(target, face, guessCenter, Guid.NewGuid(), EnvironmentalCorrection.LsaCorrection)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TargetScan(Target target, Face face, Vector guessCenter, EnvironmentalCorrection environmentalCorrection)
      : this(target, face, guessCenter, Guid.NewGuid(), environmentalCorrection)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TargetScan(Target target, Face face, Vector guessCenter, Guid id, EnvironmentalCorrection environmentalCorrection)
      : base(id)
    {
      this.Face = face;
      this.Target = target;
      this.GuessCenter = guessCenter;
      this.RangeScanMode = null;
      this.EnvironmentalCorrection = environmentalCorrection != null && environmentalCorrection.IsSignificant ? environmentalCorrection.CloneT() : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TargetScan(Target target, Face face, Vector guessCenter, RangeScanMode rangeScanMode, EnvironmentalCorrection environmentalCorrection)
      : this(target, face, guessCenter, Guid.NewGuid(), rangeScanMode, environmentalCorrection)
    {
    }

    /// <summary>
    /// Extended range scan modes are collapsed to plain Range and other modes are kept;
    /// constructors that take no mode leave RangeScanMode null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TargetScan(Target target, Face face, Vector guessCenter, Guid id, RangeScanMode rangeScanMode, EnvironmentalCorrection environmentalCorrection)
      : base(id)
    {
      this.Face = face;
      this.Target = target;
      this.GuessCenter = guessCenter;
      this.RangeScanMode = rangeScanMode.IsExtendedMode() ? Alrinor.Scanning.Measurement.RangeScanMode.Range : rangeScanMode;
      this.EnvironmentalCorrection = environmentalCorrection != null && environmentalCorrection.IsSignificant ? environmentalCorrection.CloneT() : null;
    }

    /// <summary>
    /// Same as the other id-taking core constructor but with the id first, which lets CaATargetScan
    /// pass an existing identifier.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal TargetScan(Guid id, Target target, Face face, Vector guessCenter, EnvironmentalCorrection environmentalCorrection)
      : base(id)
    {
      this.Face = face;
      this.Target = target;
      this.GuessCenter = guessCenter;
      this.RangeScanMode = null;
      this.EnvironmentalCorrection = environmentalCorrection != null && environmentalCorrection.IsSignificant ? environmentalCorrection.CloneT() : null;
    }

    #endregion

    #region Public Properties

    [DataMember]
    public RangeScanMode? RangeScanMode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [DataMember]
    public Face Face { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [DataMember]
    public Target Target { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [DataMember]
    public Vector GuessCenter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    /// <summary>
    /// Apart from deserialization, only the constructors set this, so it ends up either null or a
    /// significant correction.
    /// </summary>
    [DataMember]
    public EnvironmentalCorrection EnvironmentalCorrection { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    #endregion

    #region Public Methods and Operators

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual TargetScan Clone()
    {
      // The copy gets a new Guid and a null RangeScanMode, and its correction passes through the
      // significance check and CloneT again; the Target and GuessCenter instances are shared.
      return new TargetScan(this.Target, this.Face, this.GuessCenter, this.EnvironmentalCorrection);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Accept(IActivityVisitor visitor)
    {
      // The visitor overload for TargetScan is chosen at compile time, so a subclass that does not
      // override Accept, such as CaATargetScan, is visited as TargetScan.
      visitor.Visit(this);
    }

    #endregion
  }
}
