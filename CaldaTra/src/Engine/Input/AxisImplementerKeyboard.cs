/*
 * Turns a pair of keyboard keys into an axis value of -1, 0 or 1, read through the SInput that
 * Initialize stores, so Initialize must run before the value is read.
 */
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Input
{
	public class AxisImplementerKeyboard : IAxisImplementer
	{
		private SInput input;

		private Keys positiveKey;
		private Keys negativeKey;

		public float AxisValue => AxisValueRaw;

		public float AxisValueRaw
		{
			get
			{
				// Holding both keys cancels out: 1 + -1 gives 0.
				return (input.RawKeyboard.Check(positiveKey) ? 1 : 0)
					+ (input.RawKeyboard.Check(negativeKey) ? -1 : 0);
			}
		}

		public AxisImplementerKeyboard(Keys positiveKey, Keys negativeKey)
		{
			this.positiveKey = positiveKey;
			this.negativeKey = negativeKey;
		}

		public void Initialize(SInput input)
		{
			this.input = input;
		}
	}
}
