// Stand-in for the Welririx platform (not the real platform): the in-memory component store, one per
// process, seeded from the XML files in the web root's App_Data folder. Nothing is persisted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Welririx.Core.Business
{
	public static class Store
	{
		public static readonly object Lock = new object();
		static Dictionary<string, List<Dictionary<string, object>>> tables;
		static readonly List<KeyValuePair<string, Dictionary<string, List<Dictionary<string, object>>>>> snapshots =
			new List<KeyValuePair<string, Dictionary<string, List<Dictionary<string, object>>>>>();

		/// <summary>Folder of the seed files; found from the web root or, for tests, above the running code.</summary>
		static string FindSeedPath()
		{
			string root = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath;
			if (root != null) return Path.Combine(root, "App_Data");
			for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string p = Path.Combine(dir.FullName, "src", "App_Data");
				if (Directory.Exists(p)) return p;
			}
			return null;
		}

		/// <summary>Drops every change and loads the seed again (each test starts from a fresh store).</summary>
		public static void Reset()
		{
			lock (Lock)
			{
				snapshots.Clear();
				tables = new Dictionary<string, List<Dictionary<string, object>>>();
				string dir = FindSeedPath();
				if (dir == null || !Directory.Exists(dir)) return;
				foreach (string file in Directory.GetFiles(dir, "*.xml").OrderBy(f => f))
					foreach (XElement e in XDocument.Load(file).Root.Elements())
					{
						Type type = ComponentRegistry.ClassByName(e.Name.LocalName);
						var row = new Dictionary<string, object>();
						foreach (XAttribute a in e.Attributes())
							row[a.Name.LocalName] = type == null ? a.Value : ComponentRegistry.ConvertTo(ComponentRegistry.FieldType(type, a.Name.LocalName), a.Value);
						Table(e.Name.LocalName).Add(row);
					}
			}
		}

		public static List<Dictionary<string, object>> Table(string name)
		{
			lock (Lock)
			{
				if (tables == null) Reset();
				if (!tables.TryGetValue(name, out var t)) tables[name] = t = new List<Dictionary<string, object>>();
				return t;
			}
		}

		static Dictionary<string, List<Dictionary<string, object>>> Copy(Dictionary<string, List<Dictionary<string, object>>> src) =>
			src.ToDictionary(t => t.Key, t => t.Value.Select(r => new Dictionary<string, object>(r)).ToList());

		public static Result BeginTransaction(string name)
		{
			lock (Lock) { Table("_"); snapshots.Add(new KeyValuePair<string, Dictionary<string, List<Dictionary<string, object>>>>(name ?? "", Copy(tables))); }
			return Result.Success;
		}

		static int Find(string name)
		{
			for (int i = snapshots.Count - 1; i >= 0; i--)
				if (name == null || snapshots[i].Key == name) return i;
			return -1;
		}

		public static Result CommitTransaction(string name)
		{
			lock (Lock) { int i = Find(name); if (i >= 0) snapshots.RemoveRange(i, snapshots.Count - i); }
			return Result.Success;
		}

		public static Result RollBackTransaction(string name)
		{
			lock (Lock)
			{
				int i = Find(name);
				if (i >= 0) { tables = snapshots[i].Value; snapshots.RemoveRange(i, snapshots.Count - i); }
			}
			return Result.Success;
		}
	}

	/// <summary>Finds component classes by moniker, short name or interface.</summary>
	public static class ComponentRegistry
	{
		static List<Type> types;

		static IEnumerable<Type> All()
		{
			if (types == null)
			{
				var list = new List<Type>();
				foreach (Assembly a in Assemblies())
				{
					Type[] ts;
					try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { ts = ex.Types.Where(t => t != null).ToArray(); }
					list.AddRange(ts.Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract));
				}
				types = list;
			}
			return types;
		}

		static bool folderLoaded;

		/// <summary>The Welririx assemblies of the application; the first call loads those of its folder that are not yet.</summary>
		public static IEnumerable<Assembly> Assemblies()
		{
			if (!folderLoaded)
			{
				string dir = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
				foreach (string d in dir.Split(';').Where(Directory.Exists))
					foreach (string f in Directory.GetFiles(d, "Welririx*.dll"))
						try { AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(f)); } catch (Exception) { }
				folderLoaded = true;
			}
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetName().Name.StartsWith("Welririx"));
		}

		/// <summary>Forgets what was found, so that assemblies loaded later are searched too.</summary>
		public static void Refresh() { types = null; byTable = null; }

		public static Type ClassByMoniker(string moniker)
		{
			Type t = All().FirstOrDefault(x => x.FullName == moniker);
			if (t == null) { Refresh(); t = All().FirstOrDefault(x => x.FullName == moniker); }
			return t;
		}

		static Dictionary<string, Type> byTable;

		/// <summary>The class whose rows live in the table of that name.</summary>
		public static Type ClassByName(string name)
		{
			if (byTable == null)
			{
				var map = new Dictionary<string, Type>();
				foreach (Type t in All().Where(x => x.GetConstructor(Type.EmptyTypes) != null && !typeof(ComponentCollection).IsAssignableFrom(x)))
				{
					string table = ((Component)Activator.CreateInstance(t)).TableName;
					if (!map.ContainsKey(table) || t.Name == table) map[table] = t;
				}
				byTable = map;
			}
			return byTable.TryGetValue(name, out var c) ? c : null;
		}

		public static Type ClassFor(Type type)
		{
			if (!type.IsInterface) return type;
			string name = type.Name.StartsWith("I") ? type.Name.Substring(1) : type.Name;
			return All().FirstOrDefault(x => x.Namespace == type.Namespace && x.Name == name && type.IsAssignableFrom(x))
				?? All().FirstOrDefault(x => type.IsAssignableFrom(x));
		}

		public static IComponent Create(string moniker)
		{
			Type t = moniker == null ? null : ClassByMoniker(moniker);
			return t == null ? null : (IComponent)Activator.CreateInstance(t);
		}

		static readonly Dictionary<string, Type> fieldTypes = new Dictionary<string, Type>();

		public static Type FieldType(Type cls, string field)
		{
			string k = cls.FullName + "." + field;
			lock (fieldTypes)
			{
				if (!fieldTypes.TryGetValue(k, out var t)) fieldTypes[k] = t = FindFieldType(cls, field);
				return t;
			}
		}

		static Type FindFieldType(Type cls, string field)
		{
			PropertyInfo p = cls.GetProperties().FirstOrDefault(x => x.Name == field);
			if (p == null) return typeof(string);
			if (!typeof(IComponent).IsAssignableFrom(p.PropertyType)) return p.PropertyType;
			// A held component is stored as its key.
			Type held = ClassFor(p.PropertyType);
			if (held == null || held.GetConstructor(Type.EmptyTypes) == null || typeof(ComponentCollection).IsAssignableFrom(held)) return typeof(int);
			string[] keys = ((Component)Activator.CreateInstance(held)).KeyFieldNames;
			return keys.Length == 1 && keys[0] != field ? FieldType(held, keys[0]) : typeof(int);
		}

		/// <summary>Converts a seed or grid text to the type of the field it goes into.</summary>
		public static object ConvertTo(Type type, object value)
		{
			if (value == null || value is DBNull) return null;
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			if (t.IsInstanceOfType(value)) return value;
			string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			if (t == typeof(string)) return s;
			if (s.Trim() == "") return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsEnum) return Enum.Parse(t, s, true);
			if (t == typeof(bool)) return s == "Y" || s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("on", StringComparison.OrdinalIgnoreCase);
			if (t == typeof(DateTime)) return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
			if (t == typeof(object)) return value;
			return Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
