/*
 * Holds the outcome of an image scan: a compensator state, a sensor window and pictures keyed by
 * an integer, with a fixed Type string and a name-prefix test.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class ImageScanExtCamResult : Result, IImagingResult
    {
        public const string CamOriNamePrefix = "ImageCamOri";

        private bool _CompensatorState;
        private SensorWindow _Window;

        /// <summary>
        /// This field is serialized directly, and other code in the assembly fills it. The
        /// SortedList keeps the pictures ordered by key.
        /// </summary>
        [DataMember]
        internal System.Collections.Generic.SortedList<int, FishEyePicture> _Pictures = new System.Collections.Generic.SortedList<int, FishEyePicture>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageScanExtCamResult(System.Guid resultId, System.Guid executionContext, System.Guid projectId, System.Guid setupId, System.Guid activityId, System.DateTime begin) :
            base(resultId, executionContext, projectId, setupId, activityId, begin, "")
        {
        }

        [DataMember]
        public bool CompensatorState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _CompensatorState; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set { _CompensatorState = value; }
        }

        [DataMember]
        public SensorWindow Window
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Window; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set { _Window = value; }
        }

        /// <summary>
        /// This is not a data member itself; it is derived from _Pictures on each read.
        /// </summary>
        public FishEyePicture[] Pictures
        {
            // Builds a new array on every get, ordered by key, so changes to the returned array
            // don't reach the list.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Pictures.Values.ToArray(); }
        }
        public int NoOfFiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _Pictures.Count(); }
        }
        public override string Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "ExtCamImage"; }
        }

        public bool HasCamOriNamePrefix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Culture-sensitive prefix test on the result's Name. For example, "ImageCamOri_1"
                // gives true and "Image_1" gives false.
                return Name.StartsWith(CamOriNamePrefix);
            }
        }
    }

}
