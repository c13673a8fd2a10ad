/*
 * Tests property references: chains of named fields or properties rooted at an object, which read
 * and write through value-type links, report names and metadata, and can be copied or re-rooted.
 */
using System;
using System.ComponentModel;
using Ixtarex.Util;
using Xunit;

namespace Ixtarex.Tests
{
	public class PropertyReferenceTests
	{
		public struct Pos
		{
			[Description("Across")]
			public int X;
			public readonly int Fixed;
		}

		public class Child
		{
			[Description("Where it is")]
			public Pos Pos { get; set; }
			[Browsable(false)]
			public int Hidden { get; set; }
			[Browsable(true)]
			public int Shown { get { return 1; } }
			public int ReadOnly { get { return 2; } }
		}

		public class Root
		{
			public Child Child = new Child();
		}

		[Fact]
		public void PathReadsAndWritesThroughStructLinks()
		{
			var root = new Root();
			var x = PropertyReference.FromNames(root, new[] { "Child", "Pos", "X" });
			// Pos is a struct, so this write reaches root only because the changed copy is stored
			// back into Child.Pos.
			x.SetValue(5);
			Assert.Equal(5, root.Child.Pos.X);
			Assert.Equal(5, x.GetValue());
			Assert.Equal(5, x.GetLocalValue());

			Assert.Equal("Child.Pos.X", x.FullName);
			Assert.Equal("Child(Child).Pos(Pos).X(Int32)", x.FullTypedName);
			Assert.Equal("Child", x.Root.Name);
			Assert.Same(root, x.Root.Instance);
			// Any unknown name in the path makes FromNames return null.
			Assert.Null(PropertyReference.FromNames(root, new[] { "Child", "Nope" }));
			Assert.Null(PropertyReference.FromNames(root, new[] { "Nope" }));

			// The copy has its own chain of parents but the same root object, so its write is seen
			// through x.
			var copy = PropertyReference.Copy(x);
			Assert.NotSame(x.Parent, copy.Parent);
			copy.SetValue(7);
			Assert.Equal(7, x.GetValue());

			var other = new Root();
			// A reference built from a type alone resolves once attached under a root reference.
			var pos = new PropertyReference(typeof(Child), "Pos").AttachToRoot(new PropertyReference(other, "Child"));
			Assert.Equal("Child.Pos", pos.FullName);
			Assert.Equal(0, ((Pos)pos.GetValue()).X);
			// AttachToRoot returns a new reference and leaves x unchanged.
			var attached = x.AttachToRoot(new PropertyReference(new { Root = root }, "Root"));
			Assert.Equal("Root.Child.Pos.X", attached.FullName);
			Assert.Equal(7, attached.GetValue());
			Assert.Equal("Child.Pos.X", x.FullName);
		}

		[Fact]
		public void DescribesTheReferencedMember()
		{
			var child = new Child();
			var pos = new PropertyReference(child, typeof(Child).GetProperty("Pos"));
			Assert.True(pos.CanRead && pos.CanWrite && pos.Browsable);
			Assert.Equal("Where it is", pos.GetDescription());
			Assert.Equal("Across", pos.GetDescription("X"));
			// The readonly field carries no description, giving null.
			Assert.Null(pos.GetDescription("Fixed"));
			Assert.Single(pos.GetCustomAttributes<DescriptionAttribute>());
			Assert.Single(pos.GetCustomAttributes());

			Assert.False(new PropertyReference(child, "Hidden").Browsable);
			Assert.True(new PropertyReference(child, "Shown").Browsable);
			var readOnly = new PropertyReference(child, "ReadOnly");
			Assert.False(readOnly.CanWrite);
			// Browsable(true) keeps the getter-only Shown browsable, while the unmarked
			// getter-only ReadOnly is not.
			Assert.False(readOnly.Browsable);
			var field = new PropertyReference(typeof(Pos), "Fixed");
			Assert.True(field.CanRead);
			Assert.False(field.CanWrite);
		}

		[Fact]
		public void UnresolvedReferenceThrowsOnAccess()
		{
			var missing = new PropertyReference(new Child(), "Missing");
			Assert.False(missing.IsResolved);
			Assert.False(missing.Browsable);
			Assert.Empty(missing.GetCustomAttributes());
			// A null type resolves nothing, so PropertyType is null.
			Assert.Null(new PropertyReference((Type)null, "Pos").PropertyType);
			// Reads and writes on an unresolved reference throw instead of returning a default.
			Assert.Throws<InvalidOperationException>(() => missing.GetValue());
			Assert.Throws<InvalidOperationException>(() => missing.GetLocalValue());
			Assert.Throws<InvalidOperationException>(() => missing.SetValue(1));
			Assert.Throws<InvalidOperationException>(() => missing.SetLocalValue(1));
		}
	}
}
