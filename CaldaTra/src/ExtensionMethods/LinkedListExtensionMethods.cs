using System.Collections.Generic;

namespace CaldaTra.ExtensionMethods
{
	/// <summary>
	/// Reads the atoms that follow a complex type's node in the deserialization list: offset 1 is
	/// the node right after it.
	/// </summary>
	public static class LinkedListExtensionMethods
	{
		public static object ValueAtOffset(this LinkedListNode<object> node, int offset)
		{
			for (int i = 0; i < offset; i++)
			{
				node = node.Next;
			}
			return node.Value;
		}

		/// <summary>
		/// The values at offsets 1 to count, in list order.
		/// </summary>
		public static object[] ValuesAtOffsets(this LinkedListNode<object> node, int count)
		{
			return node.ValuesAtOffsets(1, count);
		}

		/// <summary>
		/// The values at offsets 1 to count, in list order, each cast to T.
		/// </summary>
		public static T[] ValuesAtOffsets<T>(this LinkedListNode<object> node, int count)
		{
			object[] values = node.ValuesAtOffsets(1, count);
			T[] typedValues = new T[count];
			for (int i = 0; i < count; i++)
			{
				typedValues[i] = (T)values[i];
			}
			return typedValues;
		}

		/// <summary>
		/// The values at offsets firstOffset to firstOffset + count - 1, in list order.
		/// </summary>
		public static object[] ValuesAtOffsets(this LinkedListNode<object> node, int firstOffset, int count)
		{
			object[] values = new object[count];
			LinkedListNode<object> current = node;
			for (int i = 0; i < firstOffset; i++)
			{
				current = current.Next;
			}
			for (int i = 0; i < count; i++)
			{
				values[i] = current.Value;
				current = current.Next;
			}
			return values;
		}
	}
}
