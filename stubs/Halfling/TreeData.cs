// A small replacement of the Halfling utility library, written from its callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halfling.TreeData
{
	public interface INode
	{
		/// <summary>True if a node exists at the path ("Parts", or "A/B" for nested nodes).</summary>
		bool ValidatePath(string path);
	}

	public enum Formatters
	{
		Normal = 0
	}

	/// <summary>
	/// A tree in a text file. Each line is a node: tabs for its depth, then its name, then, if it
	/// has a value, ": " and the value. A value that is empty or has whitespace, quotes, colons,
	/// backslashes or control characters is written in double quotes with \" \\ \n \r \t
	/// escapes. A node without ": " has no value (null). Blank lines are skipped. Example:
	/// <code>
	/// Parts
	/// 	-
	/// 		Column: 3
	/// 		PrefabName: "Hull Block"
	/// </code>
	/// Anything else throws a FormatException naming the line.
	/// </summary>
	public class TreeFile : INode
	{
		internal readonly Node Root = new Node(null, null, 0);

		public TreeFile() { }
		public TreeFile(string filepath)
		{
			using (var reader = File.OpenText(filepath))
				Read(reader);
		}
		public TreeFile(TextReader reader)
		{
			Read(reader);
		}

		public bool ValidatePath(string path) { return Root.Find(path) != null; }

		/// <summary>Normal (the layout above) is the only layout SaveAs writes; this checks the argument.</summary>
		public void Format(Formatters formatter)
		{
			if (formatter != Formatters.Normal)
				throw new ArgumentOutOfRangeException("formatter");
		}

		public void SaveAs(string filepath)
		{
			var sb = new StringBuilder();
			foreach (var child in Root.Children)
				Write(sb, child, 0);
			File.WriteAllText(filepath, sb.ToString());
		}

		static void Write(StringBuilder sb, Node node, int depth)
		{
			if (!IsName(node.Name))
				throw new InvalidOperationException("Cannot save node name '" + node.Name + "'.");
			sb.Append('\t', depth).Append(node.Name);
			if (node.Value != null)
				sb.Append(": ").Append(NeedsQuotes(node.Value) ? Quote(node.Value) : node.Value);
			sb.Append('\n');
			foreach (var child in node.Children)
				Write(sb, child, depth + 1);
		}

		static bool IsName(string name)
		{
			return !string.IsNullOrEmpty(name) && !NeedsQuotes(name);
		}

		static bool NeedsQuotes(string value)
		{
			foreach (char c in value)
				if (char.IsWhiteSpace(c) || char.IsControl(c) || c == ':' || c == '"' || c == '\\')
					return true;
			return value.Length == 0;
		}

		static string Quote(string value)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.Append('"').ToString();
		}

		void Read(TextReader reader)
		{
			// open[d] is the last node read at depth d - 1; open[0] is the root.
			var open = new List<Node> { Root };
			string text;
			int line = 0;
			while ((text = reader.ReadLine()) != null)
			{
				line++;
				if (text.Trim().Length == 0)
					continue;
				int depth = 0;
				while (text[depth] == '\t')
					depth++;
				if (depth >= open.Count)
					throw Error(line, "indented deeper than one level below the line before");
				string rest = text.Substring(depth);
				int colon = rest.IndexOf(':');
				string name = colon < 0 ? rest : rest.Substring(0, colon);
				if (!IsName(name))
					throw Error(line, "expected a name (no spaces, colons, quotes or backslashes) after the tabs");
				string value = null;
				if (colon >= 0)
				{
					if (!rest.Substring(colon).StartsWith(": ") || rest.Length == colon + 2)
						throw Error(line, "expected ': ' and a value after the name");
					value = ParseValue(rest.Substring(colon + 2), line);
				}
				var node = new Node(name, value, line);
				open[depth].Children.Add(node);
				open.RemoveRange(depth + 1, open.Count - depth - 1);
				open.Add(node);
			}
		}

		static string ParseValue(string text, int line)
		{
			if (text[0] != '"')
			{
				if (text.Trim() != text)
					throw Error(line, "a value with leading or trailing whitespace must be quoted");
				return text;
			}
			var sb = new StringBuilder();
			for (int i = 1; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '"')
				{
					if (i != text.Length - 1)
						throw Error(line, "text after the closing quote");
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (++i == text.Length)
					break;
				switch (text[i])
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					default: throw Error(line, "unknown escape \\" + text[i]);
				}
			}
			throw Error(line, "missing closing quote");
		}

		internal static FormatException Error(int line, string message)
		{
			return new FormatException("Line " + line + ": " + message + ".");
		}
	}

	/// <summary>A node of a TreeFile: a name, an optional value and ordered children.</summary>
	internal class Node
	{
		public readonly string Name;
		public string Value;
		public readonly int Line; // 0 if made in memory
		public readonly List<Node> Children = new List<Node>();

		public Node(string name, string value, int line)
		{
			Name = name;
			Value = value;
			Line = line;
		}

		public string Where { get { return Line > 0 ? "Line " + Line + ": " : "Node '" + Name + "': "; } }
		/// <summary>The node at a '/'-separated path below this one: null if missing, unless make.</summary>
		public Node Find(string path, bool make = false)
		{
			Node node = this;
			foreach (string name in path.Split('/'))
			{
				Node next = node.Children.Find(c => c.Name == name);
				if (next == null && make)
					node.Children.Add(next = new Node(name, null, 0));
				if ((node = next) == null)
					return null;
			}
			return node;
		}
	}
}
