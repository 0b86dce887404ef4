/*
 * Describes one graphics adapter as an immutable record: its id, the adapter object, a display
 * name, the names of its attached monitors, and flags for default, compatible and integrated. The
 * constructor fixes every value and the properties only read them.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX.Toolkit.Graphics;

namespace evveTix.SharpDXIntegration
{
	public sealed class GpuInfo
	{
		private readonly string _id;
		private readonly GraphicsAdapter _adapter;
		private readonly bool _isDefault;
		private readonly bool _isCompatible;
		private readonly bool _isIntegrated;
		private readonly string _name;
		private readonly string[] _monitorNames;

		public GpuInfo(string id, GraphicsAdapter adapter, string name, string[] monitorNames, bool isDefault, bool isCompatible, bool isIntegrated)
		{
			_id = id;
			_adapter = adapter;
			_name = name;
			// Taking a copy means later edits to the caller's array do not show up in
			// MonitorNames; a null array throws here.
			_monitorNames = monitorNames.ToArray();
			_isDefault = isDefault;
			_isCompatible = isCompatible;
			_isIntegrated = isIntegrated;
		}

		public string Id
		{
			get { return _id; }
		}

		public GraphicsAdapter Adapter
		{
			get { return _adapter; }
		}

		public bool IsDefault
		{
			get { return _isDefault; }
		}

		public bool IsCompatible
		{
			get { return _isCompatible; }
		}

		public bool IsIntegrated
		{
			get { return _isIntegrated; }
		}

		public string Name
		{
			get { return _name; }
		}

		public IReadOnlyCollection<string> MonitorNames
		{
			get { return _monitorNames; }
		}
	}
}
