public enum PathfindingPattern
{
    PassAllDoorsNPC,    //- current default pass through all doors
    PassFamilyDoorsNPC, //- no pass into enemy settlement
    /// <summary>
    /// Try patterns use the stricter map first and fall back to the looser one only when no path is
    /// found.
    /// </summary>
    TryPassFamilyThenPassAllDoorsNPC,   //no pass into settlement, use if no path
    NoPassDoorsAnimal,  //- default animal pass through vilage, no doors | any door between inside/outside unavailable for all, animals cannot pass doors
    PassAllFencesAnimal,//- allow full travels for animals | fences - wood fences - and all doors unavailable for all, animals can pass fences  
    TryNoPassDoorsThenAllFencesAnimal,  //- try alternative pathway if pathways are disturbed
    PassAllDoorsFencesAnimal,   //Animals can pass through fences and doors
    CriminalPassAllDoors,
    CriminalPassFamilyDoors,
    //VisitorFamily - npcs can use fences and they can pass through all gates (temporary, they will have custom pathfinding later)
    VisitorFamily, //- this should be used when NPC is considered to be outside settlement - tourist/visitor control
    /// <summary>
    /// Used to get an NPC out of a structure: it searches for doors to the outside and passes once
    /// a path to that gate exists.
    /// </summary>
    TryPassVisitorThenPassAllDoorsNPC,  //activated when confined to structure - we need to let them out - to pass the paths, search for doors to external (false connection status) and then pass when it is path to said gate
}
