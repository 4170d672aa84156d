namespace ActionEngine
{
	/// <summary>
	/// Reflection-less access to one member of a game type. The generated classes in
	/// FastReflection override all three: Call invokes a method, Get reads and Set writes a field
	/// or property. A member of the other kinds answers Call and Get with null and ignores Set.
	/// index is an element index into an array member, or -1 for the whole member.
	/// </summary>
	public abstract class PsuedoReflector
	{
		public abstract object Call(object instance, object[] inputs);

		public abstract object Get(object instance, int index);

		public abstract void Set(object instance, int index, object value);
	}
}
