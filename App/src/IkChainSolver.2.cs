/*
 * Coordinates several chain nodes, each wrapping its own solver, into one iterative solve that
 * also moves a shared root. Validate checks the link graph between nodes, and InitializeJoints
 * flags nodes that no other node links to. Solve pushes the overall weight to every node's solver,
 * then for a fixed number of iterations solves flagged nodes locally, moves the root to an
 * influence-weighted average and lets them follow it.
 */
using System.Numerics;

internal sealed partial class IkChainSolver : ChainBase
{
	public IkChainSolver()
	{
		this.iterationCount = 4;
		this.chainNodes = new global::ChainNode[0];
	}

	public override bool Validate(ref string error)
	{
		if (this.chainNodes.Length == 0)
		{
			error = StringTable.Get(-271443805);
			return false;
		}
		foreach (global::ChainNode node in this.chainNodes)
		{
			if (!node.Validate(ref error))
			{
				return false;
			}
		}

		// Any two nodes sharing one solver fail, naming that solver.
		for (int j = 0; j < this.chainNodes.Length; j++)
		{
			for (int m = 0; m < this.chainNodes.Length; m++)
			{
				if (j != m && this.chainNodes[j].Solver == this.chainNodes[m].Solver)
				{
					error = this.chainNodes[j].Solver.Name + StringTable.Get(-271443818);
					return false;
				}
			}
		}
		for (int k = 0; k < this.chainNodes.Length; k++)
		{
			for (int l = 0; l < this.chainNodes[k].Links.Length; l++)
			{
				int link = this.chainNodes[k].Links[l];
				// A link must point at another node inside the array; negative, self and
				// out-of-range indices each give their own message.
				if (link < 0)
				{
					error = string.Concat(new string[]
					{
						this.chainNodes[k].Solver.Name,
						StringTable.Get(-271443120),
						k.ToString(),
						StringTable.Get(-271443141)
					});
					return false;
				}
				if (link == k)
				{
					error = string.Concat(new string[]
					{
						this.chainNodes[k].Solver.Name,
						StringTable.Get(-271443120),
						k.ToString(),
						StringTable.Get(-271442960)
					});
					return false;
				}
				if (link >= this.chainNodes.Length)
				{
					error = string.Concat(new string[]
					{
						this.chainNodes[k].Solver.Name,
						StringTable.Get(-271443120),
						k.ToString(),
						StringTable.Get(-271443013)
					});
					return false;
				}
				for (int n = 0; n < this.chainNodes.Length; n++)
				{
					// Rejects a pair of nodes that link to each other, such as node 0 listing 1
					// while node 1 lists 0.
					if (link == n)
					{
						for (int backLink = 0; backLink < this.chainNodes[n].Links.Length; backLink++)
						{
							if (this.chainNodes[n].Links[backLink] == k)
							{
								error = string.Concat(new string[]
								{
									StringTable.Get(-271443387),
									this.chainNodes[n].Solver.Name,
									StringTable.Get(-271443362),
									this.chainNodes[k].Solver.Name,
									StringTable.Get(-271443414)
								});
								return false;
							}
						}
					}
				}
				for (int other = 0; other < this.chainNodes[k].Links.Length; other++)
				{
					// A node may not list the same link twice.
					if (l != other && this.chainNodes[k].Links[other] == link)
					{
						error = StringTable.Get(-271443447) + link.ToString() + StringTable.Get(-271443227) + this.chainNodes[k].Solver.Name;
						return false;
					}
				}
			}
		}
		return true;
	}

	protected override void InitializeJoints()
	{
		this.movableFlags = new bool[this.chainNodes.Length];
		for (int i = 0; i < this.chainNodes.Length; i++)
		{
			// A node is flagged when no node lists it as a link; only flagged nodes are solved and
			// averaged into the root.
			this.movableFlags[i] = this.IsUnreferenced(i);
		}
	}

	private bool IsUnreferenced(int index)
	{
		for (int i = 0; i < this.chainNodes.Length; i++)
		{
			for (int j = 0; j < this.chainNodes[i].Links.Length; j++)
			{
				if (this.chainNodes[i].Links[j] == index)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Solve()
	{
		// Once a zero weight has been pushed to the node solvers, later calls with zero weight
		// return at once.
		if (this.Weight <= 0f && this.isIdle)
		{
			return;
		}
		this.Weight = MathUtil.Clamp(this.Weight, 0f, 1f);
		for (int i = 0; i < this.chainNodes.Length; i++)
		{
			this.chainNodes[i].Solver.Weight = this.Weight;
		}
		if (this.Weight <= 0f)
		{
			this.isIdle = true;
			return;
		}
		this.isIdle = false;
		for (int iteration = 0; iteration < this.iterationCount; iteration++)
		{
			for (int i = 0; i < this.chainNodes.Length; i++)
			{
				if (this.movableFlags[i])
				{
					this.chainNodes[i].SolveLocal(this.chainNodes);
				}
			}
			// The root moves once per iteration, after all flagged nodes have solved and before
			// they follow it.
			Vector3 rootPosition = this.ComputeRootPosition();
			this.RootBone.Position = rootPosition;
			for (int k = 0; k < this.chainNodes.Length; k++)
			{
				if (this.movableFlags[k])
				{
					this.chainNodes[k].FollowRoot(rootPosition, this.chainNodes);
				}
			}
		}
	}

	private Vector3 ComputeRootPosition()
	{
		Vector3 position = this.RootBone.Position;
		if (this.anchorBlend >= 1f)
		{
			return position;
		}
		float totalInfluence = 0f;
		int i = 0;
		while (i < this.chainNodes.Length)
		{
			if (this.movableFlags[i])
			{
				totalInfluence += this.chainNodes[i].Influence;
			}
			i++;
		}
		for (int j = 0; j < this.chainNodes.Length; j++)
		{
			if (this.movableFlags[j] && totalInfluence > 0f)
			{
				// Each flagged node pulls the root toward its solver's first solved position by
				// its share of influence; influences 1 and 3 give shares 0.25 and 0.75, so the
				// result is their weighted average.
				position += (this.chainNodes[j].Solver.GetNode(0).SolvedPosition - this.RootBone.Position) * (this.chainNodes[j].Influence / MathUtil.Clamp(totalInfluence, 1f, totalInfluence));
			}
		}
		// anchorBlend 0 uses the averaged position, while 0.5 lands halfway back to the current
		// root position.
		return Vector3.Lerp(position, this.RootBone.Position, this.anchorBlend);
	}
}
