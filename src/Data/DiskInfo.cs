/*
 * Holds a disk's availability, writability and byte counts as a serializable data contract, with
 * derived gibibyte sizes and a usage percentage. Equality and hashing compare all four serialized
 * values, and the == and != operators route through the same comparison.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Alrinor.Scanning.Data {
	[ DataContract ]
	public class DiskInfo {
		#region  *** Properties ***

		[ DataMember ]
		public bool Available { get; set; }
		[ DataMember ]
		public bool CanWrite { get; set; }
		[ DataMember ]
		public ulong TotalBytes { get; set; }
		[ DataMember ]
		public ulong BytesFree { get; set; }

		public double TotalGBytes {
			// Divides by 2^30, so 2147483648 bytes gives 2.0.
			get { return ( TotalBytes / 1073741824.0 ); }
		}

		#endregion // *** Properties ***

		#region  *** Method Overrides ***

		protected bool Equals( DiskInfo other ) {
			return
				Available == other.Available &&
				CanWrite  == other.CanWrite  &&
				TotalBytes == other.TotalBytes &&
				BytesFree == other.BytesFree;
		}

		public override bool Equals( object obj ) {
			if ( ReferenceEquals( null, obj ) ) return false;
			if ( ReferenceEquals( this, obj ) ) return true;
			// Exact type match means a derived instance never equals a base one.
			if ( obj.GetType() != GetType() )   return false;
			return Equals( (DiskInfo) obj );
		}

		public override int GetHashCode() {
			unchecked {
				var hashCode = Available.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ CanWrite.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ TotalBytes.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ BytesFree.GetHashCode();
				return hashCode;
			}
		}

		public static bool operator == ( DiskInfo left, DiskInfo right ) {
			// The static object.Equals handles null on either side before calling the override.
			return Equals( left, right );
		}

		public static bool operator != ( DiskInfo left, DiskInfo right ) {
			return !Equals( left, right );
		}

		#endregion // *** Method Overrides ***

		#region  *** Methods ***

		public double FreeGBytes {
			get { return ( BytesFree / 1073741824.0 ); }
		}

		public double PercentInUse {
			get {
				// Guards against dividing by zero for an empty or unknown disk.
				if ( TotalBytes == 0 )
					return 0.0;

				// For example, 200 total and 50 free gives 150 * 100 / 200 = 75.0.
				return ( TotalBytes - BytesFree ) * 100.0 / TotalBytes;
			}
		}
		#endregion // *** Methods ***

	}
}
