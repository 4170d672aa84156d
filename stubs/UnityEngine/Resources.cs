// Stand-in for the game engine: Resources.Load of the assets that ship with the game. Text assets
// come from the shipped Resources folder; a path whose last part names a component of the game
// gives a prefab holding that component with its stored references filled by new blank child
// objects; any other path (art, effects, materials) gives a blank placeholder of the asked type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset()
		{
			data = new byte[0];
		}

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string text
		{
			get
			{
				// a UTF-8 byte order mark is not part of the text
				if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
					return Encoding.UTF8.GetString(data, 3, data.Length - 3);
				return Encoding.UTF8.GetString(data);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		const int FillDepth = 6;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, bool> leafTypes = new Dictionary<Type, bool>();
		static readonly Dictionary<string, Type[]> registeredPrefabs = new Dictionary<string, Type[]>();
		static readonly Dictionary<FieldInfo, int> registeredLengths = new Dictionary<FieldInfo, int>();
		static readonly HashSet<FieldInfo> registeredEmpty = new HashSet<FieldInfo>();
		static readonly Dictionary<FieldInfo, Type[]> registeredHolders = new Dictionary<FieldInfo, Type[]>();
		static readonly Dictionary<string, Action<GameObject>> registeredShapes = new Dictionary<string, Action<GameObject>>();
		static readonly Dictionary<FieldInfo, FieldInfo> registeredParents = new Dictionary<FieldInfo, FieldInfo>();
		static readonly HashSet<FieldInfo> registeredOwnObject = new HashSet<FieldInfo>();
		static readonly Dictionary<string, string> registeredAssets = new Dictionary<string, string>();
		static readonly Dictionary<FieldInfo, object> registeredValues = new Dictionary<FieldInfo, object>();
		static readonly Dictionary<FieldInfo, Action<Component, object>> registeredFinishes = new Dictionary<FieldInfo, Action<Component, object>>();

		// For the host (the player, tests): the prefab at this path holds these components, built
		// as a prefab named after a component is. The game's scripts never call this.
		public static void RegisterPrefab(string path, params Type[] components)
		{
			registeredPrefabs[path] = components;
			foreach (string key in new List<string>(loaded.Keys))
			{
				if (key.EndsWith("|" + path, StringComparison.Ordinal))
					loaded.Remove(key);
			}
		}

		// For the host: the prefab at this path holds these components and what shape then sets on
		// it (colliders, layers), as the shipped prefab does.
		public static void RegisterPrefab(string path, Action<GameObject> shape, params Type[] components)
		{
			registeredShapes[path] = shape;
			RegisterPrefab(path, components);
		}

		// For the host: a prefab's stored array (of references or of data) in this field of the
		// component holds this many entries (as the shipped prefab does) instead of one. Set before
		// the prefab loads.
		public static void RegisterArrayLength(Type component, string field, int length)
		{
			registeredLengths[FieldOf(component, field)] = length;
		}

		// For the host: a prefab's stored reference in this field of the component stays empty (the
		// scripts set it at run time); an array of them holds its registered length of empty slots.
		public static void RegisterEmptyReference(Type component, string field)
		{
			registeredEmpty.Add(FieldOf(component, field));
		}

		// For the host: a prefab's stored reference in this field of the component is an object
		// placed under an object holding these components (as a tab's icon sits on its tab),
		// instead of right under the component's object. Set before the prefab loads.
		public static void RegisterHolder(Type component, string field, params Type[] holder)
		{
			registeredHolders[FieldOf(component, field)] = holder;
		}

		// For the host: a prefab's stored references in this field of the component sit under the
		// objects of its other field (entry by entry where both are arrays, as each page of a screen
		// holds its own title), instead of right under the component's object.
		public static void RegisterParent(Type component, string field, string parentField)
		{
			registeredParents[FieldOf(component, field)] = FieldOf(component, parentField);
		}

		// For the host: a prefab's stored reference in this field of the component is a component
		// of the component's own object (a list row that is its own button).
		public static void RegisterOwnObject(Type component, string field)
		{
			registeredOwnObject.Add(FieldOf(component, field));
		}

		// For the host: a prefab's stored reference in this field of the component (of this class,
		// the field maybe inherited) is the asset at this path: a shipped text asset, or a prefab of
		// its own, as Load gives them.
		public static void RegisterAsset(Type component, string field, string path)
		{
			registeredAssets[component.FullName + "." + field] = path;
		}

		// For the host: a prefab's stored value (data, not a reference) in this field of the component.
		public static void RegisterValue(Type component, string field, object value)
		{
			registeredValues[FieldOf(component, field)] = value;
		}

		// For the host: what a prefab stores on the object made for this field of the component
		// beyond its references (a child, list items, the handler its events call), set by the
		// host once the object is made; it is handed the component and the field's value.
		public static void RegisterFinish<T>(Type component, string field, Action<Component, T> finish)
		{
			registeredFinishes[FieldOf(component, field)] = (c, value) => finish(c, (T)value);
		}

		static FieldInfo FieldOf(Type component, string field)
		{
			return component.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			Object found;
			if (loaded.TryGetValue(key, out found) && found != null)
				return found;
			found = LoadNew(path, type);
			if (found != null)
				loaded[key] = found;
			return found;
		}

		static Object LoadNew(string path, Type type)
		{
			string last = path.Replace('\\', '/');
			int slash = last.LastIndexOf('/');
			if (slash >= 0)
				last = last.Substring(slash + 1);

			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindShippedFile(path);
				if (file != null)
					return new TextAsset(last, File.ReadAllBytes(file));
				if (type == typeof(TextAsset))
					return null;
			}

			Type[] components;
			if (!registeredPrefabs.TryGetValue(path, out components))
			{
				Type component = ComponentNamed(last);
				components = component == null ? null : new Type[] { component };
			}
			if (components != null && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject prefab = BuildPrefab(last, components);
				Action<GameObject> shape;
				if (registeredShapes.TryGetValue(path, out shape))
					shape(prefab);
				if (type.IsAssignableFrom(typeof(GameObject)))
					return prefab;
				return prefab.GetComponent(type);
			}
			return Placeholder(last, type);
		}

		// the file under the shipped Resources folder with that path, whatever its extension
		internal static string FindShippedFile(string path)
		{
			string root = Application.ShippedFolder("Resources");
			string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir))
				return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta", StringComparison.Ordinal))
					return f;
			}
			return null;
		}

		static Object Placeholder(string name, Type type)
		{
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = true;
			try
			{
				if (type.IsAssignableFrom(typeof(GameObject)))
				{
					GameObject blank = new GameObject(name);
					blank.isPlaceholder = true;
					blank.isStandIn = true;
					return blank;
				}
				if (typeof(Component).IsAssignableFrom(type))
				{
					Type concrete = Concrete(type);
					if (concrete == null)
						return null;
					GameObject holder = new GameObject(name);
					holder.isStandIn = true;
					return holder.AddComponent(concrete);
				}
				if (type.IsAbstract)
					type = Concrete(type);
				if (type == null)
					return null;
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
		}

		// Every type of the loaded libraries (a type that fails to load is left out).
		static IEnumerable<Type> LoadedTypes()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic)
					continue;
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null)
						yield return t;
				}
			}
		}

		// A component type of the game (or a library it uses) with that class name.
		internal static Type ComponentNamed(string name)
		{
			Type found;
			lock (componentTypes)
			{
				if (componentTypes.TryGetValue(name, out found))
					return found;
			}
			foreach (Type t in LoadedTypes())
			{
				if (t.Name == name && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Component).IsAssignableFrom(t))
				{
					if (found == null || (SerializedData.IsEngineType(found) && !SerializedData.IsEngineType(t)))
						found = t;
				}
			}
			lock (componentTypes)
				componentTypes[name] = found;
			return found;
		}

		// A class that can stand for the (maybe abstract) type asked for.
		internal static Type Concrete(Type type)
		{
			if (!type.IsAbstract && !type.IsInterface)
				return type;
			if (type.IsAssignableFrom(typeof(Transform)))
				return typeof(Transform);
			Type found;
			lock (concreteTypes)
			{
				if (concreteTypes.TryGetValue(type, out found))
					return found;
			}
			List<Type> candidates = new List<Type>();
			foreach (Type t in LoadedTypes())
			{
				if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					candidates.Add(t);
			}
			candidates.Sort((x, y) => string.CompareOrdinal(x.FullName, y.FullName));
			found = candidates.Count > 0 ? candidates[0] : null;
			lock (concreteTypes)
				concreteTypes[type] = found;
			return found;
		}

		// A component class a blank placeholder takes on when asked for it: a leaf class, or a
		// script class derived from another script of its own library, asked for by its own name.
		// A root script class that others derive from (a common base) is asked for to reach
		// whichever of them the prefab holds, so it is not taken on.
		internal static bool CanTakeOn(Type type)
		{
			if (IsLeafComponent(type))
				return true;
			Type parent = type.BaseType;
			return typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericTypeDefinition
				&& parent != null && parent.Assembly == type.Assembly && !SerializedData.IsEngineType(type)
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		// A component class that can be added and that no loaded class derives from.
		internal static bool IsLeafComponent(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || type == typeof(Transform))
				return false;
			bool leaf;
			lock (leafTypes)
			{
				if (leafTypes.TryGetValue(type, out leaf))
					return leaf;
			}
			leaf = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			if (leaf)
			{
				foreach (Type t in LoadedTypes())
				{
					if (t != type && type.IsAssignableFrom(t))
					{
						leaf = false;
						break;
					}
				}
			}
			lock (leafTypes)
				leafTypes[type] = leaf;
			return leaf;
		}

		// A prefab (an asset, outside the scene) holding the components, their stored references
		// filled with new blank child objects to a small depth.
		internal static GameObject BuildPrefab(string name, Type[] components)
		{
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = true;
			try
			{
				GameObject go = new GameObject(name);
				go.isStandIn = true;
				foreach (Type component in components)
				{
					if (go.GetComponent(component) == null)
						go.AddComponent(component);
				}
				FillReferences(go, 0);
				return go;
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
		}

		// Fills the stored GameObject, Transform and component references of each script of the
		// object with new blank child objects (for a scene, the player builds objects the same
		// way; an array of them gets one, or the length the host registered for it), and gives a
		// stored data array one blank entry (or its registered length), as the host declared
		// (where a reference sits, its own object, an asset, a value, what a made object carries).
		// Filling goes down until a class would repeat on its own path, to a bounded depth. A
		// reference to a singleton stays empty; so does a link to a script's own class (a tree's
		// parent), while a list of such links (a tree's children) holds the objects of that class
		// filled for the script's other fields or placed right under its object.
		internal static void FillReferences(GameObject go, int depth)
		{
			FillReferences(go, depth, new List<Type>());
		}

		static void FillReferences(GameObject go, int depth, List<Type> path)
		{
			foreach (Component c in go.ComponentList())
			{
				if (SerializedData.IsEngineType(c.GetType()))
					continue;
				path.Add(c.GetType());
				List<FieldInfo> treeLinks = new List<FieldInfo>();
				// a field whose objects hold another field's is filled first
				List<FieldInfo> fields = new List<FieldInfo>(SerializedData.Fields(c.GetType()));
				List<FieldInfo> ordered = fields.FindAll(f => registeredParents.ContainsValue(f));
				ordered.AddRange(fields.FindAll(f => !registeredParents.ContainsValue(f)));
				foreach (FieldInfo f in ordered)
				{
					Type ft = f.FieldType;
					Type element = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : ft;
					if (registeredEmpty.Contains(f))
					{
						int slots;
						Array current = f.GetValue(c) as Array;
						if (ft.IsArray && (current == null || current.Length == 0) && registeredLengths.TryGetValue(f, out slots))
							f.SetValue(c, Array.CreateInstance(element, slots));
						continue;
					}
					if (element == f.DeclaringType)
					{
						if (ft != element)
							treeLinks.Add(f);
						continue;
					}
					object before = f.GetValue(c);
					string asset;
					object value;
					if (registeredAssets.TryGetValue(c.GetType().FullName + "." + f.Name, out asset))
					{
						if (before as Object == null)
							f.SetValue(c, Load(asset, ft));
					}
					else if (registeredValues.TryGetValue(f, out value))
					{
						if (before == null || (before is ICollection && ((ICollection)before).Count == 0))
							f.SetValue(c, value);
					}
					else if (registeredOwnObject.Contains(f))
					{
						if (before as Object == null)
							f.SetValue(c, go.GetComponent(ft) ?? go.AddComponent(ft));
					}
					else if (IsReferenceType(ft))
					{
						if (before as Object == null)
						{
							Type[] holder;
							GameObject under = registeredHolders.TryGetValue(f, out holder) ? MakeHolder(go, f.Name, holder, depth, path) : Parent(c, f, 0, go);
							Object made = MakeReference(under, f.Name, ft, depth, path);
							if (made != null)
								f.SetValue(c, made);
						}
					}
					else if (ft.IsArray && IsReferenceType(element))
					{
						Array current = before as Array;
						if (current == null || current.Length == 0)
						{
							int length;
							if (!registeredLengths.TryGetValue(f, out length))
								length = 1;
							Object made = MakeReference(Parent(c, f, 0, go), f.Name, element, depth, path);
							if (made != null)
							{
								Array many = Array.CreateInstance(element, length);
								many.SetValue(made, 0);
								for (int i = 1; i < length; i++)
									many.SetValue(MakeReference(Parent(c, f, i, go), f.Name, element, depth, path), i);
								f.SetValue(c, many);
							}
						}
					}
					else if (ft.IsArray)
					{
						// a data array that a prefab carries (slots, names, offsets) gets one blank
						// entry, or the length the host registered for it
						Array current = before as Array;
						if (current == null || current.Length == 0)
						{
							int length;
							if (!registeredLengths.TryGetValue(f, out length))
								length = 1;
							Array many = Array.CreateInstance(element, length);
							for (int i = 0; i < length; i++)
							{
								if (element == typeof(string))
									many.SetValue("", i);
								else if (!element.IsValueType && !element.IsAbstract && element.GetConstructor(Type.EmptyTypes) != null)
								{
									object item = Activator.CreateInstance(element);
									SerializedData.ApplyDefaults(item, 1);
									many.SetValue(item, i);
								}
							}
							f.SetValue(c, many);
						}
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsReferenceType(element))
					{
						IList current = before as IList;
						if (current == null || current.Count == 0)
						{
							Object made = MakeReference(go, f.Name, element, depth, path);
							if (made != null)
							{
								if (current == null)
								{
									current = (IList)Activator.CreateInstance(ft);
									f.SetValue(c, current);
								}
								current.Add(made);
							}
						}
					}
					Action<Component, object> finish;
					if (registeredFinishes.TryGetValue(f, out finish) && !Equals(before, f.GetValue(c)))
						finish(c, f.GetValue(c));
				}
				foreach (FieldInfo link in treeLinks)
					FillTreeLink(c, link);
				path.RemoveAt(path.Count - 1);
			}
		}

		// The children list of a tree node: the objects of its own class that its other fields hold,
		// and those placed right under it (a scene's branch and the nodes it holds).
		static void FillTreeLink(Component c, FieldInfo link)
		{
			Type element = link.FieldType.IsArray ? link.FieldType.GetElementType() : link.FieldType.GetGenericArguments()[0];
			List<object> found = new List<object>();
			foreach (FieldInfo f in SerializedData.Fields(c.GetType()))
			{
				if (f == link)
					continue;
				object v = f.GetValue(c);
				IEnumerable many = v as IEnumerable;
				if (v is Object)
					many = new object[] { v };
				if (many == null || v is string)
					continue;
				foreach (object item in many)
				{
					Component child = item as Component;
					if (child != null && element.IsInstanceOfType(child) && child.transform.IsChildOf(c.transform) && child != c && !found.Contains(child))
						found.Add(child);
				}
			}
			foreach (Transform t in c.transform.ChildList())
			{
				foreach (Component child in t.gameObject.GetComponents(element))
				{
					if (!found.Contains(child))
						found.Add(child);
				}
			}
			object existing = link.GetValue(c);
			if (found.Count == 0 || (existing is ICollection && ((ICollection)existing).Count > 0))
				return;
			if (link.FieldType.IsArray)
			{
				Array arr = Array.CreateInstance(element, found.Count);
				for (int i = 0; i < found.Count; i++)
					arr.SetValue(found[i], i);
				link.SetValue(c, arr);
			}
			else
			{
				IList list = (existing as IList) ?? (IList)Activator.CreateInstance(link.FieldType);
				foreach (object o in found)
					list.Add(o);
				link.SetValue(c, list);
			}
		}

		// The object a reference of this field is placed under: the registered parent field's
		// object (its entry of that index, where it is an array), else the component's own.
		static GameObject Parent(Component c, FieldInfo f, int index, GameObject go)
		{
			FieldInfo parentField;
			if (!registeredParents.TryGetValue(f, out parentField))
				return go;
			object parent = parentField.GetValue(c);
			Array many = parent as Array;
			if (many != null)
				parent = index < many.Length ? many.GetValue(index) : null;
			Component component = parent as Component;
			GameObject found = component != null ? component.gameObject : parent as GameObject;
			return found != null ? found : go;
		}

		static bool IsReferenceType(Type t)
		{
			return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
		}

		// A behaviour the program has one of (a static Instance) lives in the scene, never inside
		// a prefab, so a prefab's reference to it stays empty.
		static bool IsSingleton(Type type)
		{
			return type != typeof(GameObject) && type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy) != null;
		}

		static Object MakeReference(GameObject parent, string name, Type type, int depth, List<Type> path)
		{
			if (depth >= FillDepth || IsSingleton(type))
				return null;
			Type concrete = type == typeof(GameObject) ? type : Concrete(type);
			if (concrete == null || path.Contains(concrete))
				return null;
			// built inactive, so nothing wakes before the references are in; whoever started the
			// filling wakes the finished tree
			GameObject child = new GameObject(name);
			child.SetActiveFlag(false);
			child.isStandIn = true;
			child.transform.SetParent(parent.transform, false);
			if (concrete == typeof(GameObject))
				child.isPlaceholder = true;
			else if (concrete != typeof(Transform))
			{
				if (child.GetComponent(concrete) == null)
					child.AddComponent(concrete);
				FillReferences(child, depth + 1, path);
			}
			child.SetActiveFlag(true);
			if (concrete == typeof(GameObject))
				return child;
			if (concrete == typeof(Transform))
				return child.transform;
			return child.GetComponent(concrete);
		}

		// A blank child object holding the components, filled as a reference's object is.
		static GameObject MakeHolder(GameObject parent, string name, Type[] components, int depth, List<Type> path)
		{
			GameObject holder = new GameObject(name);
			holder.SetActiveFlag(false);
			holder.isStandIn = true;
			holder.transform.SetParent(parent.transform, false);
			foreach (Type component in components)
			{
				if (holder.GetComponent(component) == null)
					holder.AddComponent(component);
			}
			FillReferences(holder, depth + 1, path);
			holder.SetActiveFlag(true);
			return holder;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in Object.AllLive())
			{
				if (type.IsInstanceOfType(o))
					list.Add(o);
			}
			return list.ToArray();
		}

		// Drops the loaded assets nothing holds any more; done at the end of the frame.
		public static AsyncOperation UnloadUnusedAssets()
		{
			loaded.Clear();
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AddOperation(op);
			GC.Collect();
			return op;
		}

	}
}
