// Stand-in of the game's vector type: only what the mods call.
using System;

namespace Vintagestory.API.MathTools
{
    public class Vec3d(double x = 0, double y = 0, double z = 0)
    {
        public double X = x, Y = y, Z = z;

        public static Vec3d operator +(Vec3d a, Vec3d b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vec3d operator -(Vec3d a, Vec3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3d operator *(Vec3d a, double f) => new(a.X * f, a.Y * f, a.Z * f);

        public Vec3d Add(double x, double y, double z)
        {
            X += x; Y += y; Z += z;
            return this;
        }

        public Vec3d Set(Vec3d other) => Set(other.X, other.Y, other.Z);

        public Vec3d Set(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
            return this;
        }

        /// <summary>Yaw 0 faces +Z; a positive pitch looks up.</summary>
        public Vec3d AheadCopy(double offset, double pitch, double yaw) =>
            new(X + Math.Sin(yaw) * Math.Cos(pitch) * offset, Y + Math.Sin(pitch) * offset, Z + Math.Cos(yaw) * Math.Cos(pitch) * offset);
    }
}
