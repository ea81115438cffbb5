using System;
using System.Linq;
using System.Text;
using System.IO;
using Alrinor.Scanning.Data;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement.C10Format
{
    /// <summary>
    /// This is the header of the C10 File format:
    /// struct HxScanHeader
    /// {
    /// Msg::Int32 totalRecordLength_; // length of this struct - a little redundancy so we can verify we read properly.
    /// HxScanMode scanType_;
    /// char notes_[MaxNotesLength];
    /// Msg::Int32 firstBackScanLine_; // should be -1 if scan is not split. otherwise this line (and higher) should be ignored.
    /// HxTargetType targetType_;
    /// HxVec3 targetPointLocation_;    // the calculated point where we locked to
    /// Msg::Float32 targetSphereRadius_;   // size of the target in case circle.
    /// Msg::Float32 xRotationValue_;       // not available at the moment. set to 0
    /// Msg::Float32 yRotationValue_;       // not available at the moment. set to 0
    /// HxAng center_;
    /// Msg::Float32 distanceToTarget_; // Deprecated.
    /// HxScanMode scanMode_;
    /// Msg::Int32 numSteradialScanLines_;
    /// Msg::Int32 numVerticalPointsPerLine_;
    /// Msg::Float32 scanDeltaAz_;
    /// Msg::Float32 scanDeltaEl_;
    /// 
    /// #define MAX_HEADER_SPARES 30
    /// Msg::Int32 spares_[MAX_HEADER_SPARES];
    /// 
    /// // 14 fields = 28 bytes
    /// // note: Unions apparently do not work so let's put each member here individually
    /// // always do union accesses and never change individual field sizes.
    /// Msg::UShort endTimeYear_;
    /// Msg::UShort endTimeMonth_;
    /// Msg::UShort endTimeDayOfMonth_;
    /// Msg::UShort endTimeDayOfWeek_;
    /// Msg::UShort endTimeHour_;
    /// Msg::UShort endTimeMinute_;
    /// Msg::UShort endTimeSecond_;
    /// Msg::UShort endTimeMillisecond_;
    /// // end of union
    /// 
    /// // only available since version 1. this flag indicates if the compensator was on or off.
    /// Msg::Boolean compensatorStatus_;
    /// 
    /// Msg::Int32 totalRecordLengthEnd_; // check at the end to make sure our read operations worked as expected.
    /// }
    /// </summary>
    public class C10ScanHeader
    {
        /// <summary>
        /// Total byte size of the header, checked against the field layout: 112 bytes of fields
        /// before the spares, 30 spares × 4 = 120, 8 end-time fields × 2 = 16, then compensator 4
        /// and end marker 4, so 112 + 120 + 16 + 4 + 4 = 256.
        /// </summary>
        public const Int32 LENGTH = 256;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static C10ScanHeader FromStream(BinaryReader rd)
        {
            var t = new C10ScanHeader();

            // Both length markers are read only to keep the position aligned; their values are not
            // compared with LENGTH.
            rd.ReadInt32();                                 //totalRecordLength_
            t.ScanType = (C10ScanType)rd.ReadUInt32();      //scanType_ 
            // notes_ is a fixed 40-byte field; its text is skipped.
            for (int k = 0; k < 40; k++)
                rd.ReadByte();  //notes_

            t.FirstBackScanLine = rd.ReadInt32(); //firstBackScanLine_
            t.TargetType = rd.ReadInt32();          //targetType_ (often 0)
            
            var x = rd.ReadSingle();                //targetPointLocation_.x()
            var y = rd.ReadSingle();                //targetPointLocation_.y()
            var z = rd.ReadSingle();                //targetPointLocation_.z()
            t.TargetLoc = SensorVector.FromXYZ(x,y,z);
            t.TargetHeight = rd.ReadSingle();       //targetSphereRadius_
            rd.ReadSingle();                        //xRotationValue_
            rd.ReadSingle();                        //yRotationValue_

            //Center
            var cAz = rd.ReadSingle();                      //center_.az
            var cEl = rd.ReadSingle();                      //center_.el
            t.TargetDistance = rd.ReadSingle();     //distanceToTarget_
            // Read separately from ScanType; the two values are not cross-checked here.
            t.Mode = (C10ScanMode)rd.ReadInt32();  //scanMode_ (redundant: see scanType_)
            t.NumAz = rd.ReadInt32();               //numSteradialScanLines_
            t.NumEl = rd.ReadInt32();               //numVerticalPointsPerLine_
            // Negative counts are rejected before they can be used to size line buffers.
            if (t.NumAz < 0 || t.NumEl < 0)
                throw new InvalidDataException("invalid scan dimensions in header");
            var dAz = rd.ReadSingle();                      //scanDeltaAz_
            var dEl = rd.ReadSingle();                      //scanDeltaEl_
            t.Window = new SensorWindow(cAz,cEl,dAz,dEl);

            for (int k = 0; k < 30; k++)
                rd.ReadInt32();                 //spares_[i]

            var endYear = rd.ReadUInt16();          //endTimeYear_
            var endMonth = rd.ReadUInt16();         //endTimeMonth_ 
            var endDay = rd.ReadUInt16();           //endTimeDayOfMonth_
            rd.ReadUInt16();                        //endTimeDayOfWeek_
            var endHour = rd.ReadUInt16();          //endTimeHour_
            var endMinute = rd.ReadUInt16();        //endTimeMinute_
            var endSecond = rd.ReadUInt16();        //endTimeSecond_
            var endMillisecond = rd.ReadUInt16();   //endTimeMillisecond_
            // DateTime throws ArgumentOutOfRangeException on impossible fields, such as an
            // all-zero time block. Day of week is skipped because DateTime derives it.
            t.EndTime = new DateTime(endYear, endMonth, endDay, endHour, endMinute, endSecond, endMillisecond, DateTimeKind.Utc);

            // Compensator status takes 4 bytes on disk, not 1, to keep the 256-byte layout.
            t.CompensatorState = rd.ReadInt32() != 0;     //compensatorStatus_
            rd.ReadInt32();                     //totalRecordLengthEnd_

            return t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static C10ScanHeader FromResult(ScanResult result, Setup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            var tgtResult = result as TargetScanResult;

            var t = new C10ScanHeader();

            // FASTEST is the base value; only split modes add the SCAN_MODE_SPLIT flag.
            t.ScanType = C10ScanType.SCAN_MODE_FASTEST;
            if (result.ScanMode == ScanMode.Split || result.ScanMode == ScanMode.SplitSaw)
                t.ScanType |= C10ScanType.SCAN_MODE_SPLIT;

            // Index of the first back-scan line. For example, 100 lines with 20 back-scan lines
            // gives 80. With no back-scan lines it equals NumAz.
            t.FirstBackScanLine = result.NumAz - result.NumOfBackScanLines;
            // Left null otherwise; ToArray then writes a zero point.
            if (tgtResult != null && tgtResult.MeasuredCenter != null)
                t.TargetLoc = tgtResult.MeasuredCenter;

            t.TargetHeight = tgtResult != null ? (float)tgtResult.Target.Height : 0;
            t.TargetType = tgtResult != null ? (int)tgtResult.Target.FitType : 0;
            t.TargetDistance = 0;

            t.Window = result.Window;

            // Only these five modes can be written. Any other mode throws, so no header is
            // produced for it.
            switch (result.ScanMode)
            {
                case ScanMode.Saw:
                    t.Mode = C10ScanMode.MODE_SAW_SCANNING;
                    break;
                case ScanMode.Dome:
                    t.Mode = C10ScanMode.MODE_DOME_SCANNING;
                    break;
                case ScanMode.Split:
                    t.Mode = C10ScanMode.MODE_SPLIT_SCANNING;
                    break;
                case ScanMode.SplitSaw:
                    t.Mode = C10ScanMode.MODE_SPLIT_SAW_SCANNING;
                    break;
                case ScanMode.Fastest:
                    t.Mode = C10ScanMode.MODE_INVALID;
                    break;
                default:
                    throw new NotImplementedException();
            }


            t.NumAz = result.NumAz;
            t.NumEl = result.NumEl;
            // Stored as UTC. ToArray converts again, which leaves a Utc-kind value unchanged.
            t.EndTime = result.End.ToUniversalTime();
            t.CompensatorState = result.CompensatorState;

            return t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream(LENGTH);
            BinaryWriter wr = new BinaryWriter(ms);

            wr.Write((Int32)LENGTH);                                                //totalRecordLength_
            wr.Write((Int32)ScanType);                                                  //scanType_
            // notes_ gets fixed text padded with NULs to its 40-byte width.
            wr.Write(Encoding.ASCII.GetBytes("Whatever Sam K. wants!".PadRight(40, '\0')));          //notes_
            wr.Write((Int32)FirstBackScanLine);                                         //firstBackScanLine_
            wr.Write((Int32)TargetType);                                                //targetType_ (often 0)

            wr.Write((TargetLoc == null) ? (Single)0 : (Single)TargetLoc.X);            //targetPointLocation_.x()
            wr.Write((TargetLoc == null) ? (Single)0 : (Single)TargetLoc.Y);            //targetPointLocation_.y()
            wr.Write((TargetLoc == null) ? (Single)0 : (Single)TargetLoc.Z);            //targetPointLocation_.z()

            wr.Write((Single)TargetHeight);                                             //targetSphereRadius_
            wr.Write((Single)0f);                                                       //xRotationValue_
            wr.Write((Single)0f);                                                       //yRotationValue_

            //Center
            wr.Write((Single)Window.Center.Az);                                         //center_.az
            wr.Write((Single)Window.Center.El);                                         //center_.el
            // Always 0 on disk, whatever TargetDistance holds.
            wr.Write((Single)0f);                                                       //distanceToTarget_
            wr.Write((Int32)Mode);                                                      //scanMode_ (redundant: see scanType_)
            wr.Write((Int32)NumAz);                                                     //numSteradialScanLines_
            wr.Write((Int32)NumEl);                                                     //numVerticalPointsPerLine_
            wr.Write((Single)Window.DeltaAz);                                           //scanDeltaAz_
            wr.Write((Single)Window.DeltaEl);                                           //scanDeltaEl_

            for (var i = 0; i < 30; i++)
                wr.Write((Int32)0);                                         //spares_[i]

            var t = EndTime.ToUniversalTime();
            wr.Write((UInt16)t.Year);                              //endTimeYear_
            wr.Write((UInt16)t.Month);                             //endTimeMonth_
            wr.Write((UInt16)t.Day);                               //endTimeDayOfMonth_
            // DayOfWeek is stored as its enum value, Sunday = 0 through Saturday = 6.
            wr.Write((UInt16)t.DayOfWeek);                         //endTimeDayOfWeek_
            wr.Write((UInt16)t.Hour);                              //endTimeHour_
            wr.Write((UInt16)t.Minute);                            //endTimeMinute_
            wr.Write((UInt16)t.Second);                            //endTimeSecond_
            wr.Write((UInt16)t.Millisecond);                       //endTimeMillisecond_
            // Written as a 4-byte Int32 to match the 4 bytes FromStream reads.
            wr.Write(CompensatorState ? 1 : 0);                     //compensatorStatus_
            wr.Write(LENGTH);                                           //totalRecordLengthEnd_

            // Flush before taking the bytes. Close comes after ToArray because closing the writer
            // also closes the MemoryStream.
            wr.Flush();
            var res = ms.ToArray();
            wr.Close();

            return res;
        }

        public C10ScanMode Mode{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public C10ScanType ScanType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Int32 NumAz{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Int32 NumEl{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Int32 FirstBackScanLine{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Boolean CompensatorState{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DateTime EndTime{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public SensorVector TargetLoc{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Single TargetHeight{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Single TargetDistance{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Int32 TargetType{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public SensorWindow Window{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
