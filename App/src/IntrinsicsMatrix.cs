/// <summary>
/// Holds a 3x3 camera intrinsics matrix with equal focal lengths: both diagonal entries are focal,
/// [2,2] is 1 and [0,2], [1,2] store -focal*center, so the principal getters divide back to the
/// center values. Invert and CreateInverse compute the true inverse: with f=2 and cx=3, [0,2] is -6
/// and the inverse has focal 0.5 and [0,2]=3.
/// </summary>
public sealed class IntrinsicsMatrix : Transform3 {
	public IntrinsicsMatrix(double centerX, double centerY, double focal) {
		SetFromParameters(centerX, centerY, focal);
	}

	public double GetFocalX() {
		return this[0, 0];
	}

	public double GetPrincipalX() {
		return (0.0 - this[0, 2]) / GetFocalX();
	}

	public double GetPrincipalY() {
		return (0.0 - this[1, 2]) / GetFocalX();
	}

	public void SetFromParameters(double centerX, double centerY, double focal) {
		this[0, 0] = (this[1, 1] = focal);
		this[2, 2] = 1.0;
		this[0, 2] = (0.0 - focal) * centerX;
		this[1, 2] = (0.0 - focal) * centerY;
	}

	public void Invert() {
		SetFromParameters((0.0 - GetPrincipalX()) * GetFocalX(), (0.0 - GetPrincipalY()) * GetFocalX(), 1.0 / GetFocalX());
	}

	public static IntrinsicsMatrix CreateInverse(IntrinsicsMatrix calibration) {
		return new IntrinsicsMatrix(0.0 - calibration.GetPrincipalX() * calibration.GetFocalX(), (0.0 - calibration.GetPrincipalY()) * calibration.GetFocalX(), 1.0 / calibration.GetFocalX());
	}
}
