/*
 * Holds a document model that is read from and written to XML. The XmlReader constructor checks
 * the root element name, reads the title and version attributes, then hands each known child
 * section to a reader method that appends to one list. WriteXml emits the same sections in the
 * same order as that section map. IndexMarker links a marker's node tree to bindings and sheets in
 * four passes. First it fills the two node dictionaries, then attaches nodes to binding data, then
 * applies per-channel and per-material sources to sheet handlers, and finally calls Prepare on
 * those handlers.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal sealed class Project2 : XmlSerializable
{
	private string title;
	private string version;
	private ColladaAsset options;
	private StringElement extras;

	private readonly IList<ElementNode> items = new List<ElementNode>();
	private readonly IList<XmlNamedElement> groups = new List<XmlNamedElement>();
	private readonly IList<NamedXmlElement> sheets = new List<NamedXmlElement>();
	private readonly IList<NamedElement> bindings = new List<NamedElement>();
	private readonly IList<ConfigSection> variables = new List<ConfigSection>();
	public readonly List<NamedRecord> layers = new List<NamedRecord>();
	public readonly List<SceneElement> sources = new List<SceneElement>();
	private readonly IList<NamedGroup> markers = new List<NamedGroup>();
	/// <summary>
	/// Filled only by IndexNodes, with keys made of a fixed resource-string prefix plus the node's
	/// kind. Nothing in this class removes entries, so nodes indexed by an earlier IndexMarker call
	/// stay here.
	/// </summary>
	private Dictionary<string, SceneNode2> nodesByKey = new Dictionary<string, SceneNode2>();
	/// <summary>
	/// Keyed by the node's identifier, or by its Name when the identifier is null; the first node
	/// seen for a key is kept.
	/// </summary>
	private Dictionary<string, SceneNode2> nodesById = new Dictionary<string, SceneNode2>();

	/// <summary>
	/// Sets default version and title and a fresh ColladaAsset, so GetOptions is non-null even when
	/// the XML has no options section.
	/// </summary>
	public Project2()
	{
		this.SetVersion(ResourceStrings4.GetString(-194549924));
		this.SetTitle(ResourceStrings4.GetString(-194549912));
		this.SetOptions(new ColladaAsset());
	}
	/// <summary>
	/// Chains to this(), so the defaults hold until the root's attributes or sections replace them.
	/// </summary>
	public Project2(XmlReader reader) : this()
	{
		if (reader == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194549861));
		// Moves past any non-element nodes before the root; running out of input first throws
		// XmlException.
		while (reader.NodeType != XmlNodeType.Element)
			if (!reader.Read()) throw new XmlException();
		if (reader.NodeType != XmlNodeType.Element || reader.Name != ResourceStrings4.GetString(-194549866))
			throw new XmlException(String.Format(ResourceStrings4.GetString(-194549852), ResourceStrings4.GetString(-194549866)));

		this.SetTitle(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549805), false));
		this.SetVersion(XmlSerializable.ReadOptionalAttribute(reader, ResourceStrings4.GetString(-194549777), false));
		// An empty root has no sections, so every list stays empty and the reader is left on the
		// root element itself rather than past it.
		if (reader.IsEmptyElement) return;
		// Each section name maps to the reader method that fills its field; the lambdas capture
		// this reader, so each section is consumed in place.
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194550520), () => this.SetOptions(new ColladaAsset(reader)) },
			{ ResourceStrings4.GetString(-194549763), () => this.ReadItems(reader) },
			{ ResourceStrings4.GetString(-194550266), () => this.ReadGroups(reader) },
			{ ResourceStrings4.GetString(-194550228), () => this.ReadVariables(reader) },
			{ ResourceStrings4.GetString(-194550223), () => this.ReadLayers(reader) },
			{ ResourceStrings4.GetString(-194550201), () => this.ReadSources(reader) },
			{ ResourceStrings4.GetString(-194550161), () => this.ReadSheets(reader) },
			{ ResourceStrings4.GetString(-194550136), () => this.ReadBindings(reader) },
			{ ResourceStrings4.GetString(-194550126), () => this.ReadMarkers(reader) },
			{ ResourceStrings4.GetString(-194550082), () => this.ReadExtras(reader) }
		});
		reader.Skip();
	}

	/// <summary>
	/// Indexing must come first because AttachNode and FindNode read the node dictionaries.
	/// ApplyValues then sets handler sources, and ClearNodes runs Prepare on the same handlers
	/// last.
	/// </summary>
	public void IndexMarker(NamedGroup marker)
	{
		this.IndexNodes(marker.GetItems());
		this.AttachNodes(marker.GetItems());
		this.ApplyValues(marker.GetItems());
		this.ClearNodes(marker.GetItems());
	}

	/// <summary>
	/// Walks the tree depth-first. When a channel has items, each item's text names a target node,
	/// and the channel's binding is attached to that node; two items mean two AttachNode calls with
	/// one binding and two targets. A channel with no items attaches its binding to the node that
	/// owns it.
	/// </summary>
	void AttachNodes(IList<SceneNode2> nodes)
	{
		foreach (SceneNode2 node in nodes)
		{
			foreach (ProfileCollection channel in node.Channels)
			{
				if (channel.items.Count > 0)
				{
					foreach (XmlStringValue item in channel.items)
					{
						NamedElement binding = this.FindBinding(channel.GetName());
						SceneNode2 target = this.FindNode(item.GetText());
						this.AttachNode(binding, target);
					}
				}
				else
				{
					NamedElement binding = this.FindBinding(channel.GetName());

					this.AttachNode(binding, node);
				}
			}
			this.AttachNodes(node.GetChildren());
		}
	}
	/// <summary>
	/// Follows the same traversal as AttachNodes. For a channel with items, the same binding and
	/// settings are applied once per item, so three items give three identical applications. Each
	/// material's value names a sheet, and its part is applied to that sheet's handlers.
	/// </summary>
	void ApplyValues(IList<SceneNode2> nodes)
	{
		foreach (SceneNode2 node in nodes)
		{
			foreach (ProfileCollection channel in node.Channels)
			{
				if (channel.items.Count > 0)
				{
					foreach (XmlStringValue item in channel.items)
					{
						NamedElement binding = this.FindBinding(channel.GetName());
						this.ApplyBindingValue(binding, channel.GetSettings());
					}
				}
				else
				{
					NamedElement binding = this.FindBinding(channel.GetName());
					this.ApplyBindingValue(binding, channel.GetSettings());
				}
			}
			foreach (XmlDocumentItem material in node.Materials)
			{
				NamedXmlElement sheet = NamedXmlElement.FindByKey(this.sheets, material.GetValue());
				this.ApplySheetValue(sheet, material.GetPart());
			}
			this.ApplyValues(node.GetChildren());
		}
	}

	/// <summary>
	/// The Dictionary indexer throws KeyNotFoundException for an unknown key, and the key must
	/// already carry the prefix IndexNodes adds.
	/// </summary>
	public SceneNode2 FindNode(String key)
	{
		return this.nodesByKey[key];
	}
	/// <summary>
	/// A linear search that returns the first binding whose type name, after the fixed prefix,
	/// equals the key. A binding typed Arm matches only the prefix followed by Arm. Null is
	/// returned when nothing matches.
	/// </summary>
	public NamedElement FindBinding(String key)
	{
		foreach (NamedElement binding in this.GetBindings())
			if (key == ResourceStrings4.GetString(-194566019) + binding.GetTypeName()) return binding;
		return null;
	}
	/// <summary>
	/// Does nothing unless the binding has data and a sheet is keyed by that data's type name.
	/// Slots are filled from Prefixes through nodesByKey when Prefixes is set, otherwise from Names
	/// through nodesById. The transform is then applied for the node, and the data is bound to
	/// every handler of the sheet.
	/// </summary>
	public void AttachNode(NamedElement binding, SceneNode2 node)
	{
		if (binding.Data != null)
		{
			NamedXmlElement sheet = NamedXmlElement.FindByKey(this.GetSheets(), binding.Data.GetTypeName());
			if (sheet != null)
			{
				if (binding.Data.geometry.Prefixes != null)
				{
					// Slots is indexed in step with Prefixes, so it must be at least as long.
					for (int i = 0; i < binding.Data.geometry.Prefixes.Length; i++)
						binding.Data.geometry.Slots[i] = this.nodesByKey[binding.Data.geometry.Prefixes[i]];
				}
				else if (binding.Data.geometry.Names != null)
				{
					for (int i = 0; i < binding.Data.geometry.Names.Length; i++)
						binding.Data.geometry.Slots[i] = this.nodesById[binding.Data.geometry.Names[i]];
				}
				// Runs after the slots are filled, so the transform sees the resolved nodes.
				binding.Data.ApplyTransform(node);
				foreach (XmlMeshBase mesh in sheet.Child.GetHandlers())
					mesh.Bind(binding.Data);
			}
		}
	}
	/// <summary>
	/// Resolves the sheet from the binding data's type name, as AttachNode does; with no data or no
	/// sheet it changes nothing.
	/// </summary>
	public void ApplyBindingValue(NamedElement binding, XmlPart part)
	{
		if (binding.Data != null)
		{
			var sheet = NamedXmlElement.FindByKey(this.GetSheets(), binding.Data.GetTypeName());
			if (sheet != null)
				ApplySheetValue(sheet, part);
		}
	}
	public void ApplySheetValue(NamedXmlElement sheet, XmlPart part)
	{
		if (sheet != null)
		{
			foreach (var mesh in sheet.Child.GetHandlers())
				this.ApplyChannelValue(mesh, part);
		}
	}
	/// <summary>
	/// Every mapping whose label equals the handler's label replaces Source, so the last match
	/// wins. A null part leaves Source untouched.
	/// </summary>
	public void ApplyChannelValue(XmlMeshBase mesh, XmlPart part)
	{
		if (part != null)
		{
			foreach (ListItem mapping in part.Items)
			{
				if (mesh.GetLabel() == mapping.GetLabel())
				{
					mesh.Source = ResolveSource(mapping.GetSourceName());
				}
			}
		}
	}

	/// <summary>
	/// Finds the source by name, and its child's text then names a layer record. Each child of that
	/// record with settings, details and a detail child is then checked. If a first entry is
	/// present, its text is a joint name looked up, with the prefix, among the variables. Otherwise
	/// a second entry supplies a tint. Later children overwrite earlier results. The source is
	/// returned even when nothing is set, and null when no source has that name.
	/// </summary>
	public SceneElement ResolveSource(string nameInAsset)
	{
		var surface = SceneElement.FindByKey(sources, nameInAsset);
		if (surface != null && surface.GetChild() != null)
		{
			var meshAsset = NamedRecord.FindByKey(layers, surface.GetChild().GetText());
			if (meshAsset != null)
			{
				foreach (var surfaceMesh in meshAsset.Children)
				{
					if (surfaceMesh.GetSettings() == null) continue;
					if (surfaceMesh.GetSettings().GetDetails() == null || surfaceMesh.GetSettings().GetDetails().GetChild() == null)
						continue;
					if (surfaceMesh.GetSettings().GetDetails().GetChild().GetFirst() != null)
					{
						var jointName = surfaceMesh.GetSettings().GetDetails().GetChild().GetFirst().GetText();
						// A variable keyed by prefix plus joint name copies its texture onto the
						// source directly.
						var mat = ConfigSection.FindByKey(variables, ResourceStrings4.GetString(-194566019) + jointName);
						if (mat != null)
							this.SetSourceValue(surface, mat);
						else
						{
							// Failing that, two hops are taken: the joint's entry names a second
							// entry through its settings content. That second entry's options
							// content gives the variable name. A null lookup leaves the texture
							// unchanged.
							var vert = surfaceMesh.FindEntry(jointName);
							if (vert != null && vert.GetSettings() != null && vert.GetSettings().GetContent() != null)
							{
								var jointName2 = vert.GetSettings().GetContent().GetText();
								var vert2 = surfaceMesh.FindEntry(jointName2);
								if (vert2 != null && vert2.GetOptions() != null && vert2.GetOptions().GetContent() != null)
								{
									this.SetSourceValue(surface, ConfigSection.FindByKey(variables, ResourceStrings4.GetString(-194566019) + vert2.GetOptions().GetContent().GetText()));
								}
							}
						}
					}
					else if (surfaceMesh.GetSettings().GetDetails().GetChild().GetSecond() != null)
					{
						// Only reached when there is no first entry, so a texture lookup and a
						// tint never both come from one child.
						this.SetSourceColor(surface, surfaceMesh.GetSettings().GetDetails().GetChild().GetSecond().Value);
					}
				}
			}
		}
		return surface;
	}

	/// <summary>
	/// A null section leaves the existing texture in place.
	/// </summary>
	public void SetSourceValue(SceneElement surface, ConfigSection mat)
	{
		if (mat != null)
			surface.texture = mat.Texture;
	}
	public void SetSourceColor(SceneElement surface, SharpDX.Vector4 color)
	{
		surface.tint = color;
	}

	/// <summary>
	/// Indexes parents before children, depth-first.
	/// </summary>
	void IndexNodes(IList<SceneNode2> nodes)
	{
		foreach (SceneNode2 node in nodes)
		{
			if (node.GetKind() != null)
			{
				// Dictionary.Add throws on a repeated key, so two nodes with the same kind cannot
				// both be indexed. That includes a node indexed by an earlier call.
				this.nodesByKey.Add(ResourceStrings4.GetString(-194566019) + node.GetKind(), node);
			}

			// The identifier takes precedence; Name is used only when the identifier is null, and
			// a repeated key is ignored.
			if (node.GetIdentifier() != null)
			{
				if (!this.nodesById.ContainsKey(node.GetIdentifier()))
					this.nodesById.Add(node.GetIdentifier(), node);
			}
			else if (node.Name != null)
			{
				if (!this.nodesById.ContainsKey(node.Name))
					this.nodesById.Add(node.Name, node);
			}
			this.IndexNodes(node.GetChildren());
		}
	}

	/// <summary>
	/// Uses the same channel and material walk as ApplyValues, so every sheet that received values
	/// has Prepare called on its handlers.
	/// </summary>
	public void ClearNodes(IList<SceneNode2> nodes)
	{
		foreach (SceneNode2 node in nodes)
		{
			foreach (ProfileCollection channel in node.Channels)
			{
				if (channel.items.Count > 0)
				{
					foreach (XmlStringValue item in channel.items)
					{
						NamedElement binding = this.FindBinding(channel.GetName());
						this.ClearBinding(binding);
					}
				}
				else
				{
					NamedElement binding = this.FindBinding(channel.GetName());
					this.ClearBinding(binding);
				}
			}
			foreach (XmlDocumentItem material in node.Materials)
			{
				NamedXmlElement sheet = NamedXmlElement.FindByKey(this.sheets, material.GetValue());
				this.ClearSheet(sheet);
			}
			this.ClearNodes(node.GetChildren());
		}
	}

	void ClearSheet(NamedXmlElement sheet)
	{
		if (sheet != null)
		{
			foreach (XmlMeshBase mesh in sheet.Child.GetHandlers())
				mesh.Prepare();
		}
	}

	/// <summary>
	/// Unlike ApplyBindingValue, a missing sheet is passed on as null, which ClearSheet ignores.
	/// </summary>
	void ClearBinding(NamedElement binding)
	{
		if (binding.Data != null)
		{
			var sheet = NamedXmlElement.FindByKey(this.GetSheets(), binding.Data.GetTypeName());
			this.ClearSheet(sheet);
		}
	}
	/// <summary>
	/// The writer must still be in WriteState.Start, meaning nothing has been written yet. After a
	/// processing instruction come the root, its attributes, the options, each list and the extras
	/// wrapper.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		if (writer == null) throw new ArgumentNullException(ResourceStrings4.GetString(-194550070));
		if (writer.WriteState != WriteState.Start) throw new ArgumentException(ResourceStrings4.GetString(-194550075));

		writer.WriteProcessingInstruction(ResourceStrings4.GetString(-194551548), ResourceStrings4.GetString(-194551522));

		writer.WriteStartElement(ResourceStrings4.GetString(-194549866));

		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549805), this.GetTitle());
		XmlSerializable.WriteAttribute(writer, ResourceStrings4.GetString(-194549777), this.GetVersion());

		this.GetOptions().WriteXml(writer);

		XmlSerializable.WriteXmlList(writer, this.GetItems(), ResourceStrings4.GetString(-194549763));
		XmlSerializable.WriteXmlList(writer, this.GetGroups(), ResourceStrings4.GetString(-194550266));
		XmlSerializable.WriteXmlList(writer, this.GetVariables(), ResourceStrings4.GetString(-194550228));
		XmlSerializable.WriteXmlList(writer, this.layers, ResourceStrings4.GetString(-194550223));
		XmlSerializable.WriteXmlList(writer, this.sources, ResourceStrings4.GetString(-194550201));
		XmlSerializable.WriteXmlList(writer, this.GetSheets(), ResourceStrings4.GetString(-194550161));
		XmlSerializable.WriteXmlList(writer, this.GetBindings(), ResourceStrings4.GetString(-194550136));
		XmlSerializable.WriteXmlList(writer, this.GetMarkers(), ResourceStrings4.GetString(-194550126));

		// The extras wrapper is always written, even when extras is null, so a written document
		// always contains that section.
		writer.WriteStartElement(ResourceStrings4.GetString(-194550082));
		if (this.GetExtras() != null)
			this.GetExtras().WriteXml(writer);
		writer.WriteEndElement();

		writer.WriteEndElement();
	}
	public string GetTitle()
	{
		return this.title;
	}
	public void SetTitle(string value)
	{
		this.title = value;
	}
	public string GetVersion()
	{
		return this.version;
	}
	public void SetVersion(string value)
	{
		this.version = value;
	}
	public ColladaAsset GetOptions()
	{
		return this.options;
	}
	public void SetOptions(ColladaAsset value)
	{
		this.options = value;
	}
	public IList<ElementNode> GetItems()
	{
		return this.items;
	}
	public IList<XmlNamedElement> GetGroups()
	{
		return this.groups;
	}
	public IList<NamedXmlElement> GetSheets()
	{
		return this.sheets;
	}
	public IList<NamedElement> GetBindings()
	{
		return this.bindings;
	}
	public IList<ConfigSection> GetVariables()
	{
		return this.variables;
	}
	public IList<NamedGroup> GetMarkers()
	{
		return this.markers;
	}
	public StringElement GetExtras()
	{
		return this.extras;
	}
	public void SetExtras(StringElement value)
	{
		this.extras = value;
	}
	/// <summary>
	/// Each matching child builds an ElementNode from the reader and appends it, keeping document
	/// order; the other list readers follow the same pattern.
	/// </summary>
	void ReadItems(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194549059),
				() =>
					{
						var value = new ElementNode(reader);
						this.GetItems().Add(value);
					} } });
	}
	void ReadGroups(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194550317),
				() =>
					{
						var value = new XmlNamedElement(reader);
						this.GetGroups().Add(value);
					} } });
	}
	void ReadVariables(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551501),
				() =>
					{
						var value = new ConfigSection(reader);
						this.GetVariables().Add(value);
					} } });
	}
	void ReadLayers(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551473),
				() =>
					{
						var value = new NamedRecord(reader);
						this.layers.Add(value);
					} } });
	}
	void ReadSources(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551460),
				() =>
					{
						var value = new SceneElement(reader);
						this.sources.Add(value);
					} } });
	}
	void ReadSheets(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551445),
				() =>
					{
						var value = new NamedXmlElement(reader);
						this.GetSheets().Add(value);
					} } });
	}
	void ReadBindings(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194550541),
				() =>
					{
						var value = new NamedElement(reader);
						this.GetBindings().Add(value);
					} } });
	}
	void ReadMarkers(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551430),
				() =>
					{
						var value = new NamedGroup(reader);
						this.GetMarkers().Add(value);
					} } });
	}
	/// <summary>
	/// Only one inner element is allowed: a second one throws through ThrowUnexpectedElement
	/// because extras is already set.
	/// </summary>
	void ReadExtras(XmlReader reader)
	{
		XmlSerializable.ReadElements(reader, new Dictionary<string, Action> {
			{ ResourceStrings4.GetString(-194551411),
				() =>
					{
						if (this.GetExtras() != null)
							XmlSerializable.ThrowUnexpectedElement(reader);
						this.SetExtras(new StringElement(reader));
					} } });
		reader.Skip();
	}

	/// <summary>
	/// Strings are compared by value, extras with ==, and each list element by element in order.
	/// </summary>
	public override bool Equals(Object obj)
	{
		var other = obj as Project2;
		if ((object)other == null)
			return false;
		return
			other.GetVersion() == this.GetVersion() &&
			other.GetTitle() == this.GetTitle() &&
			other.GetExtras() == this.GetExtras() &&
			XmlSerializable.SequenceEqual(other.GetItems(), this.GetItems()) &&
			XmlSerializable.SequenceEqual(other.GetGroups(), this.GetGroups()) &&
			XmlSerializable.SequenceEqual(other.GetVariables(), this.GetVariables()) &&
			XmlSerializable.SequenceEqual(other.layers, this.layers) &&
			XmlSerializable.SequenceEqual(other.sources, this.sources) &&
			XmlSerializable.SequenceEqual(other.GetSheets(), this.GetSheets()) &&
			XmlSerializable.SequenceEqual(other.GetBindings(), this.GetBindings()) &&
			XmlSerializable.SequenceEqual(other.GetMarkers(), this.GetMarkers());
	}
	/// <summary>
	/// Null version, title and extras hash as an empty string or zero. XOR makes the result
	/// independent of field order, and equal objects share every hashed part.
	/// </summary>
	public override Int32 GetHashCode()
	{
		var versionText = this.GetVersion() ?? string.Empty;
		var titleText = this.GetTitle() ?? string.Empty;
		var extrasHash = this.GetExtras() == null ? 0 : this.GetExtras().GetHashCode();
		return
			versionText.GetHashCode() ^
			titleText.GetHashCode() ^
			extrasHash ^
			XmlSerializable.SequenceHashCode(this.GetItems()) ^
			XmlSerializable.SequenceHashCode(this.GetGroups()) ^
			XmlSerializable.SequenceHashCode(this.GetVariables()) ^
			XmlSerializable.SequenceHashCode(this.layers) ^
			XmlSerializable.SequenceHashCode(this.sources) ^
			XmlSerializable.SequenceHashCode(this.GetSheets()) ^
			XmlSerializable.SequenceHashCode(this.GetBindings()) ^
			XmlSerializable.SequenceHashCode(this.GetMarkers());
	}
	public static Boolean operator ==(Project2 left, Project2 right)
	{
		// Casting to object avoids recursing into this operator; two nulls are equal, and one null
		// is not.
		if ((Object)left == null) return ((Object)right == null);
		return left.Equals(right);
	}
	public static Boolean operator !=(Project2 left, Project2 right)
	{
		return !(left == right);
	}
}
