using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using cytaRia;

/// <summary>
/// Numeric range read from and written to a single XML element; minimum, maximum and step are
/// optional, scale and offset are always present once constructed.
/// </summary>
internal sealed class FloatRange : XmlSerializable
{
	private float? minimum;
	private float? maximum;
	private float? step;
	private float scale;
	private float offset;

	public FloatRange(XmlReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545292));
		}
		ExpectElement(reader, ResourceStrings4.GetString(-194544055));

		float? minimumValue = null;
		float? maximumValue = null;
		float? stepValue = null;
		float? scaleValue = null;
		float? offsetValue = null;

		ReadElements(reader, new Dictionary<string, Action>
		{
			{
				ResourceStrings4.GetString(-194545265), () =>
				{
					// Each child element may appear at most once; a repeat is rejected rather than
					// letting the later value overwrite the earlier one.
					if (minimumValue.HasValue)
					{
						ThrowUnexpectedElement(reader);
					}
					minimumValue = ReadFloatElement(reader);
				}
			},
			{
				ResourceStrings4.GetString(-194545254), () =>
				{
					if (maximumValue.HasValue)
					{
						ThrowUnexpectedElement(reader);
					}
					maximumValue = ReadFloatElement(reader);
				}
			},
			{
				ResourceStrings4.GetString(-194543909), () =>
				{
					if (stepValue.HasValue)
					{
						ThrowUnexpectedElement(reader);
					}
					stepValue = ReadFloatElement(reader);
				}
			},
			{
				ResourceStrings4.GetString(-194543890), () =>
				{
					if (scaleValue.HasValue)
					{
						ThrowUnexpectedElement(reader);
					}
					scaleValue = ReadFloatElement(reader);
				}
			},
			{
				ResourceStrings4.GetString(-194543878), () =>
				{
					if (offsetValue.HasValue)
					{
						ThrowUnexpectedElement(reader);
					}
					offsetValue = ReadFloatElement(reader);
				}
			}
		});

		// With no step, at least one bound must be present; with a step, exactly one bound must be
		// present, so min+max+step together is rejected, as is step alone.
		bool isValid = !stepValue.HasValue
			? (minimumValue.HasValue || maximumValue.HasValue)
			: (minimumValue.HasValue ^ maximumValue.HasValue);
		if (!isValid)
		{
			ThrowXmlError(string.Format(ResourceStrings4.GetString(-194543883),
				ResourceStrings4.GetString(-194545265),
				ResourceStrings4.GetString(-194545254),
				ResourceStrings4.GetString(-194543909),
				ResourceStrings4.GetString(-194544055)), reader, null);
		}

		SetMinimum(minimumValue);
		SetMaximum(maximumValue);
		SetStep(stepValue);

		// Scale and offset are required, unlike the bounds and step, so a missing one fails the
		// read instead of defaulting to zero.
		if (!scaleValue.HasValue)
		{
			ThrowInvalidAttribute(reader, ResourceStrings4.GetString(-194543890), ResourceStrings4.GetString(-194544055));
		}
		SetScale(scaleValue.Value);

		if (!offsetValue.HasValue)
		{
			ThrowInvalidAttribute(reader, ResourceStrings4.GetString(-194543878), ResourceStrings4.GetString(-194544055));
		}
		SetOffset(offsetValue.Value);
	}

	public float? GetMinimum()
	{
		return minimum;
	}

	public void SetMinimum(float? value)
	{
		minimum = value;
	}

	public float? GetMaximum()
	{
		return maximum;
	}

	public void SetMaximum(float? value)
	{
		maximum = value;
	}

	public float? GetStep()
	{
		return step;
	}

	public void SetStep(float? value)
	{
		step = value;
	}

	public float GetScale()
	{
		return scale;
	}

	public void SetScale(float value)
	{
		scale = value;
	}

	public float GetOffset()
	{
		return offset;
	}

	public void SetOffset(float value)
	{
		offset = value;
	}

	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException(ResourceStrings4.GetString(-194545259));
		}
		writer.WriteStartElement(ResourceStrings4.GetString(-194544055));
		WriteFloatElement(writer, ResourceStrings4.GetString(-194545265), GetMinimum(), ResourceStrings4.GetString(-194545248));
		WriteFloatElement(writer, ResourceStrings4.GetString(-194545254), GetMaximum(), ResourceStrings4.GetString(-194545248));
		WriteFloatElement(writer, ResourceStrings4.GetString(-194543909), GetStep(), ResourceStrings4.GetString(-194545315));
		// Scale and offset are written as text with five significant digits in the invariant
		// culture, so a reread value can differ slightly from the in-memory float and compare
		// unequal.
		WriteStringElement(writer, ResourceStrings4.GetString(-194543890), Formatter.ToFixedPointWithSignificantDigits(GetScale(), 5, CultureInfo.InvariantCulture));
		WriteStringElement(writer, ResourceStrings4.GetString(-194543878), Formatter.ToFixedPointWithSignificantDigits(GetOffset(), 5, CultureInfo.InvariantCulture));
		writer.WriteEndElement();
	}

	/// <summary>
	/// XOR of the member hashes; a null optional member contributes zero, and swapping minimum and
	/// maximum yields the same hash.
	/// </summary>
	public override int GetHashCode()
	{
		return GetMinimum().GetHashCode()
			^ GetMaximum().GetHashCode()
			^ GetStep().GetHashCode()
			^ GetScale().GetHashCode()
			^ GetOffset().GetHashCode();
	}

	public override bool Equals(object obj)
	{
		FloatRange other = obj as FloatRange;
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		// Nullable comparison: two nulls are equal, null against a value is unequal; float
		// equality means a NaN member makes an instance unequal to itself.
		return other.GetMinimum() == GetMinimum()
			&& other.GetMaximum() == GetMaximum()
			&& other.GetStep() == GetStep()
			&& other.GetScale() == GetScale()
			&& other.GetOffset() == GetOffset();
	}

	public static bool operator ==(FloatRange left, FloatRange right)
	{
		// Two null references compare equal; a null left side never calls Equals.
		if (ReferenceEquals(left, null))
		{
			return ReferenceEquals(right, null);
		}
		return left.Equals(right);
	}

	public static bool operator !=(FloatRange left, FloatRange right)
	{
		return !(left == right);
	}

	public FloatRange()
	{
	}
}
