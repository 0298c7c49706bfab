namespace ZENLELIO.MTB.ClientLayer
{
    using System;
    using System.Collections;
    using System.Threading;
    /// <summary>
    /// Helper class for client connections.
    /// </summary>
    /// <filterpriority>2</filterpriority>
    public class MTBClient
    {
        /// <summary>
        /// Constructor for MTBClient
        /// </summary>
        public MTBClient()
        {
            // ID stays an empty string, never null, until CreateClient assigns a GUID.
            this.m_nID = "";
        }

        private string m_nID;

        /// <summary>
        /// Returns a client's ID
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public string ID
        {
            get
            {
                return this.m_nID;
            }
            set
            {
                this.m_nID = value;
            }
        }

        private bool m_bMicCtrl;

        /// <summary>
        /// Indicates whether the client has microscope control
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public bool IsMicControl
        {
            get
            {
                return this.m_bMicCtrl;
            }
            set
            {
                this.m_bMicCtrl = value;
            }
        }
    }


    /// <summary>
    /// Helper class for client connections.
    /// </summary>
    /// <filterpriority>2</filterpriority>
    public class MTBClientManager : DictionaryBase, IDisposable
    {
        /// <summary>
        /// Indexer for MTBClientManager
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public MTBClient this[string key]
        {
            get
            {
                return (MTBClient) this.Dictionary[key];
            }
            set
            {
                this.Dictionary[key] = value;
            }
        }


        /// <summary>
        /// Returns an collection of all keys in the dictionary
        /// </summary>
        /// <filterpriority>2</filterpriority>
		new public ICollection Keys
		{
			get
			{
				return Dictionary.Keys;
			}
		}


        /// <summary>
        /// Returns an collection of all values in the dictionary
        /// </summary>
        /// <filterpriority>2</filterpriority>
		new public ICollection Values
		{
			get
			{
				return Dictionary.Values;
			}
		}


        /// <summary>
        /// Checks if an entry with a specified key exists in the MTBClientManager.
        /// </summary>
        /// <param name="key">Client's ID to check.</param>
        /// <filterpriority>2</filterpriority>
        public bool Contains(string key)
        {
            // "MTBServer" is the sender ID the connection center uses when it fires events. It is
            // reported as present although it never has an entry, so the indexer still returns
            // null for it.
            if (key == "MTBServer") return true;   // Fake client (for internal purpose)

            return this.Dictionary.Contains(key);
        }


        /// <summary>
        /// Removes an entry with a specified key from the MTBClientManager.
        /// </summary>
        /// <param name="key">Client's ID to remove.</param>
        /// <filterpriority>2</filterpriority>
        public void Remove(string key)
        {
            // Goes through DisposeClient so both removal paths behave the same. Removing an ID
            // that is not present does nothing.
            this.DisposeClient(key);
        }


        /// <summary>
        /// Creates a new client entry.
        /// </summary>
        /// <param name="ID">ID of the newly created client</param>
        /// <filterpriority>2</filterpriority>
        public void CreateClient(out string ID)
        {
            MTBClient	client;

            client		= new MTBClient();
            // A fresh GUID string keeps IDs unique, so the Add below does not hit a duplicate key.
            client.ID	= System.Guid.NewGuid().ToString();
            ID			= client.ID;

            // This does not lock by itself; callers hold SyncRoot while creating a client.
            this.Dictionary.Add(ID, client);
        }


        /// <summary>
        /// Disposes a client.
        /// </summary>
        /// <param name="ID">Client's ID</param>
        public void DisposeClient(string ID)
        {
            this.Dictionary.Remove(ID);
        }


        /// <summary>
        /// Returns an object that can be used to synchronize access to the System.Collections.ICollection.
        /// </summary>
        /// <remark>
        /// see https://msdn.microsoft.com/en-us/library/system.collections.icollection.syncroot(v=vs.110).aspx
        /// </remark>
        /// <exception cref="System.Threading.SynchronizationLockException">
        /// The current thread carries the lock on the critical region.
        /// </exception>
        /// <filterpriority>1</filterpriority>
        public object SyncRoot
        {
            get
            {
                return Dictionary.SyncRoot;
            }
        }


        /// <summary>
        /// Sets a client's MicCtrl attribute
        /// </summary>
        /// <param name="ID">Client's ID</param>
        public void SetMicCtrlClient(string ID)
        {
            // Precondition: ID must be a registered client. The indexer returns null for an
            // unknown key, so this throws NullReferenceException.
            this[ID].IsMicControl = true;
        }


        /// <summary>
        /// Tests if at least one client has microscope control
        /// </summary>
        public bool HasMicCtrlClient()
        {
            // Callers must hold SyncRoot, since a concurrent add or remove would break the
            // enumeration.
            foreach (DictionaryEntry de in this.Dictionary)
                if (((MTBClient)de.Value).IsMicControl) 
                    return true;

            return false;
        }


        /// <summary>
        /// Removes all clients from the MTBClientManager.
        /// </summary>
        /// <param name="disposing">Dispose or not.</param>
        protected virtual void Dispose(bool disposing) 
        {
            // Only empties the dictionary; the disposing flag makes no difference because the
            // clients hold nothing to release.
            this.Clear();
        }

        /// <summary>
        /// Removes all entries from the MTBClientManager.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose() 
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
