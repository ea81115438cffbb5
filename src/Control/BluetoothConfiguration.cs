/*
 * Holds the settings and last known status of a Bluetooth link as a data contract, so
 * DataContractSerializer can send or store it by reading and writing the five public properties
 * rather than the private fields behind them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class BluetoothConfiguration
    {
        private string name;
        private UInt64 deviceAddress;
        private BluetoothState state;
        private BluetoothSwitch bluetoothSwitch;
        private int baudRate;

        /// <summary>
        /// Sets the defaults a new instance starts with: empty name, address 0, switch Off, state
        /// Unknown and 115200 baud. DataContractSerializer does not call this constructor when it
        /// deserializes, so a member missing from the incoming data is left at its type default,
        /// such as a null Name or a BaudRate of 0, rather than at these values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BluetoothConfiguration()
        {
            Name = "";
            DeviceAddress = 0;
            BluetoothSwitch = BluetoothSwitch.Off;
            State = BluetoothState.Unknown;
            BaudRate = 115200;
        }

        [DataMember]
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.name = value;
            }
        }

        [DataMember]
        public UInt64 DeviceAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return deviceAddress;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.deviceAddress = value;
            }
        }

        [DataMember]
        public BluetoothState State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return state;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.state = value;
            }
        }

        [DataMember]
        public BluetoothSwitch BluetoothSwitch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return bluetoothSwitch;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bluetoothSwitch = value;
            }
        }

        /// <summary>
        /// Stored as given with no range check, so zero or negative values are accepted.
        /// </summary>
        [DataMember]
        public int BaudRate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return baudRate;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.baudRate = value;
            }
        }
    }
}
