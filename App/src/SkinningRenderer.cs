/*
 * Skins characters on the GPU: per-bone rotations for up to MAX_SKELETONS poses live in a flat
 * array with one row of Bones.Count entries per pose, and root translations in one entry per pose.
 * Both are uploaded to textures before a shader pass writes the base target and five layer
 * targets. The constructor allocates every texture, uploads bind-pose offsets, inverse bind
 * matrices and parent indices, and binds them to effect parameters; Reset then fills every row
 * with the T-pose and runs the pass once. UpdateFrames overwrites the first rows and reruns the
 * pass, while BuildSkinData computes rotation and dual-translation pairs on the CPU.
 */
using System;

using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;
using RenderTargetView = SharpDX.Direct3D11.RenderTargetView;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;

public sealed class SkinningRenderer : RenderPass
{
	/// <summary>
	/// Row count of the per-pose textures and render targets; their width is the bone count.
	/// </summary>
	readonly int				MAX_SKELETONS;
	readonly Character3D		m_Character;
	readonly int				m_nJoints;

	readonly Vector4[]			m_aBindPoseOffsets;
	readonly Texture2D			m_bindposes;
	readonly Texture2D			m_boneParents;

	readonly Quaternion[]		m_aQuaternions;
	readonly Texture2D			m_quaternions;	// resource of 2D size [ m_Character.Bones.Count x MAX_SKELETONS ]
	readonly Vector4[]			m_aRootTranslations;
	readonly Texture2D			m_root_translations;

	readonly Matrix[]			m_aInverseBindposes;
	/// <summary>
	/// Four rows per bone, so bone b's inverse bind matrix sits at entries 4b to 4b+3.
	/// </summary>
	readonly Vector4[]			m_aBindposeRows;
	readonly Texture2D			m_vbindpose_offsets;

	readonly RenderTarget2D		m_vTargetA;
	readonly RenderTarget2D		m_vTargetB;
	readonly RenderTarget2D		m_vTargetC;
	readonly RenderTarget2D		m_vTargetD;
	readonly RenderTarget2D		m_vTargetE;

