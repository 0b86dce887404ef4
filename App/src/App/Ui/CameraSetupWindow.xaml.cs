/*
 * Turns enum values into display text taken from their Description attribute, for WPF bindings and
 * item lists, and drives two pieces of UI. A dropdown panel passes option clicks to its bound
 * ColumnOption and closes its popup once the mouse is over none of its three parts. The camera
 * setup window acts as an ICameraSession over an ActorViewModel. It loads a camera scene XML,
 * either picked by the user or the first *.xml file found in the folder of the document's loc
 * path, and stores its path in ScenePath only when the camera count matches. It also relays
 * MultiPersonTrackingExists changes to subscribers and builds its inner session on first request.
 */
using evveTix.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.Xml.XPath;
namespace App.Ui
{
	/// <summary>
	/// One-way converter: ConvertBack always throws NotSupportedException.
	/// </summary>
	public sealed class EnumDescriptionConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Strings pass through unchanged, so bound text needs no enum lookup; any other
			// non-null value that is not an enum makes GetDescription throw.
			if (value is string)
			{
				return value;
			}
			return GetDescription(value);
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}

		public static System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<TEnum, string>> GetEnumItems<TEnum>() where TEnum : struct
		{
			EnumDescriptionConverter.EnumValuePairer<TEnum> pairer = new EnumDescriptionConverter.EnumValuePairer<TEnum>();
			pairer.EnumType = typeof(TEnum);
			if (!pairer.EnumType.IsEnum) throw new System.NotSupportedException();
			// Pairs each value from Enum.GetValues with its description, giving a list ready to
			// use as combo box items; a non-enum TEnum is rejected before any values are read.
			return System.Linq.Enumerable.ToList<System.Collections.Generic.KeyValuePair<TEnum, string>>(System.Linq.Enumerable.Select<TEnum, System.Collections.Generic.KeyValuePair<TEnum, string>>(System.Linq.Enumerable.Cast<TEnum>(System.Enum.GetValues(typeof(TEnum))), new System.Func<TEnum, System.Collections.Generic.KeyValuePair<TEnum, string>>(pairer.ToPair)));
		}

		/// <summary>
		/// Like GetEnumItems, but keeps the caller's values in their given order, duplicates
		/// included.
		/// </summary>
		public static System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<TEnum, string>> GetEnumItemsFrom<TEnum>(System.Collections.Generic.IEnumerable<TEnum> values) where TEnum : struct
		{
			EnumDescriptionConverter.EnumDescriptionMapper<TEnum> mapper = new EnumDescriptionConverter.EnumDescriptionMapper<TEnum>();
			mapper.EnumType = typeof(TEnum);
			if (!mapper.EnumType.IsEnum) {
				throw new System.NotSupportedException();
			}
			return System.Linq.Enumerable.ToList<System.Collections.Generic.KeyValuePair<TEnum, string>>(System.Linq.Enumerable.Select<TEnum, System.Collections.Generic.KeyValuePair<TEnum, string>>(values, new System.Func<TEnum, System.Collections.Generic.KeyValuePair<TEnum, string>>(mapper.ToPair)));
		}

		/// <summary>
		/// Null yields null, and a value that is not an enum throws NotSupportedException.
		/// </summary>
		public static string GetDescription(object value)
		{
			if (value == null) {
				return null;
			}
			System.Type type = value.GetType();
			if (!type.IsEnum) {
				throw new System.NotSupportedException();
			}
			return GetFieldDescription(type, value);
		}

		/// <summary>
		/// Finds the field by the value's name: a member marked [Description("Front camera")]
		/// yields "Front camera", and one without the attribute yields its own field name.
		/// </summary>
		private static string GetFieldDescription(System.Type enumType, object value)
		{
			System.Reflection.FieldInfo field = enumType.GetField(value.ToString());
			System.ComponentModel.DescriptionAttribute attribute = (System.ComponentModel.DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
			if (attribute == null) {
				return field.Name;
			}
			return attribute.Description;
		}

		/// <summary>
		/// Carries the enum type into the Select delegate; it behaves the same as EnumValuePairer
		/// below.
		/// </summary>
		private sealed class EnumDescriptionMapper<T0> where T0 : struct
		{
			public System.Type EnumType;

			public System.Collections.Generic.KeyValuePair<T0, string> ToPair(T0 value)
			{
				return new System.Collections.Generic.KeyValuePair<T0, string>(value, EnumDescriptionConverter.GetFieldDescription(this.EnumType, value));
			}
		}

		private sealed class EnumValuePairer<T0> where T0 : struct
		{
			public System.Type EnumType;

			public System.Collections.Generic.KeyValuePair<T0, string> ToPair(T0 value)
			{
				return new System.Collections.Generic.KeyValuePair<T0, string>(value, EnumDescriptionConverter.GetFieldDescription(this.EnumType, value));
			}
		}
	}
}
namespace App.Ui
{
	public sealed partial class DropDownPanel : System.Windows.Controls.UserControl
	{
		private void OnOptionClick(object sender, System.Windows.RoutedEventArgs e)
		{
			ColumnOption option = this.DataContext as ColumnOption;
			if (option == null) {
				return;
			}
			option.cby();
		}

		/// <summary>
		/// The popup stays open while the mouse is over the popup, the hover area or the toggle,
		/// and closes only after leaving all three.
		/// </summary>
		private void ClosePopupOnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.MenuPopup.IsMouseOver) {
				return;
			}
			if (this.HoverRectangle.IsMouseOver) {
				return;
			}
			if (this.ToggleSwitch.IsMouseOver) {
				return;
			}
			this.MenuPopup.IsOpen = false;
			// Unchecks the toggle as well, so its state matches the closed popup.
			this.ToggleSwitch.IsChecked = new bool? (default(bool));
		}
	}
}
namespace App.Ui
{
	public sealed partial class CameraSetupWindow : ComponentWindowBase, ICameraSession
	{
		/// <summary>
		/// Set when the folder search starts, so the automatic scene lookup runs at most once per
		/// window, even if it finds nothing.
		/// </summary>
		private bool sceneSearched;

