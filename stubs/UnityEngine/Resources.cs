// A stand-in for the game engine's API (UnityEngine.Resources, AsyncOperation). Paths are relative to
// EngineHost.ResourcesRoot, without extension, matched without regard to case as in the engine; the same
// path and type give the same object each time.
//
// * TextAsset: the file <path>.txt (or .bytes .json .csv .xml .html .htm .yaml .fnt); none -> null.
// * GameObject (and non-generic Load): the prefab file <path>.prefab, read into a template object that is
//   not in the scene (Instantiate it); with no prefab file, a text file gives its TextAsset, and otherwise
//   an empty template GameObject named after the last part of the path. Load<SomeComponent> gives that
//   component of the prefab's root.
// * Any other asset type (Sprite, Texture, AudioClip, Material, Font, Shader...): a blank placeholder made
//   with `new T()`, named after the last part of the path (an AudioClip placeholder lasts 1 s).
// * LoadAll<T>: for such asset types a sheet of 256 placeholders named "<name>_<i>"; for text assets and
//   prefabs, every such file in the folder <path>, in name order (or the single asset at <path>).
//
// Prefab format: Resources/Prefabs/<path>.prefab, UTF-8 text, one statement per line. Blank lines and lines
// starting with '#' are skipped. Indentation (spaces or tabs) gives the nesting.
//
//   object <name>            a GameObject; the first, unindented one is the root; `object` lines indented
//                            under an object are its children, in order
//     tag <tag>              (default Untagged)
//     layer <int>            (default 0)
//     active <true|false>    activeSelf (default true)
//     static <true|false>    isStatic (default false)
//     position <x> <y> <z>   local position (default 0 0 0)
//     rotation <x> <y> <z>   local Euler angles in degrees (default 0 0 0)
//     scale <x> <y> <z>      local scale (default 1 1 1)
//     component <Type>       adds a component: an engine type (SpriteRenderer) or a game class (MapControl,
//                            Outer.Inner for a nested class), found by name in the loaded assemblies
//       <member> <value>     lines indented under `component` set a field or property of it (any access);
//                            <member>.<sub> <value> sets a member of a member (made if null)
//
// Values, by the member's type:
//   number, true/false, enum name (flags: A|B), string (the rest of the line; "" is the empty string);
//   Vector2/3/4, Color, Quaternion, Rect...: its numbers separated by spaces (the constructor taking that
//     many floats is used);
//   an asset (Sprite, Material, AudioClip, TextAsset, GameObject prefab...): its Resources path;
//   an object or component of this prefab: @ and the path of names below the root (@ alone is the root),
//     e.g. @Tail/Blinker; for a component-typed member, that object's component of the member's type;
//   null: null;
//   array or List<T>: the elements separated by ';' ([] is empty).
//
// Example (Resources/Prefabs/Textbox.prefab):
//   object Textbox
//     layer 5
//     component SpriteRenderer
//       color 1 1 1 1
//     object Tail
//       position 0 -1 0
//     object Blinker
//       component SpriteRenderer
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
	}

	public static class Resources
	{
		const int SheetSize = 256;
		static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();
		static readonly Dictionary<(string, Type), Object[]> s_sheets = new Dictionary<(string, Type), Object[]>();

		internal static void ResetState()
		{
			s_loaded.Clear();
			s_sheets.Clear();
		}

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			// a prefab is the same asset whether asked for as Object or as GameObject
			Type keyType = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
			var key = (path.ToLowerInvariant(), keyType);
			if (s_loaded.TryGetValue(key, out Object found) && found && systemTypeInstance.IsInstanceOfType(found)) return found;
			Object asset = LoadNew(path, systemTypeInstance);
			if (asset != null) s_loaded[key] = asset;
			return asset;
		}

		static Object LoadNew(string path, Type type)
		{
			string name = LastPart(path);
			if (typeof(TextAsset).IsAssignableFrom(type)) return LoadText(path, name);
			if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
			{
				string prefab = FindFile(path, ".prefab");
				if (prefab != null)
				{
					GameObject root = PrefabReader.Read(prefab, File.ReadAllLines(prefab));
					return typeof(Component).IsAssignableFrom(type) ? root.GetComponent(type) : root;
				}
				if (typeof(Component).IsAssignableFrom(type)) return null;
				if (type == typeof(Object))
				{
					TextAsset text = LoadText(path, name);
					if (text != null) return text;
				}
				return new GameObject(name, false);
			}
			if (type.IsAbstract) return null;
			var placeholder = (Object)Activator.CreateInstance(type);
			placeholder.name = name;
			return placeholder;
		}

		static TextAsset LoadText(string path, string name)
		{
			foreach (string ext in TextExtensions)
			{
				string file = FindFile(path, ext);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object => (T[])LoadAll(path, typeof(T));

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			bool art = !typeof(TextAsset).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(Object)
				&& !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract;
			if (art)
			{
				var key = (path.ToLowerInvariant(), type);
				if (!s_sheets.TryGetValue(key, out Object[] sheet))
				{
					string name = LastPart(path);
					sheet = (Object[])Array.CreateInstance(type, SheetSize);
					for (int i = 0; i < SheetSize; i++)
					{
						sheet[i] = (Object)Activator.CreateInstance(type);
						sheet[i].name = name + "_" + i;
					}
					s_sheets[key] = sheet;
				}
				return (Object[])sheet.Clone();
			}
			var list = new List<Object>();
			string dir = FindPath(path.TrimEnd('/'), true);
			if (dir != null)
			{
				string rel = path.TrimEnd('/');
				foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
				{
					string ext = Path.GetExtension(file).ToLowerInvariant();
					if (ext != ".prefab" && Array.IndexOf(TextExtensions, ext) < 0) continue;
					Object o = Load(rel + "/" + Path.GetFileNameWithoutExtension(file), type);
					if (o != null && type.IsInstanceOfType(o) && !list.Contains(o)) list.Add(o);
				}
			}
			else
			{
				Object o = Load(path, type);
				if (o != null && type.IsInstanceOfType(o)) list.Add(o);
			}
			var result = (Object[])Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) result[i] = list[i];
			return result;
		}

		// nothing is held beyond what the caches keep alive
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		static string LastPart(string path)
		{
			string[] parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
			return parts.Length == 0 ? path : parts[parts.Length - 1];
		}

		static string FindFile(string path, string ext) => FindPath(path + ext, false);

		// the file (or directory) at a path below the root, matching each part without regard to case
		static string FindPath(string relative, bool directory)
		{
			string root = EngineHost.ResourcesRoot;
			string exact = Path.Combine(root, relative);
			if (directory ? Directory.Exists(exact) : File.Exists(exact)) return exact;
			if (!Directory.Exists(root)) return null;
			string current = root;
			string[] parts = relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				bool last = i == parts.Length - 1;
				IEnumerable<string> entries = last && !directory ? Directory.GetFiles(current) : Directory.GetDirectories(current);
				string next = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
				if (next == null) return null;
				current = next;
			}
			return current;
		}
	}

	// reads the prefab format described at the top of this file
	static class PrefabReader
	{
		class Node
		{
			public int indent;
			public GameObject obj;
			public Component component;
		}

		struct Assignment
		{
			public Component target;
			public string member;
			public string value;
			public int line;
		}

		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		internal static GameObject Read(string file, string[] lines)
		{
			GameObject root = null;
			var stack = new List<Node>();
			var assignments = new List<Assignment>();
			for (int n = 0; n < lines.Length; n++)
			{
				string raw = lines[n].TrimEnd('\r');
				string text = raw.Trim();
				if (text.Length == 0 || text[0] == '#') continue;
				int indent = raw.Length - raw.TrimStart().Length;
				int space = text.IndexOfAny(new[] { ' ', '\t' });
				string word = space < 0 ? text : text.Substring(0, space);
				string rest = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
				while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
				Node top = stack.Count > 0 ? stack[stack.Count - 1] : null;
				try
				{
					if (top != null && top.component != null)
					{
						assignments.Add(new Assignment { target = top.component, member = word, value = rest, line = n + 1 });
						continue;
					}
					if (word == "object")
					{
						var g = new GameObject(rest, false);
						if (top == null)
						{
							if (root != null) throw new FormatException("a prefab has one root object");
							root = g;
						}
						else g.m_transform.SetParent(top.obj.m_transform, false);
						stack.Add(new Node { indent = indent, obj = g });
						continue;
					}
					if (top == null) throw new FormatException("'" + word + "' outside an object");
					GameObject o = top.obj;
					switch (word)
					{
						case "component":
							Component c = o.AddComponent(FindType(rest));
							stack.Add(new Node { indent = indent, obj = o, component = c });
							break;
						case "tag": o.tag = rest; break;
						case "layer": o.layer = int.Parse(rest, CultureInfo.InvariantCulture); break;
						case "active": o.m_activeSelf = bool.Parse(rest); break;
						case "static": o.isStatic = bool.Parse(rest); break;
						case "position": o.m_transform.localPosition = (Vector3)ParseStruct(typeof(Vector3), rest); break;
						case "rotation": o.m_transform.localEulerAngles = (Vector3)ParseStruct(typeof(Vector3), rest); break;
						case "scale": o.m_transform.localScale = (Vector3)ParseStruct(typeof(Vector3), rest); break;
						default: throw new FormatException("unknown statement '" + word + "'");
					}
				}
				catch (Exception e) when (!(e is PrefabException))
				{
					throw new PrefabException(file + ":" + (n + 1) + ": " + e.Message, e);
				}
			}
			if (root == null) throw new PrefabException(file + ": no object in the prefab", null);
			foreach (Assignment a in assignments)
			{
				try { SetMember(a.target, a.member.Split('.'), 0, a.value, root); }
				catch (Exception e)
				{
					throw new PrefabException(file + ":" + a.line + ": " + a.member + ": " + e.Message, e);
				}
			}
			return root;
		}

		class PrefabException : FormatException
		{
			public PrefabException(string message, Exception inner) : base(message, inner) { }
		}

		static Type FindType(string name)
		{
			if (s_types.TryGetValue(name, out Type found) && found != null) return found;
			Assembly engine = typeof(Object).Assembly;
			var assemblies = new List<Assembly> { engine };
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				if (a != engine && a.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name)) assemblies.Add(a);
			string dotted = name.Replace('+', '.');
			foreach (Assembly a in assemblies)
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
				{
					if (!typeof(Component).IsAssignableFrom(t)) continue;
					string full = (t.FullName ?? t.Name).Replace('+', '.');
					string local = full.StartsWith("UnityEngine.") ? full.Substring("UnityEngine.".Length) : full;
					if (full == dotted || local == dotted || (t.Name == name && !name.Contains('.')))
					{
						s_types[name] = t;
						return t;
					}
				}
			}
			throw new FormatException("no component type named '" + name + "' in the loaded assemblies");
		}

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static void SetMember(object target, string[] path, int i, string value, GameObject root)
		{
			Type type = target.GetType();
			FieldInfo field = null;
			PropertyInfo property = null;
			for (Type t = type; t != null && field == null && property == null; t = t.BaseType)
			{
				field = t.GetField(path[i], Members | BindingFlags.DeclaredOnly);
				if (field == null)
				{
					property = t.GetProperty(path[i], Members | BindingFlags.DeclaredOnly);
					if (property != null && (property.GetIndexParameters().Length > 0 || property.SetMethod == null)) property = null;
				}
			}
			if (field == null && property == null) throw new FormatException("no field or settable property '" + path[i] + "' on " + type.Name);
			Type memberType = field != null ? field.FieldType : property.PropertyType;
			object v;
			if (i == path.Length - 1) v = Parse(memberType, value, root);
			else
			{
				v = field != null ? field.GetValue(target) : property.GetValue(target);
				if (v == null) v = Activator.CreateInstance(memberType, true);
				SetMember(v, path, i + 1, value, root);
			}
			if (field != null) field.SetValue(target, v);
			else property.SetValue(target, v);
		}

		static object Parse(Type type, string value, GameObject root)
		{
			if (type == typeof(string)) return value == "\"\"" ? string.Empty : value;
			if (value == "null" && !type.IsValueType) return null;
			Type under = Nullable.GetUnderlyingType(type);
			if (under != null) return Parse(under, value, root);
			if (type.IsEnum) return Enum.Parse(type, value.Replace('|', ','));
			if (type == typeof(bool)) return bool.Parse(value);
			if (type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				string[] parts = value == "[]" || value.Length == 0 ? new string[0] : value.Split(';');
				IList list = type.IsArray ? (IList)Array.CreateInstance(element, parts.Length) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < parts.Length; i++)
				{
					object e = Parse(element, parts[i].Trim(), root);
					if (type.IsArray) list[i] = e;
					else list.Add(e);
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (!value.StartsWith("@")) return Resources.Load(value, type);
				Transform t = value.Length == 1 ? root.m_transform : root.m_transform.Find(value.Substring(1));
				if (t == null) throw new FormatException("no object '" + value + "' in the prefab");
				if (type == typeof(GameObject)) return t.m_gameObject;
				if (typeof(Component).IsAssignableFrom(type)) return t.m_gameObject.GetComponent(type);
				throw new FormatException("'" + value + "' is an object of the prefab, not a " + type.Name);
			}
			if (type.IsValueType) return ParseStruct(type, value);
			throw new FormatException("values of type " + type.Name + " can't be written in a prefab");
		}

		// a struct from its numbers, through its constructor taking that many floats
		static object ParseStruct(Type type, string value)
		{
			string[] parts = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			var args = new object[parts.Length];
			for (int i = 0; i < parts.Length; i++) args[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
			foreach (ConstructorInfo c in type.GetConstructors())
			{
				ParameterInfo[] ps = c.GetParameters();
				if (ps.Length == parts.Length && ps.All(p => p.ParameterType == typeof(float))) return c.Invoke(args);
			}
			throw new FormatException(type.Name + " has no constructor taking " + parts.Length + " numbers");
		}
	}
}
