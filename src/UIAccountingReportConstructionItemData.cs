using UnityEngine;

/// <summary>
/// Container class for the UI Accounting Report Construction Tab
/// </summary>
public class UIAccountingReportConstructionItemData
{
    /// <summary>
    /// Row type chosen by the tab; it picks which widgets the generic row shows.
    /// </summary>
    public ConstructionTabSubCategory type;
    public Blueprint blueprint;
    public AvailableBlueprintsModule blueprintModule;
    /// <summary>
    /// 0 for started blueprints, otherwise the 1-based place in the build order.
    /// </summary>
    public int priority;
}
