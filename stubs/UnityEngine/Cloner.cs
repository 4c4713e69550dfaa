// Stand-in for the engine's Instantiate and serialized-field copy. A GameObject (or a component's
// GameObject) is copied with its children and components; fields are copied as the engine's
// serializer would: for the game's scripts, public and [SerializeField] fields of serializable
// types (deep copies of arrays, lists and [Serializable] classes); for the engine's own types,
// every field not marked [NonSerialized]. References to objects inside the copied tree point at
// the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private sealed class RefComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}

		internal static Dictionary<object, object> NewMap()
		{
			return new Dictionary<object, object>(new RefComparer());
		}

		// `place` (may be null) positions the copy's root before its scripts wake.
		internal static Object Instantiate(Object original, Action<Transform> place)
		{
			if (!Object.IsAlive(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			if ((object)go == null && original is Component)
			{
				go = ((Component)original).gameObject;
			}
			if ((object)go == null)
			{
				Object asset = original.ShallowCopy();
				asset.NewIdentity();
				CopyFields(original, asset, NewMap());
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<object, object> map = NewMap();
			GameObject copy = CopyTree(go, map);
			copy.name = go.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			if (place != null)
			{
				place(copy.transform);
			}
			copy.EnterScene();
			if (copy.activeInHierarchy)
			{
				copy.ActivationChanged(true);
			}
			return (Object)map[original];
		}

		private static GameObject CopyTree(GameObject original, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(original.name, true);
			map[original] = copy;
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.isStatic = original.isStatic;
			copy.hideFlags = original.hideFlags;
			if (!original.activeSelf)
			{
				copy.SetActive(false);
			}
			foreach (Component c in original.ComponentList)
			{
				map[c] = copy.AddComponentQuiet(c.GetType());
			}
			foreach (Transform child in original.transform.Children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.m_Parent = copy.transform;
				copy.transform.Children.Add(childCopy.transform);
			}
			return copy;
		}

		// Copies the serialized fields of `from` (declared below Component or Object) into `to`.
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			CopyFields(from, to, map, 0);
		}

		private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!IsSerialized(f, engine))
					{
						continue;
					}
					object value;
					if (CopyValue(f.GetValue(from), f.FieldType, engine, map, depth, out value))
					{
						f.SetValue(to, value);
					}
				}
			}
		}

		// As after the engine's deserialization: a serialized field of the game's scripts is never
		// null (strings are empty, arrays and lists empty, [Serializable] classes new instances).
		internal static void FillNulls(object target, int depth)
		{
			for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!IsSerialized(f, false) || f.GetValue(target) != null)
					{
						continue;
					}
					Type ft = f.FieldType;
					if (ft == typeof(string))
					{
						f.SetValue(target, string.Empty);
					}
					else if (ft.IsArray && ft.GetArrayRank() == 1)
					{
						f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(target, Activator.CreateInstance(ft));
					}
					else if (depth < 7 && ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
						&& ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						object value = Activator.CreateInstance(ft, true);
						FillNulls(value, depth + 1);
						f.SetValue(target, value);
					}
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f, bool engine)
		{
			if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			return engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)));
		}

		// The copy of one serialized value; false when the serializer leaves that type alone.
		private static bool CopyValue(object value, Type type, bool engine, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = value;
			if (typeof(Object).IsAssignableFrom(type))
			{
				object mapped;
				if (value != null && map.TryGetValue(value, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || depth > 8 || (!engine && (type.IsInterface || type.IsAbstract || type == typeof(object))))
			{
				return false;
			}
			if (type.IsValueType || value == null)
			{
				return true;
			}
			Type actual = value.GetType();
			if (actual.IsArray)
			{
				Array source = (Array)value;
				Type element = actual.GetElementType();
				if (source.Rank != 1)
				{
					copy = source.Clone();
					return engine;
				}
				Array result = Array.CreateInstance(element, source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item;
					if (!CopyValue(source.GetValue(i), element, engine, map, depth + 1, out item))
					{
						item = source.GetValue(i);
					}
					result.SetValue(item, i);
				}
				copy = result;
				return true;
			}
			if (actual.IsGenericType && actual.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = actual.GetGenericArguments()[0];
				IList result = (IList)Activator.CreateInstance(actual);
				foreach (object item in (IList)value)
				{
					object itemCopy;
					if (!CopyValue(item, element, engine, map, depth + 1, out itemCopy))
					{
						itemCopy = item;
					}
					result.Add(itemCopy);
				}
				copy = result;
				return true;
			}
			if (value is IEnumerable)
			{
				// Other collections: the engine's own state gets a shallow copy, the game's is not serialized.
				if (!engine)
				{
					return false;
				}
				foreach (ConstructorInfo ctor in actual.GetConstructors())
				{
					ParameterInfo[] ps = ctor.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInterface && ps[0].ParameterType.IsAssignableFrom(actual))
					{
						copy = ctor.Invoke(new object[] { value });
						break;
					}
				}
				return true;
			}
			bool actualEngine = actual.Assembly == typeof(Object).Assembly;
			// Copies by the value's runtime type, so a derived instance held in a base-typed field
			// stays derived in the clone; the engine serializes custom classes by the field's
			// declared type and would give the base type.
			if (actual.IsDefined(typeof(SerializableAttribute), false) || actualEngine)
			{
				object result = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(actual, true)
					: RuntimeHelpers.GetUninitializedObject(actual);
				CopyFields(value, result, map, depth + 1);
				copy = result;
				return true;
			}
			return engine;
		}
	}
}
