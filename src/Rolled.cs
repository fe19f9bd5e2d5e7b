/*
 * Holds one die result with its index and colour. RolledComparer orders results by value only, so
 * index and colour are ignored.
 */
using System.Collections.Generic;

public class Rolled
{
    public int index;
    public int value;
    public DieColor color;
}

public class RolledComparer:IComparer<Rolled>
{
    #region IComparer<Rolled> Members

    public int Compare(Rolled a, Rolled b)
    {
        if (a.value == b.value)
            return 0;
        else if (a.value > b.value)
            return 1;
        else
            return -1;
    }

    #endregion
}
