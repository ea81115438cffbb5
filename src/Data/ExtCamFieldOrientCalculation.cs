using System;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;
using System.Collections.Generic;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Defines an activity for external camera field orientation calculation
    /// </summary>
         [DataContract]
    public class ExtCamFieldOrientCalculation : Activity
    {
         /// <summary>
         /// Initializes a new instance of the <see cref="ExtCamFieldOrientCalculation"/> class.
         /// </summary>
         /// <param name="extCamFiledOrientMeasResults">List of External camera measurement</param>
         public ExtCamFieldOrientCalculation(List<ExtCamOrientMeasurement> extCamFiledOrientMeasResults)
            : base(Guid.NewGuid())
        {
            // A null list is rejected here; an empty list is accepted.
            if (extCamFiledOrientMeasResults == null)
                throw new ArgumentNullException("extCamFiledOrientMeasResults");
            else
                ExtCamFiledOrientMeasResults = extCamFiledOrientMeasResults; 
        }

         /// <summary>
         /// Gets the ext cam filed orient meas results.
         /// </summary>
         /// <value>
         /// The ext cam filed orient meas results.
         /// </value>
         [DataMember]
         public List<ExtCamOrientMeasurement> ExtCamFiledOrientMeasResults { get; private set; }

         /// <summary>
         /// Accepts the specified visitor.
         /// </summary>
         /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            // Double dispatch: the visitor receives this concrete type, so it picks the overload
            // for this calculation.
            visitor.Visit(this);
        }
    }
}
