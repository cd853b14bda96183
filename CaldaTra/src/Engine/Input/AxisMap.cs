/*
 * Combines several axis sources under one name and sums their values into one reading clamped to
 * -1..1. Initialize passes the shared SInput to every source already listed, and sources added
 * afterwards receive it as they are added.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace CaldaTra.Engine.Input
{
	public class AxisMap
	{
		public string Name { get; private set; }

		private List<IAxisImplementer> mappedInputs;

		public const float MaxAxisValue = 1f;
		public const float MinAxisValue = -1f;

		public List<IAxisImplementer> MappedInputs => mappedInputs;

		private SInput input;

		public AxisMap(string name, params IAxisImplementer[] implementers)
		{
			this.Name = name;
			mappedInputs = new List<IAxisImplementer>();
			mappedInputs.AddRange(implementers);
		}

		public void Initialize(SInput input)
		{
			this.input = input;

			for (int i = 0; i < mappedInputs.Count; i++)
			{
				mappedInputs[i].Initialize(input);
			}
		}

		public void AddAxisMapImplementation(IAxisImplementer implementer)
		{
			mappedInputs.Add(implementer);

			// Sources added after Initialize get the stored input at once, since the list is not
			// walked again.
			implementer.Initialize(input);
		}

		public void RemoveAxisMapImplementation(IAxisImplementer implementer)
		{
			mappedInputs.Remove(implementer);
		}

		public float GetAxisValue()
		{
			float axisValue = 0f;
			for (int i = 0; i < mappedInputs.Count; i++)
			{
				axisValue += mappedInputs[i].AxisValue;
			}

			// Example: two sources both reporting 1 sum to 2 and are clamped to 1; an empty list
			// gives 0.
			return (MathHelper.Clamp(axisValue, MinAxisValue, MaxAxisValue));
		}

		public float GetAxisValueRaw()
		{
			float axisValue = 0f;
			for (int i = 0; i < mappedInputs.Count; i++)
			{
				axisValue += mappedInputs[i].AxisValueRaw;
			}

			return (MathHelper.Clamp(axisValue, MinAxisValue, MaxAxisValue));
		}
	}
}
