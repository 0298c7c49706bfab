/*
 * Holds one child slot's settings: a prefix, default and actual child strings, a numeric id, a
 * position, and an ordered list of ChildType entries. Entries are appended with AddType and read
 * back through Types, and getChildType searches them in insertion order.
 */
using System;
using System.Collections;


namespace ZENLELIO.MTB.Config
{
    public class Child: IChild
    {
        private string m_prefix = "";
        private string m_defaultChild = "";
        private string m_actualChild = "";
        private ArrayList m_Types = new ArrayList();
        private int m_childId = 0;
        private string m_position = "";

        public void AddType(ChildType type)
        {
            m_Types.Add(type);
        }

        public string prefix
        {
            get { return m_prefix; }
            set { m_prefix = value; }
        }

        public string defaultChild
        {
            get { return m_defaultChild; }
            set { m_defaultChild = value; }
        }

        public ChildType[] Types
        {
            // ArrayList.ToArray builds a new typed array on every read, so changing the returned
            // array does not change the stored list.
            get { return (ChildType[])m_Types.ToArray(typeof(ChildType)); }
        }
        
        /// <summary>
        /// Returns the first entry whose Type equals the argument (ordinal string comparison), or
        /// null when none matches; a later duplicate is never returned.
        /// </summary>
        public ChildType getChildType(string type)
        {
            foreach (ChildType t in Types)
            {
                if (t.Type == type)
                {
                    return t;
                }
            }
            return null;
        }

        public string actualChild
        {
            get { return m_actualChild; }
            set { m_actualChild = value; }
        }


        public int childId
        {
            get { return m_childId; }
            set { m_childId = value; }
        }

        public string position
        {
            get { return m_position; }
            set { m_position = value; }
        }

    }
}
