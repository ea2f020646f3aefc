// Adapa.Utils.IO: XML writer of named values, lists, arrays and nested objects, read back by XmlExtendedReader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Adapa.Utils.IO
{
	/// <summary>
	/// Marks a class whose objects are written and read through their WriteXml/ReadXml methods.
	/// Partial classes may carry it on more than one piece.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true, Inherited = true)]
	public class XSerializableAttribute : Attribute
	{
	}

	/// <summary>
	/// Layout shared by the writer and the reader. Every value is an element named by the caller:
	/// null is <c>&lt;name null="1"/&gt;</c>; a list or array has <c>list="1"</c> and one
	/// <c>Item</c> element per entry; an object with WriteXml gets a <c>type</c> attribute and its
	/// own values as children; an object without WriteXml or a text form has <c>members="1"</c> and
	/// an element per public field and read/write property; any other value is the element text,
	/// with its <c>type</c>.
	/// </summary>
	internal static class XmlExtendedFormat
	{
		public const string RootName = "Root";
		public const string ItemName = "Item";
		public const string TypeAttr = "type";
		public const string NullAttr = "null";
		public const string ListAttr = "list";
		public const string MembersAttr = "members";

		public static MethodInfo FindMethod(Type type, string name, Type argType)
		{
			return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { argType }, null);
		}

		/// <summary>True for objects that write themselves (IXmlSerializable or a WriteXml(XmlWriter) method).</summary>
		public static bool IsSelfWriting(Type type)
		{
			return typeof(IXmlSerializable).IsAssignableFrom(type) || FindMethod(type, "WriteXml", typeof(XmlWriter)) != null;
		}

		/// <summary>True for values written as element text.</summary>
		public static bool IsScalar(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
				|| type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]) || type == typeof(DateTimeOffset);
		}

		/// <summary>True for objects written member by member: not scalar, not a list, not self-writing and without a text converter.</summary>
		public static bool IsPlainObject(Type type)
		{
			if (IsScalar(type) || IsSelfWriting(type) || typeof(IEnumerable).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
				return false;
			TypeConverter conv = TypeDescriptor.GetConverter(type);
			return !(conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)));
		}

		/// <summary>The public fields and read/write properties of a plain object, in declaration order.</summary>
		public static MemberInfo[] Members(Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			var fields = type.GetFields(flags).Where(f => !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>();
			var props = type.GetProperties(flags).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
				&& p.GetSetMethod() != null && !typeof(Delegate).IsAssignableFrom(p.PropertyType)).Cast<MemberInfo>();
			return fields.Concat(props).ToArray();
		}

		public static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

		public static object GetMember(MemberInfo m, object obj) => m is FieldInfo f ? f.GetValue(obj) : ((PropertyInfo)m).GetValue(obj);

		public static void SetMember(MemberInfo m, object obj, object value)
		{
			if (m is FieldInfo f)
				f.SetValue(obj, value);
			else
				((PropertyInfo)m).SetValue(obj, value);
		}

		public static string ToText(object value)
		{
			switch (value)
			{
				case string s: return s;
				case bool b: return b ? "true" : "false";
				case double d: return XmlConvert.ToString(d);
				case float f: return XmlConvert.ToString(f);
				case decimal m: return XmlConvert.ToString(m);
				case DateTime dt: return XmlConvert.ToString(dt, XmlDateTimeSerializationMode.RoundtripKind);
				case DateTimeOffset dto: return XmlConvert.ToString(dto);
				case TimeSpan ts: return XmlConvert.ToString(ts);
				case Guid g: return g.ToString();
				case byte[] bytes: return Convert.ToBase64String(bytes);
				case Enum e: return e.ToString();
				case IConvertible c: return c.ToString(CultureInfo.InvariantCulture);
			}
			TypeConverter conv = TypeDescriptor.GetConverter(value.GetType());
			if (conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)))
				return conv.ConvertToInvariantString(value);
			throw new InvalidOperationException("Type " + value.GetType().FullName + " cannot be written as XML");
		}

		public static object FromText(string text, Type type)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			if (t == typeof(string)) return text;
			if (t == typeof(bool)) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
			if (t == typeof(double)) return XmlConvert.ToDouble(text);
			if (t == typeof(float)) return XmlConvert.ToSingle(text);
			if (t == typeof(decimal)) return XmlConvert.ToDecimal(text);
			if (t == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			if (t == typeof(DateTimeOffset)) return XmlConvert.ToDateTimeOffset(text);
			if (t == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(text);
			if (t == typeof(Guid)) return text.Length == 0 ? Guid.Empty : new Guid(text);
			if (t == typeof(byte[])) return Convert.FromBase64String(text);
			if (t.IsEnum) return Enum.Parse(t, text, true);
			if (typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
			return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(text);
		}
	}

	internal sealed class ReferenceEqualityComparer : IEqualityComparer<object>
	{
		public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
		bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
		int IEqualityComparer<object>.GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
	}

	/// <summary>
	/// Writes an object graph as XML. Objects write their own values in WriteXml through WriteValue,
	/// WriteList and WriteArray; the reader reads them back in the same order.
	/// </summary>
	public class XmlExtendedWriter : XmlWriter
	{
		private readonly XmlWriter _Xml;
		private readonly Stream _OwnStream;
		private readonly HashSet<object> _Writing = new HashSet<object>(ReferenceEqualityComparer.Instance);

		/// <summary>Set by the caller to ask objects for a reduced write (bulky collections left empty).</summary>
		public bool ShortFormat { get; set; }

		/// <summary>Writes to the stream, which stays open when the writer is closed.</summary>
		public XmlExtendedWriter(Stream stream, Encoding encoding)
		{
			_Xml = XmlWriter.Create(stream, Settings(encoding));
		}

		/// <summary>Creates (or overwrites) the file and writes to it.</summary>
		public XmlExtendedWriter(string filename, Encoding encoding)
		{
			_OwnStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
			_Xml = XmlWriter.Create(_OwnStream, Settings(encoding));
		}

		private static XmlWriterSettings Settings(Encoding encoding)
		{
			return new XmlWriterSettings { Encoding = encoding ?? Encoding.UTF8, Indent = true, IndentChars = "\t", CloseOutput = false };
		}

		/// <summary>Writes a whole document holding the object.</summary>
		public void WriteRoot(object obj)
		{
			_Xml.WriteStartDocument();
			WriteValue(XmlExtendedFormat.RootName, obj);
			_Xml.WriteEndDocument();
		}

		/// <summary>Writes a named value: null, a scalar, a list or an object that writes itself.</summary>
		public void WriteValue(string name, object value)
		{
			_Xml.WriteStartElement(name);
			// An object met again while it is being written (a back reference) is written as null.
			if (value == null || _Writing.Contains(value))
			{
				_Xml.WriteAttributeString(XmlExtendedFormat.NullAttr, "1");
				_Xml.WriteEndElement();
				return;
			}
			Type type = value.GetType();
			if (!XmlExtendedFormat.IsScalar(type) && XmlExtendedFormat.IsSelfWriting(type))
			{
				_Xml.WriteAttributeString(XmlExtendedFormat.TypeAttr, type.FullName);
				if (value is IXmlSerializable ser)
					ser.WriteXml(this);
				else
					XmlExtendedFormat.FindMethod(type, "WriteXml", typeof(XmlWriter)).Invoke(value, new object[] { this });
			}
			else if (XmlExtendedFormat.IsPlainObject(type))
			{
				_Xml.WriteAttributeString(XmlExtendedFormat.TypeAttr, type.FullName);
				_Xml.WriteAttributeString(XmlExtendedFormat.MembersAttr, "1");
				_Writing.Add(value);
				foreach (MemberInfo m in XmlExtendedFormat.Members(type))
					WriteValue(m.Name, XmlExtendedFormat.GetMember(m, value));
				_Writing.Remove(value);
			}
			else if (!XmlExtendedFormat.IsScalar(type) && value is IEnumerable list)
			{
				_Xml.WriteAttributeString(XmlExtendedFormat.TypeAttr, type.FullName);
				WriteItems(list);
			}
			else
			{
				_Xml.WriteAttributeString(XmlExtendedFormat.TypeAttr, type.FullName);
				_Xml.WriteString(XmlExtendedFormat.ToText(value));
			}
			_Xml.WriteEndElement();
		}

		private void WriteItems(IEnumerable list)
		{
			_Xml.WriteAttributeString(XmlExtendedFormat.ListAttr, "1");
			if (list != null)
				foreach (object item in list)
					WriteValue(XmlExtendedFormat.ItemName, item);
		}

		/// <summary>Writes the entries of a list (null writes an empty list).</summary>
		public void WriteList(string name, IEnumerable list)
		{
			_Xml.WriteStartElement(name);
			WriteItems(list);
			_Xml.WriteEndElement();
		}

		/// <summary>Writes the entries of an array (null writes an empty array).</summary>
		public void WriteArray(string name, Array array)
		{
			WriteList(name, array);
		}

		/// <summary>Opens a named group; the values written until EndWrapper belong to it.</summary>
		public void WriteWrapper(string name)
		{
			_Xml.WriteStartElement(name);
		}

		/// <summary>Closes the group opened by WriteWrapper.</summary>
		public void EndWrapper()
		{
			_Xml.WriteEndElement();
		}

		#region XmlWriter members handed to the inner writer

		public override WriteState WriteState => _Xml.WriteState;
		public override void Flush() => _Xml.Flush();
		public override string LookupPrefix(string ns) => _Xml.LookupPrefix(ns);
		public override void WriteBase64(byte[] buffer, int index, int count) => _Xml.WriteBase64(buffer, index, count);
		public override void WriteCData(string text) => _Xml.WriteCData(text);
		public override void WriteCharEntity(char ch) => _Xml.WriteCharEntity(ch);
		public override void WriteChars(char[] buffer, int index, int count) => _Xml.WriteChars(buffer, index, count);
		public override void WriteComment(string text) => _Xml.WriteComment(text);
		public override void WriteDocType(string name, string pubid, string sysid, string subset) => _Xml.WriteDocType(name, pubid, sysid, subset);
		public override void WriteEndAttribute() => _Xml.WriteEndAttribute();
		public override void WriteEndDocument() => _Xml.WriteEndDocument();
		public override void WriteEndElement() => _Xml.WriteEndElement();
		public override void WriteEntityRef(string name) => _Xml.WriteEntityRef(name);
		public override void WriteFullEndElement() => _Xml.WriteFullEndElement();
		public override void WriteProcessingInstruction(string name, string text) => _Xml.WriteProcessingInstruction(name, text);
		public override void WriteRaw(char[] buffer, int index, int count) => _Xml.WriteRaw(buffer, index, count);
		public override void WriteRaw(string data) => _Xml.WriteRaw(data);
		public override void WriteStartAttribute(string prefix, string localName, string ns) => _Xml.WriteStartAttribute(prefix, localName, ns);
		public override void WriteStartDocument() => _Xml.WriteStartDocument();
		public override void WriteStartDocument(bool standalone) => _Xml.WriteStartDocument(standalone);
		public override void WriteStartElement(string prefix, string localName, string ns) => _Xml.WriteStartElement(prefix, localName, ns);
		public override void WriteString(string text) => _Xml.WriteString(text);
		public override void WriteSurrogateCharEntity(char lowChar, char highChar) => _Xml.WriteSurrogateCharEntity(lowChar, highChar);
		public override void WriteWhitespace(string ws) => _Xml.WriteWhitespace(ws);

		/// <summary>Ends the document; the file opened by the writer is closed, a caller's stream stays open.</summary>
		public override void Close()
		{
			if (_Xml.WriteState != WriteState.Closed)
				_Xml.Close();
			_OwnStream?.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
		}

		#endregion
	}
}
