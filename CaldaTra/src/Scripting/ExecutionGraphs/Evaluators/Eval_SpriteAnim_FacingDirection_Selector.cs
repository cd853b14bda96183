/*
 * Graph node that picks, from a map keyed by direction vectors, the animation whose key points
 * closest in angle to a facing vector. Both inputs are pulled on each evaluation of output 0. The
 * angle of every key is compared with the facing angle, and the difference is wrapped into one
 * half-turn either way. The entry with the smallest absolute difference is returned, and any other
 * output index returns null without pulling the inputs.
 */
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
  [ProtoContract]
  public class Eval_SpriteAnim_FacingDirection_Selector : IExecGraphNode
  {
    /// <summary>
    /// Output slot index of the selected animation, matching the single entry in
    /// META_OUTPUTS_STATIC.
    /// </summary>
    public const int AnimationToPlay = 0;

    [ProtoMember(1)]
    public uint NodeId { get; set; }
    public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

    public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
    public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

    public IExecGraphNodeInput<Vector2> FacingDirection => (IExecGraphNodeInput<Vector2>)AllWiredInputs[0];
    public IExecGraphNodeInput<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>> DirectionToAnimationMap => (IExecGraphNodeInput<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>)AllWiredInputs[1];

    public Eval_SpriteAnim_FacingDirection_Selector()
    {
      // Slot 0 holds the facing vector and slot 1 the direction-to-animation map, as declared in
      // META_INPUTS_STATIC.
      AllWiredInputs = new List<IExecGraphNodeInput>() { null, null };
    }

    public Eval_SpriteAnim_FacingDirection_Selector(IExecGraphNode facingDirectionNode, uint facingDirectionIndex, IExecGraphNode directionAnimationMapNode, uint directionAnimationMapIndex) : this()
    {
      SetInput(facingDirectionNode, facingDirectionIndex, 0);
      SetInput(directionAnimationMapNode, directionAnimationMapIndex, 1);
    }

    public object GetOutputValueBase(uint index, RootScriptingContext context)
    {
      switch (index)
      {
        case 0: return CalculateSpriteAnimationFromFacing(context);
        default: return null;
      }
    }

    public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

    private ScriptedSpriteAnimationToPlay CalculateSpriteAnimationFromFacing(RootScriptingContext context)
    {
      Vector2 dir = FacingDirection.GetValue(context);
      Dictionary<Vector2, ScriptedSpriteAnimationToPlay> dirToAnim = DirectionToAnimationMap.GetValue(context);
      // Keys are copied into a list in the dictionary's enumeration order, and that order decides
      // ties in the loop below.
      List<Vector2> sprites = dirToAnim.Keys.ToList();

      // Atan2 gives an angle in (-π, π]; a zero facing vector gives 0, the same as pointing along
      // +X.
      float target = (float)Math.Atan2(dir.Y, dir.X);
      Vector2 closest = Vector2.Zero;
      // Starting at float.MaxValue means the first key is always accepted.
      float minDist = float.MaxValue;

      for (int i = 0; i < sprites.Count; i++)
      {
        Vector2 sprite = sprites[i];
        float angle = (float)Math.Atan2(sprite.Y, sprite.X);
        // The raw difference lies in (-2π, 2π), and one wrap brings it into (-π, π]. For example,
        // target 3 rad with key (0,-1) at -π/2 gives 4.571, which wraps to -1.712.
        float dist = target - angle;
        if (dist > Math.PI)
          dist -= 2 * (float)Math.PI;
        else if (dist <= -Math.PI)
          dist += 2 * (float)Math.PI;

        // The strict less-than keeps the earlier key on a tie: facing (0,1) is π/2 from both (1,0)
        // and (-1,0), so whichever was listed first wins, while a (0,1) key gives 0 and beats
        // both.
        if (Math.Abs(dist) < Math.Abs(minDist))
        {
          minDist = dist;
          closest = sprite;
        }
      }
      // With an empty map, closest stays Vector2.Zero, so the lookup works only if Zero is itself
      // a key and otherwise throws KeyNotFoundException.
      return dirToAnim[closest];
    }

    public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

    public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    
    static public MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
    {
      new MetaExecGraphNodeInput("FacingDirection", typeof(Vector2), 0)
      , new MetaExecGraphNodeInput("DirectionToAnimationMap", typeof(Dictionary<Vector2, ScriptedSpriteAnimationToPlay>), 1)
    };

    static public MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
    {
      new MetaExecGraphNodeOutput("AnimationToPlay", typeof(ScriptedSpriteAnimationToPlay), 0)
    };
  }
}
