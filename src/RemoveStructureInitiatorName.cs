/// <summary>
/// What initiated a structure removal: a selection, a blueprint or destruction.
/// </summary>
public enum RemoveStructureInitiatorName
{
    Selected, Blueprint, Destruction
}
