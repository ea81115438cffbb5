/*
 * Holds one received NMEA sentence with its source and receive time, and works out latitude,
 * longitude, sentence type and validity from it on demand. Only the sentence, source and time are
 * serialized. The four derived properties share one cached decode result. Whichever of them is
 * read first fills it through NmeaDecoder.Decode, and the others reuse it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public class GpsPosition
    {

        /// <summary>
        /// Stays null until a derived property is first read. It is not a data member, so a
        /// deserialized instance decodes its sentence again on first read.
        /// </summary>
        private NmeaResult? _nmeaResult;

        [DataMember]
        public string ReceivedSentence
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [DataMember]
        public GpsPositionSource Source
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        
        public Angle Latitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!_nmeaResult.HasValue)
                    _nmeaResult = NmeaDecoder.Decode(ReceivedSentence);

                // Decode leaves zero angles for unsupported, position-less or unparsable
                // sentences, so a zero latitude is only meaningful when IsValid is true.
                return _nmeaResult.Value.Northing;
            }
        }

        public Angle Longitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if(!_nmeaResult.HasValue)
                    _nmeaResult = NmeaDecoder.Decode(ReceivedSentence);

                return _nmeaResult.Value.Easting;
            }
        }

        public NmeaType NmeaType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                if (!_nmeaResult.HasValue)
                    _nmeaResult = NmeaDecoder.Decode(ReceivedSentence);

                return _nmeaResult.Value.NmeaType;
            }
        }

        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                if (!_nmeaResult.HasValue)
                    _nmeaResult = NmeaDecoder.Decode(ReceivedSentence);

                // A recognised sentence with a wrong checksum still yields a type and a position,
                // but this returns false. So does an unrecognised type, even with a correct
                // checksum.
                return _nmeaResult.Value.NmeaType != NmeaType.Unknown && _nmeaResult.Value.ValidChecksum;
            }
        }

        [DataMember]
        public DateTime ReceivedTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsPosition(string receivedSentence, GpsPositionSource source)
            : this(receivedSentence, source, DateTime.Now) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GpsPosition(string receivedSentence, GpsPositionSource source, DateTime receivedTime)
        {
            ReceivedSentence = receivedSentence;
            Source = source;
            ReceivedTime = receivedTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // With a null sentence the text falls back to the default type-name form instead of
            // "[-source-time]".
            if(ReceivedSentence != null)
                return string.Format("[{0}-{1}-{2}]", ReceivedSentence, Source, ReceivedTime);

            return base.ToString();
        }
    }
}
