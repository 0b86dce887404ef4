/*
 * Bones are held in one array and linked by ChildIndices, which must form a tree because neither
 * walk guards against cycles. ApplyHierarchy works children first, then sets each bone from its
 * own value or from a weighted blend toward its children. PropagatePosition pushes a parent
 * position down to every descendant.
 */
using System.Numerics;

internal sealed partial class ChainBone
{
	public float Weight = 1f;

	public float Blend = 1f;

	public int[] ChildIndices = new int[0];

	public bool MatchesName(ref string errorMsg)
	{
		if (aeqt == null)
		{
			errorMsg = ResourceStrings4.GetString(-194565425);
			return false;
		}
		if (!aeqt.pyz(ref errorMsg))
		{
			return false;
		}
		return true;
	}

	public void ApplyHierarchy(ChainBone[] blocks)
	{
		for (int i = 0; i < ChildIndices.Length; i++)
		{
			blocks[ChildIndices[i]].ApplyHierarchy(blocks);
		}
		if (ChildIndices.Length == 0)
		{
			aeqt.lhk(aeqt.__ne710f0e51f50a1f3e06134ba());
		}
		else
		{
			aeqt.lhk(ComputeBlendedPosition(blocks));
		}
	}

	public void PropagatePosition(Vector3 parentUpdatedPosition, ChainBone[] blocks)
	{
		aeqt.lhl(parentUpdatedPosition);
		for (int i = 0; i < ChildIndices.Length; i++)
		{
			blocks[ChildIndices[i]].PropagatePosition(aeqt.lhg(aeqt.lhh() - 1).pzq().Position, blocks);
		}
	}

	private Vector3 ComputeBlendedPosition(ChainBone[] a)
	{
		Vector3 vector = aeqt.__ne710f0e51f50a1f3e06134ba();
		if (Blend >= 1f)
		{
			return vector;
		}
		float num = 0f;
		for (int i = 0; i < ChildIndices.Length; i++)
		{
			num += a[ChildIndices[i]].Weight;
		}
		if (num <= 0f)
		{
			return vector;
		}
		// A weight total below 1 is raised to 1, so small weights pull less instead of being
		// scaled up.
		if (num < 1f)
		{
			num = 1f;
		}
		Vector3 result = vector;
		for (int j = 0; j < ChildIndices.Length; j++)
		{
			Vector3 b = a[ChildIndices[j]].aeqt.lhg(0).pzl - vector;
			float num2 = a[ChildIndices[j]].Weight / num;
			result += b * num2;
		}
		if (Blend <= 0f)
		{
			return result;
		}
		// Example: Blend 0.25, own point at the origin and one child offset (4,0,0) with weight 1
		// give result (4,0,0), then 4 - 4*0.25 = (3,0,0).
		return result + (vector - result) * Blend;
	}
}
