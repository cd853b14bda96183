/*
 * Type and PropertyInfo lookups done through TypeInfo's declared members, so inherited methods and
 * properties are not found. Type matches are exact Equals comparisons throughout, except in
 * IsAssignableFrom.
 */
using System;
using System.Linq;
using System.Reflection;

namespace CaldaTra.ExtensionMethods
{
	public static class ReflectionExtensionMethods
	{
		/// <summary>
		/// With overloads, the first method by that name in DeclaredMethods order is returned,
		/// whatever its parameters.
		/// </summary>
		public static MethodInfo GetMethod(this Type type, string name)
		{
			foreach (var m in type.GetTypeInfo().DeclaredMethods)
			{
				if (m.Name.Equals(name))
				{
					return m;
				}
			}

			return null;
		}

		public static MethodInfo GetMethod(this Type type, string name, Type[] parameterTypes)
		{
			foreach (var m in type.GetTypeInfo().DeclaredMethods)
			{
				if (m.Name.Equals(name))
				{
					var methodParams = m.GetParameters();

					if (methodParams.Length == parameterTypes.Length)
					{
						bool fullyMatches = true;

						for (int i = 0; i < parameterTypes.Length; i++)
						{
							var methodParam = methodParams[i];
							var parameterType = parameterTypes[i];

							// An exact type match is required, so asking for {typeof(string)} does
							// not find Foo(object).
							if (!parameterType.Equals(methodParam.ParameterType))
							{
								fullyMatches = false;
								break;
							}
						}

						if (fullyMatches)
						{
							return m;
						}
					}
				}
			}

			return null;
		}

		public static bool IsAssignableFrom(this Type type, Type target)
		{
			// True when a value of type target can be assigned to a variable of type.
			return type.GetTypeInfo().IsAssignableFrom(target.GetTypeInfo());
		}

		public static PropertyInfo GetProperty(this Type type, string name)
		{
			return type.GetTypeInfo().GetDeclaredProperty(name);
		}

		public static MethodInfo[] GetMethods(this Type type)
		{
			return type.GetTypeInfo().DeclaredMethods.ToArray();
		}

		public static bool HasAttribute(this PropertyInfo property, Type attributeType)
		{
			foreach (var attribute in property.CustomAttributes)
			{
				// Only the exact attribute type counts; a subclass of attributeType is not
				// matched.
				if (attribute.AttributeType.Equals(attributeType))
				{
					return true;
				}
			}
			return false;
		}
	}
}
