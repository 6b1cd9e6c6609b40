/*
 * Exposes a keyed collection of configuration elements of type T as a typed ICollection<T>.
 * Elements are stored through the base map-style configuration collection under the value of the
 * first property marked as a key. The typed members add, remove, clear, test and copy through the
 * protected Base* methods. Enumeration wraps the base enumerator and casts each item to T.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Evvovik.SivisionConnect.Server.Configuration
{
    public class ServerConfigurationElementCollection<T>
        : ConfigurationElementCollection, ICollection<T>, IEnumerable<T>, IEnumerable where T : ConfigurationElement
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            // The map type lets a configuration section use add, remove and clear directives to
            // build the collection.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            // T needs a public parameterless constructor, because the generic constraint alone
            // does not require one.
            return Activator.CreateInstance<T>();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Element types must declare a key property. The current value of the first such
            // property becomes the map key, so two elements with the same key value share one
            // slot.
            var keyProperty =
                element.ElementInformation.Properties
                    .Cast<PropertyInformation>()
                    .Where(candidate => candidate.IsKey).FirstOrDefault();
            return keyProperty.Value;
        }

        public void Clear()
        {
            BaseClear();
        }

        public void Add(T element)
        {
            BaseAdd(element);
        }

        public bool Remove(T element)
        {
            try
            {
                // Any exception thrown while finding the key or removing the element is turned
                // into a false result instead of being passed on.
                BaseRemove(GetElementKey(element));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public new void Remove(string name)
        {
            BaseRemove(name);
        }

        public bool Contains(T item)
        {
            // Membership is decided by the element's index in the base collection, not by its key.
            return BaseIndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Elements are written in enumeration order starting at arrayIndex. An array that is
            // too short throws partway through, after the earlier slots have already been filled.
            foreach (T currentElement in this)
            {
                array[arrayIndex++] = currentElement;
            }
        }

        public bool IsReadOnly
        {
            get { return base.IsReadOnly(); }
        }

        public new IEnumerator<T> GetEnumerator()
        {
            return new Enumerator<T>(base.GetEnumerator());
        }

        internal class Enumerator<T> : IEnumerator<T>
        {
            private IEnumerator _Enumerator;

            public Enumerator(IEnumerator enumerator)
            {
                _Enumerator = enumerator;
            }

            public T Current
            {
                // Each base item is cast to T, so an item of any other type throws
                // InvalidCastException here.
                get { return (T) _Enumerator.Current; }
            }

            object IEnumerator.Current
            {
                get { return _Enumerator.Current; }
            }

            public bool MoveNext()
            {
                return _Enumerator.MoveNext();
            }

            public void Reset()
            {
                _Enumerator.Reset();
            }

            public void Dispose()
            {
                _Enumerator = null;
            }
        }
    }
}
