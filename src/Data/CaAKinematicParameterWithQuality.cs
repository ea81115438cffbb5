using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    ///     Kinematic parameter with calculation quality information.
    /// </summary>
    /// <remarks>
    /// This parameter class provides calculation quality information about a kinematic parameter.
    /// The <see cref="CaAKinematicParameter.Type"/> as well as the calculation quality quality is provided by 
    /// this class. In addition, the standard diviation is provided an can be used to evaluat the accuracy 
    /// of the given parameter.
    /// </remarks>
    [DataContract]
    public class CaAKinematicParameterWithQuality : CaAKinematicParameter
    {
        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="CaAKinematicParameterWithQuality" /> class.
        /// </summary>
        /// <param name="parameterType">Indicates the <see cref="CaAKinematicParameter.ParameterType"/>.</param>
        /// <param name="value">The parameter <see cref="CaAKinematicParameter.Value"/>.</param>
        /// <param name="standardDeviation">The <see cref="StandardDeviation"/> of the given parameter.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaAKinematicParameterWithQuality(
            ParameterType parameterType, double value, Double standardDeviation)
            : base(parameterType, value)
        {
            // Stored as given; there is no check for a negative or NaN deviation.
            StandardDeviation = standardDeviation;
        }

        /// <summary>Initializes a new instance of the <see cref="CaAKinematicParameterWithQuality"/> class.
        /// </summary>
        /// <param name="parameter">The <see cref="CaAKinematicParameter"/> for which initial <see cref="StandardDeviation"/> shouldbe evaluated.</param>
        /// <param name="standardDeviation">The <see cref="StandardDeviation"/> of the given parameter.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaAKinematicParameterWithQuality(CaAKinematicParameter parameter, Double standardDeviation)
            : base(parameter)
        {
            // The base constructor takes the type and value from the given parameter, so only the
            // deviation is new here.
            this.StandardDeviation = standardDeviation;
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the standard deviation of the parameter.
        /// </summary>
        [DataMember]
        public double StandardDeviation
        {
            // The private setter keeps the deviation fixed after construction, while DataMember
            // still lets the serializer fill it on the receiving side.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Implements the string converstion method.
        /// </summary>
        /// <returns>Provides a string expression of the <see cref="CaAKinematicParameter"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // The output shows the value followed by its deviation, e.g. a Value of 0.5 with a
            // deviation of 0.01 prints as "...=0.5 std.dev=0.01".
            return string.Format("{0}={1} std.dev={2}", Type, Value, StandardDeviation);
        }
        #endregion
    }
}
