// Stand-in for the Win81Compatibility plugin (reflection helpers for Windows Store builds): hands on to System.Reflection.
using System;
using System.Reflection;

namespace Win81Compatibility
{
	public static class TypeExtensions {
		public static ConstructorInfo GetDefaultConstructorInfo(this Type type) {
			return type.GetConstructor(Type.EmptyTypes);
		}
	}
}
