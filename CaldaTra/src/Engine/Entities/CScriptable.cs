using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Scriptables will run in their own special order. 
    /// Scriptables that have the same execution phase will run in the order of ScriptPriority - smaller value scripts running first.
    /// </summary>
    public abstract class CScriptable : ComponentBase, IComparable<CScriptable>
    {
        /// <summary>
        /// Lower values run earlier among scripts in the same phase; the default is 4000.
        /// </summary>
        public int ScriptPriority { get; private set; }

        public CScriptable(ISystemProvider systemProvider) : this(4000, systemProvider)
        { }

        public CScriptable(int ScriptPriority, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.ScriptPriority = ScriptPriority;
        }

        public virtual void Update(GameTime time)
        { }

        /// <summary>
        /// Orders by priority only, so equal priorities give no fixed order between them.
        /// </summary>
        public int CompareTo(CScriptable other)
        {
            return this.ScriptPriority.CompareTo(other.ScriptPriority);
        }
    }
}
