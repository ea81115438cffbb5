using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Defines a result of the external camera field orientation calculation
    /// </summary>
    [DataContract]
    public class ExtCamFieldOrientCalculationResult : Result
    {
          /// <summary>
          /// Initializes a new instance of the <see cref="ExtCamFieldOrientCalculationResult"/> class.
          /// </summary>
          /// <param name="resultId">The result id.</param>
          /// <param name="executionContext">The execution context.</param>
          /// <param name="projectId">The project id.</param>
          /// <param name="setupId">The setup id.</param>
          /// <param name="activityId">The activity id.</param>
          /// <param name="begin">The begin.</param>
          /// <param name="scannerSerialNumber">The scanner serial number.</param>
        internal ExtCamFieldOrientCalculationResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin, string scannerSerialNumber = "")
            : base(resultId, executionContext, projectId,setupId, activityId, begin, scannerSerialNumber)
        {
        }

          /// <summary>
          /// Gets or sets the orientation.
          /// </summary>
          /// <value>
          /// The orientation.
          /// </value>
        [DataMember]
        public VCamera Orientation { get; set; }

          /// <summary>
          /// Gets or sets the matches that influence the camera orientation calculation.
          /// </summary>
          /// <value>
          /// The matching table.
          /// </value>
        [DataMember]
        public IEnumerable<ExtCamFieldOrientMatchWithThumbnail> Matches { get; set; }

    }
}