	/// <summary>
	/// The base pass gets the same format and size as the five layer targets: one texel per bone,
	/// one row per pose.
	/// </summary>
	public SkinningRenderer(ContentManager i_Content, Character3D i_Character, int i_nMaxFrames) : base(i_Content, ResourceStrings4.GetString(-194601008), PixelFormats2.Rgba32Float, i_Character.Bones.Count, i_nMaxFrames)
	{
		MAX_SKELETONS	= i_nMaxFrames;
		m_Character		= i_Character;
		m_nJoints		= i_Character.Bones.Count;

		m_aQuaternions	= new Quaternion[i_Character.Bones.Count * i_nMaxFrames];
		m_quaternions	= GraphicsExtensions.CreateTextureArray(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Default);

		m_aRootTranslations	= new Vector4[i_nMaxFrames];
		m_root_translations		= GraphicsExtensions.CreateTextureArray(device, 1, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Default);

		m_vTargetA	= GraphicsExtensions.CreateRenderTarget(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
		m_vTargetB	= GraphicsExtensions.CreateRenderTarget(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
		m_vTargetC	= GraphicsExtensions.CreateRenderTarget(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
		m_vTargetD	= GraphicsExtensions.CreateRenderTarget(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
		m_vTargetE	= GraphicsExtensions.CreateRenderTarget(device, i_Character.Bones.Count, i_nMaxFrames, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);

		m_aBindPoseOffsets			= new Vector4[i_Character.Bones.Count];
		m_bindposes				= GraphicsExtensions.CreateTextureArray(device, i_Character.Bones.Count, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);
		m_aInverseBindposes		= new Matrix[i_Character.Bones.Count];
		m_aBindposeRows			= new Vector4[i_Character.Bones.Count * 4];
		m_vbindpose_offsets		= GraphicsExtensions.CreateTextureArray(device, i_Character.Bones.Count * 4, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, ResourceUsage.Dynamic);

		effect.Parameters[ResourceStrings4.GetString(-194600989)].SetResource(m_vbindpose_offsets);

		// Also uploads the inverse bind matrices, so both bind-pose textures hold data before the
		// first pass runs.
		this.UploadBoneOffsets();

		effect.Parameters[ResourceStrings4.GetString(-194601457)].SetResource(m_bindposes);

		float[] parent_indices = new float[i_Character.Bones.Count];
		for (int b = 0; b < i_Character.Bones.Count; ++b)
		{
			// Root bones store -1; other bones store their parent's GetDepth() value converted by
			// ToTexelCoord over Bones.Count texels.
			parent_indices[b] = -1.0f;
			if (i_Character.Bones[b].Parent != null)
			{
				int p = i_Character.Bones[b].Parent.GetDepth();
				parent_indices[b] = RenderPass.ToTexelCoord(p, i_Character.Bones.Count);
			}
		}

		m_boneParents	= GraphicsExtensions.CreateTextureFromData<float>(device, i_Character.Bones.Count, 1, PixelFormats2.R32Float, parent_indices, TextureFlags.ShaderResource, ResourceUsage.Immutable);
		effect.Parameters[ResourceStrings4.GetString(-194601432)].SetResource(m_boneParents);

		effect.Parameters[ResourceStrings4.GetString(-194601422)].SetResource(m_quaternions);
		effect.Parameters[ResourceStrings4.GetString(-194601383)].SetResource(GetTranslationTexture());

		RenderPass.SetSamplers(effect, device.SamplerStates.PointClamp);

		// Running the pass here leaves the targets holding T-pose results before any UpdateFrames
		// call.
		Reset();
	}

	public Texture2D GetTranslationTexture() { return m_root_translations; }

	public RenderTarget2D GetLayerTargetA() { return m_vTargetA; }
	public RenderTarget2D GetLayerTargetB() { return m_vTargetB; }
	public RenderTarget2D GetLayerTargetC() { return m_vTargetC; }
	public RenderTarget2D GetLayerTargetD() { return m_vTargetD; }
	public RenderTarget2D GetLayerTargetE() { return m_vTargetE; }

	private void Reset()
	{
		for (int k = 0; k < MAX_SKELETONS; ++k)
		{
			Pose3D tpose = m_Character.TPose;
			// Pose k's row starts at k * Bones.Count; with 50 bones, pose 3 starts at entry 150.
			tpose.Rotations.CopyTo(m_aQuaternions, k * m_Character.Bones.Count);
			m_aRootTranslations[k] = new Vector4(tpose.Translation, 0.0f);
			// W carries the character scale here, while Draw writes W = 1.
			m_aRootTranslations[k].W = m_Character.Scale;
		}
		this._setBuffers(MAX_SKELETONS);
		this._executeShaderPass(MAX_SKELETONS);
	}

	public override void Dispose()
	{
		// Releases every texture and target the constructor created, then the base pass.
		m_quaternions.Dispose();
		m_root_translations.Dispose();
		m_bindposes.Dispose();
		m_vbindpose_offsets.Dispose();
		m_boneParents.Dispose();
		m_vTargetA.Dispose();
		m_vTargetB.Dispose();
		m_vTargetC.Dispose();
		m_vTargetD.Dispose();
		m_vTargetE.Dispose();
		base.Dispose();
	}

	public void UploadBoneOffsets()
	{
		for (int b = 0; b < m_Character.Bones.Count; ++b)
		{ 
			m_aBindPoseOffsets[b] = new Vector4(m_Character.Bones[b].Offset, 1.0f);
		}
		m_bindposes.SetData(m_aBindPoseOffsets);

		this.UploadInverseBindMatrices();
	}
 
	public void UploadInverseBindMatrices()
	{
		Matrix[] bindposes = new Matrix[m_Character.Bones.Count];
		for (int b = 0; b < m_Character.Bones.Count; ++b)
		{
			// Local bind matrix: T-pose rotation with the bone offset as translation, plus the
			// bind-pose translation for roots.
			bindposes[b] = Matrix.RotationQuaternion(m_Character.TPose.Rotations[b]);

			bindposes[b].TranslationVector = m_Character.Bones[b].Offset;
			if (m_Character.Bones[b].Parent == null)		bindposes[b].TranslationVector += m_Character.BindPoseTranslation;
			else
			{	// bone[i] wrt toplevel-parent is product of all bones up the tree
				int p = m_Character.Bones[b].Parent.GetDepth();
				// Relies on the parent's index p being lower than b, so bindposes[p] is already
				// its full matrix when used.
				bindposes[b] = bindposes[b] * bindposes[p];
			}
			m_aInverseBindposes[b] = Matrix.Invert(bindposes[b]);

			Matrix P = m_aInverseBindposes[b];
			// Each row of the inverse is stored as one texel in M11..M44 order, matching the
			// texture that is four texels per bone wide.
			m_aBindposeRows[4 * b + 0] = new Vector4(P.M11, P.M12, P.M13, P.M14);
			m_aBindposeRows[4 * b + 1] = new Vector4(P.M21, P.M22, P.M23, P.M24);
			m_aBindposeRows[4 * b + 2] = new Vector4(P.M31, P.M32, P.M33, P.M34);
			m_aBindposeRows[4 * b + 3] = new Vector4(P.M41, P.M42, P.M43, P.M44);
		}
		m_vbindpose_offsets.SetData(m_aBindposeRows);
	}

	public void UpdateFrames(PoseStore[] aSkeletons)
	{
		for (int k = 0; k < aSkeletons.Length; ++k)
		{
			// Pose k fills row k; passing more than MAX_SKELETONS poses makes Draw's copy or index
			// throw.
			Draw(aSkeletons[k].KeyPose1, k);
		}
		this._setBuffers(aSkeletons.Length);
		this._executeShaderPass(aSkeletons.Length);
	}
	public void UpdateFrames(Pose3D[] aPoses)
	{
		for (int k = 0; k < aPoses.Length; ++k)
		{
			Draw(aPoses[k], k);
		}
		this._setBuffers(aPoses.Length);
		this._executeShaderPass(aPoses.Length);
	}
	public void UpdateFrames(Pose3D pose)
	{
		UpdateFrames(new Pose3D[] { pose });
	}

	void Draw(Pose3D pose, int pose_index)
	{
		Array.Copy(pose.Rotations, 0, this.m_aQuaternions, pose_index * m_nJoints, pose.Rotations.Length);
		this.m_aRootTranslations[pose_index] = new Vector4(pose.Translation, 1.0f);
	}

	void _setBuffers(int num)
	{
		// Both whole arrays are uploaded regardless of num, so rows past num keep whatever Reset
		// or an earlier call left.
		m_quaternions.SetData(this.m_aQuaternions);
		GetTranslationTexture().SetData(this.m_aRootTranslations);
	}
	void _executeShaderPass(int num)
	{
		// Six outputs are bound together: the base target, then layers A to E.
		base.BindTargets(new RenderTargetView[] { GetTarget(), GetLayerTargetA(), GetLayerTargetB(), GetLayerTargetC(), GetLayerTargetD(), GetLayerTargetE() });
		device.SetBlendState(device.BlendStates.Opaque);

		// A full batch uses Apply6; a partial one limits Apply5 to the first num rows, e.g. 3
		// poses of 50 bones give a 50 by 3 region.
		if (num == MAX_SKELETONS)
		{
			Apply6();
		}
		else
		{
			Rectangle region = new Rectangle(0, 0, m_Character.Bones.Count, num);

			Apply5(m_quaternions, region, region);
		}

		// restore default status
		base.OnAfterRender();
	}

	public Quaternion[][] BuildSkinData(PoseStore[] poses)
	{
		int k;
		Matrix[] absolutePose;
		Quaternion[] matrix_as_pose;

		// Both arrays are sized for MAX_SKELETONS poses; rows past poses.Length keep default
		// quaternions.
		Quaternion[] skeletonA = new Quaternion[m_Character.Bones.Count * MAX_SKELETONS];
		Quaternion[] skeletonB = new Quaternion[m_Character.Bones.Count * MAX_SKELETONS];
		Quaternion[][] skeletons = new Quaternion[2][] { skeletonA, skeletonB };

		for (int p = 0; p < poses.Length; ++p)
		{
			absolutePose = m_Character.ToAbsolutePose(poses[p].KeyPose1);
			for (k = 0; k < absolutePose.Length; ++k)
			{
				// The skinning transform is the inverse bind matrix times the bone's absolute
				// matrix; k indexes m_aInverseBindposes, so absolutePose must not have more
				// entries than there are bones.
				matrix_as_pose = DecomposeMatrix(m_aInverseBindposes[k] * absolutePose[k]);

				skeletons[0][m_Character.Bones.Count * p + k] = matrix_as_pose[0];
				skeletons[1][m_Character.Bones.Count * p + k] = matrix_as_pose[1];
			}
		}
		return skeletons;
	}

	public static Quaternion[] DecomposeMatrix(Matrix M)
	{
		Vector3 translation = M.TranslationVector;
		Quaternion[] matrix_as_pose = new Quaternion[2];
		Vector3 scale;
		Quaternion rotation;
		Vector3 decomposedTranslation;
		M.Decompose(out scale, out rotation, out decomposedTranslation);
		// Normalized so the rotation part is a unit quaternion.
		rotation.Normalize();

		matrix_as_pose[0].X = rotation.X;
		matrix_as_pose[0].Y = rotation.Y;
		matrix_as_pose[0].Z = rotation.Z;
		matrix_as_pose[0].W = rotation.W;

		// The second quaternion is 0.5 * (0, t) * r, the dual part of a unit dual quaternion, with
		// t taken from M.TranslationVector; e.g. an identity r and t = (2, 0, 0) give (1, 0, 0,
		// 0).
		matrix_as_pose[1].X	=  0.5f * ( translation.X*rotation.W + translation.Y*rotation.Z - translation.Z*rotation.Y );
		matrix_as_pose[1].Y	=  0.5f * (-translation.X*rotation.Z + translation.Y*rotation.W + translation.Z*rotation.X );
		matrix_as_pose[1].Z	=  0.5f * ( translation.X*rotation.Y - translation.Y*rotation.X + translation.Z*rotation.W );
		matrix_as_pose[1].W	= -0.5f * ( translation.X*rotation.X + translation.Y*rotation.Y + translation.Z*rotation.Z );
		return matrix_as_pose;
	}

	public void ClearFrames(PoseStore[] poses)
	{
	}
}
