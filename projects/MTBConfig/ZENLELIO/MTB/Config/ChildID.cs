namespace ZENLELIO.MTB.Config {
    /// <summary>
    /// Singleton solution for the distributed counter of the dynamic childids.
    /// </summary>
    public sealed class ChildID
    {
        private int m_ChildID;
        /// <summary>
        /// One shared instance per process, created by the static field initializer.
        /// </summary>
        private static readonly ChildID instance = new ChildID();

        /// <summary>
        /// Singleton Property
        /// </summary>
        public static ChildID Instance {
            get 
            {
                return instance;
            }
        }

        /// <summary>
        /// Get next Child ID
        /// </summary>
        public int NextId {
            get 
            {
                // Pre-decrement makes ids negative: after Reset the first id is -1, then -2, and
                // so on.
                return --m_ChildID;
            }
        }

        /// <summary>
        /// Reset counter to begin
        /// </summary>
        public void Reset()
        {
            m_ChildID = 0;
        }
    }
}
