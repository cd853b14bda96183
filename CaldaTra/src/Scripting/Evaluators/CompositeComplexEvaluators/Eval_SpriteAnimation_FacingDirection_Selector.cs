/*
 * Script-tree node that picks a sprite animation from a Vector2-to-animation dictionary, choosing
 * the entry whose key direction is closest in angle to an input facing direction. Both inputs come
 * from child evaluators run against the same RootScriptingContext, with direction in slot 0 and
 * map in slot 1. Serialization writes and reads these two children in that same order. Closeness
 * is the wrapped angular difference between the input and each key, measured with Atan2.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using Microsoft.Xna.Framework;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.CompositeComplexEvaluators;

[ProtoContract]
public class Eval_SpriteAnimation_FacingDirection_Selector : IEvaluator<ScriptedSpriteAnimationToPlay>, ISerializableAtom 
{
    public Type META_OutputType => typeof(ScriptedSpriteAnimationToPlay);
    public Type[] META_InputTypes => new[] { typeof(Vector2), typeof(Dictionary<Vector2, ScriptedSpriteAnimationToPlay>) };
    public IEvaluator this[int index]
    {
        get => index switch
        {    0 => InputFacingDirection,
            1 => FacingToAnimation,
            _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set
        {
            switch (index)
            {
                case 0: InputFacingDirection = (IEvaluator<Vector2>)value; break;
                case 1: FacingToAnimation = (IEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>)value; break;
                default: throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }
    }
    public IEvaluator<Vector2> InputFacingDirection { get; set; }
    // what are all possible directions that we can facing, and what animation to make them? this is handled here
    public IEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>> FacingToAnimation { get; set; }

    public Eval_SpriteAnimation_FacingDirection_Selector()
    {
    }

    public Eval_SpriteAnimation_FacingDirection_Selector(IEvaluator<Vector2> inputFacingDirection,
        IEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>> facingToAnimationMap)
    {
        this.InputFacingDirection = inputFacingDirection;
        this.FacingToAnimation = facingToAnimationMap;
    }

    public ScriptedSpriteAnimationToPlay Evaluate(RootScriptingContext context)
    {
        Vector2 dir = InputFacingDirection.Evaluate(context);
        var facingAnimations = FacingToAnimation.Evaluate(context);
        List<Vector2> facingDirs = facingAnimations.Keys.ToList();
        // Atan2 returns 0 for a zero vector, so a zero input direction is matched as if it pointed
        // along +X.
        float inputAngle = (float)Math.Atan2(dir.Y, dir.X);
        
        Vector2 bestMatch = Vector2.Zero;
        // closestDist holds the signed difference of the current best key. The comparison below
        // uses its absolute value.
        float closestDist = float.MaxValue;
        for (int i = 0; i < facingDirs.Count; i++)
        {
            // get distance of direction approx
            Vector2 compDir = facingDirs[i];
            float compAngle = (float)Math.Atan2(compDir.Y, compDir.X);
            float diff = inputAngle - compAngle;
            // These steps wrap the difference into (-π, π]. For example, an input angle of 3.0
            // against a key at -π/2 gives 4.571, which wraps to -1.712.
            if (diff > Math.PI) diff -= MathHelper.TwoPi;
            else if(diff <= -Math.PI) diff += MathHelper.TwoPi;

            // The strict < keeps the earlier key on ties. For input (0,1), the keys (1,0) and
            // (-1,0) both differ by π/2, so whichever comes first in dictionary order wins.
            if (Math.Abs(diff) < Math.Abs(closestDist))
            {
                closestDist = diff;
                bestMatch = facingDirs[i];
            }
        }

        // With an empty map, bestMatch stays Vector2.Zero, and this lookup throws
        // KeyNotFoundException unless Vector2.Zero is itself a key.
        return facingAnimations[bestMatch];
    }

    public IEvaluator<ScriptedSpriteAnimationToPlay> MakeInstanceOf()
    {
        return new Eval_SpriteAnimation_FacingDirection_Selector();
    }

    public void RetrieveSerializableAtoms(List<object> traceResult)
    {
        traceResult.Add(InputFacingDirection);
        traceResult.Add(FacingToAnimation);
    }

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 2;
        // vals[0] and vals[1] follow the order used by RetrieveSerializableAtoms: direction first,
        // then map.
        object[] vals =  thisNode.ValuesAtOffsets(2);
        
        InputFacingDirection = (IEvaluator<Vector2>)vals[0];
        FacingToAnimation = (IEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>)vals[1];
    }
}
