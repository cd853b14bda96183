using System;
using System.Collections;
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Structures
{
    /// <summary>
    /// A list of assets stored as object handles, so it serializes as handles (see
    /// SurrogateObjectHandleWrapperList) while callers work with the assets themselves. Adding
    /// an asset asks the asset cache for a handle to it.
    /// </summary>
    public class ObjectHandleWrapperList<T> : IList<T>, ObjectHandleWrapperList where T : class, ISerializableReferenceAsset
    {
        private readonly List<ObjectHandle> handles;
        private readonly IAssetCacheSystem assetCache;

        /// <summary>
        /// This is the same list the wrapper works on. Edits made through it skip the handle
        /// requests and disposals done here.
        /// </summary>
        public List<ObjectHandle> ListOfHandles => handles;

        public ObjectHandleWrapperList(ISystemProvider systemProvider)
        {
            handles = new List<ObjectHandle>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
        }

        /// <summary>
        /// Used when the list is rebuilt from its serialized handles; the list is kept, not copied.
        /// </summary>
        public ObjectHandleWrapperList(List<ObjectHandle> storedHandles, ISystemProvider systemProvider)
        {
            // A null stored list is taken as empty.
            handles = storedHandles ?? new List<ObjectHandle>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
        }

        public int Count => handles.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// A handle whose asset is not loaded reads as null.
        /// </summary>
        public T this[int index]
        {
            // as T also yields null when the loaded asset is not a T.
            get { return handles[index].BaseRef as T; }
            set { handles[index] = assetCache.RequestHandleForAsset((ISerializableReferenceAsset)value); }
        }

        public void Add(T item)
        {
            // Each call requests its own handle, so adding one asset twice gives two entries.
            handles.Add(assetCache.RequestHandleForAsset((ISerializableReferenceAsset)item));
        }

        public void Insert(int index, T item)
        {
            handles.Insert(index, assetCache.RequestHandleForAsset((ISerializableReferenceAsset)item));
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < handles.Count; i++)
            {
                // Matches by identity, not Equals. A null item matches the first unloaded handle,
                // so Remove(null) drops that entry.
                if (ReferenceEquals(handles[i].BaseRef, item))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The handle made for the removed entry is disposed; the asset itself stays loaded.
        /// </summary>
        public void RemoveAt(int index)
        {
            ObjectHandle removed = handles[index];
            handles.RemoveAt(index);
            removed.DisposeHandle();
        }

        public int RemoveAll(Predicate<T> match)
        {
            int removedCount = 0;
            // Walks backwards so a removal never shifts an entry still to be tested. Unloaded
            // entries reach match as null.
            for (int i = handles.Count - 1; i >= 0; i--)
            {
                if (match(handles[i].BaseRef as T))
                {
                    RemoveAt(i);
                    removedCount++;
                }
            }
            return removedCount;
        }

        public void Clear()
        {
            // Goes through RemoveAt so every handle is disposed. Working from the end means
            // nothing shifts.
            for (int i = handles.Count - 1; i >= 0; i--)
            {
                RemoveAt(i);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < handles.Count; i++)
            {
                // array needs room for Count entries from arrayIndex. Unloaded entries are written
                // as null.
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Reads by index, so changes during enumeration are not detected and can skip or
            // repeat entries.
            for (int i = 0; i < handles.Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region IList
        bool IList.IsFixedSize => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => ((ICollection)handles).SyncRoot;

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            // Add appends, so the new entry's index is Count - 1.
            return handles.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return value is T item && Contains(item);
        }

        int IList.IndexOf(object value)
        {
            return value is T item ? IndexOf(item) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T item)
            {
                Remove(item);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            for (int i = 0; i < handles.Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }
        #endregion
    }
}
