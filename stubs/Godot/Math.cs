// Stand-in for GodotSharp's math types (Vector2, Vector3, Basis, Transform3D, Color, Rect2, Mathf).
namespace Godot;

public enum EulerOrder { Yxz = 2 }

public struct Vector2
{
    public float X;
    public float Y;

    public Vector2(float x, float y) { X = x; Y = y; }

    public static Vector2 Zero => new(0, 0);

    public readonly float Length() => MathF.Sqrt(X * X + Y * Y);

    public readonly Vector2 Normalized()
    {
        float len = Length();
        return len == 0 ? Zero : new Vector2(X / len, Y / len);
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
}

public struct Vector3
{
    public float X;
    public float Y;
    public float Z;

    public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

    public static Vector3 Zero => new(0, 0, 0);
    public static Vector3 Up => new(0, 1, 0);
    public static Vector3 Forward => new(0, 0, -1);

    public readonly float LengthSquared() => X * X + Y * Y + Z * Z;
    public readonly float Length() => MathF.Sqrt(LengthSquared());

    public readonly Vector3 Normalized()
    {
        float len = Length();
        return len == 0 ? Zero : this / len;
    }

    public readonly float Dot(Vector3 b) => X * b.X + Y * b.Y + Z * b.Z;
    public readonly Vector3 Cross(Vector3 b) => new(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
    public readonly Vector3 Lerp(Vector3 to, float weight) => this + (to - this) * weight;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 v) => new(-v.X, -v.Y, -v.Z);
    public static Vector3 operator *(Vector3 v, float s) => new(v.X * s, v.Y * s, v.Z * s);
    public static Vector3 operator /(Vector3 v, float s) => new(v.X / s, v.Y / s, v.Z / s);
    public override readonly string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
}

/// <summary>3×3 rotation; X, Y and Z are its columns, the local axes seen from the parent.</summary>
public struct Basis
{
    public Vector3 X;
    public Vector3 Y;
    public Vector3 Z;

    public Basis(Vector3 column0, Vector3 column1, Vector3 column2) { X = column0; Y = column1; Z = column2; }

    public static Basis Identity => new(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

    // Element at row r, column c.
    private readonly float At(int r, int c)
    {
        var col = c == 0 ? X : c == 1 ? Y : Z;
        return r == 0 ? col.X : r == 1 ? col.Y : col.Z;
    }

    public readonly Basis Transposed() =>
        new(new Vector3(X.X, Y.X, Z.X), new Vector3(X.Y, Y.Y, Z.Y), new Vector3(X.Z, Y.Z, Z.Z));

    public static Basis operator *(Basis a, Basis b) => new(a * b.X, a * b.Y, a * b.Z);
    public static Vector3 operator *(Basis a, Vector3 v) => a.X * v.X + a.Y * v.Y + a.Z * v.Z;

    private static Basis RotX(float a) => new(new Vector3(1, 0, 0), new Vector3(0, MathF.Cos(a), MathF.Sin(a)), new Vector3(0, -MathF.Sin(a), MathF.Cos(a)));
    private static Basis RotY(float a) => new(new Vector3(MathF.Cos(a), 0, -MathF.Sin(a)), new Vector3(0, 1, 0), new Vector3(MathF.Sin(a), 0, MathF.Cos(a)));
    private static Basis RotZ(float a) => new(new Vector3(MathF.Cos(a), MathF.Sin(a), 0), new Vector3(-MathF.Sin(a), MathF.Cos(a), 0), new Vector3(0, 0, 1));

    /// <summary>Rotation from Euler angles in YXZ order, Y applied last: Ry · Rx · Rz.</summary>
    public static Basis FromEuler(Vector3 euler, EulerOrder order = EulerOrder.Yxz) =>
        RotY(euler.Y) * RotX(euler.X) * RotZ(euler.Z);

    /// <summary>Euler angles of a pure rotation in YXZ order (the only order the scripts ask for).</summary>
    public readonly Vector3 GetEuler(EulerOrder order = EulerOrder.Yxz)
    {
        // For Ry·Rx·Rz: m12 = -sin(x), m02 = sin(y)cos(x), m22 = cos(y)cos(x), m10 = cos(x)sin(z), m11 = cos(x)cos(z).
        float m12 = At(1, 2);
        // The order argument goes unused, so every order is read back as YXZ, and FromEuler above
        // likewise always builds Ry · Rx · Rz; Godot honours the order that is passed in both.
        if (m12 >= 1f - 1e-6f)
            return new Vector3(-MathF.PI / 2, -MathF.Atan2(At(0, 1), At(0, 0)), 0);
        if (m12 <= -1f + 1e-6f)
            return new Vector3(MathF.PI / 2, MathF.Atan2(At(0, 1), At(0, 0)), 0);
        return new Vector3(MathF.Asin(-m12), MathF.Atan2(At(0, 2), At(2, 2)), MathF.Atan2(At(1, 0), At(1, 1)));
    }

    /// <summary>A basis whose -Z looks along target, with Y as close to up as it can be.</summary>
    public static Basis LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        var z = -target.Normalized();
        if (useModelFront) z = -z;
        var x = (up ?? Vector3.Up).Cross(z).Normalized();
        var y = z.Cross(x);
        return new Basis(x, y, z);
    }
}

public struct Transform3D
{
    public Basis Basis;
    public Vector3 Origin;

    public Transform3D(Basis basis, Vector3 origin) { Basis = basis; Origin = origin; }

    public static Transform3D Identity => new(Basis.Identity, Vector3.Zero);

    /// <summary>Inverse of a rotation-and-translation transform.</summary>
    public readonly Transform3D AffineInverse()
    {
        // Transposing inverts only a pure rotation, so a scaled or sheared basis is inverted
        // differently here than in Godot, whose AffineInverse inverts any invertible basis.
        var inv = Basis.Transposed();
        return new Transform3D(inv, inv * -Origin);
    }

    public static Transform3D operator *(Transform3D a, Transform3D b) => new(a.Basis * b.Basis, a.Basis * b.Origin + a.Origin);
}

public struct Color
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
}

public static class Colors
{
    public static Color White => new(1, 1, 1);
}

public struct Rect2
{
    public Vector2 Position;
    public Vector2 Size;

    public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }

    public readonly bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;
}

public static class Mathf
{
    public const float Pi = MathF.PI;

    public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Abs(float s) => MathF.Abs(s);
    public static float Sin(float s) => MathF.Sin(s);
    public static float Exp(float s) => MathF.Exp(s);
    public static float Pow(float x, float y) => MathF.Pow(x, y);
    public static float DegToRad(float deg) => deg * (Pi / 180f);
    public static float RadToDeg(float rad) => rad * (180f / Pi);
    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;

    /// <summary>Lerps along the shorter way round the circle.</summary>
    public static float LerpAngle(float from, float to, float weight)
    {
        float difference = (to - from) % (2 * Pi);
        float distance = (2 * difference) % (2 * Pi) - difference;
        return from + distance * weight;
    }
}
