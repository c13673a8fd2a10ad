/*
 * Declares attribute types for classes, properties, fields and methods, several of which carry no
 * data and matter only by being present, plus static helpers that read Description, AllowNull and
 * AllowEmpty from a member through reflection. The helpers search with inherit set to true and use
 * the first matching attribute. IsNullAllowed combines the member's type with AllowNull, while
 * IsEmptyAllowed depends on AllowEmpty alone, and both treat a missing attribute as permission.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Util
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class FileNameAttribute : Attribute
	{
		public string Tag { get; private set; }
		public string Filter { get; private set; }
		
		/// <summary>
		/// Both arguments are optional, so a bare [FileName] gives Tag "All" and Filter "*.*".
		/// </summary>
		public FileNameAttribute(string tag = "All", string filter = "*.*")
		{
			Tag = tag;
			Filter = filter;
		}
	}
	
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class FolderAttribute : Attribute
	{
		public FolderAttribute() {}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ChoiceAttribute : Attribute
	{
		public string ChoicesPropertySource { get; private set; }
		/// <summary>
		/// Keeps the given string unchanged; nothing here checks what it refers to.
		/// </summary>
		public ChoiceAttribute(string choicesPropertySource)
		{
			ChoicesPropertySource = choicesPropertySource;
		}
	}
		
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ListAttribute : Attribute
	{
		public bool CanAddItems { get; private set; }
		public bool CanRemoveItems { get; private set; }
		
		/// <summary>
		/// Both permissions default to true, so [List] alone allows adding and removing, and
		/// [List(false)] blocks only adding.
		/// </summary>
		public ListAttribute(bool canAddItems = true, bool canRemoveItems = true)
		{
			CanAddItems = canAddItems;
			CanRemoveItems = canRemoveItems;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class CanAddItemsAttribute : Attribute
	{
		public CanAddItemsAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class IconAttribute : Attribute
	{
		public IconAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class SoundAttribute : Attribute
	{
		public SoundAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class LocalizationStringAttribute : Attribute
	{
		public LocalizationStringAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class InfoTextAttribute : Attribute
	{
		public InfoTextAttribute() { }
	}
	
	public static class CustomAttributes
	{
		/// <summary>
		/// Gets the description of a property as given using the Description attribute.
		/// </summary>
		/// <param name="property">The property for which to find the description.</param>
		/// <returns>The description of the property, as given in the Description attribute, otherwise null.</returns>
		public static string GetPropertyDescription(System.Reflection.MemberInfo property)
		{
			// Returns null when the member has no Description attribute.
			var attr = property.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().FirstOrDefault();
			return attr == null ? null : attr.Description;
		}		
		
		/// <summary>
		/// Examples: an int field returns false, an int? property without AllowNull returns true,
		/// and a string property with AllowNull(false) returns false.
		/// </summary>
		public static bool IsNullAllowed(System.Reflection.MemberInfo property)
		{
			// Any member that is not a field is cast to PropertyInfo, so passing a method or other
			// member kind throws InvalidCastException.
			var propertyType = property.MemberType == System.Reflection.MemberTypes.Field ? ((System.Reflection.FieldInfo)property).FieldType : ((System.Reflection.PropertyInfo)property).PropertyType;
			var attribute = property.GetCustomAttributes(typeof(AllowNullAttribute), true).Cast<AllowNullAttribute>().FirstOrDefault();
			
			// A member whose type is a non-nullable value type, such as a struct or enum, never
			// allows null, even with AllowNull.
			if (propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null)
				return false;
			// Without the attribute, null is allowed by default for classes, interfaces and
			// Nullable types.
			return attribute == null || attribute.Allow;
		}
		
		public static bool IsEmptyAllowed(System.Reflection.MemberInfo property)
		{
			// A missing attribute and a bare [AllowEmpty] both return true; only AllowEmpty(false)
			// returns false, whatever the member's type.
			var attribute = property.GetCustomAttributes(typeof(AllowEmptyAttribute), true).Cast<AllowEmptyAttribute>().FirstOrDefault();
			return attribute == null || attribute.Allow;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AllowEmptyAttribute : Attribute
	{
		public bool Allow { get; private set; }
		public AllowEmptyAttribute(bool allowEmpty = true)
		{
			Allow = allowEmpty;
		}
	}
	
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AllowNullAttribute : Attribute
	{
		/// <summary>
		/// Defaults to true, so a bare [AllowNull] permits null just as having no attribute does.
		/// </summary>
		public bool Allow { get; private set; }
		public AllowNullAttribute(bool allowNull = true)
		{
			Allow = allowNull;
		}
	}

	
	[AttributeUsage(AttributeTargets.Method)]
	public class VerbAttribute : Attribute
	{
		/// <summary>
		/// Both constructors turn ShowInContext and ShowInProperties on; their public setters let a
		/// usage switch them off with named arguments such as ShowInContext = false.
		/// </summary>
		public VerbAttribute()
		{
			DisplayName = null;
			ShowInContext = true;
			ShowInProperties = true;
		}
		
		public VerbAttribute(string displayName)
		{
			DisplayName = displayName;
			ShowInContext = true;
			ShowInProperties = true;
		}
		
		public bool ShowInContext { get; set; }
		
		public bool ShowInProperties { get; set; }
		
		public string DisplayName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class RadiusAttribute : Attribute
	{
		public RadiusAttribute() { }
	}
}
