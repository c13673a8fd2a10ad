using System;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace Ixtarex.Util
{
	/// <summary>
	/// Represents either a <see cref="FieldInfo"/> or a <see cref="PropertyInfo"/>.
	/// </summary>
	public abstract class FieldOrPropertyInfo
	{
		/// <summary>
		/// Factory methods always create the plain reflection versions, never the compiled
		/// expression subclasses.
		/// </summary>
		internal static FieldOrPropertyInfo Create(FieldInfo field)
		{
			return new FieldOrPropertyInfo_Field(field);
		}
		internal static FieldOrPropertyInfo Create(PropertyInfo property)
		{
			return new FieldOrPropertyInfo_Property(property);
		}
		
		/// <summary>
		/// Casts the instance parameter of a compiled accessor to the declaring type. A boxed
		/// struct is unboxed in place, so a set reaches the caller's box.
		/// </summary>
		internal static Expression CastInstance(Expression instance, Type declaringType)
		{
			return declaringType.IsValueType ? Expression.Unbox(instance, declaringType) : Expression.Convert(instance, declaringType);
		}
		
		
		
		#region MemberInfo
		/// <summary>
		/// Returns the name of the property.
		/// </summary>
		public string Name
		{
			get
			{
				return MemberInfo.Name;
			}
		}
		
		private object[] GetCustomAttributes(bool inherit)
		{
			return MemberInfo.GetCustomAttributes(inherit);
		}
		
		private object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			return MemberInfo.GetCustomAttributes(attributeType, inherit);
		}
		#endregion
		
		
		#region ReflectionInfo
		/// <summary>
		/// Gets the <see cref="MemberInfo"/> for this.
		/// </summary>
		public virtual MemberInfo MemberInfo
		{
			// The base class defaults to null, false or empty everywhere; each subclass overrides
			// the members it supports.
			get{return null;}
		}
		
		/// <summary>
		/// Gets the type of the Field or property
		/// </summary>
		public virtual Type FieldOrPropertyType
		{
			get{return null;}
		}
		
		/// <summary>
		/// Gets the type of the declaring class (this could be a base type).
		/// </summary>
		public virtual Type DeclaringType
		{
			get{return null;}
		}
		#endregion
		
		#region Information
		/// <summary>
		/// Gets a value indicating whether the member can be 'Gotten'. For a
		/// <see cref="PropertyInfo"/> this will return false if there is no getter.
		/// </summary>
		public virtual bool Gettable
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the member can be 'Set'. For a
		/// <see cref="PropertyInfo"/> this will return false if there is no setter.
		/// </summary>
		public virtual bool Settable
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the member is public.
		/// </summary>
		public virtual bool IsPublic
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the member is private.
		/// </summary>
		public virtual bool IsPrivate
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicated whether the GET method is public.
		/// </summary>
		public virtual bool IsGetPublic
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicated whether the GET method is private.
		/// </summary>
		public virtual bool IsGetPrivate
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the set method is public
		/// </summary>
		public virtual bool IsSetPublic
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the set method is private
		/// </summary>
		public virtual bool IsSetPrivate
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether the property is indexed (has arguments to the getter)
		/// </summary>
		public virtual bool IsIndexedProperty
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether this is a static member.
		/// </summary>
		public virtual bool IsStatic
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether this is a field.
		/// </summary>
		public virtual bool IsField
		{
			get{return false;}
		}
		
		/// <summary>
		/// Gets a value indicating whether this is a property.
		/// </summary>
		public virtual bool IsProperty
		{
			get{return false;}
		}
		#endregion
		#region Operations
		/// <summary>
		/// Returns a boxed object of the member value from this target object.
		/// </summary>
		public virtual object GetValue(object obj)
		{
			return null;
		}
		
		/// <summary>
		/// Sets a boxed object as the value for this target object.
		/// </summary>
		public virtual void SetValue(object obj, object value)
		{
		}
		#endregion
		#region CustomAttributes
		/// <summary>
		/// Returns the first custom attribute of the given type (or null).
		/// </summary>
		public virtual T GetCustomAttribute<T>() where T: Attribute
		{
			return default(T);
		}
		/// <summary>
		/// Returns an array of all the custom attributes of the given type.
		/// </summary>
		public virtual T[] GetCustomAttributes<T>() where T: Attribute
		{
			return new T[0];
		}
		#endregion
	}
	
	
	public class FieldOrPropertyInfo_Field: FieldOrPropertyInfo
	{
		public FieldInfo Field { get; private set; }
		
		
		#region ReflectionInfo
		public override MemberInfo MemberInfo
		{
			get
			{
				return Field;
			}
		}
		
		public override Type FieldOrPropertyType
		{
			get
			{
				return Field.FieldType;
			}
		}
		
		public override Type DeclaringType
		{
			get
			{
				return Field.DeclaringType;
			}
		}
		#endregion
		#region Information
		public override bool Gettable
		{
			get
			{
				return true;
			}
		}
		
		public override bool Settable
		{
			get
			{
				// Readonly and const fields count as not settable.
				return !Field.IsInitOnly && !Field.IsLiteral;
			}
		}
		
		public override bool IsPublic
		{
			get
			{
				return Field.IsPublic;
			}
		}
		
		public override bool IsPrivate
		{
			get
			{
				return Field.IsPrivate;
			}
		}
		
		public override bool IsGetPublic
		{
			get
			{
				return Field.IsPublic;
			}
		}
		
		public override bool IsGetPrivate
		{
			get
			{
				return Field.IsPrivate;
			}
		}
		
		public override bool IsSetPublic
		{
			get
			{
				return Field.IsPublic;
			}
		}
		
		public override bool IsSetPrivate
		{
			get
			{
				return Field.IsPrivate;
			}
		}
		
		public override bool IsIndexedProperty
		{
			get
			{
				return false;
			}
		}
		
		public override bool IsStatic
		{
			get
			{
				return Field.IsStatic;
			}
		}
		
		public override bool IsField
		{
			get
			{
				return true;
			}
		}
		
		public override bool IsProperty
		{
			get
			{
				return false;
			}
		}
		#endregion
		
		
		internal FieldOrPropertyInfo_Field(FieldInfo field)
		{
			Field = field;
		}
		
		
		public override object GetValue(object obj)
		{
			return Field.GetValue(obj);
		}
		
		public override void SetValue(object obj, object value)
		{
			Field.SetValue(obj, value);
		}
		
		public override bool Equals(object obj)
		{
			// Two wrappers are equal when they wrap the same FieldInfo, so wrappers built
			// separately from the same member compare equal.
			return obj != null && obj is FieldOrPropertyInfo_Field && Field.Equals(((FieldOrPropertyInfo_Field)obj).Field);
		}
		
		public override int GetHashCode()
		{
			if(Field != null)
			{
				return Field.GetHashCode();
			}
			return base.GetHashCode();
		}
		
		public override T GetCustomAttribute<T>()
		{
			// Inherited attributes are included, and null is returned when none match.
			return (T)Field.GetCustomAttributes(typeof(T), true).FirstOrDefault();
		}
		
		public override T[] GetCustomAttributes<T>()
		{
			// The cast works because GetCustomAttributes with a type returns an array of that
			// attribute type.
			return (T[])Field.GetCustomAttributes(typeof(T), true);
		}
	}
	
	public class FieldOrPropertyInfo_Property: FieldOrPropertyInfo
	{
		public PropertyInfo Property { get; private set; }
		
		
		#region ReflectionInfo
		public override MemberInfo MemberInfo
		{
			get
			{
				return Property;
			}
		}
		
		public override Type FieldOrPropertyType
		{
			get
			{
				if(Property == null)
				{
					return null;
				}
				
				return Property.PropertyType;
			}
		}
		
		public override Type DeclaringType
		{
			get
			{
				if(Property == null)
				{
					return null;
				}
				return Property.DeclaringType;
			}
		}
		#endregion
		#region Information
		public override bool Gettable
		{
			get
			{
				// Passing true finds non-public accessors too, so a private getter still counts as
				// gettable.
				return Property.GetGetMethod(true) != null;
			}
		}
		
		public override bool Settable
		{
			get
			{
				return Property.GetSetMethod(true) != null;
			}
		}
		
		/// <summary>
		/// Property visibility follows the getter, so a property with only a setter is never
		/// reported as public or private.
		/// </summary>
		public override bool IsPublic
		{
			get
			{
				return IsGetPublic;
			}
		}
		
		public override bool IsPrivate
		{
			get
			{
				return IsGetPrivate;
			}
		}
		
		public override bool IsGetPublic
		{
			get
			{
				return Gettable && Property.GetGetMethod(true).IsPublic;
			}
		}
		
		public override bool IsGetPrivate
		{
			get
			{
				return Gettable && Property.GetGetMethod(true).IsPrivate;
			}
		}
		
		public override bool IsSetPublic
		{
			get
			{
				return Settable && Property.GetSetMethod(true).IsPublic;
			}
		}
		
		public override bool IsSetPrivate
		{
			get
			{
				return Settable && Property.GetSetMethod(true).IsPrivate;
			}
		}
		
		public override bool IsIndexedProperty
		{
			get
			{
				return Property.GetIndexParameters().Length > 0;
			}
		}
		
		/// <summary>
		/// Static status is read from whichever accessor exists, checking the getter first.
		/// </summary>
		public override bool IsStatic
		{
			get{
				if(Gettable)
				{
					return Property.GetGetMethod(true).IsStatic;
				}
				else if(Settable)
				{
					return Property.GetSetMethod(true).IsStatic;
				}
				
				return false;
			}
		}
		
		public override bool IsField
		{
			get
			{
				return false;
			}
		}
		
		public override bool IsProperty
		{
			get
			{
				return true;
			}
		}
		#endregion
		
		internal FieldOrPropertyInfo_Property(PropertyInfo property)
		{
			Property = property;
		}
		
		
		public override object GetValue(object obj)
		{
			// A null index argument means an indexed property will throw here.
			return Property.GetValue(obj, null);
		}
		
		public override void SetValue(object obj, object value)
		{
			Property.SetValue(obj, value, null);
		}
		
		public override T GetCustomAttribute<T>()
		{
			return (T)Property.GetCustomAttributes(typeof(T), true).FirstOrDefault();
		}
		
		public override T[] GetCustomAttributes<T>()
		{
			return (T[])Property.GetCustomAttributes(typeof(T), true);
		}
		
		public override bool Equals(object obj)
		{
			return obj != null && obj is FieldOrPropertyInfo_Property && Property.Equals(((FieldOrPropertyInfo_Property)obj).Property);
		}
		
		public override int GetHashCode()
		{
			if(Property != null)
			{
				return Property.GetHashCode();
			}
			return base.GetHashCode();
		}
	}
	
	/// <summary>
	/// Accessors are compiled on first use and then reused, avoiding reflection cost on each later
	/// call.
	/// </summary>
	public class FieldOrPropertyInfo_FieldExpression: FieldOrPropertyInfo_Field
	{
		private bool compiled;
		
		private Action<object, object> setValue;
		private Func<object, object> getValue;
		
		
		internal FieldOrPropertyInfo_FieldExpression(FieldInfo field) : base(field)
		{
		}
		
		
		public override object GetValue(object obj)
		{
			Compile();
			// getValue stays null when Gettable is false, so calling it would throw a
			// NullReferenceException.
			return getValue(obj);
		}
		
		public override void SetValue(object obj, object value)
		{
			Compile();
			setValue(obj, value);
		}
		
		
		private void Compile()
		{
			if(!compiled)
			{
				var instanceExp = Expression.Parameter(typeof(object), "instance");
				// The instance is cast to the declaring type, so passing an object of the wrong
				// type throws InvalidCastException.
				var instanceCast = CastInstance(instanceExp, Field.DeclaringType);
				
				var valueExp = Expression.Parameter(typeof(object), "value");
				// Convert to a value-type field unboxes, so passing null throws.
				var valueCast = Expression.Convert(valueExp, Field.FieldType);
				
				// A static field takes no instance.
				var field = Expression.Field(IsStatic ? null : instanceCast, Field);
				
				// Expression.Assign rejects readonly fields, which is why the setter is built only
				// when the field is settable.
				if(Settable)
				{
					setValue = Expression.Lambda<Action<object, object>>
						(Expression.Assign(field, valueCast), instanceExp, valueExp)
						.Compile();
				}
				
				if(Gettable)
				{
					getValue = Expression.Lambda<Func<object, object>>
						(Expression.Convert(field, typeof(object)), instanceExp)
						.Compile();
				}
				
				// The flag is set only after both delegates are built, so concurrent first calls
				// may compile twice.
				compiled = true;
			}
		}
	}
	
	public class FieldOrPropertyInfo_PropertyExpression: FieldOrPropertyInfo_Property
	{
		private bool compiled;
		
		private Action<object, object> setValue;
		private Func<object, object> getValue;
		
		
		internal FieldOrPropertyInfo_PropertyExpression(PropertyInfo property) : base(property)
		{
		}
		
		
		public override object GetValue(object obj)
		{
			Compile();
			return getValue(obj);
		}
		
		public override void SetValue(object obj, object value)
		{
			Compile();
			setValue(obj, value);
		}
		
		
		private void Compile()
		{
			if(!compiled)
			{
				var instanceExp = Expression.Parameter(typeof(object), "instance");
				var instanceCast = CastInstance(instanceExp, Property.DeclaringType);
				
				var valueExp = Expression.Parameter(typeof(object), "value");
				var valueCast = Expression.Convert(valueExp, Property.PropertyType);
				
				// A static property takes no instance.
				var property = Expression.Property(IsStatic ? null : instanceCast, Property);
				
				// A private setter still counts as Settable, and the compiled delegate can call
				// it.
				if(Settable)
				{
					setValue = Expression.Lambda<Action<object, object>>
						(Expression.Assign(property, valueCast), instanceExp, valueExp)
						.Compile();
				}
				
				// Results are boxed to object, so value-type properties allocate on every read.
				if(Gettable)
				{
					getValue = Expression.Lambda<Func<object, object>>
						(Expression.Convert(property, typeof(object)), instanceExp)
						.Compile();
				}
				
				compiled = true;
			}
		}
	}
}
