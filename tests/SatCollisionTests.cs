using CaldaTra.Engine.Physics;
using Microsoft.Xna.Framework;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    public class SatCollisionTests
    {
        /// <summary>
        /// Corners run counter-clockwise from (x, y), w wide and h tall, on z 0.
        /// </summary>
        private static Vector3[] Box(float x, float y, float w, float h)
        {
            return new[] { new Vector3(x, y, 0), new Vector3(x + w, y, 0), new Vector3(x + w, y + h, 0), new Vector3(x, y + h, 0) };
        }

        private static SATAxisDefinition[] Axes()
        {
            // Boxes aligned with the axes need only the x and y axes.
            return new[] { new SATAxisDefinition(Vector3.UnitX), new SATAxisDefinition(Vector3.UnitY) };
        }

        [Fact]
        public void OverlappingBoxesCollideAlongTheShortestAxis()
        {
            var detector = new SATCollisionDetector();
            // On x, [0,2] against [1.5,3.5] overlaps 0.5; on y, [0,2] against [0.5,2.5] overlaps
            // 1.5, so x is shortest.
            bool hit = detector.SATCollisionCheck(Axes(), Box(0, 0, 2, 2), Box(1.5f, 0.5f, 2, 2), Vector3.Zero, Vector3.Zero, out var overlaps);
            Assert.True(hit);
            var shortest = detector.FindShortestDisplacement(overlaps);
            Assert.Equal(Vector3.UnitX, shortest.Axis.Axis);
            Assert.Equal(0.5f, shortest.ShortestAbsoluteOverlap, 3);
        }

        [Fact]
        public void SeparatedBoxesDoNotCollide()
        {
            var detector = new SATCollisionDetector();
            Assert.False(detector.SATCollisionCheck(Axes(), Box(0, 0, 1, 1), Box(0, 3, 1, 1), Vector3.Zero, Vector3.Zero, out var overlaps));
            // The y ranges [0,1] and [3,4] do not meet, so no overlaps are returned.
            Assert.Null(overlaps);
        }
    }
}
