using System;
using Alrinor.Scanning;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Example
{
    /// <summary>
    /// A caller's use of the library on input it makes itself: a setup on a station point, a
    /// project direction transformed into the sensor frame and back, and a project vector likewise.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var station = new Point("ST1", Guid.NewGuid(), CoordinateType.Manual, 100.0, 200.0, 10.0);
            var setup = new Setup("Setup 1", SetupMethod.SetAzimuth, station, "1234", "P40", "1.0",
                heightOverPoint: 1.5, orientation: AngleHelper.Deg2Rad(30), omega: 0.001, phi: -0.002);

            var direction = new Direction(AngleHelper.Deg2Rad(75), AngleHelper.Deg2Rad(5));
            SensorDirection sensor = setup.Transform(direction);
            Direction back = setup.Transform(sensor);
            Console.WriteLine("Project {0} -> sensor {1} -> project {2}", direction, sensor, back);

            var target = Vector.FromEastingNorthingHeight(120.0, 230.0, 12.0);
            SensorVector relative = setup.Transform(target);
            Vector again = setup.Transform(relative);
            Console.WriteLine("Target E {0:F3} N {1:F3} H {2:F3} is {3:F3} m from the station; back: E {4:F3} N {5:F3} H {6:F3}",
                target.Easting, target.Northing, target.Height, relative.Distance, again.Easting, again.Northing, again.Height);
        }
    }
}
