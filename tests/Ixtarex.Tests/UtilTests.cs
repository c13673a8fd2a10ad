/*
 * Covers the utility classes: raw UTF-16 byte conversion, attribute markers, reflection helpers
 * over fields and properties, compiled accessors, file reading, unmanaged and pinned pointers,
 * path helpers, string parsing and formatting, construction with arguments, and a cancellable
 * value change. Each test uses small nested types whose members carry just the attributes or
 * shapes being checked.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Ixtarex.Util;
using Xunit;

namespace Ixtarex.Tests
{
	public class UtilTests
	{
		[Fact]
		public void ConvertExtensionsCopyRawUtf16()
		{
			// Each char becomes two little-endian bytes: a gives 0x61 0x00 and é gives 0xE9 0x00.
			var bytes = "aé".GetBytes();
			Assert.Equal(new byte[] { 0x61, 0, 0xE9, 0 }, bytes);
			Assert.Equal("aé", bytes.GetString());
			// A trailing odd byte cannot form a char and is dropped.
			Assert.Equal("a", new byte[] { 0x61, 0, 0x62 }.GetString());
		}

		class Annotated
		{
			[Description("The name")]
			[AllowEmpty(false)]
			public string Name { get; set; }
			[AllowNull(false)]
			public string Required;
			[AllowNull]
			public int Number;
			public IDisposable Service { get; set; }
			public int? Maybe;
		}

		[Fact]
		public void CustomAttributesReadTheMarkers()
		{
			var type = typeof(Annotated);
			Assert.Equal("The name", CustomAttributes.GetPropertyDescription(type.GetProperty("Name")));
			Assert.Null(CustomAttributes.GetPropertyDescription(type.GetField("Required")));
			// Null is allowed by default for reference types and Nullable, refused where
			// AllowNull(false) is set, and refused for int even with a plain AllowNull marker.
			Assert.True(CustomAttributes.IsNullAllowed(type.GetProperty("Name")));
			Assert.False(CustomAttributes.IsNullAllowed(type.GetField("Required")));
			Assert.False(CustomAttributes.IsNullAllowed(type.GetField("Number")));
			Assert.True(CustomAttributes.IsNullAllowed(type.GetProperty("Service")));
			Assert.True(CustomAttributes.IsNullAllowed(type.GetField("Maybe")));
			// Empty is allowed unless AllowEmpty(false) is present.
			Assert.False(CustomAttributes.IsEmptyAllowed(type.GetProperty("Name")));
			Assert.True(CustomAttributes.IsEmptyAllowed(type.GetField("Required")));

			// Attribute defaults: a file name marker filters all files, and a list marker can add
			// items unless told otherwise.
			var fileName = new FileNameAttribute();
			Assert.Equal("All", fileName.Tag);
			Assert.Equal("*.*", fileName.Filter);
			var list = new ListAttribute(canRemoveItems: false);
			Assert.True(list.CanAddItems);
			Assert.False(list.CanRemoveItems);
			var verb = new VerbAttribute("Go");
			// Verbs default to showing both in context and in properties; a parameterless verb has
			// no display name.
			Assert.True(verb.ShowInContext && verb.ShowInProperties);
			Assert.Null(new VerbAttribute().DisplayName);
		}

		interface IShape { }

		class Shape : IShape
		{
			public static int Made;
			public virtual string Name { get; set; }
			int hidden = 3;
			public int Hidden { get { return hidden; } }
		}

		class Square : Shape
		{
			[Description("side")]
			public readonly int Side = 2;
			public override string Name { get; set; }
			public int Area { private get; set; }
		}

		[Fact]
		public void MoreReflectionWrapsFieldsAndProperties()
		{
			// The member list is cached per type and holds instance members only: declared fields,
			// then declared properties, then inherited ones, with the overridden Name listed once
			// and the private field hidden and static Made left out.
			var members = typeof(Square).GetFieldsOrProperties();
			Assert.Same(members, typeof(Square).GetFieldsOrProperties());
			Assert.Equal(new[] { "Side", "Name", "Area", "Hidden" }, members.Select(m => m.Name));
			Assert.True(members.First().IsField && members.Last().IsProperty);
			// The single-member lookup does find the static field.
			Assert.True(typeof(Shape).GetFieldOrProperty("Made").IsStatic);
			Assert.Null(typeof(Square).GetFieldOrProperty("Missing"));

			var square = new Square();
			var side = typeof(Square).GetFieldOrProperty("Side");
			Assert.Equal(2, side.GetValue(square));
			Assert.False(side.Settable);
			Assert.Equal("side", side.GetCustomAttribute<DescriptionAttribute>().Description);
			Assert.Single(side.GetCustomAttributes<DescriptionAttribute>());
			var name = typeof(Square).GetFieldOrProperty("Name");
			name.SetValue(square, "sq");
			Assert.Equal("sq", name.GetValue(square));
			Assert.Null(name.GetCustomAttribute<DescriptionAttribute>());
			var area = typeof(Square).GetFieldOrProperty("Area");
			// Area has a public setter and a private getter, so it is not counted as public.
			Assert.True(area.Settable && area.Gettable && area.IsSetPublic && area.IsGetPrivate);
			Assert.False(area.IsPublic);

			// GetBaseProperty returns the member as declared on the base type, and can reach a
			// private field.
			Assert.Equal(typeof(Shape), typeof(Square).GetBaseProperty("Name").DeclaringType);
			var hidden = typeof(Square).GetBaseProperty("Hidden");
			Assert.Equal(typeof(Shape), hidden.DeclaringType);
			Assert.Equal(3, hidden.GetValue(square));
			Assert.True(typeof(Shape).GetBaseProperty("hidden").IsPrivate);
			Assert.Null(typeof(Square).GetBaseProperty("Missing"));
			// GetAllProperties lists static Made and both declarations of Name, but not the
			// private field.
			Assert.Equal(new[] { "Side", "Name", "Area", "Made", "Name", "Hidden" }, typeof(Square).GetAllProperties().Select(m => m.Name));

			Assert.True(typeof(Square).InheritsFrom(typeof(Shape)));
			// InheritsFrom is true for the type itself.
			Assert.True(typeof(Square).InheritsFrom(typeof(Square)));
			Assert.False(typeof(Shape).InheritsFrom(typeof(Square)));
			Assert.True(typeof(Square).ImplementsInterface(typeof(IShape)));
			Assert.False(typeof(Square).ImplementsInterface("System.IDisposable"));
			Assert.True(typeof(MemoryStream).ImplementsInterface("System.IDisposable"));
			// Lookup by string needs the full name; the short name IShape does not match.
			Assert.False(typeof(Square).ImplementsInterface("IShape"));
			// The chain runs from the type up to object.
			Assert.Equal(new[] { typeof(Square), typeof(Shape), typeof(object) }, typeof(Square).GetInheritance());

			var assemblies = MoreReflection.GetApplicationAssemblies().ToList();
			Assert.Contains(typeof(UtilTests).Assembly, assemblies);
			Assert.Contains(typeof(MoreReflection).Assembly, assemblies);
			// Application assemblies include this test assembly and the library but not the one
			// defining object.
			Assert.DoesNotContain(typeof(object).Assembly, assemblies);
		}

		struct Spot
		{
			public static int Origin;
			public static string Label { get; set; }
			public int X;
			public int Y { get; set; }
		}

		[Fact]
		public void CompiledAccessorsReachStaticAndBoxedMembers()
		{
			var origin = new FieldOrPropertyInfo_FieldExpression(typeof(Spot).GetField("Origin"));
			// Static members take a null instance.
			origin.SetValue(null, 4);
			Assert.Equal(4, origin.GetValue(null));
			var label = new FieldOrPropertyInfo_PropertyExpression(typeof(Spot).GetProperty("Label"));
			label.SetValue(null, "p");
			Assert.Equal("p", label.GetValue(null));

			// The struct is boxed once, so both setters change that box and unboxing shows the
			// writes.
			object spot = new Spot();
			new FieldOrPropertyInfo_FieldExpression(typeof(Spot).GetField("X")).SetValue(spot, 5);
			new FieldOrPropertyInfo_PropertyExpression(typeof(Spot).GetProperty("Y")).SetValue(spot, 6);
			Assert.Equal(5, ((Spot)spot).X);
			Assert.Equal(6, ((Spot)spot).Y);
		}

		[Fact]
		public void FileExtensionsReadFiles()
		{
			var path = Path.GetTempFileName();
			try
			{
				File.WriteAllText(path, "one\ntwo\n");
				Assert.Equal(Encoding.UTF8.GetBytes("one\ntwo\n"), FileExtensions.ReadAllBytes(path));
				Assert.Equal("one\ntwo\n", FileExtensions.ReadAllText(path));
				// The lines are read at call time; rewriting the file afterwards does not alter
				// them.
				var lines = FileExtensions.ReadAllLines(path);
				File.WriteAllText(path, "three");
				Assert.Equal(new[] { "three" }, lines);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Sequential layout places B right after A, at offset 4.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct Pair
		{
			public int A;
			public int B;
		}

		[Fact]
		public void IntPointerCopiesToUnmanagedMemory()
		{
			// The struct is copied into unmanaged memory; GetValue reads it back, so a raw write
			// to offset 0 shows up as A.
			var pointer = new IntPointer<Pair>(new Pair { A = 1, B = 2 });
			try
			{
				Assert.Equal(2, Marshal.ReadInt32(pointer.Handle, 4));
				Marshal.WriteInt32(pointer.Handle, 0, 7);
				Assert.Equal(7, pointer.GetValue().A);
				Assert.Equal(2, pointer.GetValue().B);
			}
			finally
			{
				pointer.Dispose();
			}
			// After Dispose, Handle is zero.
			Assert.Equal(IntPtr.Zero, pointer.Handle);
		}

		[Fact]
		public void PinnedPointerGivesTheAddress()
		{
			var values = new[] { 5, 6 };
			using (var pinned = new PinnedPointer(values))
			{
				// The implicit conversion yields the array's own address, so the write changes
				// values directly.
				IntPtr address = pinned;
				Assert.Equal(6, Marshal.ReadInt32(address, 4));
				Marshal.WriteInt32(address, 0, 9);
			}
			Assert.Equal(9, values[0]);
		}

		[Fact]
		public void MorePathHandlesPaths()
		{
			// GetRelative drops the base whether or not it ends in a slash.
			Assert.Equal("b/c d.txt", MorePath.GetRelative("/a/b/c d.txt", "/a"));
			Assert.Equal("c.txt", MorePath.GetRelative("/a/b/c.txt", "/a/b/"));
			Assert.Equal("a/b", MorePath.GetDirectoryNameLinux("a/b/c"));
			// A path with no slash has an empty directory name.
			Assert.Equal("", MorePath.GetDirectoryNameLinux("c"));

			var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			var file = Path.Combine(root, "Src", "Lib", "Code.cs");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			try
			{
				File.WriteAllText(file, "");
				// True the first time a file's write time is seen, false when it repeats, true
				// again once the time changes.
				Assert.True(MorePath.TestUniqueWriteEvent(file));
				Assert.False(MorePath.TestUniqueWriteEvent(file));
				File.SetLastWriteTime(file, DateTime.Now.AddHours(-1));
				Assert.True(MorePath.TestUniqueWriteEvent(file));

				var trace = "   at Lib.Run() in /build/x/Src/Lib/Code.cs:line 12\n   at Lib.Gone() in /build/x/Src/Lib/Gone.cs:line 3";
				// The part after a src segment, matched without regard to case, is looked up under
				// root; where that file exists everything before it is replaced by root, and lines
				// whose file is missing stay as they are. A null root leaves the trace untouched.
				var recased = MorePath.RecaseStackFileNames(trace, root, "src");
				Assert.Equal("   at Lib.Run() in " + root + "/Src/Lib/Code.cs:line 12\n   at Lib.Gone() in /build/x/Src/Lib/Gone.cs:line 3", recased);
				Assert.Equal(trace, MorePath.RecaseStackFileNames(trace, null, "src"));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		enum Color { Red, Green }

		/// <summary>
		/// Implements the string-conversion interface as a class; FromString refuses input without
		/// a trailing C.
		/// </summary>
		class Celsius : IStringConvertible<Celsius>
		{
			public double Degrees;
			public bool FromString(string str)
			{
				if (!str.EndsWith("C"))
					return false;
				Degrees = double.Parse(str.TrimEnd('C'), System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
			public override string ToString() { return Degrees + "C"; }
		}

		/// <summary>
		/// The same interface on a struct, parsed into its own field.
		/// </summary>
		struct Meters : IStringConvertible<Meters>
		{
			public int Value;
			public bool FromString(string str) { return int.TryParse(str.TrimEnd('m'), out Value); }
			public override string ToString() { return Value + "m"; }
		}

		[Fact]
		public void StringConvertParsesAndWrites()
		{
			int number = 0;
			// Parsing writes through ref and returns false on text that does not fit the target
			// type.
			Assert.True(StringConvert.TryParseString("42", ref number));
			Assert.Equal(42, number);
			Assert.False(StringConvert.TryParseString("forty", ref number));
			double real = 0;
			Assert.True(StringConvert.TryParseString("1.5", ref real));
			Assert.Equal(1.5, real);
			Color color = Color.Red;
			Assert.True(StringConvert.TryParseString("Green", ref color));
			Assert.Equal(Color.Green, color);
			// Enum values parse by name only when the name exists.
			Assert.False(StringConvert.TryParseString("Blue", ref color));
			var celsius = new Celsius();
			Assert.True(StringConvert.TryParseString("21.5C", ref celsius));
			Assert.Equal(21.5, celsius.Degrees);
			Assert.False(StringConvert.TryParseString("hot", ref celsius));
			var meters = new Meters();
			Assert.True(StringConvert.TryParseString("12m", ref meters));
			Assert.Equal(12, meters.Value);
			Guid guid = Guid.Empty;
			Assert.True(StringConvert.TryParseString("0f8fad5b-d9cb-469f-a165-70867728950e", ref guid));
			Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), guid);
			object plain = null;
			// A plain object has no parser, so this fails.
			Assert.False(StringConvert.TryParseString("x", ref plain));

			Assert.Equal("42", StringConvert.ToString(42));
			Assert.Equal("Green", StringConvert.ToString(Color.Green));
			Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", StringConvert.ToString(guid));
			var culture = CultureInfo.CurrentCulture;
			// With a comma decimal separator in the current culture, a double still survives
			// ToString followed by parsing.
			CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = "," } };
			try
			{
				Assert.True(StringConvert.TryParseString(StringConvert.ToString(2.5), ref real));
				Assert.Equal(2.5, real);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			Assert.True(StringConvert.CanConvertTostring(typeof(int)));
			Assert.True(StringConvert.CanConvertTostring(typeof(Celsius)));
			Assert.True(StringConvert.CanConvertFromString(typeof(Color)));
			Assert.True(StringConvert.CanConvertFromString(typeof(Celsius)));
			Assert.True(StringConvert.CanConvertFromString(typeof(Guid)));
			// object cannot be parsed from a string.
			Assert.False(StringConvert.CanConvertFromString(typeof(object)));
		}

		[Fact]
		public void SuperActivatorCreatesWithArguments()
		{
			// The arguments select the StringBuilder(string, int) constructor, so the text is abc
			// and capacity 10.
			var builder = (StringBuilder)SuperActivator.CreateInstance(typeof(StringBuilder), "abc", 10);
			Assert.Equal("abc", builder.ToString());
			Assert.Equal(10, builder.Capacity);
		}

		[Fact]
		public void ValueChangingRaisesOnlyForNewValues()
		{
			int value = 1;
			int changedCount = 0;
			ValueChangedEventHandler<int> changed = (sender, e) => {
				changedCount++;
				Assert.Equal("me", sender);
				Assert.Equal(1, e.OldValue);
				Assert.Equal(value == 5 ? 5 : 3, e.NewValue);
			};
			// Equal values raise nothing, so the failing changing handler is never called.
			ValueChanging.ChangeValue(ref value, 1, "me", (s, e) => Assert.Fail("equal value"), changed);
			// Cancelling in the changing handler leaves value at 1 and skips changed.
			ValueChanging.ChangeValue(ref value, 2, "me", (s, e) => e.Cancel = true, changed);
			Assert.Equal(1, value);
			Assert.Equal(0, changedCount);
			// AdjustedValue replaces the proposed 2, so 3 is stored and reported as NewValue.
			ValueChanging.ChangeValue(ref value, 2, "me", (s, e) => { Assert.Equal(2, e.NewValue); e.AdjustedValue = 3; }, changed);
			Assert.Equal(3, value);
			value = 1;
			// The changing handler may be null; the change still goes through and raises changed.
			ValueChanging.ChangeValue(ref value, 5, "me", null, changed);
			Assert.Equal(5, value);
			Assert.Equal(2, changedCount);
		}
	}
}
