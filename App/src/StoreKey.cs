/*
 * Pairs a value formatter with a value so a setting can be read from or written to a
 * MotionCaptureSession, shown as text and parsed back. TrySet and TryRemove go through the
 * formatter's Convert and Assign and turn any exception into false. ToString and TryParse put one
 * resource separator string between the formatter's text and the formatted value, and TryParse
 * looks the formatter up through SettingsBindings. Equality requires the very same formatter
 * instance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

internal sealed class StoreKey : IEquatable<StoreKey>
{
    public readonly IValueFormatter Formatter;
    public object Value;

    public StoreKey(IValueFormatter formatter)
    {
        if (formatter == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194560881));
        }

        this.Formatter = formatter;
    }

    public string Resolve()
    {
        return this.Formatter.Format(this.Value);
    }

    public bool TrySet(MotionCaptureSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194560870));
        }

        try
        {
            // If Convert throws, Value keeps its previous contents.
            this.Value = this.Formatter.Convert(session);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool TryRemove(MotionCaptureSession session)
    {
        if (session == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194560875));
        }

        try
        {
            // Pushes the stored Value into the session through the formatter; any exception from
            // Assign is swallowed and reported as false.
            this.Formatter.Assign(session, this.Value);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public override string ToString()
    {
        return this.Formatter.ToString() + ResourceStrings4.GetString(-194560864) + this.Formatter.Format(this.Value);
    }

    public static bool TryParse(string text, out StoreKey key)
    {
        if (!string.IsNullOrEmpty(text))
        {
            int n;
            // The text before the separator names the setting, so parsing fails when the separator
            // is missing or the name is unknown.
            if ((n = text.IndexOf(ResourceStrings4.GetString(-194560864))) >= 0)
            {
                IValueFormatter formatter;

                if (SettingsBindings.TryFindSetting(text.Substring(0, n), out formatter))
                {
                    // The value text is taken from three characters past where the separator
                    // starts.
                    string field = text.Substring(n + 3);
                    object data;

                    // A key is built only when the formatter also parses the value, and every
                    // failure path leaves key null.
                    if (formatter.TryParse(field, out data))
                    {
                        StoreKey result = new StoreKey(formatter);
                        result.Value = data;
                        key = result;
                        return true;
                    }
                }
            }
        }

        key = null;
        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj != null && obj is StoreKey)
        {
            return this.Equals((StoreKey)obj);
        }
        else
        {
            return false;
        }
    }

    public bool Equals(StoreKey other)
    {
        if ((object)other == null)
        {
            return false;
        }

        if (other.Formatter != Formatter)
        {
            return false;
        }

        if (other.Value == null && this.Value == null)
        {
            return true;
        }

        if (other.Value != null && other.Value.Equals(this.Value))
        {
            return true;
        }

        // Here the values differ by Equals. They still count as equal only if each is null or an
        // empty string, so "" against null returns true, while "a" against null or any pair of
        // non-strings returns false.
        string otherText = other.Value as string;
        string str = this.Value as string;
        if (!string.IsNullOrEmpty(otherText) || !string.IsNullOrEmpty(str)
            || (otherText == null) != (other.Value == null) || (str == null) != (this.Value == null))
        {
            return false;
        }

        return true;
    }

    public override int GetHashCode()
    {
        int n = this.Formatter.GetHashCode();
        // A null Value hashes as 0, so the result is then just the formatter's hash.
        int hash = this.Value == null
                     ? 0
                     : this.Value.GetHashCode();
        return n ^ hash;
    }

    public static bool operator ==(StoreKey a1, StoreKey sec2)
    {
        // Null on the left equals only null; otherwise Equals returns false for a null right side.
        if ((object)a1 == null)
        {
            return (object)sec2 == null;
        }

        return a1.Equals(sec2);
    }

    public static bool operator !=(StoreKey a, StoreKey b)
    {
        return !(a == b);
    }
}
