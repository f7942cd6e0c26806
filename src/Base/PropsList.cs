/*
 * Keeps an untyped ArrayList behind IList, implementing most members explicitly and leaving only
 * Count, Add, Remove and Clear public. The generic subclass adds typed access by casting items on
 * the way out, not on the way in. So anything added through the non-generic Add or IList can make
 * a later typed read throw InvalidCastException. PropsBase creates the generic form by reflection
 * and copies entries through the non-generic one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calvetix.XB.Epma.Base
{
    /// <summary>
    /// プロパティのリストです。
    /// </summary>
    public class PropsList : IList, IProps
    {
        /// <summary>
        /// リストの要素です。
        /// </summary>
        private readonly ArrayList _items = new ArrayList();

        /// <summary>
        /// 要素数を取得します。
        /// </summary>
        public int Count
        {
            get { return this._items.Count; }
        }

        /// <summary>
        /// 要素を追加します。
        /// </summary>
        public int Add(object value)
        {
            // Returns the index of the new element, which is appended at the end.
            return this._items.Add(value);
        }

        /// <summary>
        /// 要素を削除します。
        /// </summary>
        public void Remove(object value)
        {
            // Removes the first element equal to value; if none is found, nothing happens.
            this._items.Remove(value);
        }

        /// <summary>
        /// すべての要素を削除します。
        /// </summary>
        public void Clear()
        {
            this._items.Clear();
        }

        #region IList
        object IList.this[int index]
        {
            get { return this._items[index]; }
            set { this._items[index] = value; }
        }

        /// <summary>
        /// The list is growable and writable.
        /// </summary>
        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            // Callers that need locking can use the inner list's SyncRoot.
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this._items.SyncRoot; }
        }

        bool IList.Contains(object value)
        {
            return this._items.Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return this._items.IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            this._items.Insert(index, value);
        }

        void IList.RemoveAt(int index)
        {
            this._items.RemoveAt(index);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            this._items.CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }
        #endregion
    }

    /// <summary>
    /// 型を指定したプロパティのリストです。
    /// </summary>
    /// <typeparam name="T">要素の型です。</typeparam>
    public class PropsList<T> : PropsList, IEnumerable<T>
    {
        /// <summary>
        /// 指定位置の要素を取得します。
        /// </summary>
        public T this[int index]
        {
            // This indexer is read-only; writing by index goes through the explicit IList indexer.
            get { return (T)((IList)this)[index]; }
        }

        /// <summary>
        /// 要素を追加します。
        /// </summary>
        public void Add(T value)
        {
            // For a T argument this overload is chosen over Add(object), but it discards the index
            // the base returns.
            base.Add(value);
        }

        /// <summary>
        /// 要素を削除します。
        /// </summary>
        public void Remove(T value)
        {
            base.Remove(value);
        }

        /// <summary>
        /// 要素の位置を取得します。
        /// </summary>
        public int IndexOf(T value)
        {
            return ((IList)this).IndexOf(value);
        }

        /// <summary>
        /// 要素を列挙します。
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // The inner enumerator throws InvalidOperationException if the list changes during
            // enumeration.
            foreach (object item in (IList)this)
            {
                yield return (T)item;
            }
        }
    }
}
