// Adapa.Utils.IO: XML reader of the named values, lists, arrays and objects written by XmlExtendedWriter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Adapa.Utils.IO
{
	/// <summary>
	/// Reads values in the order they were written. A read names the value it expects: when the next
	/// element of the current object has that name it is read (Found is true); otherwise nothing is
	/// consumed and the default is returned (Found is false), so data from older writers still loads.
	/// Objects are created by the type name stored in the file; the classes of the assemblies added
	/// with AddAssemblyClasses/AddDefaultClasses are known by name.
	/// </summary>
	public class XmlExtendedReader : XmlReader
	{
		private readonly XmlReader _Xml;
		private readonly Dictionary<string, Type> _Classes = new Dictionary<string, Type>();
		private readonly Stack<int> _Levels = new Stack<int>();
		private int _ChildDepth = 1;

		/// <summary>True when the last read found its element.</summary>
		public bool Found { get; private set; }

		/// <summary>The object that ReadRoot is filling; objects read below it can use it as their owner.</summary>
		public object Context { get; set; }

		public XmlExtendedReader(Stream stream)
		{
			_Xml = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, IgnoreProcessingInstructions = true, CloseInput = false });
		}

		#region Classes

		/// <summary>Makes the classes of the assembly known by their full names.</summary>
		public void AddAssemblyClasses(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types.Where(t => t != null).ToArray();
			}
			foreach (Type t in types)
				if (t.FullName != null && !t.IsInterface)
					_Classes[t.FullName] = t;
		}

		/// <summary>Adds the classes of every loaded assembly the filter accepts.</summary>
		public void AddDefaultClasses(Func<Assembly, bool> filter)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				if (!asm.IsDynamic && (filter == null || filter(asm)))
					AddAssemblyClasses(asm);
		}

		private Type ResolveType(string name)
		{
			Type t;
			if (_Classes.TryGetValue(name, out t))
				return t;
			t = Type.GetType(name);
			if (t == null)
				foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
					if ((t = asm.GetType(name)) != null)
						break;
			if (t == null)
				throw new XmlException("Unknown class in data: " + name);
			_Classes[name] = t;
			return t;
		}

		private static object Create(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : FormatterServices.GetUninitializedObject(type);
		}

		#endregion

		#region Positioning

		/// <summary>Moves to the next node of the current object; true when it is the element named.</summary>
		private bool Seek(string name)
		{
			if (_Xml.ReadState == ReadState.Initial)
				_Xml.Read();
			_Xml.MoveToContent();
			Found = _Xml.NodeType == XmlNodeType.Element && _Xml.Depth == _ChildDepth && (name == null || _Xml.LocalName == name);
			return Found;
		}

		/// <summary>Steps into the current element; its children become the current values.</summary>
		private void Enter()
		{
			int depth = _Xml.Depth;
			bool empty = _Xml.IsEmptyElement;
			_Levels.Push(empty ? -1 : depth);
			_Levels.Push(_ChildDepth);
			_ChildDepth = depth + 1;
			_Xml.Read();
		}

		/// <summary>Skips what was not read of the element entered last, and steps past its end.</summary>
		private void Leave()
		{
			_ChildDepth = _Levels.Pop();
			int depth = _Levels.Pop();
			if (depth < 0)
				return;
			while (!_Xml.EOF && _Xml.Depth > depth)
				_Xml.Skip();
			if (_Xml.NodeType == XmlNodeType.EndElement && _Xml.Depth == depth)
				_Xml.Read();
		}

		private void ReadInto(object obj)
		{
			Enter();
			try
			{
				if (obj is IXmlSerializable ser)
					ser.ReadXml(this);
				else
				{
					MethodInfo m = XmlExtendedFormat.FindMethod(obj.GetType(), "ReadXml", typeof(XmlReader));
					if (m == null)
						throw new XmlException("Class " + obj.GetType().FullName + " cannot read XML");
					try
					{
						m.Invoke(obj, new object[] { this });
					}
					catch (TargetInvocationException ex) when (ex.InnerException != null)
					{
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					}
				}
			}
			finally
			{
				Leave();
			}
		}

		private static Type ElementType(Type listType)
		{
			if (listType == null)
				return null;
			if (listType.IsArray)
				return listType.GetElementType();
			Type gen = listType.GetInterfaces().Concat(new[] { listType })
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			return gen?.GetGenericArguments()[0];
		}

		/// <summary>Reads the element the reader is on; the hint gives the type when the data has none.</summary>
		private object ReadElement(Type hint)
		{
			if (_Xml.GetAttribute(XmlExtendedFormat.NullAttr) == "1")
			{
				_Xml.Skip();
				return null;
			}
			string typeName = _Xml.GetAttribute(XmlExtendedFormat.TypeAttr);
			Type type = typeName != null ? ResolveType(typeName) : hint;
			if (_Xml.GetAttribute(XmlExtendedFormat.ListAttr) == "1")
			{
				List<object> items = ReadItems(ElementType(type));
				return MakeList(type, items);
			}
			if (type != null && _Xml.GetAttribute(XmlExtendedFormat.MembersAttr) == "1")
			{
				object obj = Create(type);
				ReadMembers(obj);
				return obj;
			}
			if (type != null && !XmlExtendedFormat.IsScalar(type) && XmlExtendedFormat.IsSelfWriting(type))
			{
				object obj = Create(type);
				ReadInto(obj);
				return obj;
			}
			string text = _Xml.ReadElementContentAsString();
			return type == null ? text : XmlExtendedFormat.FromText(text, type);
		}

		/// <summary>Sets the members stored by name; names the class no longer has are skipped.</summary>
		private void ReadMembers(object obj)
		{
			Dictionary<string, MemberInfo> members = XmlExtendedFormat.Members(obj.GetType()).ToDictionary(m => m.Name);
			Enter();
			try
			{
				while (Seek(null))
				{
					MemberInfo m;
					if (!members.TryGetValue(_Xml.LocalName, out m))
					{
						_Xml.Skip();
						continue;
					}
					Type mt = XmlExtendedFormat.MemberType(m);
					object value = ReadElement(mt);
					if (value != null && !mt.IsInstanceOfType(value))
						value = Convert.ChangeType(value, Nullable.GetUnderlyingType(mt) ?? mt, System.Globalization.CultureInfo.InvariantCulture);
					if (value != null || !mt.IsValueType || Nullable.GetUnderlyingType(mt) != null)
						XmlExtendedFormat.SetMember(m, obj, value);
				}
			}
			finally
			{
				Leave();
			}
		}

		private List<object> ReadItems(Type itemType)
		{
			var items = new List<object>();
			Enter();
			try
			{
				while (Seek(XmlExtendedFormat.ItemName))
					items.Add(ReadElement(itemType));
			}
			finally
			{
				Leave();
			}
			return items;
		}

		private static object MakeList(Type type, List<object> items)
		{
			if (type == null)
				return items;
			if (type.IsArray)
			{
				Array arr = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					arr.SetValue(items[i], i);
				return arr;
			}
			object list = Create(type);
			if (list is IList ilist)
				foreach (object item in items)
					ilist.Add(item);
			else
			{
				MethodInfo add = type.GetMethod("Add", new[] { ElementType(type) ?? typeof(object) });
				foreach (object item in items)
					add?.Invoke(list, new[] { item });
			}
			return list;
		}

		#endregion

		#region Reading values

		/// <summary>Reads the document's root object, created from its stored class.</summary>
		public object ReadRoot()
		{
			_ChildDepth = 0;
			if (!Seek(null))
				throw new XmlException("The data has no root element");
			string typeName = _Xml.GetAttribute(XmlExtendedFormat.TypeAttr);
			Type type = typeName == null ? null : ResolveType(typeName);
			if (type == null || XmlExtendedFormat.IsScalar(type) || !XmlExtendedFormat.IsSelfWriting(type))
				return ReadElement(null);
			object result = Create(type);
			if (Context == null)
				Context = result;
			ReadInto(result);
			return result;
		}

		/// <summary>Reads the document's root values into an existing object.</summary>
		public void ReadRoot(object obj)
		{
			_ChildDepth = 0;
			Context = obj;
			if (!Seek(null))
				throw new XmlException("The data has no root element");
			ReadInto(obj);
		}

		/// <summary>Reads a value of any kind; null when absent.</summary>
		public object ReadObjectValue(string name)
		{
			return Seek(name) ? ReadElement(null) : null;
		}

		private T ReadTyped<T>(string name, T defaultValue)
		{
			if (!Seek(name))
				return defaultValue;
			object value = ReadElement(typeof(T));
			if (value == null)
				return defaultValue;
			return value is T t ? t : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		public double ReadDouble(string name, double defaultValue = 0.0) => ReadTyped(name, defaultValue);
		public int ReadInt(string name, int defaultValue = 0) => ReadTyped(name, defaultValue);
		public bool ReadBool(string name, bool defaultValue = false) => ReadTyped(name, defaultValue);
		public string ReadString(string name, string defaultValue = null) => ReadTyped(name, defaultValue);
		public Guid ReadGuid(string name) => ReadTyped(name, Guid.Empty);
		public double? ReadNullableDouble(string name) => ReadTyped<double?>(name, null);

		/// <summary>Reads an enum value of the given type; its first value when absent.</summary>
		public object ReadEnum(string name, Type enumType)
		{
			object def = Enum.ToObject(enumType, 0);
			if (!Seek(name))
				return def;
			object value = ReadElement(enumType);
			return value == null ? def : Enum.ToObject(enumType, value);
		}

		/// <summary>Replaces the list's entries with the stored ones; an absent list is left as it is.</summary>
		public void ReadList(string name, IList list)
		{
			if (!Seek(name))
				return;
			if (_Xml.GetAttribute(XmlExtendedFormat.NullAttr) == "1")
			{
				_Xml.Skip();
				return;
			}
			List<object> items = ReadItems(ElementType(list.GetType()));
			list.Clear();
			foreach (object item in items)
				list.Add(item);
		}

		/// <summary>Replaces the array with the stored one; an absent array is left as it is.</summary>
		public void ReadArray<T>(string name, ref T[] array)
		{
			if (!Seek(name))
				return;
			if (_Xml.GetAttribute(XmlExtendedFormat.NullAttr) == "1")
			{
				_Xml.Skip();
				array = null;
				return;
			}
			array = ReadItems(typeof(T)).Select(x => x == null ? default(T) : (T)x).ToArray();
		}

		/// <summary>Steps over a value without reading it.</summary>
		public void SkipValue(string name)
		{
			if (Seek(name))
				_Xml.Skip();
		}

		/// <summary>Steps into a group written with WriteWrapper; the values read until EndWrapper are its own.</summary>
		public void ReadWrapper()
		{
			if (Seek(null) && !_Xml.HasAttributes)
				Enter();
			else
			{
				_Levels.Push(-1);
				_Levels.Push(_ChildDepth);
			}
		}

		/// <summary>Leaves the group entered by ReadWrapper.</summary>
		public void EndWrapper()
		{
			Leave();
		}

		#endregion

		#region XmlReader members handed to the inner reader

		public override int AttributeCount => _Xml.AttributeCount;
		public override string BaseURI => _Xml.BaseURI;
		public override int Depth => _Xml.Depth;
		public override bool EOF => _Xml.EOF;
		public override bool IsEmptyElement => _Xml.IsEmptyElement;
		public override string LocalName => _Xml.LocalName;
		public override string NamespaceURI => _Xml.NamespaceURI;
		public override XmlNameTable NameTable => _Xml.NameTable;
		public override XmlNodeType NodeType => _Xml.NodeType;
		public override string Prefix => _Xml.Prefix;
		public override ReadState ReadState => _Xml.ReadState;
		public override string Value => _Xml.Value;
		public override string GetAttribute(int i) => _Xml.GetAttribute(i);
		public override string GetAttribute(string name) => _Xml.GetAttribute(name);
		public override string GetAttribute(string name, string namespaceURI) => _Xml.GetAttribute(name, namespaceURI);
		public override string LookupNamespace(string prefix) => _Xml.LookupNamespace(prefix);
		public override bool MoveToAttribute(string name) => _Xml.MoveToAttribute(name);
		public override bool MoveToAttribute(string name, string ns) => _Xml.MoveToAttribute(name, ns);
		public override bool MoveToElement() => _Xml.MoveToElement();
		public override bool MoveToFirstAttribute() => _Xml.MoveToFirstAttribute();
		public override bool MoveToNextAttribute() => _Xml.MoveToNextAttribute();
		public override bool Read() => _Xml.Read();
		public override bool ReadAttributeValue() => _Xml.ReadAttributeValue();
		public override void ResolveEntity() => _Xml.ResolveEntity();
		public override void Close() => _Xml.Close();

		#endregion
	}
}
