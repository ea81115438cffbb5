using Alrinor.Scanning.Data;
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Class <c>FisheyeImage</c> holds the external cameras single image and it's <see cref="ExtCamFisheyeImageOrientation">orientation</see>.
    /// </summary>
    [DataContract]
    public class FisheyeImage
    {
        #region members

        /// <summary>
        /// Serialized through the Image property rather than this field, since the DataMember
        /// attribute sits on the property.
        /// </summary>
        private byte[] _image;
        private ExtCamFisheyeImageOrientation _orientation;

        #endregion

        #region c'tor

        /// <summary>
        ///     Constructor for the class <c>FisheyeImage</c>.
        /// </summary>
        /// <param name="image">Byte array that holds the single fisheye image.</param>
        /// <param name="orientation">Orientation of the fisheye image.</param>
        public FisheyeImage(byte[] image, ExtCamFisheyeImageOrientation orientation)
        {
            // The array is stored by reference, not copied. Later changes by the caller to the
            // buffer show up in Image and in what gets serialized.
            Image = image;
            Orientation = orientation;
        }
        #endregion

        #region properties

        /// <summary>
        ///     Gets the single fisheye image.
        /// </summary>
        [DataMember]
        public byte[] Image 
        {
            get { return _image; }
            private set { _image = value; }
        }

        /// <summary>
        ///     Gets the orientation of the fisheye image.
        /// </summary>
        [DataMember]
        public ExtCamFisheyeImageOrientation Orientation
        {
            get { return _orientation; }
            private set { _orientation = value; }
        }
    }
    #endregion
}
