/*
 * Groups setups into a station whose point is read from the first setup, so an empty sequence
 * makes StationPoint throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alrinor.Scanning.Data
{
    public class Station
    {
        public Station(IEnumerable<Setup> scanWorlds)
        {
            ScanWorlds = scanWorlds;
        }

        public Point StationPoint
        {
            get { return ScanWorlds.First().StationPoint; }
        }

        public IEnumerable<Setup> ScanWorlds { get; private set; }
    }
}
