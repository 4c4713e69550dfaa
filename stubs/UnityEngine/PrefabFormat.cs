// Stand-in for the engine's prefab assets: the stand-in's own plain text format (files named
// *.prefab under Resources or in a bundle), read into a GameObject tree that is an asset (no
// script callbacks; Instantiate makes scene copies of it).
//
// One statement a line; blank lines and lines starting with '#' are skipped. Indentation (spaces
// or tabs) nests statements under the statement above that is less indented.
//
//   object <name>              a GameObject; the first one is the root, objects nested under an
//                              object are its children (in file order)
//     active false             activeSelf (default true)
//     tag <tag>                tag (default Untagged)
//     layer <n>                layer, by number or name (default 0)
//     position <x> <y> <z>     local position
//     rotation <x> <y> <z>     local rotation as Euler angles in degrees
//     scale <x> <y> <z>        local scale
//     component <Type>         adds a component; the type by full or short name (its serialized
//                              fields that stay unset are never null, as after the engine's loading)
//       <field> = <value>      sets a field (or a settable property) of that component
//       <field> += <value>     appends an element to an array or List field
//       <a>.<b> = <value>      sets a field of a nested value; <a>[<i>].<b> for an element
//
// Values, read by the member's type:
//   numbers, true/false, enum names (comma separated for flags);
//   strings: the rest of the line, or "quoted" with \n, \t, \" and \\ escapes;
//   structs (Vector3, Color, Rect, ...): their numeric fields in order, space separated (a Color
//   given three numbers has alpha 1);
//   null;
//   @<path>: an object of this prefab, by the path of child names from the root ("@" alone is the
//   root); a component-typed member gets that object's component of the member's type;
//   res:<path>: Resources.Load(path, member type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	internal static class PrefabFormat
	{
		private sealed class Line
		{
			public int Number;

			public int Indent;

			public string Text;

			public List<Line> Children = new List<Line>();
		}

		private sealed class Assignment
		{
			public Component Target;

			public Line Line;
		}

		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static GameObject Parse(string text, string source)
		{
			Line top = new Line { Indent = -1 };
			Stack<Line> open = new Stack<Line>();
			open.Push(top);
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string raw = lines[i];
				string trimmed = raw.Trim();
				if (trimmed.Length == 0 || trimmed.StartsWith("#"))
				{
					continue;
				}
				int indent = 0;
				while (indent < raw.Length && (raw[indent] == ' ' || raw[indent] == '\t'))
				{
					indent++;
				}
				while (open.Peek().Indent >= indent)
				{
					open.Pop();
				}
				Line line = new Line { Number = i + 1, Indent = indent, Text = trimmed };
				open.Peek().Children.Add(line);
				open.Push(line);
			}
			if (top.Children.Count == 0 || !top.Children[0].Text.StartsWith("object "))
			{
				Debug.LogError(source + ": a prefab starts with an object statement");
				return null;
			}
			List<Assignment> assignments = new List<Assignment>();
			GameObject root = BuildObject(top.Children[0], null, assignments, source);
			foreach (Assignment a in assignments)
			{
				try
				{
					Assign(a.Target, a.Line.Text, root);
				}
				catch (Exception e)
				{
					Debug.LogError(source + "(" + a.Line.Number + "): " + e.Message);
				}
			}
			return root;
		}

		private static GameObject BuildObject(Line line, Transform parent, List<Assignment> assignments, string source)
		{
			GameObject go = new GameObject(line.Text.Substring(7).Trim(), true);
			if ((object)parent != null)
			{
				go.transform.m_Parent = parent;
				parent.Children.Add(go.transform);
			}
			foreach (Line child in line.Children)
			{
				string keyword = Word(child.Text, out string rest);
				switch (keyword)
				{
				case "object":
					BuildObject(child, go.transform, assignments, source);
					break;
				case "active":
					go.SetActive(bool.Parse(rest));
					break;
				case "tag":
					go.tag = rest;
					break;
				case "layer":
					int number;
					go.layer = int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : LayerMask.NameToLayer(rest);
					break;
				case "position":
					go.transform.localPosition = (Vector3)ParseValue(rest, typeof(Vector3), null);
					break;
				case "rotation":
					go.transform.localRotation = Quaternion.Euler((Vector3)ParseValue(rest, typeof(Vector3), null));
					break;
				case "scale":
					go.transform.localScale = (Vector3)ParseValue(rest, typeof(Vector3), null);
					break;
				case "component":
				{
					Type type = Types.Find(rest);
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Debug.LogError(source + "(" + child.Number + "): no component type " + rest);
						break;
					}
					Component c = type == typeof(Transform) ? go.transform : go.AddComponentQuiet(type);
					Cloner.FillNulls(c, 0);
					foreach (Line field in child.Children)
					{
						assignments.Add(new Assignment { Target = c, Line = field });
					}
					break;
				}
				default:
					Debug.LogError(source + "(" + child.Number + "): unknown statement " + child.Text);
					break;
				}
			}
			return go;
		}

		private static string Word(string text, out string rest)
		{
			int space = text.IndexOfAny(new char[] { ' ', '\t' });
			if (space < 0)
			{
				rest = string.Empty;
				return text;
			}
			rest = text.Substring(space + 1).Trim();
			return text.Substring(0, space);
		}

		// "<path> = <value>" or "<path> += <value>" on a component.
		private static void Assign(Component target, string text, GameObject root)
		{
			int eq = text.IndexOf('=');
			if (eq <= 0)
			{
				throw new FormatException("expected <field> = <value>: " + text);
			}
			bool append = text[eq - 1] == '+';
			string path = text.Substring(0, append ? eq - 1 : eq).Trim();
			string value = text.Substring(eq + 1).Trim();
			SetPath(target, path.Split('.'), 0, value, append, root);
		}

		// Sets the member named by path[i..] inside `target`; returns target (a struct is returned
		// changed, for the caller to store back).
		private static object SetPath(object target, string[] path, int i, string value, bool append, GameObject root)
		{
			string name = path[i];
			int index = -1;
			int bracket = name.IndexOf('[');
			if (bracket > 0)
			{
				index = int.Parse(name.Substring(bracket + 1, name.IndexOf(']') - bracket - 1), CultureInfo.InvariantCulture);
				name = name.Substring(0, bracket);
			}
			Type memberType;
			Func<object> get;
			Action<object> set;
			FindMember(target, name, out memberType, out get, out set);
			bool last = i == path.Length - 1;
			if (index < 0 && !append && last)
			{
				set(ParseValue(value, memberType, root));
			}
			else if (index < 0 && !last)
			{
				object inner = get() ?? Activator.CreateInstance(memberType, true);
				set(SetPath(inner, path, i + 1, value, append, root));
			}
			else
			{
				Type element = memberType.IsArray ? memberType.GetElementType() : memberType.GetGenericArguments()[0];
				IList list = new ArrayList();
				object current = get();
				if (current != null)
				{
					foreach (object item in (IEnumerable)current)
					{
						list.Add(item);
					}
				}
				if (index < 0)
				{
					index = list.Count;
				}
				while (list.Count <= index)
				{
					list.Add(element.IsValueType ? Activator.CreateInstance(element) : null);
				}
				if (last)
				{
					list[index] = ParseValue(value, element, root);
				}
				else
				{
					list[index] = SetPath(list[index] ?? Activator.CreateInstance(element, true), path, i + 1, value, false, root);
				}
				set(ToCollection(list, memberType, element));
			}
			return target;
		}

		private static object ToCollection(IList items, Type collectionType, Type element)
		{
			if (collectionType.IsArray)
			{
				Array array = Array.CreateInstance(element, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			IList list = (IList)Activator.CreateInstance(collectionType);
			foreach (object item in items)
			{
				list.Add(item);
			}
			return list;
		}

		private static void FindMember(object target, string name, out Type type, out Func<object> get, out Action<object> set)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					type = f.FieldType;
					get = () => f.GetValue(target);
					set = (object v) => f.SetValue(target, v);
					return;
				}
				PropertyInfo p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
				{
					type = p.PropertyType;
					get = () => p.CanRead ? p.GetValue(target, null) : null;
					set = (object v) => p.SetValue(target, v, null);
					return;
				}
			}
			throw new MissingMemberException(target.GetType().Name + " has no member " + name);
		}

		internal static object ParseValue(string value, Type type, GameObject root)
		{
			if (value == "null" && !type.IsValueType)
			{
				return null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return ParseReference(value, type, root);
			}
			if (type == typeof(string))
			{
				return Unquote(value);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}
			if (type == typeof(bool))
			{
				return bool.Parse(value);
			}
			if (type == typeof(char))
			{
				return Unquote(value)[0];
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			if (type.IsValueType)
			{
				string[] parts = value.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
				object boxed = Activator.CreateInstance(type);
				int next = 0;
				boxed = FillNumbers(boxed, parts, ref next);
				if (type == typeof(Color) && parts.Length == 3)
				{
					Color c = (Color)boxed;
					c.a = 1f;
					boxed = c;
				}
				return boxed;
			}
			throw new FormatException("cannot read a " + type.Name + " from '" + value + "'");
		}

		private static object FillNumbers(object boxed, string[] parts, ref int next)
		{
			foreach (FieldInfo f in boxed.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (next >= parts.Length)
				{
					break;
				}
				if (f.FieldType.IsPrimitive)
				{
					f.SetValue(boxed, Convert.ChangeType(double.Parse(parts[next++], CultureInfo.InvariantCulture), f.FieldType, CultureInfo.InvariantCulture));
				}
				else if (f.FieldType.IsValueType && !f.FieldType.IsEnum)
				{
					f.SetValue(boxed, FillNumbers(Activator.CreateInstance(f.FieldType), parts, ref next));
				}
			}
			return boxed;
		}

		private static Object ParseReference(string value, Type type, GameObject root)
		{
			if (value.StartsWith("res:"))
			{
				return Resources.Load(value.Substring(4).Trim(), type);
			}
			if (!value.StartsWith("@") || (object)root == null)
			{
				throw new FormatException("a reference is @<path>, res:<path> or null: " + value);
			}
			string path = value.Substring(1).Trim();
			Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
			if ((object)t == null)
			{
				throw new FormatException("no object " + path + " in this prefab");
			}
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				return t.gameObject;
			}
			Component c = t.gameObject.GetComponent(type);
			if ((object)c == null)
			{
				throw new FormatException("no " + type.Name + " on " + path);
			}
			return c;
		}

		private static string Unquote(string value)
		{
			if (value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"')
			{
				return value;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < value.Length - 1; i++)
			{
				char c = value[i];
				if (c == '\\' && i + 1 < value.Length - 1)
				{
					char n = value[++i];
					sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
