// Stand-in for TorneTec.Hbc.Data of the torneTec EIF framework, which can't be had:
// a container of values kept under a type, a name, or both.
using System;
using System.Collections.Generic;

namespace TorneTec.Hbc.Data
{
    /// <summary>
    /// Holds values under a name and a type; a later Add under the same key replaces the earlier one.
    /// </summary>
    public class Container
    {
        #region Private Members
        private Dictionary<(string, Type), object> entries = new Dictionary<(string, Type), object>();
        #endregion

        #region Methods
        /// <summary>
        /// Adds a value under its type.
        /// </summary>
        public Container Add(Type type, object value)
        {
            return Add(null, type, value);
        }

        /// <summary>
        /// Adds a value under a name and a type.
        /// </summary>
        public Container Add(string name, Type type, object value)
        {
            entries[(name, type)] = value;
            return this;
        }

        /// <summary>
        /// Adds a value under a name, whatever type it is asked for by.
        /// </summary>
        public Container Add(string name, object value)
        {
            return Add(name, null, value);
        }

        /// <summary>
        /// Gets the value held under the type T, or null when absent.
        /// </summary>
        public T Get<T>() where T : class
        {
            return Get<T>(null);
        }

        /// <summary>
        /// Gets the value held under the name and the type T (or the name alone), or null when absent.
        /// </summary>
        public T Get<T>(string name) where T : class
        {
            object value;
            if (!entries.TryGetValue((name, typeof(T)), out value))
            {
                entries.TryGetValue((name, null), out value);
            }
            return value as T;
        }

        /// <summary>
        /// Copies the container; values themselves are shared.
        /// </summary>
        public Container Clone()
        {
            Container clone = new Container();
            clone.entries = new Dictionary<(string, Type), object>(entries);
            return clone;
        }
        #endregion
    }
}
