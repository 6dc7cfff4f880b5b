/*
 * Holds a string id and an integer part class id as a mutable key. The two-argument constructor
 * rejects a null or empty id, while the parameterless one starts with an empty id and -1.
 */
using System;

namespace Welvidor.RevitCommonUtils
{
    public class CQbProductKey
    {
        private string m_id;
        private int m_partClassId;
        
        public CQbProductKey( string id, int pcId )
        {
            if ( String.IsNullOrEmpty( id ) )
            {
                // This is raised for an empty id as well as for a null one.
                throw new ArgumentNullException( "id" );
            }
            this.id = id;
            partClassId = pcId;
        }
        
        public CQbProductKey()
        {
            id = string.Empty;
            partClassId = -1;
        }
        
        public string id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public int partClassId
        {
            get { return m_partClassId; }
            set { m_partClassId = value; }
        }
    }
}
