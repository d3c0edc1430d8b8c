using System;
using System.Collections;


namespace EVVETIA.GEN.Tools
{
    
    [Serializable]
    public class PriorityComparer : IComparer
    {
        /// <summary>
        /// Lower iPriority sorts first; at equal priority larger nCount sorts first (5 before 3).
        /// Returns 0 when either is null, or for equal priority and equal nCount.
        /// </summary>
        int IComparer.Compare(Object x, Object y)
        {
            PQueueObject a = (PQueueObject)x;
            PQueueObject b = (PQueueObject) y;
            if (Object.Equals(a, null) || Object.Equals(b, null))
                return 0;
            if (!(a.iPriority < b.iPriority))
            {
                if (a.iPriority == b.iPriority)
                {
                    if (a.nCount > b.nCount)
                        return -1;
                    if (a.nCount == b.nCount)
                        return 0;
                }
                return 1;
            }
            else if (a.iPriority < b.iPriority)
                return -1;
            else
                return 0;
        }
    }
}
