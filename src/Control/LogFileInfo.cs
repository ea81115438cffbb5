/*
 * Holds a log file's name and size as a WCF data contract whose private fields are serialized, and
 * notifies listeners through INotifyPropertyChanged. The getters are public but the setters are
 * internal, so only code in this assembly changes the values, and each setter raises
 * PropertyChanged only when the new value differs.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class LogFileInfo :
       INotifyPropertyChanged
    {

        /// <summary>
        /// Serialization targets this field rather than the property, so deserialization bypasses
        /// the setter and raises no change event.
        /// </summary>
        [DataMember]
        private string filename = "";
        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get
            {
                return filename;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]

            internal set
            {
                // The comparison ignores case, so setting "Log.TXT" over "log.txt" keeps the old
                // casing and raises no event.
                if (this.filename.ToLower() != value.ToLower())
                {
                    this.filename = value;
                    OnPropertyChanged("FileName");
                }
            }
        }

        [DataMember]
        private long fileSize;
        public long FileSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]

            get
            {
                return fileSize;
            }


            [MethodImpl(MethodImplOptions.NoInlining)]

            internal set
            {
                if (this.fileSize != value)
                {
                    this.fileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        public LogFileInfo()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;


        [MethodImpl(MethodImplOptions.NoInlining)]

        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
