using System;
using Alrinor.Scanning;

namespace Alrinor.Scanning.Example
{
    /// <summary>
    /// A caller's use of the library on input it makes itself: a direction and a distance become a
    /// vector in the project frame, and its coordinates give the direction back.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var direction = new Direction(AngleHelper.Deg2Rad(30), AngleHelper.Deg2Rad(10));
            var vector = Vector.FromDirDist(direction, Distance.FromMeters(25));
            Console.WriteLine("Direction {0}, 25 m -> X {1:F3} Y {2:F3} Z {3:F3}", direction, vector.X, vector.Y, vector.Z);
            var back = Vector.FromXYZ(vector.X, vector.Y, vector.Z);
            Console.WriteLine("Back from XYZ: {0}, {1:F3} m", back.Direction, back.Distance);
        }
    }
}
