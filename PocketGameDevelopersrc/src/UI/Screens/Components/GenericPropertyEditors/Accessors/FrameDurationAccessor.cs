/*
 * Edits one animation frame's duration and keeps its owning animation in step. A write stores the
 * new duration on the frame through its handle first, then calls the parent's
 * RefreshFrameDurations, so the refresh sees the new value.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors
{
    class FrameDurationAccessor : IGenericValueAccessor<float>
    {
        private ObjectHandle<SpriteAnimationFrame> Value;

        private ObjectHandle<SpriteAnimation> Parent;

        public FrameDurationAccessor(ObjectHandle<SpriteAnimationFrame> value, ObjectHandle<SpriteAnimation> parent)
        {
            this.Value = value;
            this.Parent = parent;
        }

        public float GetValue()
        {
            return Value.Ref.FrameDuration;
        }

        public void SetValue(float value)
        {
            Value.Ref.FrameDuration = value;
            Parent.Ref.RefreshFrameDurations();
        }
    }
}
