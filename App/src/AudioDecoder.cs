internal sealed class ArmJointLimits : ScaledCostModel
{
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		base.ApplyOptions(viewport);
		Solver.AddJointConstraint(setup.GetSelectedCharacter().RShoulder, 1f, 0f, 0f, viewport.JointLimitsType);
		Solver.AddJointConstraint(setup.GetSelectedCharacter().RForearm, 0f, 1f, 0f, viewport.JointLimitsType);
	}
}

internal sealed class AudioDecoder : Codec
{
	private readonly GridDimensions dimensions;

	public readonly short Index;

	public AudioDecoder(IShortReader reader, IPayloadSource source)
	{
		dimensions = new GridDimensions();
		dimensions.Deserialize(reader.GetPayload());
		Index = reader.GetVersion();
	}

	public IStatisticsCounter GetFormat()
	{
		return dimensions;
	}

	public int Decode(byte[] source, int offset, int count, byte[] destination)
	{
		// Writes at destination offset 0 and returns count unchanged.
		System.Buffer.BlockCopy(source, offset, destination, 0, count);
		return count;
	}
}

internal sealed class JointTuning : ArmJointSetup
{
	protected override void ApplyOptions(CharacterViewport viewport)
	{
		base.ApplyOptions(viewport);
		PositionStep = 0.0001f;
		LegPositionStep = 0.0001f;
	}
}
