/*
 * Checks the geometry of the core types: a direction and distance turned into XYZ and back come
 * out unchanged, SensorDirection folds face-II angles into the matching face-I direction while
 * SensorVector keeps the raw angles, and an untilted setup's Transform agrees with its transposed
 * rotation matrix.
 */
using System;
using Alrinor.Scanning;
using Xunit;
using Vector = Alrinor.Scanning.Vector;
using MathVector = Alrinor.Scanning.Mathematics.Vector;

namespace Alrinor.Scanning.Tests
{
    public class CoreTests
    {
        [Fact]
        public void VectorFromDirectionAndDistanceGivesBackTheDirection()
        {
            var v = Vector.FromDirDist(new Direction(1.0, 0.3), 5.0);
            var back = Vector.FromXYZ(v.X, v.Y, v.Z);
            Assert.Equal(1.0, back.Direction.Az, 9);
            Assert.Equal(0.3, back.Direction.El, 9);
            Assert.Equal(5.0, back.Distance, 9);
        }

        [Fact]
        public void SensorDirectionFoldsFaceTwoIntoTheSamePointingDirection()
        {
            // El 2.0 lies past π/2, so it folds to π − 2.0 ≈ 1.142, and Az gains π and loses 2π,
            // giving 0.5 − π ≈ −2.642.
            var d = new SensorDirection(0.5, 2.0);
            Assert.Equal(Math.PI - 2.0, d.El, 8);
            Assert.Equal(0.5 + Math.PI - 2 * Math.PI, d.Az, 8);
            // the sensor vector still points where the raw face II angles point
            var v = SensorVector.FromAzElDist(0.5, 2.0, 1.0);
            Assert.Equal(Math.Sin(0.5) * Math.Cos(2.0), v.X, 8);
            Assert.Equal(Math.Cos(0.5) * Math.Cos(2.0), v.Y, 8);
            Assert.Equal(Math.Sin(2.0), v.Z, 8);
            // face I directions are kept as they are
            var f1 = new SensorDirection(-0.4, 0.2);
            Assert.Equal(-0.4, f1.Az, 8);
            Assert.Equal(0.2, f1.El, 8);
        }

        [Fact]
        public void MatrixRotationAgreesWithTheUntiltedSetupShortcut()
        {
            var station = new Alrinor.Scanning.Data.Point("S", Guid.NewGuid(), Alrinor.Scanning.Data.CoordinateType.Manual, 0, 0, 0);
            var setup = new Alrinor.Scanning.Data.Setup("S", Alrinor.Scanning.Data.SetupMethod.SetAzimuth, station, "", "", "", orientation: 0.3);
            var project = new Direction(1.0, 0.1);
            var shortcut = setup.Transform(project);

            var p = Vector.FromDirDist(project, 1);
            // The transposed rotation matrix takes the project vector into the sensor frame, and
            // this vector type is read from index 1 to 3.
            var s = setup.GetRotationMatrix().Transpose() * MathVector.FromValues(p.X, p.Y, p.Z);
            var viaMatrix = SensorVector.FromXYZ(s[1], s[2], s[3]).Direction;
            Assert.Equal(shortcut.Az, viaMatrix.Az, 8);
            Assert.Equal(shortcut.El, viaMatrix.El, 8);
        }
    }
}
