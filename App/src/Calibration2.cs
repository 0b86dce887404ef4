/*
 * Holds a calibration of optional start, end and step values plus a required scale and offset,
 * read from and written back to one XML element. The constructor hands ReadElements a table that
 * maps each child name to a delegate, and each delegate fills a local nullable. It then checks
 * which range values came together and that scale and offset are present, before copying
 * everything into the fields through the setters. WriteXml emits the same five children, and
 * Equals, GetHashCode and the operators compare all five values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using cytaRia;

sealed class Calibration2 : XmlSerializable
{
    private float? startValue;
    private float? endValue;
    private float? stepValue;
    private float scale;
    private float offset;

    public Calibration2(XmlReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194543942));
        ExpectElement(reader, ResourceStrings4.GetString(-194544037));
        // Each local starts empty so its delegate can tell whether that child was already read; a
        // second occurrence goes to ThrowUnexpectedElement instead of overwriting the first value.
        float? start = new float?();
        float? end = new float?();
        float? step = new float?();
        float? scaleRead = new float?();
        float? offsetRead = new float?();
        ReadElements(reader, new Dictionary<string, Action>()
        {
            {
                ResourceStrings4.GetString(-194543947), delegate ()
                {
                    if (start.HasValue)
                        ThrowUnexpectedElement(reader);
                    start = new float?(ReadFloatElement(reader));
                }
            },
            {
                ResourceStrings4.GetString(-194543936), delegate ()
                {
                    if (end.HasValue)
                        ThrowUnexpectedElement(reader);
                    end = new float?(ReadFloatElement(reader));
                }
            },
            {
                ResourceStrings4.GetString(-194543909), delegate ()
                {
                    if (step.HasValue)
                        ThrowUnexpectedElement(reader);
                    step = new float?(ReadFloatElement(reader));
                }
            },
            {
                ResourceStrings4.GetString(-194543890), delegate ()
                {
                    if (scaleRead.HasValue)
                        ThrowUnexpectedElement(reader);
                    scaleRead = new float?(ReadFloatElement(reader));
                }
            },
            {
                ResourceStrings4.GetString(-194543878), delegate ()
                {
                    if (offsetRead.HasValue)
                        ThrowUnexpectedElement(reader);
                    offsetRead = new float?(ReadFloatElement(reader));
                }
            }
        });
        // Accepted shapes: no step with start, end or both, or a step with exactly one of start
        // and end. For example start=0 and end=10 without a step pass, but adding step=1 is
        // rejected, as is any set with neither start nor end.
        if (!(!step.HasValue && (start.HasValue || end.HasValue) || step.HasValue && start.HasValue != end.HasValue))
            ThrowXmlError(string.Format(ResourceStrings4.GetString(-194543883), ResourceStrings4.GetString(-194543947), ResourceStrings4.GetString(-194543936), ResourceStrings4.GetString(-194543909), ResourceStrings4.GetString(-194544037)), reader, null);
        this.SetStartValue(start);
        this.SetEndValue(end);
        this.SetStepValue(step);
        // The missing case is reported before .Value is read, since .Value on an empty nullable
        // throws InvalidOperationException.
        if (!scaleRead.HasValue)
            ThrowInvalidAttribute(reader, ResourceStrings4.GetString(-194543890), ResourceStrings4.GetString(-194544037));
        this.SetScale(scaleRead.Value);
        if (!offsetRead.HasValue)
            ThrowInvalidAttribute(reader, ResourceStrings4.GetString(-194543878), ResourceStrings4.GetString(-194544037));
        this.SetOffset(offsetRead.Value);
    }

    public float? GetStartValue()
    {
        return this.startValue;
    }

    public void SetStartValue(float? value)
    {
        this.startValue = value;
    }

    public float? GetEndValue()
    {
        return this.endValue;
    }

    public void SetEndValue(float? value)
    {
        this.endValue = value;
    }

    public float? GetStepValue()
    {
        return this.stepValue;
    }

    public void SetStepValue(float? value)
    {
        this.stepValue = value;
    }

    public float GetScale()
    {
        return this.scale;
    }

    public void SetScale(float value)
    {
        this.scale = value;
    }

    public float GetOffset()
    {
        return this.offset;
    }

    public void SetOffset(float value)
    {
        this.offset = value;
    }

    public override void WriteXml(XmlWriter writer)
    {
        if (writer == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194545335));
        writer.WriteStartElement(ResourceStrings4.GetString(-194544037));
        // Start, end and step go out as nullables, so an absent value reaches WriteFloatElement as
        // null.
        WriteFloatElement(writer, ResourceStrings4.GetString(-194543947), this.GetStartValue(), ResourceStrings4.GetString(-194545340));
        WriteFloatElement(writer, ResourceStrings4.GetString(-194543936), this.GetEndValue(), ResourceStrings4.GetString(-194545340));
        WriteFloatElement(writer, ResourceStrings4.GetString(-194543909), this.GetStepValue(), ResourceStrings4.GetString(-194545315));
        // Scale and offset are rounded to five significant digits in the invariant culture, so the
        // decimal separator does not depend on the machine. A value with more digits does not
        // survive a write and read unchanged.
        WriteFloatElement(writer, ResourceStrings4.GetString(-194543890), new float?(this.GetScale()), Formatter.ToFixedPointWithSignificantDigits((double)this.GetScale(), 5, CultureInfo.InvariantCulture));
        WriteFloatElement(writer, ResourceStrings4.GetString(-194543878), new float?(this.GetOffset()), Formatter.ToFixedPointWithSignificantDigits((double)this.GetOffset(), 5, CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public override int GetHashCode()
    {
        // XOR of the five value hashes; an empty nullable contributes 0.
        return this.GetStartValue().GetHashCode() ^ this.GetEndValue().GetHashCode() ^ this.GetStepValue().GetHashCode() ^ this.GetScale().GetHashCode() ^ this.GetOffset().GetHashCode();
    }

    public override bool Equals(object obj)
    {
        Calibration2 c = obj as Calibration2;
        if ((object)c == null)
            return false;
        float? nullable1 = c.GetStartValue();
        float? nullable2 = this.GetStartValue();
        // A pair matches only when both are empty or both hold equal values. Checking HasValue
        // keeps null from matching 0, which GetValueOrDefault alone would treat as equal. Float ==
        // never matches NaN, so an instance holding NaN is not equal to itself.
        if (!(nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue))
            return false;
        nullable2 = c.GetEndValue();
        nullable1 = this.GetEndValue();
        if (!(nullable2.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable2.HasValue == nullable1.HasValue))
            return false;
        nullable1 = c.GetStepValue();
        nullable2 = this.GetStepValue();
        if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue && c.GetScale() == this.GetScale())
            return c.GetOffset() == this.GetOffset();
        return false;
    }

    public static bool operator ==(Calibration2 c1, Calibration2 c2)
    {
        // The left side is tested by reference first, so null == null is true and a null left
        // operand never calls Equals.
        if ((object)c1 == null)
            return (object)c2 == null;
        return c1.Equals(c2);
    }

    public static bool operator !=(Calibration2 c1, Calibration2 c2)
    {
        return !(c1 == c2);
    }
}
