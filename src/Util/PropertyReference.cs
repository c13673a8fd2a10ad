using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Util
{
	/// <summary>
	/// Provides a means to reference a property without accessing its value.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{FullName}")]
	public class PropertyReference
	{
		#region CONSTRUCTORS

		/// <summary>
		/// Deep copy of the reference chain without attaching it to another root.
		/// </summary>
		public static PropertyReference Copy(PropertyReference property)
		{
			return new PropertyReference(property, null);
		}

		/// <summary>
		/// Attaches the Parent property reference to the Root of root.
		/// </summary>
		/// <param name="root">The parent property reference to be attached.</param>
		/// <returns>The resulting property reference.</returns>
		public PropertyReference AttachToRoot(PropertyReference root)
		{
			// Returns a copy of this chain whose topmost node gets a copy of root as its parent;
			// neither original chain is changed.
			return new PropertyReference(this, root);
		}

		/// <summary>
		/// Builds a chain from a path of names, such as A.B.C, resolving each later name against
		/// the type of the previous one. Returns null if any name cannot be found; an empty path
		/// throws from First.
		/// </summary>
		public static PropertyReference FromNames(object root, IEnumerable<string> names)
		{
			var property = new PropertyReference(root, names.First());

			if (!property.IsResolved)
				return null;

			foreach (var name in names.Skip(1))
			{
				// Built from the declared type, so the later links hold no instance; their values
				// are fetched through the parent chain when read or written.
				var nextProperty = new PropertyReference(property.PropertyType, name);

				if (!nextProperty.IsResolved)
					return null;
				property = nextProperty.AttachToRoot(property);
			}
			return property;
		}

		PropertyReference(PropertyReference property, PropertyReference root = null)
		{
			MemberInfo = property.MemberInfo;
			Instance = property.Instance;
			Index = property.Index;
			Name = property.Name;
			if (property.Parent != null)
				Parent = new PropertyReference(property.Parent);
			if (root != null)
				this.Root.Parent = new PropertyReference(root);
		}
		
		/// <summary>
		/// Creates an instance of the PropertyReference class, given a reference to the owner of the property and the MemberInfo object for the property.
		/// </summary>
		/// <param name="instance">The object that owns the property.</param>
		/// <param name="memberInfo">The MemberInfo object for the property.</param>
		/// <param name="index">The index of the item within it's containing list.</param>
		public PropertyReference(object instance, MemberInfo memberInfo, object index = null)
		{
			Instance = instance;
			MemberInfo = memberInfo;
			Name = memberInfo.Name;
			Index = index;
		}

		/// <summary>
		/// Creates an instance of the PropertyReference class, given the owner of the property and the name of the property.
		/// </summary>
		/// <param name="instance">The object that owns the property.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="index">The index of the item within it's containing list.</param>
		public PropertyReference(object instance, string propertyName, object index = null)
		{
			Instance = instance;
			Name = propertyName;
			
			// Only instance members are searched, public or not; properties take precedence over
			// fields of the same name.
			MemberInfo = instance.GetType().GetProperty(propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			if (MemberInfo == null)
				MemberInfo = instance.GetType().GetField(propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			
			Index = index;
		}
		
		public PropertyReference(System.Type type, string propertyName, object index = null)
		{
			Instance = null;
			Name = propertyName;
			MemberInfo = null;
			
			// A null type leaves the reference unresolved instead of throwing.
			if (type != null)
			{
				MemberInfo = type.GetProperty(propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
				if (MemberInfo == null)
					MemberInfo = type.GetField(propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			}
			Index = index;
		}
		#endregion
		
		public object[] GetCustomAttributes(Type type, bool inherit = true)
		{
			if (PropertyInfo != null)
				return PropertyInfo.GetCustomAttributes(type, inherit);
			if (FieldInfo != null)
				return FieldInfo.GetCustomAttributes(type, inherit);
			// An unresolved reference reports no attributes.
			return new object[0];
		}
		
		public Attribute[] GetCustomAttributes(bool inherit = true)
		{
			return GetCustomAttributes<Attribute>(inherit).ToArray();
		}
		
		public T[] GetCustomAttributes<T>(bool inherit = true)
		{
			return GetCustomAttributes(typeof(T), inherit).Cast<T>().ToArray();
		}
		
		/// <summary>
		/// Gets the description of the property, or given sub-property of the property, as given in a Description attribute.
		/// </summary>
		/// <param name="subPropertyName">The sub-property for which to find the description.</param>
		/// <returns>The associated description, or null if no description exists.</returns>
		public string GetDescription(string subPropertyName = null)
		{
			if (PropertyInfo == null)
				return null;
			
			if (string.IsNullOrEmpty(subPropertyName))
				return CustomAttributes.GetPropertyDescription(PropertyInfo);
			
			var subProperty = PropertyInfo.PropertyType.GetProperty(subPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (subProperty != null)
				return CustomAttributes.GetPropertyDescription(subProperty);
			
			// Unlike the property lookup above, static fields are also included here.
			var subField = PropertyInfo.PropertyType.GetField(subPropertyName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (subField != null)
				return CustomAttributes.GetPropertyDescription(subField);
			
			return null;
		}

		#region Property interface.
		
		/// <summary>
		/// Gets whether or not this property should be displayed in a PropertyGrid.
		/// </summary>
		public bool Browsable
		{
			get { 
				if (MemberInfo == null)
					return false;
				// SingleOrDefault throws if more than one Browsable attribute is found.
				var attr = (BrowsableAttribute)MemberInfo.GetCustomAttributes(typeof(BrowsableAttribute), true).SingleOrDefault();
				bool attrValue = attr != null && attr.Browsable;
				bool hidden = attr != null && !attr.Browsable;
				// Readable members are shown if they are writable or explicitly marked
				// Browsable(true); Browsable(false) always hides them.
				return CanRead && !hidden && (attrValue || CanWrite); 
			}
		}
		
		/// <summary>
		/// Gets the value of the referenced property.
		/// </summary>
		/// <returns>The value of the property.</returns>
		public object GetValue()
		{
			if (!IsResolved)
				throw new InvalidOperationException("Property reference not resolved");
			
			// The owning instance is refreshed from the parent chain on every read, so the value
			// reflects the current state of the path.
			if (Parent != null && Parent.IsResolved)
				Instance = Parent.GetValue();

			return GetLocalValue();
		}
		
		/// <summary>
		/// Sets the value of the referenced property.
		/// </summary>
		/// <param name="value">The new value for the property.</param>
		public void SetValue(object value)
		{
			if (!IsResolved)
				throw new InvalidOperationException("Property reference not resolved");
			
			if (Parent != null && Parent.IsResolved)
			{
				Instance = Parent.GetValue();
				if (Instance != null)
					SetLocalValue(value);
				// A struct parent returns a boxed copy, so the changed copy must be written back
				// up the chain or the change would be lost.
				if (Parent.PropertyType.IsValueType)
					Parent.SetValue(Instance);
			}
			else
				SetLocalValue(value);
		}
		
		/// <summary>
		/// Gets the value of the referenced property, assuming that it is a local property of the object that owns it.
		/// </summary>
		/// <returns>The value of the property.</returns>
		public object GetLocalValue()
		{
			if (PropertyInfo != null)
				return PropertyInfo.GetValue(Instance, Index == null ? null : new object[] { Index } );
			
			if (FieldInfo != null)
				return FieldInfo.GetValue(Instance);
			
			throw new InvalidOperationException("Property reference not resolved");
		}
		
		/// <summary>
		/// Sets the value of the referenced property, assuming that it is a local property of the object that owns it.
		/// </summary>
		/// <param name="value">The new value for the property.</param>
		public void SetLocalValue(object value)
		{
			SetLocalValue(Instance, value);
		}
		
		public void SetLocalValue(object instance, object value)
		{
			if (!IsResolved)
				throw new InvalidOperationException("Property reference not resolved");
			
			if (PropertyInfo != null)
				PropertyInfo.SetValue(instance, value, Index == null ? null : new object[] { Index } );
			else if (FieldInfo != null)
				FieldInfo.SetValue(instance, value);
		}
		
		#endregion
		
		#region Properties and fields.
		
		/// <summary>
		/// Gets the type of the referenced property.
		/// </summary>
		public System.Type PropertyType { 
			// Null when the reference is unresolved.
			get { return (PropertyInfo != null) ? PropertyInfo.PropertyType : (FieldInfo != null) ? FieldInfo.FieldType : null; } 
		}

		public bool CanRead {
			get { return FieldInfo != null || (PropertyInfo != null && PropertyInfo.CanRead); }
		}
		
		public bool CanWrite {
			// A readonly or const field counts as not writable.
			get { return (FieldInfo != null && !FieldInfo.IsInitOnly && !FieldInfo.IsLiteral) || (PropertyInfo != null && PropertyInfo.CanWrite); }
		}
		
		public bool CanPublicRead {
			// A public property getter or setter is only found by GetGetMethod and GetSetMethod
			// when it is public, so non-public accessors count as not public here.
			get { return (FieldInfo != null && FieldInfo.IsPublic) || (PropertyInfo != null && PropertyInfo.CanRead && PropertyInfo.GetGetMethod() != null); }
		}
		
		public bool CanPublicWrite {
			get { return (FieldInfo != null && FieldInfo.IsPublic && !FieldInfo.IsInitOnly && !FieldInfo.IsLiteral) || (PropertyInfo != null && PropertyInfo.CanWrite && PropertyInfo.GetSetMethod() != null); }
		}
		
		public bool IsField { get { return FieldInfo != null; } }
		public bool IsProperty { get { return PropertyInfo != null; } }
		
		/// <summary>
		/// Gets the name of this property.
		/// </summary>
		public string Name { get; private set; }
		
		/// <summary>
		/// Gets the full reference name of this property, including the names of all the properties on this path.
		/// </summary>
		public string FullName { get { return ((Parent != null) ? Parent.FullName + "." : "") + Name; } }
		
		/// <summary>
		/// Gets the full reference name of this property, including the names and property types of all the properties on this path.
		/// </summary>
		public string FullTypedName { get { return ((Parent != null) ? Parent.FullTypedName + "." : "") + Name + ((PropertyType != null) ? "(" + PropertyType.Name + ")" : ""); } }
		
		/// <summary>
		/// Gets the root PropertyReference object of the reference path for this property.
		/// </summary>
		public PropertyReference Root 
		{ 
			get
			{ 
				if (Parent != null)
					return Parent.Root;
				else 
					return this; 
			} 
		}
		
		/// <summary>
		/// Gets the PropertyInfo object for this property, or null if this is not a property.
		/// </summary>
		public PropertyInfo PropertyInfo {
			get { return MemberInfo as PropertyInfo; }
		}
		
		/// <summary>
		/// Gets the FieldInfo object for this property, or null if this is not a field.
		/// </summary>
		public FieldInfo FieldInfo {
			get { return MemberInfo as FieldInfo; }
		}
		
		public MemberInfo MemberInfo { get; private set; }
		
		/// <summary>
		/// Gets a reference to the object that owns this property.
		/// </summary>
		public object Instance { get; private set; }
		
		/// <summary>
		/// Gets the index of the item within it's containing list.
		/// </summary>
		public object Index { get; private set; }
		
		/// <summary>
		/// Gets the PropertyReference of the property that owns this property, or null if this is the root property.
		/// </summary>
		public PropertyReference Parent { get; private set; }
					
		/// <summary>
		/// Gets whether or not this PropertyReference has a valid reference to an actual property.
		/// </summary>
		public bool IsResolved { get { return PropertyInfo != null || FieldInfo != null; } }
		
		#endregion
	}
}
