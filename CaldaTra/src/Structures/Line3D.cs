/*
 * Represents a 3D line segment between two points, serialized as six float coordinates through the
 * SX to EZ properties. Direction, length and midpoint are derived lazily. Setting Start or End
 * marks them dirty, and the next read of any derived property recomputes all three at once.
 */
using Microsoft.Xna.Framework;
using System;
using ProtoBuf;

namespace CaldaTra.Structures
{
    [ProtoContract]
    public class Line3D : IEquatable<Line3D>
    {
        /// <summary>
        /// Set when Start or End is assigned and cleared only by CalculateDependents.
        /// </summary>
        bool calculatedIsDirty;

        Vector3 start;

        /// <summary>
        /// The component setters write the field directly and leave the dirty flag untouched. Both
        /// constructors leave it set, so coordinates filled in this way after construction are
        /// still used on the first read.
        /// </summary>
        [ProtoMember(1)]
        public float SX
        {
            get { return start.X; }
            set { start.X = value; }
        }
        [ProtoMember(2)]
        public float SY
        {
            get { return start.Y; }
            set { start.Y = value; }
        }
        [ProtoMember(3)]
        public float SZ
        {
            get { return start.Z; }
            set { start.Z = value; }
        }
        public Vector3 Start
        {
            get { return start; }
            set
            {
                start = value;
                calculatedIsDirty = true;
            }
        }

        Vector3 end;
        [ProtoMember(4)]
        public float EX
        {
            get { return end.X; }
            set { end.X = value; }
        }
        [ProtoMember(5)]
        public float EY
        {
            get { return end.Y; }
            set { end.Y = value; }
        }
        [ProtoMember(6)]
        public float EZ
        {
            get { return end.Z; }
            set { end.Z = value; }
        }
        public Vector3 End
        {
            get { return end; }
            set
            {
                end = value;
                calculatedIsDirty = true;
            }
        }

        Vector3 normalizedLine;
        public Vector3 NormalizedLine
        {
            get
            {
                if (calculatedIsDirty)
                    CalculateDependents();

                return normalizedLine;
            }
        }

        Vector3 midPoint;
        public Vector3 MidPoint
        {
            get
            {
                if (calculatedIsDirty)
                    CalculateDependents();

                return midPoint;
            }
        }

        float length;
        public float Length
        {
            get
            {
                if (calculatedIsDirty)
                    CalculateDependents();
                
                return length;
            }
        }

        /// <summary>
        /// normalizedLine is zeroed but still flagged dirty, so derived values come from the
        /// endpoints on the first read.
        /// </summary>
        public Line3D()
        {
            Start = Vector3.Zero;
            End = Vector3.Zero;
            normalizedLine = Vector3.Zero;
            calculatedIsDirty = true;
        }
        public Line3D(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
            calculatedIsDirty = true;
        }

        /// <summary>
        /// Example: Start (0,0,0) and End (2,0,0) give a difference of (2,0,0), length 2, direction
        /// (1,0,0) and midpoint (0,0,0) + (1,0,0) * 1 = (1,0,0).
        /// </summary>
        private void CalculateDependents()
        {
            normalizedLine = End - Start;
            // Length is taken before Normalize, which overwrites the difference vector in place.
            length = normalizedLine.Length();
            normalizedLine.Normalize();
            midPoint = Start + (normalizedLine * (length * .5f));
            calculatedIsDirty = false;
        }
        public override string ToString()
        {
            return string.Format("Line3D:[{0}-{1}", Start, End);
        }

        /// <summary>
        /// Exact comparison that depends on direction, so a line from A to B does not equal one
        /// from B to A.
        /// </summary>
        public bool Equals(Line3D other)
        {
             return (Start.Equals(other.Start) && End.Equals(other.End));
        }
    }
}
