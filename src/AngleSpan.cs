using System; 

namespace Alrinor.Scanning
{
    /// <summary>
    /// Represents a center value with plus/minus span
    /// </summary>
    public class AngleSpan
    {
        /// <summary>
        /// Used only by the factory methods, so every instance passes through FromSides,
        /// FromCenterAndSpan or the copy constructor.
        /// </summary>
        private AngleSpan()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AngleSpan"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        public AngleSpan(AngleSpan other)
        {
            // Copies field by field; a null other throws NullReferenceException.
            Center = other.Center;
            Span = other.Span;
        }


        /// <summary>
        /// Form an angle span from its sides
        /// </summary>
        /// <param name="sideA">Left side</param>
        /// <param name="sideB">Right side</param>
        /// <returns>A new angle span </returns>
        public static AngleSpan FromSides(Angle sideA, Angle sideB)
        {
            // Sides may be given in either order, since the span is the absolute difference.
            // Example: sides 30 and 10 give span 20 and center 20.
            var span = Angle.Abs(sideA - sideB);
            // Plain arithmetic midpoint with no wrap-around, so sides 350 and 10 give center 180
            // and span 340 rather than a 20-wide span around 0.
            var center = (sideA + sideB) / 2d;
            return new AngleSpan { Center = center, Span = span };
        }



        /// <summary>
        /// Form an angle span from its center and spans
        /// </summary>
        /// <param name="center">Center value</param>
        /// <param name="span">Total span around center.</param>
        /// <returns>A new angle span</returns>
        public static AngleSpan FromCenterAndSpan(Angle center, Angle span)
        {
            // A zero span is accepted and gives a span that covers only its center angle.
            if (span < Angle.Zero)
            {
                throw new ArgumentException("Span is negative");
            }

            return new AngleSpan { Center = center, Span = span };
        }


        /// <summary>
        /// Gets the center value.
        /// </summary>
        /// <value>The center value.</value>
        public Angle Center { get; private set; }

        /// <summary>
        /// Gets the span.
        /// </summary>
        /// <value>The span.</value>
        public Angle Span { get; private set; }


        /// <summary>
        /// Gets the positive side.
        /// </summary>
        /// <value>The positive side.</value>
        public Angle PosSide { get { return Center + Span / 2d; } }


        /// <summary>
        /// Gets the negative side.
        /// </summary>
        /// <value>The negative side.</value>
        public Angle NegSide { get { return Center - Span / 2d; } }


        /// <summary>
        /// Ignoring circularity, determines whether the specified value is within the boundaries of this
        /// <see cref="AngleSpan"/> - typically used for angles &lt; 180 degrees
        /// </summary>
        /// <param name="a">The angle span to check.</param>
        /// <param name="b">The other value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value has overlap; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasLinearOverlap(AngleSpan a, Angle b)
        {
            // Both ends are inclusive, so an angle exactly on a side counts as overlapping. There
            // is no wrapping, so 365 does not match a span around 5.
            return b >= a.NegSide && b <= a.PosSide;
        }

        /// <summary>
        /// Determines whether the specified value has overlap with the <see cref="AngleSpan"/>
        /// - typically used for angles > 180 degrees
        /// </summary>
        /// <param name="a">The angle span to check.</param>
        /// <param name="b">The other value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value has overlap; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasCircleOverlap(AngleSpan a, Angle b)
        {
            // SignedCircle folds the difference into a signed range, so a center of 355 and an
            // angle of 5 differ by 10, not 350.
            return Angle.Abs((a.Center - b).SignedCircle) <= a.Span / 2d;
        }


        /// <summary>
        /// Determines whether the specified value has overlap with the <see cref="AngleSpan"/>
        /// ignoring circularity - typically used for angles &lt; 180 degrees
        /// </summary>
        /// <param name="a">first angle span.</param>
        /// <param name="b">second angle span.</param>
        /// <returns>
        ///   <c>true</c> if the specified value has overlap; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasLinearOverlap(AngleSpan a, AngleSpan b)
        {
            // Two closed intervals overlap unless one lies entirely past the other; spans that
            // only touch at a side count as overlapping.
            return b.NegSide <= a.PosSide && b.PosSide >= a.NegSide;
        }
        /// <summary>
        /// Determines whether the specified value has overlap with the <see cref="AngleSpan"/>.
        /// - typically used for angles > 180 degrees
        /// </summary>
        /// <param name="a">first angle span.</param>
        /// <param name="b">second angle span.</param>
        /// <returns>
        ///   <c>true</c> if the specified value has overlap; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasCircleOverlap(AngleSpan a, AngleSpan b)
        {
            // Spans overlap when the wrapped distance between centers is at most the sum of their
            // half spans. Example: centers 350 and 10 with spans 10 and 30 give distance 20, which
            // is at most 20.
            return Angle.Abs((a.Center - b.Center).SignedCircle) <= (a.Span + b.Span) / 2d;
        }

    }
}
