// Stand-in for Unity (UnityEngine): Instantiate's deep clone, copying serialized fields and remapping
// references inside the cloned hierarchy to the clones; and the serializer's defaults for new components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;

		internal static Object Instantiate(Object original)
		{
			if (original is GameObject go) return CloneRoot(go, out _);
			if (original is Component c)
			{
				CloneRoot(c.gameObject, out Dictionary<Object, Object> map);
				return map[c];
			}
			// Other objects get a shallow copy, so arrays, lists and class fields stay shared with
			// the original, unlike Unity, which copies their serialized data.
			Object copy = (Object)MemberwiseCopy(original);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static object MemberwiseCopy(object o)
		{
			return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
		}

		static GameObject CloneRoot(GameObject original, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(original, null, map, pairs);
			root.name = original.name + "(Clone)";
			foreach (var p in pairs) if (p.Key is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			foreach (var p in pairs) if (p.Value is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
			if (root.activeInHierarchy) Engine.Activate(root);
			return root;
		}

		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(original.name, false);
			go.m_ActiveSelf = original.m_ActiveSelf;
			go.layer = original.layer;
			go.tag = original.tag;
			map[original] = go;
			foreach (Component c in original.m_Components)
			{
				if (c.m_Destroyed) continue;
				GameObject previous = GameObject.s_Constructing;
				GameObject.s_Constructing = go;
				Component copy;
				try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
				finally { GameObject.s_Constructing = previous; }
				copy.m_GameObject = go;
				go.m_Components.Add(copy);
				map[c] = copy;
				if (c is Transform t) ((Transform)copy).CopyFrom(t);
				else pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			if (parent != null)
			{
				go.transform.m_Parent = parent;
				parent.m_Children.Add(go.transform);
			}
			foreach (Transform child in original.transform.m_Children) CloneTree(child.gameObject, go.transform, map, pairs);
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool all = t.Assembly == engine;
					if (!all && !IsSerialized(f)) continue;
					f.SetValue(to, Copy(f.GetValue(from), map, all));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && IsSerializable(f.FieldType);
		}

		static bool IsSerializable(Type t)
		{
			// Arrays or lists of arrays or lists count as serialized and are copied here; Unity
			// skips such nested collections.
			if (t.IsArray) return IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && t.Assembly == engine) || (t.IsClass && t.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)) || (t.IsValueType && t.IsSerializable);
		}

		static object Copy(object v, Dictionary<Object, Object> map, bool all)
		{
			// A null field of a serializable class stays null on the clone; Unity's serializer
			// gives such a field a new instance.
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
			if (v is Delegate) return null;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), map, all), i);
				return copy;
			}
			Type type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) list.Add(Copy(item, map, all));
				return list;
			}
			if (type.IsSerializable && !(v is IEnumerable))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				// Private fields without SerializeField in nested serializable classes are copied
				// too, unless NonSerialized; Unity copies only public or SerializeField ones.
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Fields))
						if (t.Assembly == engine || !f.IsNotSerialized) f.SetValue(copy, Copy(f.GetValue(v), map, all));
				return copy;
			}
			return all ? v : null;
		}

		// Unity's serializer gives a new component empty arrays, lists and strings
		internal static void InitSerializedDefaults(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || !IsSerialized(f) || f.GetValue(c) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(c, "");
					else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
				}
			}
		}
	}
}
