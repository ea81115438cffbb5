/*
 * Holds the settings of a recurring scan session: an on/off switch, project and station, start
 * date and time, repeat interval and count, scan parameters, storage connection and an estimated
 * duration, all serialized as a data contract. GetActivityGroup builds a group of activities from
 * the stored scan parameters each time it is called. CloneT copies every setting and gets its own
 * storage connection from that connection's CloneT.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Activity = Alrinor.Scanning.Data.Activity;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class WakeUpSessionConfiguration : ICloneable
    {
        public const string DefaultProjectName = "Wake Up";
        public const int DefaultNoOfRepeats = 1000;

        /// <summary>
        /// Defaults are: switched off, the default project name, no station, today's date with the
        /// current time of day, a one-hour interval and 1000 repeats.
        /// </summary>
        public WakeUpSessionConfiguration()
        {
            this.WakeUpActive = WakeUpSwitch.Off;
            this.MonitoringProject = DefaultProjectName;
            this.StationId = string.Empty;
            this.StartDate = DateTime.Today;
            this.StartTime = DateTime.Now.TimeOfDay;
            this.IntervalTime = TimeSpan.FromHours(1.0);
            this.NoOfRepeats = DefaultNoOfRepeats;
            this.ScanParameter = new ScanParameter();
            this.EstimatedTime = TimeSpan.Zero;
            this.StorageServerConnection = new ScanStoreConnection("local");
        }


        [DataMember]
        public WakeUpSwitch WakeUpActive { get; set; }

        [DataMember]
        public string MonitoringProject { get; set; }

        [DataMember]
        public string StationId { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public TimeSpan StartTime { get; set; }

        [DataMember]
        public TimeSpan IntervalTime { get; set; }

        [DataMember]
        public Int32 NoOfRepeats { get; set; }

        [DataMember]
        public ScanParameter ScanParameter { get; set; }

        [DataMember]
        public ScanStoreConnection StorageServerConnection { get; set; }

        [DataMember]
        public TimeSpan EstimatedTime { get; set; }

        /// <summary>
        /// Adds the time of day to the date. For example, a StartDate at midnight plus a StartTime
        /// of 14:30 gives that day at 14:30. It has no DataMember, so it is computed on each read
        /// and never stored.
        /// </summary>
        public DateTime StartDateTime
        {
            get { return this.StartDate + this.StartTime; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActivityGroup GetActivityGroup(double currentAz, bool lookupTablesAvailable, bool cubemapAvailable)
        {
            // The name is the call time as two-digit year, month, day, hour, minute and second, so
            // two calls within the same second give the same name.
            string name = string.Format("{0:yy-MM-dd_HH-mm-ss}", DateTime.Now);
            var result = new ActivityGroup("Wake Up Session", new Activity[] { });
            // Only ScanParameter is read from this configuration. Start time, interval and repeats
            // play no part in the activities built here.
            foreach (Activity activity in ScanParameterExtension.CreateActivities(ScanParameter, currentAz, EnvironmentalCorrection.LsaCorrection, lookupTablesAvailable, cubemapAvailable, name))
            {
                result.Add(activity);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            return CloneT();
        }

        /// <summary>
        /// The default constructor runs first, and then every property is overwritten. The
        /// ScanParameter and ScanStoreConnection it creates are thrown away.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WakeUpSessionConfiguration CloneT()
        {
            // StationId is copied along with the other settings.
            WakeUpSessionConfiguration result = new WakeUpSessionConfiguration
            {
                WakeUpActive = this.WakeUpActive, 
                MonitoringProject = this.MonitoringProject, 
                StationId = this.StationId, 
                StartDate = this.StartDate, 
                StartTime = this.StartTime, 
                IntervalTime = this.IntervalTime,
                NoOfRepeats = this.NoOfRepeats, 
                ScanParameter = this.ScanParameter, 
                EstimatedTime = this.EstimatedTime, 
                StorageServerConnection = this.StorageServerConnection.CloneT()
            };
            return result;
        }
    }
}
