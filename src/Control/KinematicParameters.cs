using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
	/// <summary>
	/// This structure holds all kinematic measurement parameters released by the acp.
	/// For all parameters, besides basic value, user value, manufacturing value and total variation are provided.
	/// </summary>
	[DataContract()]
	public struct KinematicParameters
	{
		/// <summary>
		/// These private fields only back the properties. The DataContractSerializer writes the
		/// [DataMember] properties, so member names on the wire come from the property names.
		/// Renaming a field is invisible to peers, but renaming a property breaks the contract with
		/// existing senders and receivers. No member sets an Order, so the serializer emits them
		/// alphabetically and this field order has no effect on the message.
		/// </summary>
		private double mLam1AtBaseTemperature;
		private double mLam1UserAtBaseTemperature;
		private double mLam1DeltaP;
		private double mLam2AtBaseTemperature;
		private double mLam2UserAtBaseTemperature;
		private double mLam2DeltaP;
		private double mMuAtBaseTemperature;
		private double mMuUserAtBaseTemperature;
		private double mMuDeltaP;
		private double mEpsAtBaseTemperature;
		private double mEpsUserAtBaseTemperature;
		private double mEpsDeltaP;
		private double mDelElAtBaseTemperature;
		private double mDelElUserAtBaseTemperature;
		private double mDelElDeltaP;
		/// <summary>
		/// One state covers the whole angular group from Lam1 to DelEl, not each value alone. A
		/// default struct leaves it at the enum's zero value, and every double at 0.0.
		/// </summary>
		private KinematicParametersState kinAngValid;

		/// <summary>
		/// The offset group runs from Soy to Ls3 and is judged valid as a whole by kinOffValid.
		/// </summary>
		private double mSoyAtBaseTemperature;
		private double mSoyUserAtBaseTemperature;
		private double mSoyDeltaP;
		private double mMoxAtBaseTemperature;
		private double mMoxUserAtBaseTemperature;
		private double mMoxDeltaP;
		private double mLs2AtBaseTemperature;
		private double mLs2UserAtBaseTemperature;
		private double mLs2DeltaP;
		private double mLs3AtBaseTemperature;
		private double mLs3UserAtBaseTemperature;
		private double mLs3DeltaP;
		/// <summary>
		/// This state applies to all twelve offset values above together. A caller that changes one
		/// of them has to decide whether this flag still holds.
		/// </summary>
		private KinematicParametersState kinOffValid;

		/// <summary>
		/// The range group has only two parameters, RngOff and RngScl, and they share rangeValid.
		/// </summary>
		private double mRngOffAtBaseTemperature;
		private double mRngOffUserAtBaseTemperature;
		private double mRngOffDeltaP;
		private double mRngSclAtBaseTemperature;
		private double mRngSclUserAtBaseTemperature;
		private double mRngSclDeltaP;
		/// <summary>
		/// This is the validity state for the range offset and scale values only.
		/// </summary>
		private KinematicParametersState rangeValid;

		/// <summary>
		/// The index group has LenIdx and CroIdx, and incValid covers both.
		/// </summary>
		private double mLenIdxAtBaseTemperature;
		private double mLenIdxUserAtBaseTemperature;
		private double mLenIdxDeltaP;
		private double mCroIdxAtBaseTemperature;
		private double mCroIdxUserAtBaseTemperature;
		private double mCroIdxDeltaP;
		/// <summary>
		/// This is the validity state for the index group. It is separate from the angular, offset
		/// and range states, so each of the four groups can be valid or not independently.
		/// </summary>
		private KinematicParametersState incValid;
		/// <summary>
		/// The "AtBaseTemperature" values refer to this temperature. The property comments say
		/// 20°C, but nothing here forces the two to match, so code reading the values has to use
		/// this field and not a fixed constant.
		/// </summary>
		private Temperature baseTemperature;

		#region Lam1

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double Lam1AtBaseTemperature { get { return this.mLam1AtBaseTemperature; } set { this.mLam1AtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Lam1.
		/// </summary>
		[DataMember()]
		public double Lam1UserAtBaseTemperature { get { return this.mLam1UserAtBaseTemperature; } set { this.mLam1UserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Lam1's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double Lam1DeltaP { get { return this.mLam1DeltaP; } set { this.mLam1DeltaP = value; } }

		#endregion

		#region Lam2

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double Lam2AtBaseTemperature { get { return this.mLam2AtBaseTemperature; } set { this.mLam2AtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Lam2.
		/// </summary>
		[DataMember()]
		public double Lam2UserAtBaseTemperature { get { return this.mLam2UserAtBaseTemperature; } set { this.mLam2UserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Lam2's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double Lam2DeltaP { get { return this.mLam2DeltaP; } set { this.mLam2DeltaP = value; } }

		#endregion

		#region Mu

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double MuAtBaseTemperature { get { return this.mMuAtBaseTemperature; } set { this.mMuAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Mu.
		/// </summary>
		[DataMember()]
		public double MuUserAtBaseTemperature { get { return this.mMuUserAtBaseTemperature; } set { this.mMuUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Mu's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double MuDeltaP { get { return this.mMuDeltaP; } set { this.mMuDeltaP = value; } }

		#endregion

		#region Eps

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double EpsAtBaseTemperature { get { return this.mEpsAtBaseTemperature; } set { this.mEpsAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Eps.
		/// </summary>
		[DataMember()]
		public double EpsUserAtBaseTemperature { get { return this.mEpsUserAtBaseTemperature; } set { this.mEpsUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Eps' orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double EpsDeltaP { get { return this.mEpsDeltaP; } set { this.mEpsDeltaP = value; } }

		#endregion

		#region DelEl

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double DelElAtBaseTemperature { get { return this.mDelElAtBaseTemperature; } set { this.mDelElAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for DelEl.
		/// </summary>
		[DataMember()]
		public double DelElUserAtBaseTemperature { get { return this.mDelElUserAtBaseTemperature; } set { this.mDelElUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of DelEl's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double DelElDeltaP { get { return this.mDelElDeltaP; } set { this.mDelElDeltaP = value; } }

		#endregion

		/// <summary>
		/// Validity information for whole kinematic angular part.
		/// </summary>
		[DataMember()]
		public KinematicParametersState KinAngValid { get { return this.kinAngValid; } set { this.kinAngValid = value; } }

		#region Soy

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double SoyAtBaseTemperature { get { return this.mSoyAtBaseTemperature; } set { this.mSoyAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Soy.
		/// </summary>
		[DataMember()]
		public double SoyUserAtBaseTemperature { get { return this.mSoyUserAtBaseTemperature; } set { this.mSoyUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Soy's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double SoyDeltaP { get { return this.mSoyDeltaP; } set { this.mSoyDeltaP = value; } }

		#endregion

		#region Mox

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double MoxAtBaseTemperature { get { return this.mMoxAtBaseTemperature; } set { this.mMoxAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Mox.
		/// </summary>
		[DataMember()]
		public double MoxUserAtBaseTemperature { get { return this.mMoxUserAtBaseTemperature; } set { this.mMoxUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Mox' orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double MoxDeltaP { get { return this.mMoxDeltaP; } set { this.mMoxDeltaP = value; } }

		#endregion

		#region Ls2

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double Ls2AtBaseTemperature { get { return this.mLs2AtBaseTemperature; } set { this.mLs2AtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Ls2.
		/// </summary>
		[DataMember()]
		public double Ls2UserAtBaseTemperature { get { return this.mLs2UserAtBaseTemperature; } set { this.mLs2UserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Ls2's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double Ls2DeltaP { get { return this.mLs2DeltaP; } set { this.mLs2DeltaP = value; } }

		#endregion

		#region Ls3

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double Ls3AtBaseTemperature { get { return this.mLs3AtBaseTemperature; } set { this.mLs3AtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for Ls3.
		/// </summary>
		[DataMember()]
		public double Ls3UserAtBaseTemperature { get { return this.mLs3UserAtBaseTemperature; } set { this.mLs3UserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of Ls3's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double Ls3DeltaP { get { return this.mLs3DeltaP; } set { this.mLs3DeltaP = value; } }

		#endregion

		/// <summary>
		/// Validity information for whole kinematic offset part.
		/// </summary>
		[DataMember()]
		public KinematicParametersState KinOffValid { get { return this.kinOffValid; } set { this.kinOffValid = value; } }

		#region RngOff

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double RngOffAtBaseTemperature { get { return this.mRngOffAtBaseTemperature; } set { this.mRngOffAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for RngOff.
		/// </summary>
		[DataMember()]
		public double RngOffUserAtBaseTemperature { get { return this.mRngOffUserAtBaseTemperature; } set { this.mRngOffUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of RngOff's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double RngOffDeltaP { get { return this.mRngOffDeltaP; } set { this.mRngOffDeltaP = value; } }

		#endregion

		#region RngScl

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double RngSclAtBaseTemperature { get { return this.mRngSclAtBaseTemperature; } set { this.mRngSclAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for RngScl.
		/// </summary>
		[DataMember()]
		public double RngSclUserAtBaseTemperature { get { return this.mRngSclUserAtBaseTemperature; } set { this.mRngSclUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of RngScl's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double RngSclDeltaP { get { return this.mRngSclDeltaP; } set { this.mRngSclDeltaP = value; } }

		#endregion

		/// <summary>
		/// Validity information for whole kinematic range part.
		/// </summary>
		[DataMember()]
		public KinematicParametersState RangeValid { get { return this.rangeValid; } set { this.rangeValid = value; } }

		#region LenIdx

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double LenIdxAtBaseTemperature { get { return this.mLenIdxAtBaseTemperature; } set { this.mLenIdxAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for LenIdx.
		/// </summary>
		[DataMember()]
		public double LenIdxUserAtBaseTemperature { get { return this.mLenIdxUserAtBaseTemperature; } set { this.mLenIdxUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of LenIdx's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double LenIdxDeltaP { get { return this.mLenIdxDeltaP; } set { this.mLenIdxDeltaP = value; } }

		#endregion

		#region CroIdx

		/// <summary>
		/// Kinematic parameter for galvanos movement at 20°C.
		/// </summary>
		[DataMember()]
		public double CroIdxAtBaseTemperature { get { return this.mCroIdxAtBaseTemperature; } set { this.mCroIdxAtBaseTemperature = value; } }

		/// <summary>
		/// User adaption for CroIdx.
		/// </summary>
		[DataMember()]
		public double CroIdxUserAtBaseTemperature { get { return this.mCroIdxUserAtBaseTemperature; } set { this.mCroIdxUserAtBaseTemperature = value; } }

		/// <summary>
		/// Variation of pattern of CroIdx's orientation at width 0m@1.0m.
		/// </summary>
		[DataMember()]
		public double CroIdxDeltaP { get { return this.mCroIdxDeltaP; } set { this.mCroIdxDeltaP = value; } }

		#endregion

		/// <summary>
		/// Validity information for whole index part.
		/// </summary>
		[DataMember()]
		public KinematicParametersState IncValid { get { return this.incValid; } set { this.incValid = value; } }

		/// <summary>
		/// Baseline temperature
		/// </summary>
		[DataMember()]
		public Temperature BaseTemperature { get { return baseTemperature; } set { baseTemperature = value; } }
	}
}
