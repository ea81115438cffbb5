#region --- Using ---
using System;
#endregion 

namespace Alrinor.Scanning.Data
{
	#region --- PreviewRequest ---

	/// <summary>
	/// Message contract describing a preview request.
	/// </summary>
	[System.ServiceModel.MessageContract]
	public class PreviewRequest
	{
		#region --- Construction ---

		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewRequest"/> class.
		/// </summary>
		public PreviewRequest()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewRequest"/> class.
		/// </summary>
		/// <param name="result">Range scan result to read preview for</param>
		/// <param name="center">Center of the image, or null</param>
		/// <param name="maxWith">Maximum width of image</param>
		/// <param name="maxHeight">Maximum height of image</param>
		public PreviewRequest(RangeScanResult result, Direction center, int maxWith, int maxHeight)
		{
			// The result must not be null; its Id and ProjectId go into headers that locate the
			// stored data.
			this.ResultId	= result.Id;
			this.ProjectId	= result.ProjectId;
			this.MaxWidth	= maxWith;
			this.MaxHeight	= maxHeight;
			// Range scans always request the first data block.
			this.DataIndex	= 0;
			// append center of image to request message
			this.CenterAz	= (center == null ? double.NaN : center.Az);
			this.CenterEl	= (center == null ? double.NaN : center.El);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewRequest"/> class.
		/// </summary>
		/// <param name="result">Imaging result to read preview for</param>
		/// <param name="index">Index of the data block</param>
		/// <param name="maxWith">Maximum width of image</param>
		/// <param name="maxHeight">Maximum height of image</param>
		public PreviewRequest(IImagingResult result, int index, int maxWith, int maxHeight)
		{
			// The imaging constructor does not set the centre, so Center returns a Direction at
			// (0, 0), not null.
			this.ResultId	= result.Id;
			this.ProjectId	= result.ProjectId;
			this.MaxWidth	= maxWith;
			this.MaxHeight	= maxHeight;
			this.DataIndex	= index;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreviewRequest"/> class.
		/// </summary>
		/// <param name="result">Target scan result to read preview for</param>
		/// <param name="face">Face of the data to read</param>
		/// <param name="angle">Angle of the volume</param>
		public PreviewRequest(TargetScanResult result, Face face, double angle)
		{
			// The target constructor leaves MaxWidth, MaxHeight, Zoom and the centre at their
			// defaults of zero, so the centre reads back as (0, 0) rather than null.
			this.ResultId	= result.Id;
			this.ProjectId	= result.ProjectId;
			this.Angle		= angle;
			this.DataIndex	= (face == Face.I ? 0 : 1);
		}

		#endregion --- construction ---

		#region --- Methods ---

		/// <summary>
		/// Gets the center of the image.
		/// </summary>
		public Direction Center
		{
			get
			{
				// NaN in either axis means no centre was given, so the getter returns null; a
				// Direction with only one NaN component is never rebuilt.
				if(double.IsNaN(this.CenterAz) || double.IsNaN(this.CenterEl))
				{
					return null;
				}
				// A new Direction is built on each read, so changing the returned object does not
				// change the request.
				return new Direction(this.CenterAz, this.CenterEl);
			}
		}

		/// <summary>
		/// Gets or sets the identifier of the project.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public Guid ProjectId { get; set; }
		
		/// <summary>
		/// Gets or sets the identifier of the result.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public Guid ResultId { get; set; }
		
		/// <summary>
		/// Gets or sets the index of the data block.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public int DataIndex { get; set; }

		/// <summary>
		/// Maximum image width requested.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public int MaxWidth { get; set; }

		/// <summary>
		/// Maximum image height requested.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public int MaxHeight { get; set; }

		/// <summary>
		/// Center of image to read azimuth.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		private double CenterAz { get; set; }

		/// <summary>
		/// Center of image to read elevation.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		private double CenterEl { get; set; }

		/// <summary>
		/// Gets or sets the angle (only targets).
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public double Angle { get; set; }

		/// <summary>
		/// Gets or sets the zoom factor.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public double Zoom { get; set; }

		/// <summary>
		/// Gets or sets the user intensity map.
		/// </summary>
		[System.ServiceModel.MessageHeader]
		public UserIntensityMap UserIntensityMap { get; set; }

		/// <summary>
		/// Gets or sets the intensity and color map
		/// </summary>
		/// <value>The intensity and color map</value>
		[System.ServiceModel.MessageHeader]
		public IntensityColorMap IntensityColorMap { get; set; }
		#endregion
	}

	#endregion --- PreviewRequest ---
}
