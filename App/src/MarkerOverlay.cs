/*
 * Draws calibration markers as instanced 3D shapes and lets the user pick one by clicking.
 * BuildMarkerInstances fills _instances and the matching _instanceKeys, which hold frame and
 * marker numbers, in one of two layouts. Projects whose descriptor reports background and skeleton
 * get per-camera points placed from camera-space coordinates. All others get triangulated 3D
 * positions coloured by inlier, validity and occlusion state. Prepare draws the markers and 2D
 * outlines for the current frame in a CharacterViewport with ShowMarkers on. Render draws every
 * marker in one registered pick colour, while ApplyColorSource redraws each one in its own colour,
 * reads a colour back and decodes it into the selected marker.
 */
using System;
using SharpDX;

/// <summary>
/// キャリブレーション マーカーを 3D 表示するオーバーレイ。
/// </summary>
public sealed class MarkerOverlay:RenderableBase
{
	private MotionProject _project;
	/// <summary>
	/// Frame and marker number of the marker whose IsHighlighted flag this overlay has set on the
	/// project's calibration frames.
	/// </summary>
	private Tuple<int,int> _highlightedMarker;
	private MarkerOverlay.MarkerLineRenderer _lineRenderer;
	private OutlineSprite _outline;
	private InstancedShapePrimitive.InstanceData[] _instances;
	/// <summary>
	/// Parallel to _instances: entry k names the frame and marker drawn by instance k, which is how
	/// a decoded pick index becomes a selection.
	/// </summary>
	private Tuple<int,int>[] _instanceKeys;
	private int _instanceCount;
	private Tuple<int,int> _selectedMarker;
	private velveMex.IDepthToColorApproximation[] _depthApproximations;
	private velveMex.ISubpixelColorToDepthMapper[] _colorToDepthMappers;
	private bool _showingAllFrames;
	public MotionProject Project
	{
		get
		{
			return this._project;
		}
		set
		{
			// The highlight is cleared while _project still refers to the old project, so the flag
			// is reset on the old frames and not left set there.
			if(!ReferenceEquals(value,this._project))
			{
				this.SetHighlightedMarker(null);
				this._project=value;
				this.UpdateColorToDepthMappers();
			}
		}
	}
	public Tuple<int,int> GetHighlightedMarker()
	{
		return this._highlightedMarker;
	}
	public void SetHighlightedMarker(Tuple<int,int> a)
	{
		// With no project or no calibration frames the call does nothing, not even storing the new
		// value.
		if(this.Project!=null&&this.Project.GetCalibrationFrames()!=null)
		{
			// Clears the flag of the previous highlight first, checking both indices against the
			// frame count and markers per frame, so at most one marker carries the flag set by
			// this overlay.
			if(this._highlightedMarker!=null&&0<=this._highlightedMarker.Item1&&this._highlightedMarker.Item1<this.Project.GetCalibrationFrames().Length)
			{
				evveTix.MotionCapture.Calibration.CalibrationFrame c=this.Project.GetCalibrationFrames()[this._highlightedMarker.Item1];
				if(0<=this._highlightedMarker.Item2)
				{
					if(this._highlightedMarker.Item2<this.Project.GetMarkersPerFrame())
					{
						c.IsHighlighted[this._highlightedMarker.Item2]=false;
					}
				}
			}
			this._highlightedMarker=a;
			if(this._highlightedMarker!=null)
			{
				if(0<=this._highlightedMarker.Item1&&this._highlightedMarker.Item1<this.Project.GetCalibrationFrames().Length)
				{
					evveTix.MotionCapture.Calibration.CalibrationFrame e=this.Project.GetCalibrationFrames()[this._highlightedMarker.Item1];
					if(0<=this._highlightedMarker.Item2)
					{
						if(this._highlightedMarker.Item2<this.Project.GetMarkersPerFrame())
						{
							e.IsHighlighted[this._highlightedMarker.Item2]=true;
						}
					}
				}
			}
		}
	}
	public override void ApplyDefaults(Scene2 a)
	{
		base.ApplyDefaults(a);
		this._lineRenderer=new MarkerOverlay.MarkerLineRenderer();
		this._lineRenderer.ApplyDefaults(a);
		this._outline=new OutlineSprite();
		this._outline.ApplyDefaults(a);
	}
	protected override void ReleaseResources()
	{
		if(this._lineRenderer!=null)
		{
			this._lineRenderer.Dispose();
		}
		if(this._outline!=null)
		{
			this._outline.Dispose();
		}
		base.ReleaseResources();
	}
	public override void Render(Scene2 a)
	{
		if(this.Project==null||!this.Project.GetHasMarkerData())
		{
			return;
		}
		// Every instance is drawn in the single colour registered for this overlay, so a pick can
		// tell the overlay apart from other objects but not which marker was hit.
		Vector4 c=a.RegisterPickable(this);
		this.BuildMarkerInstances(a);
		int e;
		for(e=0; e<this._instanceCount; e++)
		{
			this._instances[e].Color=c;
		}
		this._lineRenderer.DrawDiscard(a,this._instances,this._instanceCount);
	}
	public override bool SupportsPicking()
	{
		return true;
	}
	public override void ApplyColorSource(Scene2 a,Func<Color> e)
	{
		this.BuildMarkerInstances(a);
		int i;
		Color c;
		for(i=0; i<this._instanceCount; i++)
		{
			// Only instances with nonzero alpha get an identifying colour; others keep their
			// normal colour and alpha 0.
			if(this._instances[i].Color.W>0)
			{
				// Instance k is drawn in its own colour, e.g. k = 300 gives R = 1, G = 1, B = 44.
				c=this.MakeMarkerPickingColor(i);
				this._instances[i].Color=new Vector4(c.ToVector3(),1);
			}
		}
		this._lineRenderer.DrawDiscard(a,this._instances,this._instanceCount);
		Color 発見=e();
		// A red channel of 0 is never produced by MakeMarkerPickingColor, so it is read as no
		// marker hit, and the selection falls back to marker 0 of the current frame.
		if(発見.R==0)
		{
			this.SetSelectedMarker(Tuple.Create(this.Project.CurrentFrame,0));
		}
		else
		{
			// The modulo keeps the decoded index inside the instance array.
			var f=this.GetMarkerIndexFromPickingColor(発見)%this._instances.Length;
			this.SetSelectedMarker(this._instanceKeys[f]);
		}
	}
	private Color MakeMarkerPickingColor(int 現在のマーカー)
	{
		// Red is offset by 1 so that every marker colour has a red channel of at least 1, which
		// keeps 0 free for no hit.
		return new Color((byte)(1+(現在のマーカー>>16)),(byte)((現在のマーカー>>8)&0xff),(byte)(現在のマーカー&0xff));
	}
	private int GetMarkerIndexFromPickingColor(Color 色)
	{
		// Reverses MakeMarkerPickingColor, e.g. R = 1, G = 1, B = 44 gives (0 << 16) + (1 << 8) +
		// 44 = 300.
		return ((色.R - 1) << 16) + (色.G << 8) + 色.B;
	}
	public Tuple<int,int> GetSelectedMarker()
	{
		return this._selectedMarker;
	}
	private void SetSelectedMarker(Tuple<int,int> a)
	{
		this._selectedMarker=a;
	}
	public override void Prepare(Scene2 a)
	{
		if(this.Project==null||!this.Project.GetHasMarkerData())
		{
			return;
		}
		CharacterViewport c=a as CharacterViewport;
		if(c==null||!c.ShowMarkers)
		{
			return;
		}
		this.BuildMarkerInstances(a);
		this.DrawOutlines(a);
		this._lineRenderer.DrawCount(a,this._instances,this._instanceCount);
	}
	private void BuildMarkerInstances(Scene2 a)
	{
		// Chooses the layout: the per-camera-point layout when the descriptor reports background
		// and skeleton, the triangulated layout otherwise.
		if(this._project.ProjectDescriptor.HasBackgroundAndSkeleton())
		{
			this.MakeKinectSkeletonMarker(a);
			return;
		}
		this.MakeMocapPositionMarker(a);
	}
	private void MakeMocapPositionMarker(Scene2 a)
	{
		if(this.Project.GetCalibrationFrames()==null)
		{
			return;
		}
		CharacterViewport viewport=a as CharacterViewport;
		bool 全表示=viewport!=null&&viewport.ShowAllMarkers;
		// Capacity for every marker in every frame; the arrays are reallocated only when this
		// total changes, and _instanceCount tells how many leading entries are filled.
		int 総数=this.Project.GetCalibrationFrames().Length*this.Project.GetMarkersPerFrame();
		if(this._instances==null||this._instances.Length!=総数)
		{
			this._instances=new InstancedShapePrimitive.InstanceData[総数];
			this._instanceKeys=new Tuple<int,int>[総数];
			this._instanceCount=0;
		}
		var markerindex=0;
		// With ShowAllMarkers every frame is visited; otherwise only BeginFrame through EndFrame,
		// both inclusive, of the region of interest.
		int 開始フレーム=全表示?0:this.Project.RegionOfInterest.BeginFrame;
		int 終了フレーム=全表示?this.Project.GetCalibrationFrames().Length:this.Project.RegionOfInterest.EndFrame+1;
		// Markers form the outer loop, so all frames of marker 0 come before marker 1 in the
		// instance order.
		for(int マーカー番号=0; マーカー番号<this.Project.GetMarkersPerFrame(); マーカー番号++)
		{
			for(int フレーム番号=開始フレーム; フレーム番号<終了フレーム; フレーム番号++)
			{
				evveTix.MotionCapture.Calibration.CalibrationFrame mf=this.Project.GetCalibrationFrames()[フレーム番号];
				Vector3 拡大率=new Vector3(1);
				Vector3 位置=Vector3.Zero;
				Color 色=ColorPalettes.GreenYellowAccent;
				// Starts at alpha 0 and not valid; a frame in range without 2D positions keeps
				// these and is added only in show-all mode, where picking skips it for having
				// alpha 0.
				float 透明度=0;
				bool 有効=false;
				if(フレーム番号>=this.Project.RegionOfInterest.BeginFrame&&フレーム番号<=this.Project.RegionOfInterest.EndFrame)
				{
					if(mf.MarkerPositions2D!=null)
					{
						位置=mf.MarkerPosition3D[マーカー番号];
						透明度=1;
						if(mf.MarkerPosition3DValid[マーカー番号])
						{
							有効=true;
							if(mf.IsInlier[マーカー番号])
							{
								// Visible cameras come from CountFalse over the occlusion table,
								// or all cameras when the frame has no table.
								int 可視カメラ数=mf.Occlusion!=null?ReprojectionAnalyzer.CountFalse(mf.Occlusion):this.Project.GetCameras().Count;
								// Seen by fewer than all cameras gives orange if occluded in the
								// current camera and green-yellow if not; seen by all gives green.
								色=可視カメラ数<this.Project.GetCameras().Count?(mf.IsOccluded(this._project.currentMarkerIndex,マーカー番号)?ColorPalettes.OrangeTone:ColorPalettes.GreenYellowTone):ColorPalettes.GreenShade;
								// Opaque when more than two cameras see the marker or the project
								// has at most two cameras, e.g. 4 cameras with 2 seeing it gives
								// 0.3.
								透明度=可視カメラ数>2||this.Project.GetCameras().Count<=2?1f:0.3f;
								if(mf.IsGroundPlane[マーカー番号])
								{
									色=ColorPalettes.OrangeAlt;
									// Ground-plane markers are drawn orange and flattened, four
									// times wider and deeper than tall.
									拡大率=new Vector3(4,1,4);
								}
							}
							else
							{
								色=ColorPalettes.RedTone;
								透明度=0.3f;
							}
						}
						else
						{
							// Markers without a valid 3D position are blue when not inliers and
							// light blue when inliers, both at 0.3 alpha.
							色=!mf.IsInlier[マーカー番号]?ColorPalettes.BlueTone:ColorPalettes.LightBlueTone;
							透明度=0.3f;
						}
					}
					if(有効)
					{
						this.AdjustMarkerDescription(フレーム番号,マーカー番号,mf,ref 色,ref 透明度,ref 拡大率);
					}
				}
				else if(全表示)
				{
					位置=mf.MarkerPosition3D[マーカー番号];
					拡大率=new Vector3(0.8f);
					色=ColorPalettes.BlueTone;
					透明度=0.3f;
				}
				if(有効|全表示)
				{
					this._instances[markerindex].Transform=Matrix.Scaling(拡大率)*Matrix.Translation(位置);
					this._instances[markerindex].Color=new Vector4(色.ToVector3(),透明度);
					this._instanceKeys[markerindex]=Tuple.Create(フレーム番号,マーカー番号);
					markerindex++;
				}
			}
		}
		this._instanceCount=markerindex;
	}
	private void AdjustMarkerDescription(int フレーム番号,int マーカー番号,evveTix.MotionCapture.Calibration.CalibrationFrame mf,ref Color 色,ref float 透明度,ref Vector3 拡大率)
	{
		// Highlight wins over the state colour: opaque orange at double size.
		if(mf.IsHighlighted[マーカー番号])
		{
			色=ColorPalettes.OrangeAccent;
			透明度=1;
			拡大率=new Vector3(2);
		}
		if(フレーム番号==this.Project.CurrentFrame)
		{
			// A negative defaultIndex marks every marker of the current frame; otherwise only the
			// matching marker is turned magenta and grown by 1, so a highlighted one reaches size
			// 3.
			if(this.Project.defaultIndex<0||マーカー番号==this.Project.defaultIndex)
			{
				色=ColorPalettes.MagentaAlt;
				拡大率=拡大率+new Vector3(1);
			}
		}
	}
	private void MakeKinectSkeletonMarker(Scene2 a)
	{
		if(this.Project.GetCalibrationFrames()==null)
		{
			return;
		}
		// One camera, the project's currentMarkerIndex, unless the show-all flag is set, in which
		// case every camera contributes its own point per marker.
		int 先頭カメラ=this.IsShowingAllFrames()?0:this.Project.currentMarkerIndex;
		int 末尾カメラ=this.IsShowingAllFrames()?this.Project.GetCameras().Count:先頭カメラ+1;
		// Capacity is frames times cameras in range times markers per frame, e.g. 100 frames, 1
		// camera and 4 markers give 400.
		int 総数=this.Project.GetCalibrationFrames().Length*(末尾カメラ-先頭カメラ)*this.Project.GetMarkersPerFrame();
		if(this._instances==null||this._instances.Length!=総数)
		{
			this._instances=new InstancedShapePrimitive.InstanceData[総数];
			this._instanceKeys=new Tuple<int,int>[総数];
			this._instanceCount=0;
		}
		var markerindex=0;
		for(int マーカー番号=0; マーカー番号<this.Project.GetMarkersPerFrame(); マーカー番号++)
		{
			// Only frames in the region of interest are visited here, whatever the show-all flag
			// says.
			for(int フレーム番号=this.Project.RegionOfInterest.BeginFrame; フレーム番号<=this.Project.RegionOfInterest.EndFrame; フレーム番号++)
			{
				evveTix.MotionCapture.Calibration.CalibrationFrame mf=this.Project.GetCalibrationFrames()[フレーム番号];
				if(mf.CameraPositions3D!=null)
				{
					for(int カメラ番号=先頭カメラ; カメラ番号<末尾カメラ; カメラ番号++)
					{
						Vector3 カメラ座標=mf.CameraPositions3D[カメラ番号,マーカー番号];
						// A camera-space point with Z equal to 0 is skipped and gets no instance.
						if(カメラ座標.Z!=0)
						{
							evveTix.Optics.Camera カメラ=this.Project.GetCameras()[カメラ番号];
							// Rotates the camera-space point by the camera's rotation and then
							// adds its position to place it in world space.
							Vector3 位置=Vector3.Transform(カメラ座標,カメラ.Rotation)+カメラ.Position;
							Vector3 拡大率=new Vector3(1);
							float 透明度;
							Color 色;
							GetMarkerColorAndTransparency(mf,カメラ番号,out 色,out 透明度);
							// Colour and highlight checks use marker 0 of the frame, while the
							// instance key keeps the real marker number.
							this.AdjustMarkerDescription(フレーム番号,0,mf,ref 色,ref 透明度,ref 拡大率);
							this._instances[markerindex].Transform=Matrix.Scaling(拡大率)*Matrix.Translation(位置);
							this._instances[markerindex].Color=new Vector4(色.ToVector3(),透明度);
							this._instanceKeys[markerindex]=Tuple.Create(フレーム番号,マーカー番号);
							markerindex++;
						}
					}
				}
			}
		}
		this._instanceCount=markerindex;
	}

