using System;
using System.Globalization;
using SharpDX;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;

public sealed partial class DmxTextWriter
{
    /// <summary>
    /// Writes one value as quoted text in the form the text reader parses back: numbers in the
    /// invariant culture, booleans as 1 or 0, times in seconds, vectors, quaternions (x y z w) and
    /// colours (r g b a) with their components separated by spaces, elements and references by id.
    /// </summary>
    private void WritePrimitive(object value, int indent)
    {
        WriteQuoted(FormatPrimitive(value));
    }

    private static string FormatPrimitive(object value)
    {
        switch (value)
        {
            case null:
                return string.Empty;
            case string s:
                return s;
            case bool b:
                return b ? "1" : "0";
            case int i:
                return i.ToString(CultureInfo.InvariantCulture);
            case float f:
                return f.ToString("R", CultureInfo.InvariantCulture);
            case double d:
                return d.ToString("R", CultureInfo.InvariantCulture);
            case TimeSpan t:
                return t.TotalSeconds.ToString("R", CultureInfo.InvariantCulture);
            case Color c:
                return string.Join(" ", c.R, c.G, c.B, c.A);
            case Vector2 v:
                return Join(v.X, v.Y);
            case Vector3 v:
                return Join(v.X, v.Y, v.Z);
            case Vector4 v:
                return Join(v.X, v.Y, v.Z, v.W);
            case Quaternion q:
                return Join(q.X, q.Y, q.Z, q.W);
            case Guid g:
                return g.ToString();
            case DmxElement e:
                return e.id.ToString();
            case DmxElementRef r:
                return r.GUID.ToString();
            case byte[] bytes:
                return BitConverter.ToString(bytes).Replace("-", string.Empty);
            default:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    private static string Join(params float[] components)
    {
        var parts = new string[components.Length];
        for (int i = 0; i < components.Length; i++)
            parts[i] = components[i].ToString("R", CultureInfo.InvariantCulture);
        return string.Join(" ", parts);
    }
}
