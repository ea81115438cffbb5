using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    /// <summary>
    /// Only Center, DeltaAz and DeltaEl carry [DataMember], so Left, Right, Top and Bottom are
    /// always recomputed from them after deserialization.
    /// </summary>
    [DataContract]
    public class HxWindow
    {
        Direction center;
        double dAz;
        double dEl;

        /// <summary>
        /// Creates a new HxWindow instance.
        /// </summary>
        /// <param name="center">The window's center.</param>
        /// <param name="deltaAz">The Az-width of the window.</param>
        /// <param name="deltaEl">The El-width of the window.</param>
        [DebuggerStepThrough]
        public HxWindow (Direction center, Angle deltaAz, Angle deltaEl)
        {
            // Widths are stored in radians; the Angle is converted here, so all later arithmetic
            // assumes radians.
            Center = center;
            DeltaAz = deltaAz.Radian;
            DeltaEl = deltaEl.Radian;
        }

        /// <summary>
        /// Creates a new HxWindow instance.
        /// </summary>
        /// <param name="center">The window's center.</param>
        /// <param name="deltaAz">The Az-width of the window.</param>
        /// <param name="deltaEl">The El-width of the window.</param>
        [DebuggerStepThrough]
        public HxWindow (Direction center, double deltaAz, double deltaEl)
        {
            Center  = center;
            DeltaAz = deltaAz;
            DeltaEl = deltaEl;
        }

        /// <summary>
        /// Creates a new HxWindow instance.
        /// </summary>
        /// <param name="centerAz">The Az-value of the window's center [radian].</param>
        /// <param name="centerEl">The El-value of the window's center [radian].</param>
        /// <param name="deltaAz">The Az-width of the window [radian].</param>
        /// <param name="deltaEl">The El-width of the window [radian].</param>
        [DebuggerStepThrough]
        public HxWindow (double centerAz, double centerEl, double deltaAz, double deltaEl)
        {
            Center  = new Direction(centerAz, centerEl);
            DeltaAz = deltaAz;
            DeltaEl = deltaEl;
        }

        /// <summary>
        /// Gets the window's center.
        /// </summary>
        [DataMember]  //needed for serialization
        public Direction Center
        {
            [DebuggerStepThrough]
            get { return center; }

            [DebuggerStepThrough]
            private set { center = value; }
        }

        /// <summary>
        /// Gets the Az-width of the window [radian].
        /// </summary>
        [DataMember] //needed for serialization
        public double DeltaAz
        {
            [DebuggerStepThrough]
            get { return dAz; }
            
            [DebuggerStepThrough]
            protected internal set { dAz = value; }
        }

        /// <summary>
        /// Gets the El-width of the window [radian].
        /// </summary>
        [DataMember] //needed for serialization
        public double DeltaEl
        {
            [DebuggerStepThrough]
            get { return dEl; }
            
            [DebuggerStepThrough]
            protected internal set { dEl = value; }
        }
        /// <summary>
        /// Creates a new HxWindow instance.
        /// </summary>
        /// <param name="left">The left border of the window [rad].</param>
        /// <param name="top">The top border of the window [rad].</param>
        /// <param name="right">The right border of the window [rad].</param>
        /// <param name="bottom">The bottom border of the window [rad].</param>
        [DebuggerStepThrough]
        public static HxWindow FromLTRB(double left, double top, double right, double bottom) {
            // Equal borders mean a full turn: the window becomes 2π wide instead of zero wide.
            if (left == right) { right = left + 2 * Math.PI; } //Az=360° border
            // A left border greater than the right one is read as a window crossing 0. For
            // example, left 350° and right 10° give right 370°, center 360° and width 20°. The
            // center is not wrapped back into [0, 2π).
            if (left > right) { right = right + 2 * Math.PI; } //Az-border over 360°
            double centerAz = (left + right) / 2.0;
            // Top and bottom may come in either order: the center is their midpoint and the width
            // uses Math.Abs.
            double centerEl = (top + bottom) / 2.0;
            double deltaAz  = Math.Abs(left - right);
            double deltaEl  = Math.Abs(top - bottom);
            return new HxWindow(centerAz, centerEl, deltaAz, deltaEl);
        }

        /// <summary>
        /// Creates a new HxWindow instance.
        /// </summary>
        /// <param name="corner1">The first corner of the window.</param>
        /// <param name="corner2">The second corner of the window.</param>
        [DebuggerStepThrough]
        public static HxWindow FromCorners(Direction corner1, Direction corner2) {
            // Because left is the minimum Az, the wrap case in FromLTRB is reached only when both
            // corners share the same Az. That case yields a full 360° window.
            double left   = Math.Min(corner1.Az, corner2.Az);
            double right  = Math.Max(corner1.Az, corner2.Az);
            double bottom = Math.Min(corner1.El, corner2.El);
            double top    = Math.Max(corner1.El, corner2.El);
            return HxWindow.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Intersects the measurement window with another measurement window.
        /// </summary>
        /// <param name="wnd">The second window to intersect.</param>
        [DebuggerStepThrough]
        public HxWindow Intersect(HxWindow wnd) {

            // The overlap is computed on the unwrapped border values, so both windows must use the
            // same Az range for the result to be meaningful.
            double left  = Math.Max(this.Left, wnd.Left);
            double right = Math.Min(this.Right, wnd.Right);

            double top    = Math.Min(this.Top, wnd.Top);
            double bottom = Math.Max(this.Bottom, wnd.Bottom);

            // Without overlap the result is an empty (zero-width) window.
            right = Math.Max(left, right);
            top   = Math.Max(bottom, top);
            return new HxWindow((left + right) / 2.0, (top + bottom) / 2.0, right - left, top - bottom);
        }

        /// <summary>
        /// Limits a direction to the borders of the measurement window.
        /// </summary>
        /// <param name="direction">The direction to limit.</param>
        [DebuggerStepThrough]
        public Direction Intersect(Direction direction) {
            // Clamping is linear: Az is not shifted by 2π into the window's range before being
            // limited to [Left, Right].
            double az = Math.Max(this.Left, direction.Az);
            az = Math.Min(this.Right, az);

            // El is limited to [Bottom, Top].
            double el = Math.Min(this.Top, direction.El);
            el = Math.Max(this.Bottom, el);

            return new Direction(az, el);
        }

        /// <summary>
        /// Gets the minimum value of Az.
        /// </summary>
        public double Left {
            // Derived from the center and the width, so it can be negative or exceed 2π when the
            // window crosses 0.
            [DebuggerStepThrough]
            get { return center.Az - (DeltaAz / 2.0); }
        }

        /// <summary>
        /// Gets the maximum value of Az.
        /// </summary>
        public double Right {
            [DebuggerStepThrough]
            get { return center.Az + (DeltaAz / 2.0); }
        }

        /// <summary>
        /// Gets the maximum value of El.
        /// </summary>
        public double Top {
            [DebuggerStepThrough]
            get { return center.El + (DeltaEl / 2.0); }
        }

        /// <summary>
        /// Gets the minimum value of El.
        /// </summary>
        public double Bottom {
            [DebuggerStepThrough]
            get { return center.El - (DeltaEl / 2.0); }
        }

        /// <summary>
        /// Returns a string that represents the current HxWindow object.
        /// </summary>
        /// <returns>A string that represents the current HxWindow object.</returns>
        [DebuggerStepThrough]
        public override string ToString() {
            // The widths are shown as Angle values rather than raw radians.
            return string.Format("Center ({0}) ΔAz:{1} ΔEl:{2}",
                this.Center, Angle.FromRadian(DeltaAz), Angle.FromRadian(DeltaEl));
        }
    }
}
