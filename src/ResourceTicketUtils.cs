/// <summary>
/// Decides whether two resource reservers count as the same: either they are identical, or one is
/// listed directly among the other's sub-reservers.
/// </summary>
public static class ResourceTicketUtils
{
    public static bool IsOfSame(IResourceReserver reserverA, IResourceReserver reserverB)
    {
        if (reserverA == reserverB)
        {
            return true;
        }

        // Reached only when exactly one reserver is null, since two nulls compare equal above.
        if (reserverA == null || reserverB == null)
        {
            Logger.LogAllError($"Null reserver. A:{reserverA} B:{reserverB}");
            return false;
        }

        // When A has any sub-reservers, only A's are searched. B's are searched only when A has
        // none.
        if (reserverA.HasSubReservers())
        {
            foreach (var subReservers in reserverA.GetSubReservers())
            {
                if (subReservers == reserverB)
                    return true;
            }
        }
        else if (reserverB.HasSubReservers())
        {
            foreach (var subReservers in reserverB.GetSubReservers())
            {
                if (subReservers == reserverA)
                    return true;
            }
        }

        return false;
    }
}
