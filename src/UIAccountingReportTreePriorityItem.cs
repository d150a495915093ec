/*
 * Shows and edits one tree type's planting priority for a zone. Init fixes the tree type, sets the
 * icon and label, wires the buttons and game-over listener and hides the row.
 * SetZoneTreePlantingTracker then binds the zone's tracker and shows the row only when it holds a
 * non-negative priority for this tree. Increase and Decrease clamp the value to the range 0 to 10
 * and write it to the tracker when one is bound.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAccountingReportTreePriorityItem : MonoBehaviour
{
        public Image icon;
        public TMP_Text label;
        public TMP_Text currentValue;
        public Button increaseButton;
        public Button decreaseButton;

        private int currVal;

        private ZoneBehaviors.ZoneTreePlantingTracker treeTracker;

        private TreeName treeName;

        public void SetZoneTreePlantingTracker(ZoneBehaviors.ZoneTreePlantingTracker treeTracker)
        {
                this.treeTracker = treeTracker;
                if (treeTracker != null)
                {
                        var resourcePriorities =  treeTracker.GetResourcePriorities();
                        // Tree types absent from the tracker stay hidden, and so does every row
                        // when the tracker is null.
                        if (resourcePriorities.ContainsKey(treeName))
                        {
                                currVal = resourcePriorities[treeName];
                                currentValue.text = currVal.ToString();
                        
                                // A negative stored priority hides the row.
                                gameObject.SetActive(currVal >= 0);
                        }
                        else
                        {
                                gameObject.SetActive(false);
                        }
                }
                else
                {
                        gameObject.SetActive(false);
                }
        }

        public void Init(TreeName treeName)
        {
                this.treeName = treeName;
                
                icon.sprite = BuildManager.instance.GetTreeAsset(treeName).menuSprite;

                label.text = LocalizationManager.GetDisplayName(treeName);
			
                increaseButton.onClick.AddListener(Increase);
                decreaseButton.onClick.AddListener(Decrease);
                
                if (GameManager.instance.IsGameOver())
                {
                        OnGameOver();
                }
                // Covers a game that ends later; the listener is removed in OnDestroy.
                GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
                
                // Stays hidden until a tracker is bound.
                gameObject.SetActive(false);
        }
        
        private void OnGameOver()
        {
                increaseButton.interactable = false;
                decreaseButton.interactable = false;
        }
        
        private void OnDestroy()
        {
                GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
        }

        public void Increase()
        {
                // Example: at 10, another press keeps the value at 10; Decrease stops at 0 in the
                // same way.
                currVal = Mathf.Min(currVal + 1, 10);
                currentValue.text = currVal.ToString();
                // Without a tracker the label still changes, but nothing is stored.
                if (treeTracker != null)
                {
                        treeTracker.SetProductionPriority(treeName, currVal);
                }
        }

        public void Decrease()
        {
                currVal = Mathf.Max(currVal - 1, 0);
                currentValue.text = currVal.ToString();
                if (treeTracker != null)
                {
                        treeTracker.SetProductionPriority(treeName, currVal);
                }
        }

		
        public TreeName GetTreeName() {	
		
                return treeName;
        }
}
