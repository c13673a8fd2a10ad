using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Ixtarex.Util
{
	/// <summary>
	/// Simplifies reflection methods.
	/// </summary>
	public static class MoreReflection
	{
		/// <summary>
		/// Cache to reduce GC pressure
		/// </summary>
		private static Dictionary<TypeAndBindingFlags, List<FieldOrPropertyInfo>> types = new Dictionary<TypeAndBindingFlags, List<FieldOrPropertyInfo>>();
		
		
		/// <summary>
		/// Cache key for a type and flag pair; the same type with different flags gets its own
		/// cached list.
		/// </summary>
		private struct TypeAndBindingFlags: IEquatable<TypeAndBindingFlags>
		{
			public Type Type;
			public BindingFlags BindingFlags;
			
			public bool Equals(TypeAndBindingFlags other)
			{
				// The struct does not override GetHashCode, so Dictionary lookups use the default
				// struct hash.
				return Type == other.Type && BindingFlags == other.BindingFlags;
			}
		}
		
		
		/// <summary>
		/// Indicates whether <see cref="ILGenerator"/> is supported.
		/// </summary>
		public static bool IsEmitSupported { get; private set; }
		
		public static IEnumerable<FieldOrPropertyInfo> GetFieldsOrProperties(this Type type)
		{
			return GetFieldsOrProperties(type, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
		}
		
		
		/// <summary>
		/// Results are cached per type and flags, and the same list instance is returned to every
		/// caller, so callers must not modify it.
		/// </summary>
		public static IEnumerable<FieldOrPropertyInfo> GetFieldsOrProperties(this Type type, BindingFlags bindingFlags)
		{
			var flags = new TypeAndBindingFlags
			{
				Type = type,
				BindingFlags = bindingFlags,
			};
			
			List<FieldOrPropertyInfo> list;
			// The static cache is a plain Dictionary with no locking around reads or adds.
			if(types.TryGetValue(flags, out list))
			{
				return list;
			}
			
			list = new List<FieldOrPropertyInfo>();
			// Fields are listed before properties, so when names clash FirstOrDefault returns the
			// field.
			foreach(var field in type.GetFields(bindingFlags))
			{
				list.Add(FieldOrPropertyInfo.Create(field));
			}
			
			foreach(var property in type.GetProperties(bindingFlags))
			{
				list.Add(FieldOrPropertyInfo.Create(property));
			}
			types.Add(flags, list);
			return list;
		}
		
		/// <summary>
		/// Searches only public instance and static members, so non-public ones return null here.
		/// </summary>
		public static FieldOrPropertyInfo GetFieldOrProperty(this Type type, string name)
		{
			return type.GetFieldsOrProperties().FirstOrDefault(X=>X.Name == name);
		}
		
		
		public static FieldOrPropertyInfo GetFieldOrProperty(this Type type, string name, BindingFlags bindingFlags)
		{
			return type.GetFieldsOrProperties(bindingFlags).FirstOrDefault(X=>X.Name == name);
		}
		
		public static bool InheritsFrom(this Type type, Type baseType)
		{
			// IsSubclassOf ignores interfaces and is false for the type itself, so equality is
			// checked first.
			return type == baseType || type.IsSubclassOf(baseType);
		}
		
		/// <summary>
		/// Returns true if the type implements the given interface.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="interfaceName">The type of interface we are testing for.</param>
		/// <returns>true if the interface is implemented on the given type.</returns>
		public static bool ImplementsInterface(this Type type, string interfaceName)
		{
			// Type.GetType returns null for a name it cannot resolve; such a type is not
			// implemented.
			var interfaceType = Type.GetType(interfaceName);
			return interfaceType != null && type.ImplementsInterface(interfaceType);
		}
		
		/// <summary>
		/// Returns true if the type implements the given interface.
		/// </summary>
		/// <param name="type">The type to test.</param>
		/// <param name="interfaceType">The type of interface we are testing for.</param>
		/// <returns>true if the interface is implemented on the given type.</returns>
		public static bool ImplementsInterface(this Type type, Type interfaceType)
		{
			return interfaceType.IsAssignableFrom(type);
		}
		
		/// <summary>
		/// A virtual property can be overriden in the inheritance hierarchy. This method will
		/// return the first declaration of a property.
		/// </summary>
		public static FieldOrPropertyInfo GetBaseProperty(this Type type, string propertyName)
		{
			// Non-public members are included, so private fields can match as well.
			var property = GetFieldOrProperty(type, propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// An override is declared on the type itself; its first declaration is where the
			// accessor's base definition is declared.
			var declaringType = property == null ? null : property.IsProperty ? ((PropertyInfo)property.MemberInfo).GetAccessors(true)[0].GetBaseDefinition().DeclaringType : property.DeclaringType;
			// When the member found is declared on a base type, the lookup runs again on that
			// declaring type.
			if(property != null && declaringType != type)
			{
				property = GetFieldOrProperty(declaringType, propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			return property;
		}
		
		public static FieldOrPropertyInfo[] GetAllProperties(this Type type)
		{
			var list = new List<FieldOrPropertyInfo>();
			GetAllProperties(ref list, type);
			return list.ToArray();
		}
		
		private static void GetAllProperties(ref List<FieldOrPropertyInfo> pinfos, Type type)
		{
			// Keeping only members declared on this type stops inherited public members appearing
			// once per level of the hierarchy.
			pinfos.AddRange(type.GetFieldsOrProperties().Where(x=>x.DeclaringType == type));
			// The recursion walks up to Object, whose BaseType is null; derived members come
			// before base ones.
			if (type.BaseType != null)
			{
				GetAllProperties (ref pinfos, type.BaseType);
			}
		}
		
		
		/// <summary>
		/// Gets all assemblies that are created by the users that are currently loaded into the AppDomain. System,
		/// and Microsoft assemblies are excluded, as well as any dynamic assembies.
		/// </summary>
		/// <returns>An enumerable containing the assemblies.</returns>
		public static IEnumerable<Assembly> GetApplicationAssemblies()
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach(var assembly in assemblies)
			{
				var name = assembly.GetName().Name;
				// Assemblies are skipped by name prefix, so any user assembly whose name starts
				// with System or Microsoft is excluded as well.
				if(name.StartsWith("System")
					|| name.StartsWith("Microsoft")
					|| name == "mscorlib"
					|| name == "SMDiagnostics"
					|| assembly.IsDynamic)
				{
					continue;
				}
				
				yield return assembly;
			}
		}
		
		/// <summary>
		/// Returns an inheritance enumeration.
		/// </summary>
		public static IEnumerable<Type> GetInheritance(this Type type)
		{
			// Yields the type first and then each base type in turn, ending with Object.
			yield return type;
			if(type.BaseType != null)
			{
				foreach(var t in type.BaseType.GetInheritance())
				{
					yield return t;
				}
			}
		}
	}
}
