namespace Alrinor.Scanning.Data
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a parameter used for the correction of scanning data, i. e. az, el and range data.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CaAKinematicParameterWithQuality))]
    public class CaAKinematicParameter
    {
        /// <summary>
        /// Enumerates the available parameters.
        /// </summary>
        public enum ParameterType
        {
            /// <summary>
            /// The member order fixes the underlying int values, and the sample set and name switch
            /// rely on these members. Add new members at the end, and give each one a case in Name.
            /// </summary>
            Lambda1,

            Lambda2,

            Mu,

            Epsilon,

            DeltaEl,

            CompT,

            CompL,

            RangeOffset,

            RangeScale
        }

        /// <summary>
        /// Initializes a new instance of the CaAKinematicParameter class.
        /// </summary>
        /// <param name="parameterType">The type of this parameter.</param>
        /// <param name="value">The value of this parameter.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaAKinematicParameter(CaAKinematicParameter.ParameterType parameterType, double value)
        {
            // Type and Value have private setters. Once built, an instance does not change, which
            // is why the copy constructor simply rebuilds from the other's values.
            this.Type = parameterType;
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the CaAKinematicParameter class.
        /// </summary>
        /// <param name="other">Another instance to take the values from.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaAKinematicParameter(CaAKinematicParameter other)
            : this(other.Type, other.Value)
        {
        }

        /// <summary>
        /// Gets the parameter name as it is used in scanner terms.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Each type has a fixed display symbol. A value outside the enum, for example one
                // cast from a bad integer, throws here, and so does ToString.
                switch (this.Type)
                {
                    case CaAKinematicParameter.ParameterType.Lambda1:
                        return "λ1";
                    case CaAKinematicParameter.ParameterType.Lambda2:
                        return "λ2";
                    case CaAKinematicParameter.ParameterType.Mu:
                        return "μ";
                    case CaAKinematicParameter.ParameterType.Epsilon:
                        return "ε";
                    case CaAKinematicParameter.ParameterType.DeltaEl:
                        return "Δel";
                    case CaAKinematicParameter.ParameterType.CompT:
                        return "comp. T";
                    case CaAKinematicParameter.ParameterType.CompL:
                        return "comp. L";
                    case CaAKinematicParameter.ParameterType.RangeOffset:
                        return "range offset";
                    case CaAKinematicParameter.ParameterType.RangeScale:
                        return "range scale";
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Gets the type of this parameter.
        /// </summary>
        [DataMember]
        public CaAKinematicParameter.ParameterType Type { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Gets the value of this parameter.
        /// </summary>
        [DataMember]
        public double Value { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Gets the sample parameter set for presentation.
        /// </summary>
        /// <returns>The set of parameters.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameter> GetSampleParameters()
        {
            // This is presentation data only. Every value is 1.2, and RangeOffset and RangeScale
            // have no entries, so a lookup for them throws KeyNotFoundException.
            return new Dictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameter>
                      {
                          { CaAKinematicParameter.ParameterType.Lambda1, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.Lambda1, 1.2) },
                          { CaAKinematicParameter.ParameterType.Lambda2, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.Lambda2, 1.2) },
                          { CaAKinematicParameter.ParameterType.Mu, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.Mu, 1.2) },
                          { CaAKinematicParameter.ParameterType.Epsilon, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.Epsilon, 1.2) },
                          { CaAKinematicParameter.ParameterType.DeltaEl, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.DeltaEl, 1.2) },
                          { CaAKinematicParameter.ParameterType.CompT, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.CompT, 1.2) },
                          { CaAKinematicParameter.ParameterType.CompL, new CaAKinematicParameter(CaAKinematicParameter.ParameterType.CompL, 1.2) },
                      };
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // This uses the current culture for the number, so 1.2 may show as "λ1 = 1,2".
            return string.Format("{0} = {1}", this.Name, this.Value);
        }
    }
}
