/*
 * Presents a SceneViewModel through IScenePresenter and lets the user pick a scene file. The
 * constructor binds the view model as DataContext and turns one of its property-change
 * notifications into the sceneChanged event, which callers subscribe to through the add and remove
 * handler methods. The button connected in Connect opens a file dialog and passes the chosen path
 * to LoadSceneFile. LoadSceneFile sets ScenePath only when the file's camera count matches the
 * scene's.
 */
using System;
using System.Windows;

namespace InkColorPicker { public sealed partial class
ScenePage : PageBase, IScenePresenter, System.Windows.Markup.IComponentConnector
{
    private EventHandler sceneChanged;
    private bool contentLoaded;
    private SceneViewModel viewModel;
    internal ScenePage(SceneViewModel model)
    : this()
    {
        SetViewModel(model);
        this.DataContext = viewModel;
        viewModel.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
		    if (args.PropertyName == ResourceStrings4.GetString(-1668444699))
		    {
		        // Copied to a local so the null check and the invocation see the same delegate.
		        EventHandler handler = sceneChanged;
		        if (handler != null) handler(this, EventArgs.Empty);
		    }
		};
    }

    internal SceneViewModel GetViewModel()
    {
        var page = this;
        return page.viewModel;
    }

	private void SetViewModel(SceneViewModel model)
	{
		this.viewModel = model;
	}

	/// <summary>
	/// Always reports no unsaved changes, and Refresh below does nothing.
	/// </summary>
	bool IScenePresenter.HasChanges()
	{
		return false;
	}

	void IScenePresenter.Refresh()
	{
	}

	IScenePresenter IScenePresenter.CreateNavigator()
    {
        return new PagePresenter(GetViewModel());
	}

    bool IScenePresenter.HasScenePath()
    {
        // True once ScenePath is non-empty, for example after LoadSceneFile has accepted a file.
        return !string.IsNullOrEmpty(this.GetViewModel().ScenePath);
    }

    void IScenePresenter.AddSceneChangedHandler(EventHandler handler)
    {
        this.sceneChanged += handler;
    }

    void IScenePresenter.RemoveSceneChangedHandler(EventHandler handler)
    {
        this.sceneChanged -= handler;
    }

	private void LoadSceneFile(string path)
	{
		try
		{
			System.Xml.XPath.XPathDocument document = new System.Xml.XPath.XPathDocument(path);
			System.Collections.Generic.List<evveTix.Optics.Camera> cameras = evveTix.Optics.Camera.Deserialize(document);
			// A file whose camera count differs from the scene's, such as 3 cameras for a 4-camera
			// scene, is rejected, and ScenePath keeps its previous value.
			if (cameras.Count != GetViewModel().Scene.CamerasCount)
				throw new Exception(ResourceStrings4.GetString(-1668445641));
			GetViewModel().ScenePath = path;
		}
		catch(Exception ex)
		{
			// Parse errors and the count mismatch both end in this message box; nothing is
			// rethrown to the caller.
			MessageBox.Show(Window.GetWindow(this), ex.Message, ResourceStrings4.GetString(-1668444536));
		}
	}

    [System.Diagnostics.DebuggerNonUserCode()]
    public void InitializeComponent()
	{
    	if (contentLoaded)
    	    return;
        
        contentLoaded = true;
        var resourceLocator = new System.Uri(ResourceStrings4.GetString(-1668445613), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocator);
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, System.Object target)
	{
    	var id = connectionId;
    	if (id == 1)
            ((System.Windows.Controls.Button)target).Click += delegate(object sender, System.Windows.RoutedEventArgs args)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Title = ResourceStrings4.GetString(-1668444683);
                dialog.RestoreDirectory = true;
                dialog.Filter = ResourceStrings4.GetString(-1668444710);
                dialog.DefaultExt = ResourceStrings4.GetString(-1668445640);
                dialog.CheckFileExists = true;
                var openDialog = dialog;
                var result = openDialog.ShowDialog(Window.GetWindow(this));
                // A null result (dialog dismissed) or false skips loading; only an explicit true
                // passes the file on.
                if (result.HasValue) if (result.Value) this.LoadSceneFile(openDialog.FileName);
            };
        else
            contentLoaded = true;
    }
}}
