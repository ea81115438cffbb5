/*
 * Defines a data-contract-serializable scanning target description: a name, a diameter, a default
 * height, a target offset, a fit type and a Guid identity. Eight built-in instances with fixed ids
 * are exposed as static fields and grouped per ScannerType in FactoryDefaults. Instances whose id
 * matches a built-in report TargetClass.System and all others report User. Property setters raise
 * PropertyChanged only when the value really changes. Equality and hashing use only the Id, so two
 * instances with identical settings but different ids are not equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class TargetType
    {
        /// <summary>
        /// The data contract serializes these backing fields directly, and Id through its property,
        /// so the setters and their change notifications are not involved in carrying these values.
        /// </summary>
        [DataMember]
        private string _name;

        [DataMember]
        private double _diameter;

        [DataMember]
        private double _defaultHeight;

        [DataMember]
        private double _targetOffset;

        [DataMember]
        private TargetFitType _targetFitType;

        /// <summary>
        /// Built-ins pass a FactoryDefaultTargetId Guid to the internal constructor, so their ids
        /// are stable across runs. That stable id is what the Class property and Equals rely on to
        /// recognise them. Each one takes its diameter from its fit type's GetDefaultDiameter.
        /// </summary>
        public static readonly TargetType BWTarget3Inch =
            new TargetType(FactoryDefaultTargetId.BWTarget3Inch,
                           "B/W Target 3\"",
                           0,
                           0,
                           TargetFitType.BlackWhite3,
                           TargetFitType.BlackWhite3.GetDefaultDiameter());

        /// <summary>
        /// The twin targets differ only in the default height argument; the offset is 0 and the fit
        /// type is BlackWhite3 for all four.
        /// </summary>
        public static readonly TargetType BWTwinTop =
            new TargetType(FactoryDefaultTargetId.BWTwinTop,
                           "B/W Twin Target Top",
                           1.9,
                           0,
                           TargetFitType.BlackWhite3,
                           TargetFitType.BlackWhite3.GetDefaultDiameter());

        public static readonly TargetType BWTwinBottom =
            new TargetType(FactoryDefaultTargetId.BWTwinBottom,
                           "B/W Twin Target Bottom",
                           0.2,
                           0,
                           TargetFitType.BlackWhite3,
                           TargetFitType.BlackWhite3.GetDefaultDiameter());

        /// <summary>
        /// Each "with Ext" variant has a default height 0.25 above its plain counterpart: 2.15
        /// against 1.9, and 0.45 against 0.2.
        /// </summary>
        public static readonly TargetType BWTwinTopExt =
            new TargetType(FactoryDefaultTargetId.BWTwinTopExt,
                           "B/W Twin Target Top with Ext",
                           2.15,
                           0,
                           TargetFitType.BlackWhite3,
                           TargetFitType.BlackWhite3.GetDefaultDiameter());

        public static readonly TargetType BWTwinBottomExt =
            new TargetType(FactoryDefaultTargetId.BWTwinBottomExt,
                           "B/W Twin Target Bottom with Ext",
                           0.45,
                           0,
                           TargetFitType.BlackWhite3,
                           TargetFitType.BlackWhite3.GetDefaultDiameter());

        public static readonly TargetType BWTarget4Inch =
            new TargetType(FactoryDefaultTargetId.BWTarget4Inch,
                           "Alrinor B/W 4.5\"",
                           0,
                           0,
                           TargetFitType.BlackWhite4,
                           TargetFitType.BlackWhite4.GetDefaultDiameter());

        public static readonly TargetType BlackWhite =
            new TargetType(FactoryDefaultTargetId.BlackWhite,
                           "B/W Target 6\"",
                           0,
                           0, 
                           TargetFitType.BlackWhite,
                           TargetFitType.BlackWhite.GetDefaultDiameter());

        public static readonly TargetType HdsSphere =
            new TargetType(FactoryDefaultTargetId.HdsSphere,
                           "HDS Sphere",
                           0,
                           0,
                           TargetFitType.Sphere,
                           TargetFitType.Sphere.GetDefaultDiameter());

        /// <summary>
        /// Static field initializers run in textual order, so the eight instances above already
        /// exist when these lists are built. Moving this field above them would fill the lists with
        /// nulls. The ScanStationUnknown entry holds all eight built-ins, and Class checks
        /// membership against it. The P16, P30, P40, Px0 and P50 entries hold only four built-ins
        /// and leave out the twin targets. Indexing with a ScannerType that has no entry throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ScannerType, IEnumerable<TargetType>> FactoryDefaults =
            new Dictionary<ScannerType, IEnumerable<TargetType>>
                {
                    {
                        ScannerType.ScanStationUnknown, new List<TargetType>
                            {
                                BWTarget3Inch,
                                BWTwinTop,
                                BWTwinBottom,
                                BWTwinTopExt,
                                BWTwinBottomExt,
                                BWTarget4Inch,
                                BlackWhite,
                                HdsSphere
                            }
                    },
					{ScannerType.ScanStationP20, new List<TargetType>
                            {
                                BlackWhite, 
                                BWTarget3Inch, 
								BWTarget4Inch,
                                HdsSphere,
                                BWTwinTop,
                                BWTwinBottom,
                                BWTwinTopExt,
                                BWTwinBottomExt
                            }
					},
                    {ScannerType.ScanStationPxx, new List<TargetType>
                            {
                                BlackWhite, 
                                BWTarget3Inch, 
								BWTarget4Inch,
                                HdsSphere,
                                BWTwinTop,
                                BWTwinBottom,
                                BWTwinTopExt,
                                BWTwinBottomExt
                            }
					},
                    {ScannerType.ScanStationP16, new List<TargetType>
                            {
                                BWTarget4Inch, 
                                BlackWhite, 
                                BWTarget3Inch,
                                HdsSphere
                            }
                    },
                    {ScannerType.ScanStationP30, new List<TargetType>
                            {
                                BWTarget4Inch, 
                                BlackWhite, 
                                BWTarget3Inch,
                                HdsSphere
                            }
                    },
                    {ScannerType.ScanStationP40, new List<TargetType>
                            {
                                BWTarget4Inch, 
                                BlackWhite, 
                                BWTarget3Inch,
                                HdsSphere
                            }
                    },
                    {ScannerType.ScanStationPx0, new List<TargetType>
                            {
                                BWTarget4Inch, 
                                BlackWhite, 
                                BWTarget3Inch,
                                HdsSphere
                            }
                    },
                    {ScannerType.ScanStationP50, new List<TargetType>
                            {
                                BWTarget4Inch, 
                                BlackWhite, 
                                BWTarget3Inch,
                                HdsSphere
                            }
                    }
                };

        /// <summary>
        /// This field is the delegate behind the PropertyChanged event. It carries no DataMember,
        /// so deserialized instances start with no subscribers.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        private Guid _id;

        /// <summary>
        /// Gives each user-created target a fresh Guid. Such a target therefore never equals a
        /// built-in and always reports TargetClass.User, even when its values copy one exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetType( string name, double defaultHeight, double offset, TargetFitType targetFitType, double diameter )
            : this( Guid.NewGuid(), name, defaultHeight, offset, targetFitType, diameter )
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TargetType( Guid targetTypeId, string name, double defaultHeight, double offset, TargetFitType targetFitType, double diameter )
        {
            // The assignments go through the property setters, so each one calls
            // OnPropertyChanged. No handler can be attached yet, so nothing is raised.
            this.Id = targetTypeId;
            this.Name = name;
            this.DefaultHeight = defaultHeight;
            this.FitType = targetFitType;
            this.Diameter = diameter;
            this.TargetOffset = offset;
        }

        /// <summary>
        /// Maps a fit type to a FactoryDefaultTargetId "_user" Guid. These are different ids from
        /// the ones the built-in instances above are created with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Guid TargetFitTypeToTargetId(TargetFitType targetFitType)
        {
            switch (targetFitType)
            {
                case TargetFitType.BlackWhite:
                    return FactoryDefaultTargetId.BlackWhite_user;

                case TargetFitType.BlackWhite3:
                    return FactoryDefaultTargetId.BlackWhite3Inch_user;

                case TargetFitType.BlackWhite4:
                    return FactoryDefaultTargetId.BwTarget4InchUser;

                case TargetFitType.Sphere:
                // Sphere, and any fit type value not listed above, falls through to the HDS sphere
                // id.
                default:
                    return FactoryDefaultTargetId.HdsSphere_user;
            }
        }

        /// <summary>
        /// The setter is private, so the id is fixed once the constructor or deserialization has
        /// set it, which keeps GetHashCode stable while the object sits in a hash set or is used as
        /// a dictionary key.
        /// </summary>
        [DataMember]
        public Guid Id 
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._id;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this._id = value;
            }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The check compares string contents, so assigning an equal string raises nothing.
                // Null is accepted and only raises an event if the name was not already null.
                if (this._name == value)
                    return;
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public double Diameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._diameter;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // An exact floating-point comparison. A value that differs only by rounding still
                // raises an event, and NaN never compares equal, so assigning NaN raises an event
                // every time.
                if (this._diameter == value)
                    return;
                this._diameter = value;
                this.OnPropertyChanged("Diameter");
            }
        }

        public TargetClass Class
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The result is computed on every read by a linear scan of the eight built-ins,
                // matching only on Id. For example, a user target created through the public
                // constructor with HdsSphere's values gets a new Guid, finds no match, and reports
                // User.
                return TargetType.FactoryDefaults[ScannerType.ScanStationUnknown].Any<TargetType>((Func<TargetType, bool>)(tt => tt.Id == this.Id)) ? TargetClass.System : TargetClass.User;
            }
        }

        public double DefaultHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._defaultHeight;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this._defaultHeight == value)
                    return;
                this._defaultHeight = value;
                this.OnPropertyChanged("DefaultHeight");
            }
        }

        public double TargetOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._targetOffset;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this._targetOffset == value)
                    return;
                this._targetOffset = value;
                this.OnPropertyChanged("TargetOffset");
            }
        }

        public TargetFitType FitType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._targetFitType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this._targetFitType == value)
                    return;
                this._targetFitType = value;
                this.OnPropertyChanged("FitType");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(string propName)
        {
            // With no subscribers the event is skipped, so setters cost only the comparison and
            // the assignment.
            if (this._propertyChanged == null)
                return;
            this._propertyChanged((object)this, new PropertyChangedEventArgs(propName));
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscription: read the current delegate and build the combined one.
                // CompareExchange stores it only if the field still holds what was read. If
                // another thread changed the field in between, the loop retries with the newer
                // value, so no concurrent subscription is lost.
                PropertyChangedEventHandler changedEventHandler = this._propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = changedEventHandler;
                    PropertyChangedEventHandler changedEventHandler2 = (PropertyChangedEventHandler)Delegate.Combine((Delegate)comparand, (Delegate)value);
                    changedEventHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, changedEventHandler2, comparand);
                }
                while (changedEventHandler != comparand);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Mirrors the add loop, using Delegate.Remove. Removing a handler that was never
                // added leaves the delegate unchanged.
                PropertyChangedEventHandler changedEventHandler = this._propertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = changedEventHandler;
                    PropertyChangedEventHandler changedEventHandler2 = (PropertyChangedEventHandler)Delegate.Remove((Delegate)comparand, (Delegate)value);
                    changedEventHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, changedEventHandler2, comparand);
                }
                while (changedEventHandler != comparand);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so a subclass instance never equals a TargetType
            // with the same Id, and the comparison stays symmetric.
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            return this.Id == ((TargetType)obj).Id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Hashing only the Id keeps this consistent with Equals. Two objects that compare
            // equal always hash alike, whatever their names or dimensions.
            return this.Id.GetHashCode();
        }
    }
}
