/*
 * Holds a camera's settings and identity as six data-contract properties, each marked for
 * serialization. Equality, hashing and the string form all use the same four of them:
 * ManualExposure, Calibrated, UserName and IsCamOriCalib. As a result, instances that are equal
 * under Equals also share a hash code.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Control
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ExtCameraProperties : IEquatable<Alrinor.Scanning.Control.ExtCameraProperties>
    {
        [DataMember]
        public bool ManualExposure
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public bool Calibrated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public string UserName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public string ModelName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [DataMember]
        public string SerialNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A non-null object of another type becomes null through the as cast, so the typed
            // overload returns false for it.
            return this.Equals(obj as Alrinor.Scanning.Control.ExtCameraProperties);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Alrinor.Scanning.Control.ExtCameraProperties other)
        {
            if (other == null)
            {
                return false;
            }
            // The static string.Equals compares ordinally, is case-sensitive and treats two null
            // UserName values as equal. The && chain stops at the first property that differs.
            return ((this.Calibrated == other.Calibrated) && (string.Equals(this.UserName, other.UserName)) && (this.ManualExposure.Equals(other.ManualExposure)) && (this.IsCamOriCalib.Equals(other.IsCamOriCalib)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Each step multiplies the running value by 0x18d and XORs in the next property's
            // hash. A null UserName contributes 0, which keeps it consistent with Equals treating
            // two nulls as equal.
            int num = this.ManualExposure.GetHashCode();
            num = ((num * 0x18d) ^ this.Calibrated.GetHashCode());
            num = ((num * 0x18d) ^ ((this.UserName != null) ? this.UserName.GetHashCode() : 0));
            return ((num * 0x18d) ^ this.IsCamOriCalib.GetHashCode());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Doubled braces print as literal braces, giving output such as {ManualExposure: True,
            // Calibrated: False, UserName: op1, IsCamOriCalib: True}. A null UserName prints as
            // empty text.
            return string.Format("{{ManualExposure: {0}, Calibrated: {1}, UserName: {2}, IsCamOriCalib: {3}}}", new object[] { this.ManualExposure, this.Calibrated, this.UserName, this.IsCamOriCalib });
        }

        [DataMember]
        public bool IsCamOriCalib
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
