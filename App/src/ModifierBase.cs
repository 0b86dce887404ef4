using System;
using System.Collections.Generic;
using System.Diagnostics;
using evveTix.CharacterAnimation;
using SharpDX;

public abstract class ModifierBase
{
    private AnimationLayer root;
    private DisposableBase timeline;
    private Action completed;
    private int generationSize;
    private int index;

    public abstract void Update();

    public AnimationLayer GetRoot()
    {
        return root;
    }

    protected void SetRoot(AnimationLayer value)
    {
        root = value;
    }

    public DisposableBase GetTimeline()
    {
        return timeline;
    }

    protected void SetTimeline(DisposableBase value)
    {
        timeline = value;
    }

    public Action GetCompleted()
    {
        return completed;
    }

    protected void SetCompleted(Action value)
    {
        completed = value;
    }

    public int GenerationSize { get => generationSize; set => generationSize = value; }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public virtual void Refresh()
    {
        GetRoot().Render();
    }

    public virtual void RefreshAndUpdate()
    {
        Refresh();
        Update();
    }
}

internal sealed class Pair7<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 first;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 second;

    [DebuggerHidden]
    public Pair7(T0 first, T1 second)
    {
        this.first = first;
        this.second = second;
    }

    public T0 GetFirst()
    {
        T0 result = this.first;
        return result;
    }

    public T1 GetSecond()
    {
        return this.second;
    }

    [DebuggerHidden]
    public override bool Equals(object other)
    {
        var second = other as Pair7<T0, T1>;
        if (object.ReferenceEquals(this, second))
        {
            return true;
        }
        if (!object.ReferenceEquals(second, null) && EqualityComparer<T0>.Default.Equals(first, second.first))
        {
            return EqualityComparer<T1>.Default.Equals(this.second, second.second);
        }
        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        return (((-1317969448 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second));
    }

    [DebuggerHidden]
    public override string ToString()
    {
        return string.Format("{{ {0}, {1} }}", new object[] { ((this.first == null) ? null : this.first.ToString()), ((this.second == null) ? null : this.second.ToString()) });
    }
}

public sealed class ActorColorModifier : AppearanceCostModel
{
    private bool colorHands;

    public ActorColorModifier(bool colorHands, bool showProgress = false)
    {
        this.colorHands = colorHands;
        ShowProgress = showProgress;
    }

    public override int GetOutputCount()
    {
        return Math.Max(16, base.GetOutputCount() / 2);
    }

    protected override void ApplyAppearance(Color col, ActorAppearance appearance)
    {
        appearance.HeadColor = col;

        if (appearance.ClothingModel == ClothingModel.TShirt)
        {
            appearance.ArmsColor = appearance.HeadColor;
            if (colorHands)
            {
                appearance.HandsColor = appearance.HeadColor;
            }
        }
    }

    public override void OnPoseApplied(ActorAppearance actorApp)
    {
        if (colorHands)
        {
            actorApp.HandsColor = actorApp.HeadColor;
        }
    }
}
