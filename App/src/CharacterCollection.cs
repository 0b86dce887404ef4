/*
 * Holds an array of character visualizers and sends each display setting to every actor, while the
 * getters read the first actor's value as the shared one. ApplyDefaults builds a Gaussian model
 * factory from the scene content and then initialises each actor. LoadAppearances disposes the
 * current actors, rebuilds the array at the new size, initialises the new actors and loads one
 * appearance into each. Prepare, Consume and Render pass each frame to the actors in index order.
 */
using System.Collections.Generic;
using System.Linq;
using App.Views;
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;

public sealed class CharacterCollection : RenderableBase, IReadOnlyList<CharacterVisualizer>, IResultSink
{
    /// <summary>
    /// Only Resize replaces this array. The getters read element 0, so they need at least one actor
    /// to be present.
    /// </summary>
    CharacterVisualizer[] _actorList;

    public CharacterCollection()
    {
        // Starts with one actor so the first-element getters have something to read before any
        // appearances are loaded.
        Resize(1);
    }

    public CharacterVisualizer this[int i] => _actorList[i];
    public int Count => _actorList.Length;

    public IEnumerator<CharacterVisualizer> GetEnumerator()
    {
        return ((IEnumerable<CharacterVisualizer>) _actorList).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return _actorList.GetEnumerator();
    }

