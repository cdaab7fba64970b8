// Stand-in for the Unity engine's networking layer (UNET): synchronised lists; in the one shared world every change raises Callback.
using System.Collections;
using System.Collections.Generic;
using Unity;

namespace UnityEngine.Networking
{
    public abstract class SyncList<T> : IList<T>
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);

        public enum Operation
        {
            OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY
        }

        private readonly List<T> objects = new List<T>();

        public SyncListChanged Callback { get; set; }
        public int Count { get { return objects.Count; } }
        public bool IsReadOnly { get { return false; } }

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        private void Changed(Operation op, int itemIndex)
        {
            if (Callback != null)
                Callback(op, itemIndex);
        }

        public T this[int i]
        {
            get { return objects[i]; }
            set
            {
                bool changed = !EqualityComparer<T>.Default.Equals(objects[i], value);
                objects[i] = value;
                if (changed)
                    Changed(Operation.OP_SET, i);
            }
        }

        public void Add(T item)
        {
            objects.Add(item);
            Changed(Operation.OP_ADD, objects.Count - 1);
        }

        public void AddInternal(T item)
        {
            // Unlike UNET's AddInternal, which adds the item without any notification, this one
            // goes through Add and so raises Callback with OP_ADD.
            Add(item);
        }

        public void Insert(int index, T item)
        {
            objects.Insert(index, item);
            Changed(Operation.OP_INSERT, index);
        }

        public bool Remove(T item)
        {
            int index = objects.IndexOf(item);
            if (index < 0)
                return false;
            objects.RemoveAt(index);
            Changed(Operation.OP_REMOVE, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            objects.RemoveAt(index);
            Changed(Operation.OP_REMOVEAT, index);
        }

        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, 0);
        }

        public void Dirty(int index)
        {
            Changed(Operation.OP_DIRTY, index);
        }

        public bool Contains(T item) { return objects.Contains(item); }
        public int IndexOf(T item) { return objects.IndexOf(item); }
        public void CopyTo(T[] array, int index) { objects.CopyTo(array, index); }
        public IEnumerator<T> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return objects.GetEnumerator(); }
    }

    public class SyncListStruct<T> : SyncList<T> where T : struct
    {
        // The weaver's default: the struct's public fields in order.
        public override void SerializeItem(NetworkWriter writer, T item)
        {
            GeneratedNetworkCode.WriteValue(writer, typeof(T), item);
        }

        public override T DeserializeItem(NetworkReader reader)
        {
            return (T)GeneratedNetworkCode.ReadValue(reader, typeof(T));
        }
    }
}
