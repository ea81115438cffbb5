/*
 * Describes one image-capture activity through data-contract members: window, picture size,
 * compression, exposure, field of view, white balance and imaging mode. The public constructor
 * gives it a fresh identifier and passes everything but the imaging mode to the internal
 * constructor, then sets the imaging mode itself. Exposure is stored as whole milliseconds and
 * read or written as a TimeSpan through ExposureTime.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract(Name = "ImageScan")]
	public class ImageScan : Activity

	{
		[DataMember]
		public HxWindow Window { get; private set; }

		[DataMember]
		public int PictureWidth { get; private set; }

		[DataMember]
		public int PictureHeight { get; private set; }

		[DataMember]
		public bool CompressImage { get; private set; }

		[DataMember]
		public bool AutoExposure { get; private set; }

		[DataMember]
		public int IntegrationTime { get; private set; } // in ms

		[DataMember]
		public FieldOfViewType FieldOfViewType { get; private set; }

		[DataMember]
		public ImageWhiteBalance WhiteBalance { get; private set; }

		[DataMember]
		public Alrinor.Scanning.Control.ImagingMode ImagingMode { get; private set; }

		public ImageScan(HxWindow window, FieldOfViewType fieldOfViewType, int picutreHeight, int pictureWidth,
			bool compressImage, bool autoExposure, TimeSpan integrationTime, ImageWhiteBalance whiteBalance,
			Alrinor.Scanning.Control.ImagingMode imagingMode)
			: this(Guid.NewGuid(), window, fieldOfViewType, picutreHeight, pictureWidth, compressImage, autoExposure, integrationTime, whiteBalance)
		{
			this.ImagingMode = imagingMode;
		}

		internal ImageScan(Guid id, HxWindow window, FieldOfViewType fieldOfViewType, int picutreHeight, int pictureWidth,
			bool compressImage, bool autoExposure, TimeSpan integrationTime, ImageWhiteBalance whiteBalance)
			: base(id)
		{
			this.Window = window;
			this.PictureHeight = picutreHeight;
			this.PictureWidth = pictureWidth;
			this.CompressImage = compressImage;
			this.AutoExposure = autoExposure;
			// With auto exposure on, any integration time passed in is discarded, so
			// IntegrationTime is stored as 0.
			if( this.AutoExposure )
			{
				integrationTime = TimeSpan.Zero;
			}
			// The cast truncates toward zero, so 12.7 ms is stored as 12.
			this.IntegrationTime = (int)integrationTime.TotalMilliseconds;
			this.FieldOfViewType = fieldOfViewType;
			this.WhiteBalance = whiteBalance;
		}

		/// <summary>
		/// Converts between the stored milliseconds and a TimeSpan. The setter truncates the same
		/// way and does not check AutoExposure.
		/// </summary>
		public TimeSpan ExposureTime { get { return TimeSpan.FromMilliseconds( this.IntegrationTime ); } set { this.IntegrationTime = (int)value.TotalMilliseconds; } }

		public override void Accept(Measurement.IActivityVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
