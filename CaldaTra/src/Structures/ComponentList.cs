/*
 * Holds an entity's component handles and delays changes so the list stays stable between calls to
 * Process. Adds go straight in while the list is unlocked and are queued while it is locked;
 * removals are always queued. Process applies queued adds, then removals, then raises the
 * registered event for every handle added since the last pass, and locks the list again. The
 * pending queues and the lock state are written out and restored along with the live list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Structures
{
    [ProtoContract]
    public class ComponentList : ISerializableAtom
    {
        private List<ObjectHandle> _components;
        private List<ObjectHandle> _toAdd;
        /// <summary>
        /// Handles added since the last Process and waiting for OnComponentRegistered; handleAdd
        /// fills it whether the add was immediate or queued.
        /// </summary>
        private List<ObjectHandle> _toRegister;
        private List<ObjectHandle> _toRemove;
        /// <summary>
        /// Starts Unlocked, so adds made before the first Process take effect at once; Process
        /// leaves it Locked.
        /// </summary>
        private LockState _curLockState;

        public int Count => _components.Count;
        public event Action<ObjectHandle> OnComponentRemoved;
        public event Action<ObjectHandle> OnComponentRegistered;
        public event Action<ObjectHandle> OnComponentAdded;

        public ComponentList()
        {
            _components = new List<ObjectHandle>();
            _toAdd = new List<ObjectHandle>();
            _toRegister = new List<ObjectHandle>();
            _toRemove = new List<ObjectHandle>();
            _curLockState = LockState.Unlocked;
        }
        /// <summary>
        /// While locked the handle is only queued, and duplicates are tolerated because Process
        /// skips handles already in the list.
        /// </summary>
        internal void Add(ObjectHandle c)
        {
            switch (_curLockState)
            {
                case LockState.Locked:
                    _toAdd.Add(c);
                    break;
                case LockState.Unlocked:
                    handleAdd(c);
                    break;
            }
        }
        /// <summary>
        /// Adds and raises OnComponentAdded immediately, but registration waits for the next
        /// Process.
        /// </summary>
        private void handleAdd(ObjectHandle c)
        {
            _components.Add(c);
            _toRegister.Add(c);
            OnComponentAdded?.Invoke(c);
        }

        /// <summary>
        /// Removal is always deferred to Process, and a handle already queued is not queued twice.
        /// </summary>
        internal void Remove(ObjectHandle c)
        {
            if (_toRemove.Contains(c))
                return;

            _toRemove.Add(c);
        }

        internal void Process()
        {
            // Unlocked for the pass, so an Add made from an event handler here goes in immediately
            // instead of being queued.
            _curLockState = LockState.Unlocked;

            {
                int size = _toAdd.Count;
                for(int i = 0; i < size; ++i)
                {
                    // Skips a handle that is already present, such as one queued twice while
                    // locked.
                    if (_components.Contains(_toAdd[i]))
                        continue;

                    handleAdd(_toAdd[i]);
                }
            }
            _toAdd.Clear();

            {
                int size = _toRemove.Count;
                for (int i = 0; i < size; ++i)
                {
                    // Handles not in the list are skipped; a handle queued for both add and remove
                    // in one pass is added first and then removed here.
                    if (!_components.Contains(_toRemove[i]))
                        continue;

                    // The component's own OnEntityRemoved callback runs before the list's
                    // OnComponentRemoved event.
                    _components.Remove(_toRemove[i]);   
                    ((Engine.Entities.ComponentBase)_toRemove[i].BaseRef).OnEntityRemoved();
                    OnComponentRemoved?.Invoke(_toRemove[i]);
                }
            }
            _toRemove.Clear();

            {
                int size = _toRegister.Count;
                // Fires after adds and removals, so handlers see the list in its settled state.
                for (int i = 0; i < size; ++i)
                    OnComponentRegistered?.Invoke(_toRegister[i]);
            }
            _toRegister.Clear();

            _curLockState = LockState.Locked;
        }

        /// <summary>
        /// The order written here must match the indexes read back in ReconstructFromAtoms.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(_components);
            traceResult.Add(_toRegister);
            traceResult.Add(_toAdd);
            traceResult.Add(_toRemove);
            traceResult.Add(_curLockState);
        }
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Five atoms, one for each value written by RetrieveSerializableAtoms, in the same
            // order.
            totalChildren = 5;
            object[] objs = thisNode.ValuesAtOffsets(totalChildren);
            _components = (List<ObjectHandle>)objs[0];
            _toRegister = (List<ObjectHandle>)objs[1];
            _toAdd = (List<ObjectHandle>)objs[2];
            _toRemove = (List<ObjectHandle>)objs[3];
            _curLockState = (LockState)objs[4];
        }

        public ObjectHandle this[int index]
        {
            get
            {
                // Checked explicitly so a bad index raises IndexOutOfRangeException instead of the
                // list's ArgumentOutOfRangeException.
                if (index < 0 || index >= _components.Count)
                    throw new IndexOutOfRangeException();

                return _components[index];
            }
        }

        private enum LockState
        {
            Locked,
            Unlocked
        }
    }
}
