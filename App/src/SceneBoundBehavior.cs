/*
 * Base for behaviors tied to a scene view. AttachDocument stores the view and lets the subclass
 * react. Attach marks the behavior attached and subscribes to the scene's PropertyChanged, and
 * Detach undoes both. One property name triggers a detach followed by an attach, while another
 * calls the OnSelectionChanged hook. AttachDocument must come before Attach, because GetScene
 * reads the scene through the stored view.
 */
using System.Text;
using System.Windows;
using System.ComponentModel;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Graphics;
using Character3D = evveTix.CharacterAnimation.Character3D;

internal abstract class SceneBoundBehavior
{
    private ISceneView sceneView;
    private bool isAttached;

    protected abstract void OnDocumentChanged();
    public abstract bool CanAcceptItem(OverlayRules item);
    public abstract void AddItem(OverlayRules item);
    public abstract void RemoveItem(OverlayRules item);
    public abstract bool CanRemoveItem(OverlayRules item);
    public abstract bool HandleMouseWheel(OverlayRules item);

    protected ISceneView GetDocument()
    {
        return sceneView;
    }

    private void SetDocument(ISceneView value)
    {
        sceneView = value;
    }

    protected Character3D GetCharacter()
    {
        return GetScene().Character3D;
    }

    protected CharacterViewport GetScene()
    {
        return GetDocument().Scene;
    }

    protected static Vector3 DoubleCross(Vector3 a, Vector3 b)
    {
        // Returns b × (a × b), which equals a(b·b) − b(a·b). For a=(1,1,0) and b=(1,0,0), a×b is
        // (0,0,−1) and the result is (0,1,0), the part of a perpendicular to b.
        return Vector3.Cross(b, Vector3.Cross(a, b));
    }
		
	public void AttachDocument(ISceneView view)
	{
		SetDocument(view);
		OnDocumentChanged();
	}

	public bool IsAttached()
	{
		return isAttached;
	}
		
	private void SetAttached(bool value)
	{
		isAttached = value;
	}
		
	public virtual void Attach()
	{
		SetAttached(true);
		GetScene().PropertyChanged += Scene_PropertyChanged;
	}
		
	public virtual void Detach()
	{
		// The handler is removed from whatever GetScene returns at this moment.
		GetScene().PropertyChanged -= Scene_PropertyChanged;
		SetAttached(false);
	}

	private void Scene_PropertyChanged(
		object sender,
		PropertyChangedEventArgs e)
	{
		string propertyName = e.PropertyName;
		if (propertyName == ResourceStrings4.GetString(-194567937))
		{
			// Returning here keeps a reattach from also running the selection hook for the same
			// event.
			Reattach();
			return;
		}
		if (propertyName == ResourceStrings4.GetString(-194567383))
		{
			OnSelectionChanged();
		}
	}
		
	/// <summary>
	/// Re-subscribes to whatever scene GetScene returns after the change.
	/// </summary>
	protected virtual void Reattach()
	{
		Detach();
		Attach();
	}
		
	protected virtual void OnSelectionChanged()
	{
	}
		
	protected bool IsSelectedBoneOwned()
	{
		if (GetScene().SelectedBone == null)
		{
			return false;
		}
		// Compares by reference, so only a bone on this exact character instance counts.
		return object.ReferenceEquals(GetScene().SelectedBone.Character, GetCharacter());
	}
}
