/*
 * Wraps a non-generic Hashtable with typed access and takes a lock on the table in each member
 * except GetHashtable. Exceptions from the table inside Add, Remove and Get are caught and turned
 * into false or default(V) instead of being thrown.
 */
using System.Collections;

namespace Tokenizer
{
    public class THashtable<K,V>
    {
        Hashtable m_ht = new Hashtable();

        public ICollection GetKeys()
        {
            ICollection ic;
            lock (m_ht)
            {
                ic = m_ht.Keys;
            }
            return ic;
        }

        public ICollection GetValues()
        {
            ICollection ic;
            lock (m_ht)
            {
                ic = m_ht.Values;
            }
            return ic;
        }

        /// <summary>
        /// Returns the underlying table itself, so code that changes it should lock on it to stay
        /// in step with the other members.
        /// </summary>
        public Hashtable GetHashtable(){ return m_ht; }

        /// <summary>
        /// A duplicate or null key makes Hashtable.Add throw, so this returns false and keeps the
        /// existing entry.
        /// </summary>
        public bool Add(K key, V val)
        {
            bool bSuccess = false;
            lock (m_ht)
            {
                try
                {
                    m_ht.Add(key, val);
                    bSuccess = true;
                }
                catch { }
            }

            return bSuccess;
        }

        /// <summary>
        /// Removing an absent key does not throw, so this returns true for it; only a null key
        /// gives false.
        /// </summary>
        public bool Remove(K key)
        {
            bool bSuccess = false;
            lock (m_ht)
            {
                try
                {
                    m_ht.Remove(key);
                    bSuccess = true;
                }
                catch { }
            }

            return bSuccess;
        }

        public void RemoveAll()
        {
            // The table is cleared in place under its own lock, so every method locks the same
            // object.
            lock (m_ht)
            {
                m_ht.Clear();
            }
        }

        public V Get(K key)
        {
            lock (m_ht)
            {
                try
                {
                    // A missing key yields null, which fails to unbox for a value type V and falls
                    // through to default(V).
                    return (V)m_ht[key];
                }
                catch{}
            }

            return default(V);
        }



        public bool Set(K key, V val)
        {
            bool bSuccess = false;
            lock (m_ht)
            {
                // Only keys whose current value is non-null are replaced; an absent key is not
                // added, and the call returns false.
                if (m_ht[key] != null)
                {
                    m_ht[key] = val;
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        public int Count()
        {
            int iCount;
            lock (m_ht)
            {
                iCount = m_ht.Count;
            }

            return iCount;
        }
    }
}
