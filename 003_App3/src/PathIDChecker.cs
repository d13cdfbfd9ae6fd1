/*
 * Reports when the nearest path ID has been the same for five consecutive samples and differs from
 * the last one reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App3
{
    public class PathIDChecker
    {
        List<int> idpaths = new List<int>();
        int? lastID = null;

        public bool SetID(int actualid)
        {
            idpaths.Add(actualid);

            // The first five calls return false; from the sixth call on, the window holds the
            // latest five IDs.
            if (idpaths.Count > 5)
                idpaths.RemoveAt(0);
            else
                return false;

            var same = idpaths.Count(item => item == idpaths[0]) == idpaths.Count;

            if(same)
            {
                if(idpaths[0] != lastID)
                {
                    lastID = idpaths[0];
                    return true;
                }
            }
            return false;
        }


    }
}