		private ICameraSession session;

		/// <summary>
		/// Backing delegate for the subscribe and unsubscribe members below; it is raised when the
		/// document reports a MultiPersonTrackingExists change.
		/// </summary>
		private System.EventHandler sessionChanged;

		private ActorViewModel document;

		/// <summary>
		/// Stores the view model before subscribing, because OnDocumentPropertyChanged and the
		/// session members read it through GetDocument.
		/// </summary>
		internal CameraSetupWindow(ActorViewModel viewModel) : this()
		{
			this.SetDocument(viewModel);
			this.DataContext = viewModel;
			this.GetDocument().PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnDocumentPropertyChanged);
		}

		private void OnDocumentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MultiPersonTrackingExists") {
				System.EventHandler handler = this.sessionChanged;
				if (handler != null) {
					handler(this, System.EventArgs.Empty);
				}
			}
		}

		internal ActorViewModel GetDocument()
		{
			return this.document;
		}

		private void SetDocument(ActorViewModel value)
		{
			this.document = value;
		}

		string ICameraSession.__ndce7f54ad49b93eb540254ca()
		{
			return "";
		}

		bool ICameraSession.__n2053503b69385043281742ce()
		{
			return false;
		}

		void ICameraSession.__nc12a7fd138a37fb82bc26827()
		{
			// Skips the search when a scene path is already set or a search has already run.
			if (this.sceneSearched || !string.IsNullOrEmpty(this.GetDocument().ScenePath)) {
				return;
			}
			this.sceneSearched = true;
			string directoryName = System.IO.Path.GetDirectoryName(this.GetDocument().loc);
			string[] files;
			try {
				files = System.IO.Directory.GetFiles(directoryName, "*.xml");
			} catch {
				return;
			}
			// Only the first match in Directory.GetFiles order is tried, with errors hidden; if
			// loading fails, ScenePath stays empty.
			if (files.Length > 0) {
				this.LoadScene(files[0], false);
			}
		}

		ICameraSession ICameraSession.__nb55fb8bdf5a19bc3ac1e37ee()
		{
			if (this.session == null) {
				// Created once and cached; the type chosen depends on
				// IsMultiPersonTrackingAvailable at that moment, and later changes to it do not
				// replace the session.
				this.session = ((!this.GetDocument().IsMultiPersonTrackingAvailable) ? ((ICameraSession)new dje_qM9D9GLXJXNFUYP7JZZST2VPVFK5MK9LLWB5KLWUXEHN78YCAAC5EW9SU5TBAPTS6UJ9W7YS76U5ZNP4H3BP9HAM73DR9AAXNLT9V44Z_ejd(this.GetDocument())) : ((ICameraSession)new ExportWindow(this.GetDocument())));
			}
			return this.session;
		}

		bool ICameraSession.__n6786925c3ea0fb4544870277()
		{
			return !string.IsNullOrEmpty(this.GetDocument().ScenePath);
		}

		void ICameraSession.__nee2a4a445c09561574999465(System.EventHandler handler)
		{
			this.sessionChanged = (System.EventHandler)System.Delegate.Combine(this.sessionChanged, handler);
		}

		void ICameraSession.__n7e3ced205b814951d942de5b(System.EventHandler handler)
		{
			this.sessionChanged = (System.EventHandler)System.Delegate.Remove(this.sessionChanged, handler);
		}

		void ICameraSession.__na74117a769b82995b96f9342()
		{
		}

		private void OnBrowseClick(object sender, System.Windows.RoutedEventArgs e)
		{
			FileDialog dialog = new FileDialog();
			dialog.Title = "Select Project XML File";
			dialog.kwi(string.Format("With the {0} you can compute detailed mesh representing participant movements in time", "*.xml"));
			dialog.kwk("*.xml");
			bool? result;
			using (dialog)
			{
				result = dialog.kwl(System.Windows.Window.GetWindow(this));
			}
			// Only a true dialog result loads a file; false or null (cancel) does nothing. The
			// chosen path is read after the dialog has been disposed.
			if (result.GetValueOrDefault() && result.HasValue) {
				this.LoadScene(dialog.kwf(), true);
			}
		}

		/// <summary>
		/// Parses the file, deserializes its cameras and checks their count against the document's
		/// CamerasCount. Any failure, including a mismatch, leaves ScenePath unchanged: for
		/// example, 3 cameras in the XML against 4 in the sequence throws, and with showErrors the
		/// message is shown.
		/// </summary>
		private void LoadScene(string path, bool showErrors)
		{
			try {
				XPathDocument scene;
				// DTDs are ignored and no resolver is set, so external references in the file are
				// not fetched.
				XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (XmlReader reader = XmlReader.Create(path, settings))
				{
					scene = new XPathDocument(reader);
				}
				System.Collections.Generic.List<evveTix.Optics.Camera> list = evveTix.Optics.Camera.Deserialize(scene);
				if (list.Count != this.GetDocument().lod.CamerasCount) {
					throw new System.Exception("Number of cameras in depth sensor XML is different from that in the sequence file");
				}
			} catch (System.Exception ex) {
				if (showErrors) {
					Dialogs.dmy(System.Windows.Window.GetWindow(this), "Select Project XML File", string.Format("Error occurred while constructing a scene from selected file:\n{0}", ex.Message));
				}
				return;
			}
			// Reached only when parsing and the count check both succeed.
			this.GetDocument().ScenePath = path;
		}
	}
}