	/// <summary>
	/// Colours a skeleton point from marker 0's state: non-inliers use BgraColor at 0.3 alpha;
	/// otherwise orange if occluded in this camera, green-yellow if any occlusion entry is true,
	/// and green when none is.
	/// </summary>
	private static void GetMarkerColorAndTransparency
		(evveTix.MotionCapture.Calibration.CalibrationFrame frame,int camera,out Color color,out float alpha)
	{
		alpha=1;
		if(!frame.IsInlier[0])
		{
			color=ColorPalettes.BgraColor;
			alpha=0.3f;
			return;
		}
		if(frame.IsOccluded(camera, 0))
		{
			color=ColorPalettes.OrangeTone;
			return;
		}
		if(ReprojectionAnalyzer.CountTrue(frame.Occlusion)>0)
		{
			color=ColorPalettes.GreenYellowTone;
			return;
		}
		color=ColorPalettes.GreenShade;
	}

	private void DrawOutlines(Scene2 a)
	{
		int i;
		var カメラ番号=this.Project.currentMarkerIndex;
		evveTix.Optics.Camera 補助対象=this.Project.GetCameras()[カメラ番号];
		Vector2 送信範囲;
		// With background, skeleton and secondary video and a camera list, resolution comes from
		// the list entry for the current camera; otherwise from the project's camera.
		evveTix.Optics.Camera 対象=this.Project.ProjectDescriptor.HasBackgroundAndSkeleton()&&this.Project.ProjectDescriptor.HasSecondaryVideo()&&this.Project.GetCameraList()!=null ?
			this.Project.GetCameraList()[カメラ番号]:補助対象;
		if(this.Project.GetCalibrationFrames()!=null&&this.Project.GetCalibrationFrames()[this.Project.CurrentFrame].MarkerPositions2D!=null)
		{
			var 現在フレーム=this.Project.GetCalibrationFrames()[this.Project.CurrentFrame];
			for(i=0; i<this.Project.GetMarkersPerFrame(); i++)
			{
				送信範囲=現在フレーム.MarkerPositions2D[カメラ番号, i];
				// In the skeleton-with-secondary-video mode the 2D position is replaced either by
				// projecting the frame's camera-space point or by mapping the pixel through that
				// camera's colour-to-depth mapper.
				if(this._colorToDepthMappers!=null&&this.Project.ProjectDescriptor.HasBackgroundAndSkeleton()&&this.Project.ProjectDescriptor.HasSecondaryVideo())
				{
					if(現在フレーム.CameraPositions3D!=null&&現在フレーム.Occlusion!=null&&!現在フレーム.Occlusion[カメラ番号, i])
					{
						// A copy of the camera is placed at the origin with no rotation, because
						// the frame stores points already in that camera's own coordinates.
						var 原点カメラ=補助対象.Clone();
						原点カメラ.Rotation=Quaternion.Identity;
						原点カメラ.Position=Vector3.Zero;
						Vector3 投影点=原点カメラ.Project(現在フレーム.CameraPositions3D[カメラ番号, i]);
						送信範囲.X=投影点.X;
						送信範囲.Y=投影点.Y;
					}
					else
					{
						var 写像=this._colorToDepthMappers[カメラ番号];
						// Without a mapper for this camera the stored 2D position is used
						// unchanged.
						if(写像!=null)
						{
							double 写像X;
							double 写像Y;
							写像.Map(送信範囲.X, 送信範囲.Y, 2500.0,out 写像X,out 写像Y);
							送信範囲.X=(float)写像X;
							送信範囲.Y=(float)写像Y;
						}
					}
					// The moved position is scaled by the project camera's resolution, not by the
					// camera-list entry's.
					this._outline.SetOffsetFromPixels(送信範囲, 補助対象.ResolutionWidth, 補助対象.ResolutionHeight);
				}
				else
				{
					this._outline.SetOffsetFromPixels(送信範囲, 対象.ResolutionWidth, 対象.ResolutionHeight);
				}
				this._outline.SetWorldMatrix(this.GetWorldMatrix());
				// Light green for inliers not occluded in the current camera; otherwise light gray
				// in the skeleton layout and red in the other.
				this._outline.Tint=this.Project.GetCalibrationFrames()[this.Project.CurrentFrame].IsInlier[i]&&!this.Project.GetCalibrationFrames()[this.Project.CurrentFrame].IsOccluded(this.Project.currentMarkerIndex,i)?ColorPalettes.LightGreenTone:this.Project.ProjectDescriptor.HasBackgroundAndSkeleton() ? ColorPalettes.LightGrayTone : ColorPalettes.RedAlt;
				this._outline.Prepare(a);
			}
		}
	}
	internal void SetDepthApproximations(velveMex.IDepthToColorApproximation[] a)
	{
		this._depthApproximations=a;
		this.UpdateColorToDepthMappers();
	}
	/// <summary>
	/// Rebuilt whenever the project or the approximations change; left null when either is missing,
	/// which sends DrawOutlines down its plain-position path.
	/// </summary>
	private void UpdateColorToDepthMappers()
	{
		this._colorToDepthMappers=null;
		if(this._depthApproximations!=null)
		{
			if(this.Project!=null&&this.Project.GetCameras()!=null)
			{
				this._colorToDepthMappers=new velveMex.ISubpixelColorToDepthMapper[this._depthApproximations.Length];
				for(int i=0; i<this._depthApproximations.Length; i++)
				{
					// Approximation i is paired with project camera i, so there must be at least
					// as many cameras as approximations; the same resolution serves as both sensor
					// descriptions.
					var d=new velveMex.SensorCameraInfo(this.Project.GetCameras()[i].ResolutionWidth,this.Project.GetCameras()[i].ResolutionHeight);
					this._colorToDepthMappers[i]=ColorMapperFactory.CreateSubpixelColorToDepthMapper(d,d,this._depthApproximations[i]);
				}
			}
		}
	}
	internal bool IsShowingAllFrames()
	{
		return this._showingAllFrames;
	}
	internal void SetShowingAllFrames(bool a)
	{
		this._showingAllFrames=a;
	}
	private sealed class MarkerLineRenderer:InstanceBufferRenderer
	{
		public MarkerLineRenderer()
		{
			this.UseLighting=true;
		}
		protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
		{
			return MirroredVertexMesh.BuildMirroredVertices();
		}
	}
}
