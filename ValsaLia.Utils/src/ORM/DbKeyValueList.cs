/*
 * Collects named query parameters in insertion order, replacing any earlier entry whose key
 * matches without regard to case, and lets foreach walk them. The list is its own enumerator and
 * keeps one shared position field, so GetEnumerator resets that position, and two loops over the
 * same instance at once would move each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ValsaLia.Utils.ORM
{
    /// <summary>
    /// 参数帮助
    /// </summary>
    public class DbKeyValueList : IEnumerator, IEnumerable
    {
        private List<DbParameterInfo> _DbParameterInfoList;
        public DbKeyValueList()
        {
            _DbParameterInfoList = new List<DbParameterInfo>();
        }

        public void Add(string key, object value, int size = -1)
        {
            // Adding "Id" after "id" removes the old entry and appends the new one at the end, so
            // Count stays the same.
            var tempInfo = _DbParameterInfoList.Where(c => c.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (tempInfo != null)
            {
                _DbParameterInfoList.Remove(tempInfo);
            }
            _DbParameterInfoList.Add(new DbParameterInfo(key, value, size));
        }

        /// <summary>
        /// 个数
        /// </summary>
        public int Count
        {
            get
            {
                return _DbParameterInfoList.Count;
            }
        }

        public DbKeyValueList GetEnumerator()
        {
            // Resetting puts the position before the first item, so each foreach starts from the
            // beginning.
            Reset();
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public DbParameterInfo Current
        {
            get
            {
                try
                {
                    // Before the first MoveNext or after the last item, the index is out of range,
                    // and the error is reported as InvalidOperationException.
                    return _DbParameterInfoList[_Position];
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        private int _Position = -1;
        public bool MoveNext()
        {
            // The position starts at -1, so the first call moves to index 0; with two items, the
            // third call returns false.
            _Position++;
            return (_Position < _DbParameterInfoList.Count);
        }

        public void Reset()
        {
            _Position = -1;
        }
    }
}
