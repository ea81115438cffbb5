/*
 * Serves as the abstract root of the serializable activity types: each subclass is dispatched
 * through a visitor, raises property-change notifications, and keeps an Id fixed at construction.
 * The data contract serializer learns the concrete subclasses by calling ActivityKnownTypes, which
 * the KnownType attribute names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Base class for Acitivity, shared virtual methods go here.
    /// </summary>
    [KnownType("ActivityKnownTypes")]
    [DataContract]
    public abstract class Activity : INotifyPropertyChanged
    {
        /// <summary>
        /// Subclasses call back into the visitor method that matches their own type, which gives
        /// double dispatch without type checks.
        /// </summary>
        public abstract void Accept(IActivityVisitor visitor);

        public event PropertyChangedEventHandler PropertyChanged;

        protected Activity(Guid id)
        {
            Id = id;
        }

        [DataMember]
        public Guid Id { get; private set; }

        protected virtual void OnPropertyChanged(string propName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        public static IEnumerable<Type> ActivityKnownTypes()
        {
            var types = new List<Type>();

            // Type.GetType with false returns null instead of throwing, so a name whose assembly
            // cannot be loaded is left out of the list.
            Action<string> safeAdd = t =>
            {
                var type = Type.GetType(t, false);
                if (null != type)
                    types.Add(type);
            };

            types.AddRange(new[]
            {
                typeof(RangeScan),
                typeof(ImageScan),
                typeof(ImageScanExtCam),
                typeof(MeasureDistance),
                typeof(TargetScan),
                typeof(CalculateSetup),
                typeof(CaATargetScan),
                typeof(CaACalculation),
                typeof(CaATiltCalibration),
                typeof(ExtCamFieldOrientCalculation),
				typeof(ExtCamFieldOrientReCalculation),
                typeof(AdjustWhiteBalance),
                typeof(WarmUpActivity)
            });

            // The name is assembly-qualified, so resolution succeeds only when that assembly can
            // be loaded at run time.
            safeAdd("Alrinor.Scanning.Data.RawScan, GeoAssembly");

            return types;
        }
    }
}
