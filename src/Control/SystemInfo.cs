/*
 * Carries descriptive data about an instrument, such as modes, identifiers, language, firmware and
 * build numbers, a maintenance end date and a machine name, as a serializable data contract with
 * plain settable properties. Identity rests on InstrumentType and SerialNr alone. Equals and
 * GetHashCode use only those two, so instances that differ in any other property still count as
 * the same in comparisons and hash-based collections. ToString lists all ten values on one line.
 */
namespace Alrinor.Scanning.Control
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class SystemInfo
    {
        private bool _demoModeActive;
        private bool _productionModeActive;
        private string _instrumentType;
        private string _serialNr;
        private string _equipmentNr;
        private string _systemLanguage;
        private string _firmwareNr;
        private string _buildNr;
        /// <summary>
        /// Left unset, it stays DateTime.MinValue, which ToString then prints.
        /// </summary>
        private DateTime _maintainanceEnd;
        private string _machineName;

        /// <summary>
        /// DemoModeActive and ProductionModeActive are independent flags; nothing here stops both
        /// being true.
        /// </summary>
        [DataMember]
        public bool DemoModeActive
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._demoModeActive;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._demoModeActive = value;
            }
        }

        [DataMember]
        public bool ProductionModeActive
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._productionModeActive;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._productionModeActive = value;
            }
        }

        [DataMember]
        public string InstrumentType
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._instrumentType;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._instrumentType = value;
            }
        }

        [DataMember]
        public string SerialNr
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._serialNr;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._serialNr = value;
            }
        }

        [DataMember]
        public string EquipmentNr
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._equipmentNr;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._equipmentNr = value;
            }
        }

        [DataMember]
        public string SystemLanguage
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._systemLanguage;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._systemLanguage = value;
            }
        }

        [DataMember]
        public string FirmwareNr
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._firmwareNr;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._firmwareNr = value;
            }
        }

        [DataMember]
        public string BuildNr
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._buildNr;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._buildNr = value;
            }
        }

        [DataMember]
        public DateTime MaintainanceEnd
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._maintainanceEnd;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._maintainanceEnd = value;
            }
        }

        [DataMember]
        public string MachineName
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._machineName;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._machineName = value;
            }
        }

        /// <summary>
        /// Uses as, so null or any non-SystemInfo argument gives false, and an instance of a
        /// derived type can compare equal. String == is ordinal and case-sensitive; two nulls
        /// match, but null and empty do not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            var other = obj as SystemInfo;

            if (other == null)
            {
                return false;
            }

            return this.InstrumentType == other.InstrumentType
                   && this.SerialNr == other.SerialNr;
        }

        /// <summary>
        /// Concatenation treats null as empty, so objects equal under Equals always hash alike.
        /// Different pairs can still share a hash, such as "AB" plus "C" and "A" plus "BC", and
        /// Equals then tells them apart. Both properties have public setters, so the hash follows
        /// their current values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return (this.InstrumentType + this.SerialNr).GetHashCode();
        }

        /// <summary>
        /// Values appear without labels, in an order unlike the declarations, and the text ends
        /// with a comma. Null strings show as empty, and the date uses the current culture's
        /// format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"{this.BuildNr}, {this.DemoModeActive}, {this.EquipmentNr}, {this.FirmwareNr}, {this.MachineName}, {this.ProductionModeActive}, {this.InstrumentType}, {this.SerialNr}, {this.SystemLanguage}, {this.MaintainanceEnd},";
        }
    }
}
