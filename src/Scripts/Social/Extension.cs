/*
 * Lets a profile list be checked for a network; a null list gives false.
 */
using System.Collections.Generic;

public static class Extension
{
    public static bool Contains(this List<SocialProfile> list, SocialNetwork network)
    {
        return list != null && list.Exists(p => p.network == network);
    }
}
