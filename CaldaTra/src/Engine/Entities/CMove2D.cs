/*
 * Moves the entity's transform in the XY plane from the raw W, A, S and D keys, at one unit per
 * second along each pressed axis, scaled by the frame's elapsed seconds.
 */
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Entities
{
    public class CMove2D : CScriptable
    {
        public CMove2D(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            
        }

        public override void Update(GameTime time)
        {
            SInput input = EntityHandle.Ref.Engine.Input;
            float delta_time = (float)time.ElapsedGameTime.TotalSeconds;

            // Each key is checked separately, so opposite keys cancel and a diagonal press moves
            // along both axes; for example, W and D over 0.5 s add (0.5, 0.5, 0).
            if(input.RawKeyboard.Check(Keys.W))
            {
                EntityHandle.Ref.Transform.Ref.Position += (new Vector3(0.0f, 1.0f, 0.0f)) * delta_time;
            }
            if(input.RawKeyboard.Check(Keys.S))
            {
                EntityHandle.Ref.Transform.Ref.Position += (new Vector3(0.0f, -1.0f, 0.0f)) * delta_time;
            }
            if (input.RawKeyboard.Check(Keys.A))
            {
                EntityHandle.Ref.Transform.Ref.Position += (new Vector3(-1.0f, 0.0f, 0.0f)) * delta_time;
            }
            if (input.RawKeyboard.Check(Keys.D))
            {
                EntityHandle.Ref.Transform.Ref.Position += (new Vector3(1.0f, 0.0f, 0.0f)) * delta_time;
            }
        }
    }
}
