/*
 * Turns a text log into a picture of memory over time. Every line is read from the stream and
 * parsed into free-memory samples, block start and end markers, and system creation times. A time
 * window is then chosen from the request's boot sequence, back-step and zoom. The draw helpers map
 * a timestamp to a column through TimeInterval, currEndTime and pixelPerSec, and a memory value to
 * a row through _maximumMemory and byteToPix. They therefore give sensible output only after
 * CreateMemoryHistoryBitmap has set those fields. The result carries the pixels plus the window
 * edges and boot count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning
{
    public class MemoryHistoryGenerator
    {
        /// <summary>
        /// Window length in seconds. It is not reset per request, so when no boot sequence applies,
        /// a call uses 1800 or whatever an earlier call on the same instance left, zoom included.
        /// </summary>
        private double _timeInterval = 1800;
        private double TimeInterval
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _timeInterval;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _timeInterval = value;
                // Changing either the window length or the width recomputes the horizontal scale;
                // e.g. 800 px over 1800 s gives about 0.444 px per second.
                pixelPerSec = Width / _timeInterval;
            }
        }
        private ulong _maximumMemory = 200;
        private ulong MaximumMemory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _maximumMemory;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _maximumMemory = value;
                // Rows per memory unit; e.g. height 600 over maximum 200 gives 3.
                byteToPix = Height / (double)_maximumMemory;
            }
        }

        private int _width = 800;
        private int Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _width;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _width = value;
                pixelPerSec = Width / _timeInterval;
            }
        }

        private int _height = 600;
        private int Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _height;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _height = value;
                byteToPix = Height / (double)_maximumMemory;
            }
        }

        /// <summary>
        /// Both derived scales start at 0 and get real values only once the setters run, which
        /// request handling does before any drawing.
        /// </summary>
        private double pixelPerSec;
        private double byteToPix;
        /// <summary>
        /// Right edge of the drawn window; every column calculation measures back from it.
        /// </summary>
        private DateTime currEndTime;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryHistory CreateMemoryHistoryBitmap(MemoryHistoryRequest request, FileStream logStream)
        {
            // now is captured once, so every clamp and span below uses the same instant.
            DateTime now = DateTime.Now;
            // MaximumMemory is set before Height, so its setter briefly uses the old height; the
            // Height setter two lines on recomputes byteToPix with the request's value.
            MaximumMemory = request.MaxMem;

            Width = request.Width;
            Height = request.Height;

            var texts = new List<string>();
            // Disposing the reader also closes logStream, so the caller's stream cannot be read
            // again after this call.
            using (StreamReader reader = new StreamReader(logStream))
            {
                while (!reader.EndOfStream)
                {
                    texts.Add(reader.ReadLine());
                }
            }

            var memoryEntries = ReadMemoryEntries(texts);
            // Creation times stay in file order, so the last element is taken as the most recent
            // boot.
            var sysCreationTimelist = ReadSystemCreationTimes(texts);

            // Counted before the list is filtered to the window, so it reports every boot found in
            // the log.
            int totalBootCounts = sysCreationTimelist.Count;
            DateTime? nextEndTime = null;
            DateTime? prevEndTime = null;
            bool log_is_complete_now = false;
            // BootSequence counts back from the newest creation: 1 is the latest boot, 2 the one
            // before it.
            if (request.BootSequence == 0 || request.BootSequence > sysCreationTimelist.Count)
            {
                // if not set, or above existing records, set to now.
                currEndTime = now;
                log_is_complete_now = true;
            }
            else
            {
                // setting the time interval separately here, in case the boot seqnuence is wrong.
                currEndTime = sysCreationTimelist[sysCreationTimelist.Count - request.BootSequence];
                prevEndTime = currEndTime;
                if ((request.BootSequence - 1) == 0)
                {
                    // in this case, this is the last one, we pad it to now 
                    TimeInterval = (int)(now - currEndTime).TotalSeconds;
                    currEndTime = now;
                    log_is_complete_now = true;
                }
                else
                {
                    // if there is a previous one, we adjust the interval to be between hole time
                    // less stress for cpu and gc, but also more convenient when zooming.
                    DateTime calc_end_time = sysCreationTimelist[sysCreationTimelist.Count - (request.BootSequence - 1)];
                    // Setting TimeInterval here also refreshes pixelPerSec for the new length.
                    TimeInterval = (int)(calc_end_time - currEndTime).TotalSeconds;
                    currEndTime = calc_end_time;
                }
            }
            // Values within 0.01 of zero count as no shift. The shift is in whole windows: e.g. -1
            // with an 1800 s window moves the right edge 30 minutes earlier, and fractions move
            // part of a window.
            if (Math.Abs(request.BackTimeIntervals) > 0.01)
            {
                currEndTime = currEndTime.Add(TimeSpan.FromSeconds(this.TimeInterval * request.BackTimeIntervals));

                // calculating the time interval if the current time falls on the right of the fixed right border.
                if ((now - currEndTime).TotalSeconds < 0)
                {
                    // if the currEndTime falls after now, we reset the currEndTime=now, and also fix the view.
                    currEndTime = now;

                    log_is_complete_now = true;
                }
                else
                    nextEndTime = currEndTime.Subtract(TimeSpan.FromSeconds(this.TimeInterval));

            }
            // Any zoom other than 1 keeps the midpoint fixed and scales the span. E.g. window
            // 11:30-12:00 with zoom 2 gives mid 11:45 and half-width 1800 s, hence 11:15-12:30 and
            // TimeInterval 3600; zoom below 1 narrows instead.
            if (request.Zoom < 1 || request.Zoom > 1)
            {
                // we do zoom, it has consequences on the timeinterval too.
                // we want to calibrate the zoom on the middle border, so extend the time interval equatly to both side.
                double half_width = TimeInterval * 0.5;
                DateTime mid_point = currEndTime.Subtract(TimeSpan.FromSeconds(half_width));
                half_width *= request.Zoom;
                currEndTime = mid_point.Add(TimeSpan.FromSeconds(half_width));
                nextEndTime = mid_point.Subtract(TimeSpan.FromSeconds(half_width));
                TimeInterval *= request.Zoom;
            }
            // With no shift, zoom or boot selection, the left edge is derived from the current
            // window length.
            if (!nextEndTime.HasValue && !prevEndTime.HasValue)
            {
                nextEndTime = currEndTime.Subtract(TimeSpan.FromSeconds(this.TimeInterval));
            }

            // Keeps only boots whose time lies inside currEndTime - TimeInterval to currEndTime.
            sysCreationTimelist = sysCreationTimelist.Where(x => isInRange((currEndTime - x).TotalSeconds)).ToList();

            {
                BitmapImage image = new BitmapImage(Width, Height);

                // Drawing order sets the layering: grid, boot lines, limit line, memory trace,
                // then markers, each overwriting earlier pixels.
                drawTimeBoard(ref image);
                drawSystemCreations(ref image, sysCreationTimelist);
                drawMemoryLimits(ref image);

                // The int cast truncates toward zero, so a sample less than a second after
                // currEndTime still falls in range.
                MemoryEntry[] recordsInRange = memoryEntries.Where(x => isInRange((int)(currEndTime - x.Timestamp).TotalSeconds)).ToArray();

                if (recordsInRange.Length > 0)
                {
                    MemoryEntry prevMemory = null;

                    List<MemoryEntry> markers = new List<MemoryEntry>();
                    // Samples are joined in file order by green segments; markers are held back so
                    // they are drawn over the trace.
                    foreach (var rec in recordsInRange)
                    {
                        if (rec.IsActivityMarker == ActivityType.None)
                        {
                            if (prevMemory != null)
                            {
                                drawLine(ref image, prevMemory, rec, Color.Green);
                            }
                            prevMemory = rec;
                        }
                        else
                        {
                            markers.Add(rec);
                            continue;
                        }

                    }

                    foreach (var rec in markers)
                    {
                        // Start markers become filled circles; every other marker, here end
                        // markers, gets the cross sprite.
                        if (rec.IsActivityMarker == ActivityType.StartBlock)
                        {
                            PadCircle(ref image, rec, Color.Yellow);
                        }
                        else
                        {
                            DrawTriangle_Sprite(ref image, rec, Color.Red);
                        }
                    }

                    // Only markers were in range, so there is no trace to extend.
                    if (prevMemory == null)
                    {
                        return new MemoryHistory(Width, Height, totalBootCounts, prevEndTime, nextEndTime, currEndTime, log_is_complete_now, image.BitmapArray);
                    }
                    else
                    {
                        // Extends the last sample flat to the right edge so the trace reaches the
                        // end of the window.
                        var lastRecord = new MemoryEntry(currEndTime, prevMemory.Memory, ActivityType.None);
                        drawLine(ref image, prevMemory, lastRecord, Color.Green);
                        return new MemoryHistory(Width, Height, totalBootCounts, prevEndTime, nextEndTime, currEndTime, log_is_complete_now, image.BitmapArray);
                    }
                }
                else
                {
                    return new MemoryHistory(Width, Height, totalBootCounts, prevEndTime, nextEndTime, currEndTime, log_is_complete_now, image.BitmapArray);
                }
            }
        }

        /// <summary>
        /// Walks the lines once, producing samples and markers in file order. bm carries the latest
        /// sample's value, so each marker sits at the trace's height, or 0 if no sample came first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable<MemoryEntry> ReadMemoryEntries(IList<string> texts)
        {
            List<MemoryEntry> ret = new List<MemoryEntry>();
            ulong bm = 0;
            DateTime lastTime = DateTime.Now;
            for (int i = 0; i < texts.Count; i++)
            {
                string text = texts[i];
                // Captures the time of day and the free-memory figure, which may contain commas
                // and dots.
                var matches = System.Text.RegularExpressions.Regex.Match(text, @"(\d{2}:\d{2}:\d{2}\.\d{3}).+FreeVirtualMemory - ([\d,\.]+)");

                if (matches.Success)
                {
                    // With a time-only format, ParseExact supplies today's date, so all entries
                    // fall on the current day.
                    lastTime = DateTime.ParseExact(matches.Groups[1].Value, "HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    // An unparsable figure skips the line, though lastTime has already moved on.
                    // Thousands separators are allowed and the value is truncated, e.g. "1,234.9"
                    // becomes 1234.
                    if (!double.TryParse(matches.Groups[2].Value, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double parsedMemory))
                        continue;
                    bm = (ulong)parsedMemory;
                    ret.Add(new MemoryEntry(lastTime, bm, ActivityType.None));
                }
                else if (text.Contains("START BLOCK"))
                {
                    // A sample line is never also tested for block text. A start marker takes its
                    // time from the following line and is dropped if that line is missing or has
                    // no time.
                    if (i + 1 < texts.Count)
                    {
                        text = texts[i + 1];
                        matches = System.Text.RegularExpressions.Regex.Match(text, @"(\d{2}:\d{2}:\d{2}\.\d{3})");

                        if (matches.Success)
                        {
                            lastTime = DateTime.ParseExact(matches.Groups[1].Value, "HH:mm:ss.fff", CultureInfo.InvariantCulture);
                            ret.Add(new MemoryEntry(lastTime, bm, ActivityType.StartBlock));
                        }
                    }
                }
                else if (text.Contains("END BLOCK"))
                {
                    // An end marker takes its time from the line before and is skipped if that
                    // line has no time. On the very first line it keeps lastTime, initially the
                    // current time.
                    if (i - 1 >= 0)
                    {
                        text = texts[i - 1];
                        matches = System.Text.RegularExpressions.Regex.Match(text, @"(\d{2}:\d{2}:\d{2}\.\d{3})");
                        if (matches.Success)
                        {
                            lastTime = DateTime.ParseExact(matches.Groups[1].Value, "HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        }
                        else
                            continue;
                    }
                    ret.Add(new MemoryEntry(lastTime, bm, ActivityType.EndBlock));
                }
            }

            return ret;
        }

        /// <summary>
        /// Yields the time of each line with "Creating System" after its timestamp, in file order,
        /// dated today like the samples.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DateTime> ReadSystemCreationTimes(IEnumerable<string> texts)
        {
            return texts.Select(x => System.Text.RegularExpressions.Regex.Match(x, @"(\d{2}:\d{2}:\d{2}\.\d{3}).+Creating System")).Where(x => x.Success).Select(x => DateTime.ParseExact(x.Groups[1].Value, "HH:mm:ss.fff", CultureInfo.InvariantCulture)).ToList();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PadCircle(ref BitmapImage image, MemoryEntry entry, Color color = Color.Yellow, int size = 20)
        {
            // Same column mapping as drawLine: a marker at currEndTime is centred on column Width,
            // so only its left half shows.
            int xL = (int)((TimeInterval - (currEndTime - entry.Timestamp).TotalSeconds) * pixelPerSec);
            int yL = GetMemoryRow(entry.Memory);
            formCircle(ref image, xL, yL, color, size);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void formCircle(ref BitmapImage image, int xL, int yL, Color color, int size)
        {
            // The radius is the smallest of size scaled to seconds, a fortieth of the width, and
            // size; e.g. 20 at 0.444 px/s gives 8.
            int sx = Math.Min(Math.Min((int)(size * pixelPerSec), _width / 40), size);
            int y = 0;
            int d = 0;

            // Midpoint-circle stepping: for each boundary point of one octant, lines from the
            // centre to its eight mirror images fill the disc. d tracks the error, and sx shrinks
            // when the point drifts outside the radius.
            while (sx >= y)
            {
                drawLine(ref image, xL, yL, xL + sx, yL + y, color);
                drawLine(ref image, xL, yL, xL + y, yL + sx, color);
                drawLine(ref image, xL, yL, xL - y, yL + sx, color);
                drawLine(ref image, xL, yL, xL - sx, yL + y, color);
                drawLine(ref image, xL, yL, xL - sx, yL - y, color);
                drawLine(ref image, xL, yL, xL - y, yL - sx, color);
                drawLine(ref image, xL, yL, xL + y, yL - sx, color);
                drawLine(ref image, xL, yL, xL + sx, yL - y, color);
                y = y + 1;
                d += 1 + 2 * y;
                if (2 * (d - sx) + 1 > 0)
                {
                    sx = sx - 1;
                    d += 1 - 2 * sx;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawTriangle_Sprite(ref BitmapImage image, MemoryEntry entry, Color color = Color.White, int size = 20)
        {
            int xL = (int)((TimeInterval - (currEndTime - entry.Timestamp).TotalSeconds) * pixelPerSec);
            int yL = GetMemoryRow(entry.Memory);

            for (int i = 0; i < 3; i++)
            {
                // Three copies one column apart thicken the strokes.
                fillTriangle(ref image, xL + i, yL, color, size);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void fillTriangle(ref BitmapImage image, int xL, int yL, Color color, int size)
        {
            // Same size clamp as formCircle.
            int s = Math.Min(Math.Min((int)(size * pixelPerSec), _width / 40), size);
            int x1 = xL - s;
            int y1 = yL - s;
            int x2 = xL + s;
            int y2 = yL - s;
            int x3 = xL - s;
            int y3 = yL + s;
            // With xL, yL moved to (xL+s, yL+s), the two lines are the crossing diagonals of a 2s
            // square: to (xL-s, yL-s), and from (xL+s, yL-s) to (xL-s, yL+s).
            xL = xL + s;
            yL += s;

            drawLine(ref image, xL, yL, x1, y1, color);
            drawLine(ref image, x2, y2, x3, y3, color);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawLine(ref BitmapImage image, MemoryEntry one, MemoryEntry another, Color color = Color.Green)
        {
            // Column is the seconds from the window's left edge times pixelPerSec: an entry 900 s
            // before the end of an 1800 s, 800 px window lands at x = 400.
            int x1 = (int)((TimeInterval - (currEndTime - one.Timestamp).TotalSeconds) * pixelPerSec);
            int x2 = (int)((TimeInterval - (currEndTime - another.Timestamp).TotalSeconds) * pixelPerSec);

            int y1 = GetMemoryRow(one.Memory);
            int y2 = GetMemoryRow(another.Memory);

            drawLine(ref image, x1, y1, x2, y2, color);
        }

        /// <summary>
        /// The pixel row of a memory value. The difference is taken in double, so a value above
        /// the maximum memory gives row 0 instead of wrapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetMemoryRow(ulong memory)
        {
            // E.g. with maximum 200 and height 600, memory 150 gives row 150 and memory 0 gives
            // row 600, which drawPixel clips.
            return Math.Max(0, (int)(((double)_maximumMemory - memory) * byteToPix));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawLine(ref BitmapImage image, int x1, int y1, int x2, int y2, Color color)
        {
            // The step count is the Manhattan length, so consecutive points are at most one pixel
            // apart on each axis; a zero-length line draws nothing, not even its single point.
            int linenum = Math.Abs(x1 - x2) + Math.Abs(y1 - y2);
            if (linenum == 0)
                return;
            int dx = x2 - x1;
            int dy = y2 - y1;
            for (int i = 0; i <= linenum; i++)
            {
                // Integer division truncates toward zero; the last step, i = linenum, lands
                // exactly on (x2, y2).
                int x = x1 + dx * i / linenum;
                int y = y1 + dy * i / linenum;

                drawPixel(ref image, x, y, color);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawPixel(ref BitmapImage image, int x, int y, Color color)
        {
            // Points outside the image are dropped, so callers may pass coordinates beyond any
            // edge.
            if (x >= Width || x < 0 || y >= Height || y < 0)
                return;

            switch (color)
            {
                case Color.Yellow:
                    image.DrawPixel(x, y, 255, 255, 0);
                    break;
                case Color.Grey:
                    image.DrawPixel(x, y, 176, 224, 230);
                    break;
                case Color.White:
                    image.DrawPixel(x, y, 255, 255, 255);
                    break;
                case Color.Red:
                    image.DrawPixel(x, y, 255, 0, 0);
                    break;
                case Color.Blue:
                    image.DrawPixel(x, y, 0, 0, 255);
                    break;
                // Green and any unlisted color are drawn as pure green.
                default:
                    image.DrawPixel(x, y, 0, 255, 0);
                    break;

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawMemoryLimits(ref BitmapImage image)
        {
            // Row of memory value 40, as GetMemoryRow would give it; e.g. maximum 200 and height
            // 600 give y = 480.
            int y = (int)((MaximumMemory - 40) * byteToPix);
            drawLine(ref image, 0, y, image.Width, y, Color.Red);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawTimeBoard(ref BitmapImage image)
        {
            // Horizontal grid every 20 memory units, counted down from the top row, i.e. at the
            // maximum, maximum - 20, and so on.
            for (int i = 0; i < (int)(MaximumMemory); i += 20)
            {
                for (int j = 0; j < image.Width; j++)
                {
                    image.DrawPixel(j, (int)(i * byteToPix), 15, 50, 30);
                }
            }

            // each minute makes a line, the time begins from the rightmost
            if ((int)(60 * pixelPerSec) > 30)
            {
                // Drawn only when a minute is wider than 30 pixels: 800 px over 1800 s gives 26,
                // so no lines, while zoom 0.5 gives 53. Stepping back from 60 s left of the right
                // edge aligns the lines to the window end, not to clock minutes.
                for (double i = TimeInterval - 60; i > 0; i -= 60)
                {
                    for (int j = 0; j < image.Height; j++)
                    {
                        image.DrawPixel((int)(i * pixelPerSec), j, 15, 50, 30);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void drawSystemCreations(ref BitmapImage image, IEnumerable<DateTime> systemCreations)
        {
            foreach (var sysCrt in systemCreations)
            {
                int x = (int)((TimeInterval - (currEndTime - sysCrt).TotalSeconds) * pixelPerSec);
                for (int i = 0; i < image.Height; i++)
                {
                    // Skipping every third row draws each boot as a dashed line.
                    if (i % 3 != 0)
                        drawPixel(ref image, x, i, Color.Grey);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isInRange(double time)
        {
            // Inclusive at both ends; time is seconds back from currEndTime.
            return time >= 0 && time <= TimeInterval;
        }
    }
}
