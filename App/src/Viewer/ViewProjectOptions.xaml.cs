/*
 * Page that holds a CameraModel and completes its scene step. The user can browse for a scene
 * file, or the first matching file beside the document is tried once automatically. LoadScene
 * stores the path in ScenePath only if the file parses and its camera count matches the model's.
 * Through IPanelHost it reports readiness as a nonempty ScenePath and forwards a change of one
 * model property to subscribers of _stateChanged. It also lazily builds the following panel,
 * choosing between two trackers by IsMultiPersonTrackingAvailable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.XPath;
using evveTix.Optics;
using Microsoft.Win32;

namespace Viewer
{
	/// <summary>
	/// <para>Логика взаимодействия для ViewProjectOptions.xaml</para>
	/// </summary>
	public sealed partial class ViewProjectOptions : PageBase, IPanelHost
	{
		private bool _sceneSearched;

		string IPanelHost.__n911f84297c4fece43f0867b7()
		{
			return ResourceStrings4.GetString(1188202839);
		}

		bool IPanelHost.__n69598e7c46d30a278f600001()
		{
			return false;
		}

		void IPanelHost.__ndb22cc46f73736e2d037fd1a()
		{
			// Runs at most once per page, and never when a scene path is already set.
			if (_sceneSearched || !string.IsNullOrEmpty(Document().ScenePath))
			{
				return;
			}

			_sceneSearched = true;

			string directory = System.IO.Path.GetDirectoryName(Document().ftv);

			string[] files;
			// Any failure while listing the directory ends the search silently and leaves
			// ScenePath empty.
			try
			{
				files = System.IO.Directory.GetFiles(directory, ResourceStrings4.GetString(1188202281));
			}
			catch
			{
				return;
			}

			if (files.Length > 0)
			{
				// No errors are shown for this automatic attempt; a file that fails to load is
				// simply ignored.
				LoadScene(files[0], false);
			}
		}

		private IPanelHost _nextPanel;

		IPanelHost IPanelHost.__n213f4e303d6bc9a26589d593()
		{
			// Created once and cached, so a later change to IsMultiPersonTrackingAvailable does
			// not swap the tracker.
			if (_nextPanel == null)
			{
				_nextPanel = !Document().IsMultiPersonTrackingAvailable ? new SinglePersonTracker(Document()) : new dje_qAHZ7PA8DAPX3YFN2ET2H7A9TPUQ84Z2J4RJ64WHYUWKLBAR48FRT95AXPJ2HMUEYBACMUMMZSDFAMA4CNUPZWLDD82B75QVTB4NDKFA_ejd(Document());
			}

			return _nextPanel;
		}

		bool IPanelHost.__n79cbc5529b28ca1331ef6fb5()
		{
			return !string.IsNullOrEmpty(Document().ScenePath);
		}

		private System.EventHandler _stateChanged;

		void IPanelHost.__nb659383b05e6dc044c25180f(System.EventHandler handler)
		{
			_stateChanged += handler;
		}

		void IPanelHost.__ncfa6e8081a9fda3be9e28a95(System.EventHandler handler)
		{
			_stateChanged -= handler;
		}

		void IPanelHost.__n1b9e7369761dcbf4072df0e2()
		{
		}

		private CameraModel _document;
		internal ViewProjectOptions(CameraModel document) : this()
		{
			// The document is stored first because the subscription below reaches it through
			// Document().
			SetDocument(document);
			DataContext = document;
			Document().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler((object sender, System.ComponentModel.PropertyChangedEventArgs args) =>
			{
				if (args.PropertyName == ResourceStrings4.GetString(1188202265))
				{
				// Copied to a local so that an unsubscribe between the check and the call cannot
				// leave it null.
				System.EventHandler handler = this._stateChanged;
				if (handler != null)
				{
					handler.Invoke(this, System.EventArgs.Empty);
				}
			}
			});
		}

		internal CameraModel Document()
		{
			return _document;
		}

		void SetDocument(CameraModel document)
		{
			_document = document;
		}

		private void OnBrowseSceneClick(object sender, RoutedEventArgs e)
		{
			SceneFileDialog dialog = new SceneFileDialog();
			dialog.Title = ResourceStrings4.GetString(1188202299);
			dialog.eeu(string.Format(ResourceStrings4.GetString(1188202316), ResourceStrings4.GetString(1188202346)));
			dialog.eew(ResourceStrings4.GetString(1188202346));
			SceneFileDialog openedDialog = dialog;
			bool? result;
			using (openedDialog)
			{
				result = openedDialog.eex(Window.GetWindow(this));
			}

			bool? accepted = result;
			// Loads only on an explicit true result; false or null leaves the scene unchanged.
			if (accepted.GetValueOrDefault() && accepted.HasValue)
			{
				LoadScene(openedDialog.eer(), true);
			}
		}

		private void LoadScene(string path, bool showErrors)
		{
			try
			{
				XPathDocument document;
				// DTDs are rejected and no resolver is set, so the reader fetches no external
				// resources while parsing.
				using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					document = new XPathDocument(reader);
				}
				List<Camera> cameras = Camera.Deserialize(document);
				// Only the camera count is checked. The thrown exception lands in the catch below,
				// so a count mismatch is reported the same way as a parse error.
				if (cameras.Count != Document().ftw.CamerasCount)
				{
					throw new Exception(ResourceStrings4.GetString(1188202363));
				}
			}
			catch (Exception ex)
			{
				if (showErrors)
				{
					MessageBox.Show(Window.GetWindow(this), string.Format(ResourceStrings4.GetString(1188202455), ex.Message), ResourceStrings4.GetString(1188202299));
				}

				return;
			}

			// Reached only on success; setting ScenePath also makes the readiness check pass.
			Document().ScenePath = path;
		}
	}
}
