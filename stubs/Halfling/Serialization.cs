// A small replacement of the Halfling utility library, written from its callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Halfling.TreeData;

namespace Halfling.Serialization
{
	/// <summary>Marks a struct or class whose [Serial] fields the Serializer writes and reads.</summary>
	[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
	public class AutoSerializableAttribute : Attribute { }

	/// <summary>Marks a field (readonly or not) of an [AutoSerializable] type as saved.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SerialAttribute : Attribute { }

	/// <summary>
	/// Writes values into a TreeFile and reads them back: strings (null: a node without a value),
	/// primitives (invariant culture), List&lt;T&gt; (a child "-" per item) and [AutoSerializable]
	/// types (a child per [Serial] field, named after it). Reading throws a FormatException naming
	/// the line for a missing path, a missing, repeated or unknown field, or a bad value.
	/// </summary>
	public class Serializer
	{
		public static Serializer Default { get; } = new Serializer();

		/// <summary>Replaces whatever is at the path (made if missing) with the value.</summary>
		public void TreeSerialize<T>(INode node, string path, T value)
		{
			Node target = RootOf(node).Find(path, true);
			target.Children.Clear();
			Write(target, typeof(T), value);
		}

		public T TreeDeserialize<T>(INode node, string path)
		{
			Node source = RootOf(node).Find(path);
			if (source == null)
				throw new FormatException("No node at path '" + path + "'.");
			return (T)Read(source, typeof(T));
		}

		static Node RootOf(INode node)
		{
			var tf = node as TreeFile;
			if (tf == null)
				throw new ArgumentException("Only TreeFile nodes are supported.", "node");
			return tf.Root;
		}

		static void Write(Node node, Type type, object value)
		{
			Type itemType = ItemType(type);
			if (value == null)
				node.Value = null;
			else if (type == typeof(string) || type.IsPrimitive)
				node.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
			else if (itemType != null)
				foreach (object item in (IList)value)
					Write(Add(node, "-"), itemType, item);
			else
				foreach (FieldInfo field in SerialFields(type))
					Write(Add(node, field.Name), field.FieldType, field.GetValue(value));
		}

		static Node Add(Node parent, string name)
		{
			var child = new Node(name, null, 0);
			parent.Children.Add(child);
			return child;
		}

		static object Read(Node node, Type type)
		{
			if (type == typeof(string) || type.IsPrimitive)
			{
				if (node.Children.Count > 0)
					throw new FormatException(node.Where + "a " + type.Name + " has no children.");
				try
				{
					return type == typeof(string) ? node.Value : Convert.ChangeType(node.Value, type, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
				{
					throw new FormatException(node.Where + "'" + node.Value + "' is not a " + type.Name + ".");
				}
			}
			Type itemType = ItemType(type);
			if (itemType != null)
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (Node child in node.Children)
				{
					if (child.Name != "-")
						throw new FormatException(child.Where + "expected a list item '-'.");
					list.Add(Read(child, itemType));
				}
				return list;
			}
			var fields = SerialFields(type);
			foreach (Node child in node.Children)
				if (!fields.Exists(f => f.Name == child.Name))
					throw new FormatException(child.Where + "unknown field '" + child.Name + "' of " + type.Name + ".");
			// Boxed, so that readonly fields can be set through reflection.
			object result = Activator.CreateInstance(type);
			foreach (FieldInfo field in fields)
			{
				var found = node.Children.FindAll(c => c.Name == field.Name);
				if (found.Count != 1)
					throw new FormatException(node.Where + (found.Count == 0 ? "missing" : "repeated") +
						" field '" + field.Name + "' of " + type.Name + ".");
				field.SetValue(result, Read(found[0], field.FieldType));
			}
			return result;
		}

		static Type ItemType(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
		}

		static List<FieldInfo> SerialFields(Type type)
		{
			if (!type.IsDefined(typeof(AutoSerializableAttribute), false))
				throw new NotSupportedException(type + " is not [AutoSerializable].");
			var fields = new List<FieldInfo>();
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (field.IsDefined(typeof(SerialAttribute), false))
					fields.Add(field);
			return fields;
		}
	}
}
