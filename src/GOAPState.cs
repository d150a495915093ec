/// <summary>
/// Names of GOAP world states that activities write as effects and goals ask for. A name is used as
/// the state key through nameof, optionally followed by a suffix (for example a resource type).
/// </summary>
public static class GOAPState
{
    public enum StateNames
    {
        NPC_collectContractedResources,
        NPC_purchaseResource,
    }
}
