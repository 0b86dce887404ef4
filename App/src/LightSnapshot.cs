using System;
using SharpDX;
using evveTix.Optics;

internal sealed class LightSnapshot : IEquatable<LightSnapshot> {
	/// <summary>
	/// False when built from a null light, so ApplyTo does nothing and equality still separates it
	/// from captured snapshots.
	/// </summary>
	private readonly bool isCaptured;
	private readonly float ambientLightIntensity;
	private readonly Vector3 position;

	public LightSnapshot(Light light) {
		if (light != null) {
			ambientLightIntensity = light.AmbientLightIntensity;
			position = light.Position;
			isCaptured = true;
		}
	}

	public bool ApplyTo(Light light) {
		if (light == null || !isCaptured) {
			return false;
		}
		bool changed = false;
		// Assigns only on difference so the return value tells callers whether anything actually
		// changed.
		if (light.AmbientLightIntensity != ambientLightIntensity) {
			light.AmbientLightIntensity = ambientLightIntensity;
			changed = true;
		}
		if (light.Position != position) {
			light.Position = position;
			changed = true;
		}
		return changed;
	}

	public bool Equals(LightSnapshot other) {
		if (other == null) {
			return false;
		}
		if (other.isCaptured == isCaptured && other.ambientLightIntensity == ambientLightIntensity) {
			return other.position == position;
		}
		return false;
	}

	public override bool Equals(object obj) {
		return Equals(obj as LightSnapshot);
	}

	public override int GetHashCode() {
		return isCaptured.GetHashCode() ^ ambientLightIntensity.GetHashCode() ^ position.GetHashCode();
	}

	public static bool operator ==(LightSnapshot a, LightSnapshot b) {
		// Two null snapshots compare equal; a null and a non-null one never do.
		if ((object)a != null) {
			return a.Equals(b);
		}
		return (object)b == null;
	}

	public static bool operator !=(LightSnapshot a, LightSnapshot b) {
		return !(a == b);
	}
}