    public bool ShowBones
    {
        get => _actorList[0].ShowBones;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowBones = value;
        }
    }

    public bool ShowPredictedPose
    {
        get => _actorList[0].ShowPredictedPose;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowPredictedPose = value;
        }
    }

    public bool ShowSkin
    {
        get => _actorList[0].ShowSkin;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowSkin = value;
        }
    }

    public bool ShowLimits
    {
        get => _actorList[0].ShowBoneLimits;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowBoneLimits = value;
        }
    }

    public bool ShowCollisionObjects
    {
        get => _actorList[0].ShowCollisions;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowCollisions = value;
        }
    }

    public bool ShowMassObjects
    {
        get => _actorList[0].ShowCenterOfMass;
        set
        {
            foreach (var actor in _actorList)
                actor.ShowCenterOfMass = value;
        }
    }

    public int CurrentCameraIndex
    {
        get => _actorList[0].CurrentCameraIndex;
        set
        {
            foreach (var actor in _actorList)
                actor.CurrentCameraIndex = value;
        }
    }

    /// <summary>
    /// Every actor's list is cleared first, then each given level is added to all actors. A null
    /// array leaves every list empty, and duplicate levels are added as given.
    /// </summary>
    public void SetVisibleGaussianLevels(int[] vml)
    {
        foreach (var actor in _actorList)
            actor.VisibleGaussianLevels.Clear();
        if (vml != null)
            foreach (var v in vml)
                foreach (var actor in _actorList)
                    actor.VisibleGaussianLevels.Add(v);
    }

    public int GetGaussianLevelCount()
    {
        return _actorList[0].GaussianLevelCount;
    }

    public int GenerationSize
    {
        get;
        set;
    } = 128;

    ReconstructionMode GaussianModelMode { get; set; } = GaussianModelFactory.DefaultPreset;

    GaussianModelFactory _gaussianModelFactory;

    /// <summary>
    /// The mode is stored even while no factory exists, and ApplyDefaults later hands it to the new
    /// factory.
    /// </summary>
    public ReconstructionMode RenderSettings
    {
        get => GaussianModelMode;
        set
        {
            GaussianModelMode = value;
            // The factory stays null until ApplyDefaults has run.
            if (_gaussianModelFactory != null)
                _gaussianModelFactory.SetPreset(value);
        }
    }

    public bool HideGaussianObjectsBasedOnNormals
    {
        get => _actorList[0].HideGaussianObjectsBasedOnNormals;
        set
        {
            foreach (var actor in _actorList)
                actor.HideGaussianObjectsBasedOnNormals = value;
        }
    }

    /// <summary>
    /// Splat scale is read from and written to each actor's StrobeAlpha.
    /// </summary>
    public float GetSplatScale()
    {
        return _actorList[0].StrobeAlpha;
    }

    public void SetSplatScale(float value)
    {
        foreach (var actor in _actorList)
            actor.StrobeAlpha = value;
    }

    public bool GetDepthEnabled()
    {
        return _actorList[0].DepthEnabled;
    }

    public void SetDepthEnabled(bool value)
    {
        foreach (var actor in _actorList)
            actor.DepthEnabled = value;
    }

    public int LevelOfDetail
    {
        get => _actorList[0].LevelOfDetail;
        set
        {
            foreach (var actor in _actorList)
                actor.LevelOfDetail = value;
        }
    }

    public TimelineClip GetStrobeRange()
    {
        return _actorList[0].StrobeRange;
    }

    public void SetStrobeRange(TimelineClip value)
    {
        foreach (var actor in _actorList)
            actor.StrobeRange = value;
    }

    public TimelineClip GetHighlightRange()
    {
        return _actorList[0].SecondaryStrobeRange;
    }

    public void SetHighlightRange(TimelineClip value)
    {
        foreach (var actor in _actorList)
            actor.SecondaryStrobeRange = value;
    }

    public Texture2DBase Background
    {
        get => _actorList[0].Skin.Background;
        set
        {
            foreach (var actor in _actorList)
                actor.Skin.Background = value;
        }
    }

    public Texture2DBase Foreground
    {
        get => _actorList[0].Skin.Foreground;
        set
        {
            foreach (var actor in _actorList)
                actor.Skin.Foreground = value;
        }
    }

    public bool ShowTrajectories
    {
        get => _actorList[0].Trajectory.Show;
        set
        {
            foreach (var a in _actorList)
                a.Trajectory.Show = value;
        }
    }

    public bool ShowStrobe
    {
        get => _actorList[0].SkeletonStrobeVisualizer.showPrimary;
        set
        {
            foreach (var actor in _actorList)
                actor.SkeletonStrobeVisualizer.showPrimary = value;
        }
    }

    public bool ShowExtraStrobe
    {
        get => _actorList[0].SkeletonStrobeVisualizer.showSecondary;
        set
        {
            foreach (var actor in _actorList)
                actor.SkeletonStrobeVisualizer.showSecondary = value;
        }
    }

    public int SkeletonStrobeStep
    {
        get => _actorList[0].SkeletonStrobeVisualizer.frameStep;
        set
        {
            foreach (var actor in _actorList)
                actor.SkeletonStrobeVisualizer.frameStep = value;
        }
    }

    /// <summary>
    /// The base defaults run first. The factory then gets the current preset before any actor is
    /// initialised.
    /// </summary>
    public override void ApplyDefaults(Scene2 cx)
    {
        base.ApplyDefaults(cx);
        var factory = new GaussianModelFactory(cx.Content);
        factory.SetPreset(RenderSettings);
        _gaussianModelFactory = factory;
        LoadContentInternal(cx);
    }

    void LoadContentInternal(Scene2 cx)
    {
        foreach (var a in _actorList)
            a.ApplyDefaults(cx);
    }

    protected override void ReleaseResources()
    {
        UnloadResourcesByActorList();
        DisposableHelper.SafeDispose(_gaussianModelFactory);
        base.ReleaseResources();
    }

    void UnloadResourcesByActorList()
    {
        // Checks both the array and each element for null.
        if (_actorList != null)
        {
            foreach (var actor in _actorList)
                actor?.Dispose();
        }
    }

    /// <summary>
    /// The old actors are disposed before the array is replaced. The new actors take whatever
    /// factory exists at that moment and are initialised with the viewport before their appearances
    /// load.
    /// </summary>
    public void LoadAppearances(
        ActorAppearance[] appearances,
        CharacterViewport dx)
    {
        UnloadResourcesByActorList();
        Resize(appearances.Length);
        LoadContentInternal(dx);
        // Appearance i goes to actor i, so the counts match by construction.
        for (int i = 0; i < appearances.Length; i++)
            _actorList[i].ActorProperties.Load(appearances[i], true);
    }

    void Resize(int actorsCount)
    {
        // One clip is built for each call and assigned as the strobe range of every actor.
        var st = new TimelineClip(ResourceStrings4.GetString(-194607438));
        _actorList = new CharacterVisualizer[actorsCount];
        for (int i = 0; i < actorsCount; i++)
        {
            var actor = new CharacterVisualizer();
            actor.StrobeRange = st;
            // Palettes repeat by index modulo their count: with four palettes, actor 5 would take
            // palette 1.
            var head = ColorPalettes.TriplePalettes[i % ColorPalettes.TriplePalettes.Length];
            actor.BoneBaseColor = head.GetPrimary();
            actor.BoneTopColor = head.GetSecondary();
            actor.JointColor = head.GetTertiary();
            actor.GaussianModelFactory = _gaussianModelFactory;
            _actorList[i] = actor;
        }
    }

    public void RefreshSkins()
    {
        foreach (var actor in _actorList)
            actor.Skin.ApplyAppearance();
    }

    /// <summary>
    /// True if any actor draws bones; an empty array gives false.
    /// </summary>
    public bool AnyFlagged() => _actorList.Any(l => l.RenderBones);

    public void SetAllFlagged(bool value)
    {
        foreach (var a in _actorList)
            a.RenderBones = value;
    }

    public override void Render(Scene2 cx)
    {
        for (int i = 0; i < Count; i++)
            _actorList[i].Render(cx);
    }

    public override void Prepare(Scene2 cx)
    {
        for (int i = 0; i < Count; i++)
            _actorList[i].Prepare(cx);
    }

    public void Consume(Scene2 cx)
    {
        for (int i = 0; i < Count; i++)
            _actorList[i].Consume(cx);
    }

    /// <summary>
    /// Each actor gets the same overlay flag and marker height.
    /// </summary>
    public void ConfigureBoundingRect(bool show, float height)
    {
        for (int i = 0; i < Count; i++)
        {
            _actorList[i].BoundingRectVisualizer.ShowOverlay = show;
            _actorList[i].BoundingRectVisualizer.SetMarkerSize(height);
        }
    }
}
