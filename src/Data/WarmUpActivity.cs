/*
 * Defines an activity whose id is a newly generated Guid and which passes itself to a visitor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class WarmUpActivity : Activity
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WarmUpActivity() : base(Guid.NewGuid())
        {
        }


        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IActivityVisitor visitor)
        {
            // Passing this lets overload resolution pick the visitor's Visit method for this type.
            visitor.Visit(this);
        }
        #endregion Methods
    }
}
