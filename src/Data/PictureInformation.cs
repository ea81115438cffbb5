/*
 * Data contracts for per-picture camera information: exterior orientation as a position plus three
 * Euler angles, interior orientation, and colour gains. Exterior orientation rebuilds its rotation
 * matrix from the stored angles on every access and turns it into a quaternion through the
 * Mathematics types. Gains compare equal within a fixed tolerance.
 */
using Alrinor.Scanning.Mathematics;
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract(Name="ExteriorOrientation")]
	public class ExteriorOrientation
	{
		public ExteriorOrientation(double easting, double northing, double height, double omega, double phi, double kappa)
	    {
			this.LocationEasting = easting;
			this.LocationNorthing = northing;
			this.LocationHeight = height;
			this.RotationOmega = omega;
			this.RotationPhi = phi;
			this.RotationKappa = kappa;
	    }

		[DataMember]
		public double LocationEasting { get; internal set; }
		[DataMember]
		public double LocationNorthing { get; internal set; }
		[DataMember]
		public double LocationHeight { get; internal set; }
		[DataMember]
		public double RotationOmega { get; internal set; }
		[DataMember]
		public double RotationPhi { get; internal set; }
		[DataMember]
		public double RotationKappa { get; internal set; }

		/// <summary>
		/// Each read builds a new matrix from the current angles, so later changes to the angles
		/// show up. The cast converts the Matrix into a plain two-dimensional array.
		/// </summary>
		public double[,] RotationMatrix { get { return (double[,])GetRotationMatrix(); } }
		public double[] Quaternion { get { return (double[])Alrinor.Scanning.Mathematics.Quaternion.FromRotationMatrix(GetRotationMatrix()); } }

		private Matrix GetRotationMatrix()
		{
			// Angles are passed in omega, phi, kappa order. Their units and rotation convention
			// are those of RotationMatrixFromEulerAngles.
			var eulerAngles = Mathematics.Vector.FromValues(RotationOmega, RotationPhi, RotationKappa);
			var rotationMatrix = Matrix.RotationMatrixFromEulerAngles(eulerAngles);
			return rotationMatrix;
		}
	}

	[DataContract(Name = "InteriorOrientation")]
	public class InteriorOrientation
	{
		public InteriorOrientation(double principalPointX, double principalPointY, double focalLength, double pixelSize)
		{
			this.PrincipalPointX = principalPointX;
			this.PrincipalPointY = principalPointY;
			this.FocalLength = focalLength;
			this.PixelSize = pixelSize;
		}

		[DataMember]
		public double PrincipalPointX { get; internal set; }
		[DataMember]
		public double PrincipalPointY { get; internal set; }
		[DataMember]
		public double FocalLength { get; internal set; }
		[DataMember]
		public double PixelSize { get; internal set; }
	}

	[DataContract(Name = "CameraGains")]
	public class CameraGains
	{
		public CameraGains(double redGain, double greenGain, double blueGain)
		{
			this.RedGain = redGain;
			this.GreenGain = greenGain;
			this.BlueGain = blueGain;
		}

		[DataMember]
		public double RedGain { get; internal set; }
		[DataMember]
		public double BlueGain { get; internal set; }
		[DataMember]
		public double GreenGain { get; internal set; }

		public override bool Equals(object obj)
		{
			// The as cast turns any other type into null, which the typed overload reports as
			// unequal.
			return Equals(obj as CameraGains);
		}

		public bool Equals(CameraGains other)
		{
			if (other == null) return false;
			// Each channel may differ by at most 0.0001. For example, red 1.00005 against 1.0
			// still counts as equal.
			var badRed = Math.Abs(this.RedGain - other.RedGain) > 0.0001;
			var badGreen = Math.Abs(this.GreenGain - other.GreenGain) > 0.0001;
			var badBlue = Math.Abs(this.BlueGain - other.BlueGain) > 0.0001;
			return (badRed == false) && (badGreen == false) && (badBlue == false);
		}

		/// <summary>
		/// Combines the three channel hashes by multiplying by 397 and XOR-ing. Unchecked lets the
		/// multiplication wrap on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var result = this.RedGain.GetHashCode();
				result = (result * 397) ^ this.BlueGain.GetHashCode();
				result = (result * 397) ^ this.GreenGain.GetHashCode();
				return result;
			}
		}

		public override string ToString()
		{
			// Prints the channels in R, G, B order using the current culture's number format.
			return String.Format("R:{0} G:{1} B:{2}", this.RedGain, this.GreenGain, this.BlueGain);
		}
	}
}
