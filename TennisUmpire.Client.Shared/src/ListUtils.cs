/*
 * Makes an existing lookup list match the union of two source lists in content and order by
 * editing it in place, keeping entries already in position and only inserting or removing the
 * rest.
 */
using System.Collections.Generic;
using System.Linq;

namespace TennisUmpire.Client.Shared;

public class ListUtils
{
    public static void MergeLists(IList<string> lookupList, IReadOnlyList<string> playerList, IReadOnlyList<string> contactList)
    {
        // Union drops duplicates and keeps first-seen order: player entries first, then contacts
        // not already present.
        var combinedList = playerList.Union(contactList);
        if (lookupList.Count == 0)
        {
            foreach (var item in combinedList)
            {
                lookupList.Add(item);
            }
        }
        else
        {
            var newList = combinedList.ToList();
            var fi = 0;
            var li = 0;
            while (fi < newList.Count)
            {
                var l = string.Empty;
                var f = -1;
                if (li < lookupList.Count)
                {
                    l = lookupList[li];
                    // Searching only from fi means an entry that now belongs earlier counts as
                    // missing and is removed below.
                    f = newList.IndexOf(l, fi);
                }

                if (f == fi)
                {
                    li++;
                    fi++;
                    continue;
                }

                while (li < lookupList.Count && f < 0)
                {
                    lookupList.RemoveAt(li);
                    if (li >= lookupList.Count)
                    {
                        continue;
                    }
                    l = lookupList[li];
                    f = newList.IndexOf(l, fi);
                }

                if (f < 0)
                {
                    f = newList.Count;
                }

                // Inserts the new items that come before the matched entry; for example, lookup
                // [a,c] against new [a,b,c] inserts b at index 1, after which c matches at fi 2.
                for (var x = fi; x < f; x++)
                {
                    lookupList.Insert(li, newList[x]);
                    li++;
                    fi++;
                }
            }

            // Once every new item is placed, anything past newList.Count is a leftover and is
            // dropped.
            while (lookupList.Count > newList.Count)
            {
                lookupList.RemoveAt(lookupList.Count - 1);
            }
        }
    }
}
