/*
 * Holds the result of scanning one target in both telescope faces: the raw tilt per face, a
 * temperature, and nullable two-face deviation and high-elevation values, on top of the base
 * TargetScanResult. Code in the same assembly creates it and fills the tilts and temperature
 * through internal setters, while the deviation and flag properties can be set by anyone. The
 * state reports OK only when both measured face centers exist, and ToString prints both faces side
 * by side for logging.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Only members marked DataMember are serialized, so the two high-elevation flags and
    /// IsTwoFaceDeviationInRanage are not written and come back null after deserialization.
    /// </summary>
    [DataContract]
    public class CaATargetScanResult : TargetScanResult
    {
        private Tilt m_rawTiltAtTargetCenterFaceI;
        private Tilt m_rawTiltAtTargetCenterFaceII;
        private double m_temperature;
        private bool? m_isHighElevationTargetCandidate;
        private bool? m_isHighElevationTarget;
        private double? m_twoFaceDeviationInAzimuth;
        private double? m_twoFaceDeviationInElevation;
        private bool? m_isTwoFaceDeviationInRanage;
        private double? m_twoFaceDeviationInDistance;

        /// <summary>
        /// Internal, so only code in this assembly can create results; every identifier and the
        /// start time go unchanged to the base class.
        /// </summary>
        internal CaATargetScanResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
            : base(resultId, executionContext, projectId, setupId, activityId, begin)
        {

        }

        /// <summary>
        /// Gets or sets the raw tilt at target center for TargetFaceI.
        /// </summary>
        /// <value>Tilt.</value>
        [DataMember]
        public Tilt RawTiltAtTargetCenterFaceI
        {
            get { return this.m_rawTiltAtTargetCenterFaceI; }
            // Readable by anyone, but only this assembly can assign the tilt.
            internal set { this.m_rawTiltAtTargetCenterFaceI = value; }
        }

        /// <summary>
        /// Gets or sets the raw tilt at target center for TargetFaceII.
        /// </summary>
        /// <value>Tilt.</value>
        [DataMember]
        public Tilt RawTiltAtTargetCenterFaceII
        {
            get { return this.m_rawTiltAtTargetCenterFaceII; }
            internal set { this.m_rawTiltAtTargetCenterFaceII = value; }
        }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>The temperature.</value>
        [DataMember]
        public double Temperature
        {
            get { return this.m_temperature; }
            internal set { m_temperature = value; }
        }

        /// <summary>
        /// Stays null until some caller assigns it; nothing in this class computes it.
        /// </summary>
        public bool? IsHighElevationTargetCandidate
        {
            get { return this.m_isHighElevationTargetCandidate; }
            set { this.m_isHighElevationTargetCandidate = value; }
        }

        public bool? IsHighElevationTarget
        {
            get { return this.m_isHighElevationTarget; }
            set { this.m_isHighElevationTarget = value; }
        }

        [DataMember]
        public double? TwoFaceDeviationInAzimuth
        {
            get { return this.m_twoFaceDeviationInAzimuth; }
            set { this.m_twoFaceDeviationInAzimuth = value; }
        }

        [DataMember]
        public double? TwoFaceDeviationInElevation
        {
            get { return this.m_twoFaceDeviationInElevation; }
            set { this.m_twoFaceDeviationInElevation = value; }
        }

        public bool? IsTwoFaceDeviationInRanage
        {
            get { return this.m_isTwoFaceDeviationInRanage; }
            set { this.m_isTwoFaceDeviationInRanage = value; }
        }

        [DataMember]
        public double? TwoFaceDeviationInDistance
        {
            get { return this.m_twoFaceDeviationInDistance; }
            set { this.m_twoFaceDeviationInDistance = value; }
        }

        /// <summary>
        /// Depends only on the two measured centers: a result with FaceI measured but FaceII null
        /// is Bad. Tilts, temperature and deviations are not checked.
        /// </summary>
        public override TargetScanResultState TargetScanResultState
        {
            get
            {
                if (this.MeasuredCenterFaceI == null || this.MeasuredCenterFaceII == null)
                    return TargetScanResultState.Bad;

                return TargetScanResultState.OK;
            }
        }

        public override string ToString()
        {
            // Each null part is passed as a null argument, which string.Format renders as empty
            // text, so a missing face prints as "X:, Y:, Z:" rather than throwing. The (object)
            // casts give both branches of each conditional a common type. compH comes from the
            // tilt's Cross and compL from its Length. Temperature is always printed, because it is
            // a plain double that defaults to 0.
            return string.Format(
                "ID:{0} FI(RAW): (X:{1:0.00000000}, Y:{2:0.00000000}, Z:{3:0.00000000}, compH:{4:0.00000000}, compL:{5:0.00000000})\tFII(RAW): (X:{6:0.00000000}, Y:{7:0.00000000}, Z:{8:0.00000000}, compH:{9:0.00000000}, compL:{10:0.00000000})  (temp:{11:0.00000000})",
                this.Target == null ? null : this.Target.Id,
                this.MeasuredCenterFaceI == null ? null : (object)this.MeasuredCenterFaceI.X,
                this.MeasuredCenterFaceI == null ? null : (object)this.MeasuredCenterFaceI.Y,
                this.MeasuredCenterFaceI == null ? null : (object)this.MeasuredCenterFaceI.Z,
                this.RawTiltAtTargetCenterFaceI == null ? null : (object)this.RawTiltAtTargetCenterFaceI.Cross,
                this.RawTiltAtTargetCenterFaceI == null ? null : (object)this.RawTiltAtTargetCenterFaceI.Length,
                this.MeasuredCenterFaceII == null ? null : (object)this.MeasuredCenterFaceII.X,
                this.MeasuredCenterFaceII == null ? null : (object)this.MeasuredCenterFaceII.Y,
                this.MeasuredCenterFaceII == null ? null : (object)this.MeasuredCenterFaceII.Z,
                this.RawTiltAtTargetCenterFaceII == null ? null : (object)this.RawTiltAtTargetCenterFaceII.Cross,
                this.RawTiltAtTargetCenterFaceII == null ? null : (object)this.RawTiltAtTargetCenterFaceII.Length,
                this.Temperature);
        }
    }
}
