/*
 * Records which setup occupies a given station position in a traverse, serialized as a data
 * contract. It also holds an optional foresight result id, the original coordinate, a closure flag
 * and a modified-station flag. The constructors fill progressively more of these values. Anything
 * a constructor does not set keeps its default: Guid.Empty for ids and false for flags. Only
 * ForesightResultId can be set publicly after construction.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    /// Used to represent a station setup within a traverse.
    /// </summary>
    [DataContract]
    public class TraverseSetup
    {
        public TraverseSetup(System.Guid traverseId, int stationIdx, System.Guid setupId)
        {
            this.TraverseId = traverseId;
            this.StationIdx = stationIdx;
            this.SetupId = setupId;
        }

        /// <summary>
        /// Leaves IsModifiedStation false. Only the internal constructor can set it, because its
        /// setter is private.
        /// </summary>
        public TraverseSetup(System.Guid traverseId, int stationIdx, System.Guid setupId,
                System.Guid foresightResultId, Coordinate orgCoordinate, bool canClose)
        {
            this.TraverseId = traverseId;
            this.StationIdx = stationIdx;
            this.SetupId = setupId;
            this.ForesightResultId = foresightResultId;
            this.OrgCoordinate = orgCoordinate;
            this.CanClose = canClose;
        }

        /// <summary>
        /// This is the only overload that sets IsModifiedStation. Here canClose comes before
        /// foresightResultId, the reverse of the public overload, so positional calls must follow
        /// this order.
        /// </summary>
        internal TraverseSetup(System.Guid traverseId, int stationIdx, System.Guid setupId,
            bool canClose, System.Guid foresightResultId, bool isModifiedStation, Coordinate orgCoordinate)
        {
            this.TraverseId = traverseId;
            this.StationIdx = stationIdx;
            this.SetupId = setupId;
            this.CanClose = canClose;
            this.ForesightResultId = foresightResultId;
            this.IsModifiedStation = isModifiedStation;
            this.OrgCoordinate = orgCoordinate;
        }

        #region Public Properties
        /// <summary>
        /// Gets the traverse id.
        /// </summary>
        [DataMember]
        public System.Guid TraverseId { get; private set; }

        /// <summary>
        /// Gets the idx of the station.
        /// </summary>
        [DataMember]
        public int StationIdx { get; private set; }

        /// <summary>
        /// Gets the setup id.
        /// </summary>
        [DataMember]
        public System.Guid SetupId { get; private set; }

        /// <summary>
        /// The closure flag can still be changed after construction, from inside this assembly or
        /// from derived types.
        /// </summary>
        [DataMember]
        public bool CanClose { get; protected internal set; }

        /// <summary>
        /// Gets or sets the foresight result id.
        /// </summary>
        [DataMember]
        public System.Guid ForesightResultId { get; set; }

        [DataMember]
        public bool IsModifiedStation { get; private set; }

        /// <summary>
        /// Stays at its default value when the three-argument constructor is used.
        /// </summary>
        [DataMember]
        public Coordinate OrgCoordinate { get; private set; } 
        #endregion
    }
}
