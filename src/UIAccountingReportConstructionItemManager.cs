/*
 * Supplies a LoopScrollRect with pooled UIAccountingReportConstructionItem cells and the data to
 * bind to them. Init creates the pool and registers this component as both prefab source and data
 * source, so it must run before Refresh. Refresh rebuilds the item list from the module's started
 * blueprints and priority list, filtered by zone, then sets the scroll count and refills the
 * cells. The scroll rect then calls GetObject, ProvideData and ReturnObject as cells scroll in and
 * out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Collections;

[RequireComponent(typeof(LoopScrollRect))]
[DisallowMultipleComponent]
public class UIAccountingReportConstructionItemManager : MonoBehaviour, LoopScrollPrefabSource, LoopScrollDataSource
{
    public ObjectPool constructionItemPool;

    public UIAccountingReportConstructionItem constructionItemPrefab;
    public Transform constructionItemPoolParent;
    public LoopScrollRect loopScrollRect;

    /// <summary>
    /// Replaced as a whole by each Refresh; ProvideData reads it by cell index.
    /// </summary>
    private List<UIAccountingReportConstructionItemData> itemsInView; //This includes all items for their tabs.
    
    private ConstructionTabSubCategory currentType;
    
    public GameObject noContentLabel;
    
    public GameObject GetObject(int index)
    {
        return (constructionItemPool.GetPooledObject());
    }

    public void ReturnObject(Transform trans)
    {
        // Gives the cell a chance to clean up before pooling; DontRequireReceiver means cells
        // without a ScrollCellReturn method raise no error.
        trans.SendMessage("ScrollCellReturn", SendMessageOptions.DontRequireReceiver);
        constructionItemPool.StorePooledObject(trans.gameObject);
    }

    public void ProvideData(Transform transform, int idx)
    {
        // An index beyond the current list is ignored, leaving the cell unbound.
        if (itemsInView.Count > idx)
        {
            transform.GetComponent<UIAccountingReportConstructionItem>().SetBlueprint(itemsInView[idx]);
        }
    }

    public void Init()
    {
        constructionItemPool = new ObjectPool(30, 5, constructionItemPrefab.gameObject, constructionItemPoolParent);
        loopScrollRect.prefabSource = this;
        loopScrollRect.dataSource = this;
    }
    
    //This provides a list of blueprints according to their specified type, not their blueprint status.
    public void Refresh(ConstructionTabSubCategory itemType, AvailableBlueprintsModule module, Zone selectedZone)
    {
        // Started blueprints come first with priority 0, then queued ones numbered from 1; every
        // entry gets the caller's itemType, which decides how the row renders.
        List<UIAccountingReportConstructionItemData> result = new List<UIAccountingReportConstructionItemData>();
        
        // A null module leaves the list empty, which ends in the no-content state.
        if (module != null)
        {
            //Start with all started blueprints, filtered for zone context
            
            foreach (Blueprint blueprint in module.startedBlueprints)
            {
                if (selectedZone == null || selectedZone == blueprint.GetOwningZone())
                {
                    UIAccountingReportConstructionItemData param = new UIAccountingReportConstructionItemData();
                    param.type = itemType;
                    param.blueprint = blueprint;
                    param.blueprintModule = module;
                    param.priority = 0;
                    result.Add(param);
                }
            }

            // Advances only for blueprints that pass the zone filter, so numbering stays
            // continuous across sublists. If three queued blueprints sit in two sublists and the
            // second belongs to another zone, the shown ones get 1 and 2.
            int index = 1;  //Occurrences for continuous numbering
            foreach (AvailableBlueprintsModule.BlueprintListItem list in module.blueprintPriorityList)
            {
                foreach (Blueprint blueprint in list.blueprints)
                {
                    if (selectedZone == null || selectedZone == blueprint.GetOwningZone())
                    {
                        UIAccountingReportConstructionItemData param = new UIAccountingReportConstructionItemData();
                        param.type = itemType;
                        param.blueprint = blueprint;
                        param.blueprintModule = module;
                        param.priority = index;
                        result.Add(param);
                        index++;
                    }
                }
            }
        }
        
        itemsInView = result;

        loopScrollRect.totalCount = itemsInView.Count;

        if (itemsInView.Count > 0)
        {
            loopScrollRect.RefillCells();
        }
        // With no items the list object is hidden and the no-content label is shown instead.
        gameObject.SetActive(itemsInView.Count > 0);
        noContentLabel.SetActive(itemsInView.Count == 0);
    }

}
