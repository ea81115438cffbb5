/*
 * Holds one live camera frame with the pointing and capture settings it was taken with, as a
 * serializable data contract. Each stored value is a plain field behind a get/set property.
 * RotationAngle is the one computed member, derived from Center, Face and the camera-side flag
 * fixed at construction.
 */
using Alrinor.Scanning.Data;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Only members marked DataMember are serialized, so RotationAngle is rebuilt from the stored
    /// fields after a round trip.
    /// </summary>
    [DataContract]
    public class LiveImage
    {
        private long m_TimeStamp;
        private Direction m_Center;
        private Face m_Face;
        private bool m_FittingCameraRight;
        private int m_Zoom;
        private byte[] m_Data;
        private ImageWhiteBalance m_WhiteBalance;
        private int m_ExposureTime;

        /// <summary>
        /// The camera side can only be set here because its property is private.
        /// DataContractSerializer does not run constructors, so on deserialization the serialized
        /// value restores it instead.
        /// </summary>
        public LiveImage(bool fittingCameraRight)
        {
            this.FittingCameraRight = fittingCameraRight;
        }

        [DataMember]
        public long TimeStamp
        {
            get
            {
                return this.m_TimeStamp;
            }
            set
            {
                this.m_TimeStamp = value;
            }
        }

        [DataMember]
        public Direction Center
        {
            get
            {
                return this.m_Center;
            }
            set
            {
                this.m_Center = value;
            }
        }

        [DataMember]
        public Face Face
        {
            get
            {
                return this.m_Face;
            }
            set
            {
                this.m_Face = value;
            }
        }

        /// <summary>
        /// DataContractSerializer includes private members marked DataMember, so the camera side
        /// survives serialization without being exposed.
        /// </summary>
        [DataMember]
        private bool FittingCameraRight
        {
            get
            {
                return this.m_FittingCameraRight;
            }
            set
            {
                this.m_FittingCameraRight = value;
            }
        }

        [DataMember]
        public int Zoom
        {
            get
            {
                return this.m_Zoom;
            }
            set
            {
                this.m_Zoom = value;
            }
        }

        /// <summary>
        /// The setter keeps the caller's array reference and the getter returns it, so changes made
        /// through either side show up here.
        /// </summary>
        [DataMember]
        public byte[] Data
        {
            get
            {
                return this.m_Data;
            }
            set
            {
                this.m_Data = value;
            }
        }

        [DataMember]
        public ImageWhiteBalance WhiteBalance
        {
            get
            {
                return this.m_WhiteBalance;
            }
            set
            {
                this.m_WhiteBalance = value;
            }
        }

        [DataMember]
        public int ExposureTime
        {
            get
            {
                return this.m_ExposureTime;
            }
            set
            {
                this.m_ExposureTime = value;
            }
        }

        public double RotationAngle
        {
            get
            {
                // The sign of Center.El is flipped exactly when FittingCameraRight matches Face
                // being Face.I. For El = 0.3, a right camera on Face.I gives -0.3 and on any other
                // face gives 0.3. The left-camera cases are reversed.
                if (this.FittingCameraRight)
                {
                    if (this.Face == Face.I)
                    {
                        return -this.Center.El;
                    }
                    else
                    {
                        return this.Center.El;
                    }
                }
                else
                {
                    if (this.Face == Face.I)
                    {
                        return this.Center.El;
                    }
                    else
                    {
                        return -this.Center.El;
                    }
                }
            }
        }
    }
}
