/*
 * Provides five shared, prebuilt condition evaluators for scripts. Each one reads the property
 * named CGroundAware_GroundAwareImplementer from the current entity's CGroundAware component
 * through ComponentPropertyEvaluator and compares that value with a constant. The key is built
 * with nameof, so renaming the class or the member changes which property is looked up. The
 * two-argument ComponentPropertyEvaluator constructor leaves CreateWhenMissing false, so a missing
 * component or property is never created and reads as false or 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json.Serialization;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Platform;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using System;
using System.Runtime.CompilerServices;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// The fields are static and not readonly, so every caller shares one instance, and an
    /// assignment replaces it for all callers.
    /// </summary>
    public static class CommonComplexEvaluators
    {
        /// <summary>
        /// True only when the stored bool equals true, so an entity without the component counts as
        /// not grounded.
        /// </summary>
        public static IEvaluator<bool> IsGroundedCondition = new BoolComparisonEvaluator(
                 new ComponentPropertyEvaluator<bool>(
                     new ConstantEvaluator<string>($"{nameof(CGroundAware)}_{nameof(CGroundAware.GroundAwareImplementer)}"),
                     new ConstantEvaluator<Type>(typeof(CGroundAware))
                 ),
                 new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                 new ConstantEvaluator<bool>(true)
             );

        /// <summary>
        /// Built from the same property, operator and constant as IsGroundedCondition, so both give
        /// the same answer for any entity.
        /// </summary>
        public static IEvaluator<bool> DeathCondition = new BoolComparisonEvaluator(
                 new ComponentPropertyEvaluator<bool>(
                     new ConstantEvaluator<string>($"{nameof(CGroundAware)}_{nameof(CGroundAware.GroundAwareImplementer)}"),
                     new ConstantEvaluator<Type>(typeof(CGroundAware))
                 ),
                 new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                 new ConstantEvaluator<bool>(true)
             );

        /// <summary>
        /// No operator evaluator is passed here; the float that is read, 0 when absent, is compared
        /// with the constant 0.
        /// </summary>
        public static IEvaluator<bool> DurationCondition = new NumericComparisonEvaluator(
                 new ComponentPropertyEvaluator<float>(
                     new ConstantEvaluator<string>($"{nameof(CGroundAware)}_{nameof(CGroundAware.GroundAwareImplementer)}"),
                     new ConstantEvaluator<Type>(typeof(CGroundAware))
                 ),
                 new ConstantEvaluator<float>(0.0f)
             );

        /// <summary>
        /// Same float read and zero constant as DurationCondition, so this condition and
        /// ProximityCondition evaluate alike.
        /// </summary>
        public static IEvaluator<bool> DistanceTraveledCondition = new NumericComparisonEvaluator(
                 new ComponentPropertyEvaluator<float>(
                     new ConstantEvaluator<string>($"{nameof(CGroundAware)}_{nameof(CGroundAware.GroundAwareImplementer)}"),
                     new ConstantEvaluator<Type>(typeof(CGroundAware))
                 ),
                 new ConstantEvaluator<float>(0.0f)
             );

        public static IEvaluator<bool> ProximityCondition = new NumericComparisonEvaluator(
                 new ComponentPropertyEvaluator<float>(
                     new ConstantEvaluator<string>($"{nameof(CGroundAware)}_{nameof(CGroundAware.GroundAwareImplementer)}"),
                     new ConstantEvaluator<Type>(typeof(CGroundAware))
                 ),
                 new ConstantEvaluator<float>(0.0f)
             );
    }
}
