/// <summary>
/// Enum containing structure subcategory
/// </summary>
public enum StructureSubCategoryName
{
    /// <summary>
    /// Undefined is 0, so subcategories that have not been assigned read as Undefined.
    /// </summary>
    Undefined, Bed, Chair, Bench, Table,
    Door, Storage, Lightsource, Heatsource,
    Throne, CouncilorChair,
    Statue
}
