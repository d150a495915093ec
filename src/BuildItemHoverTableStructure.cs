/*
 * Builds one entry of the structure build menu. The entry shows the asset's graphic and name,
 * points its hover tooltip at the asset, and on click clears any zone selection before selecting
 * the asset for building. The button is disabled when the game is already over or becomes over
 * later. OnDestroy removes the game-over listener that SetListItem registers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildItemHoverTableStructure : MonoBehaviour
{
    public Image icon;
    public TMP_Text label;
    public Button buildButton;

    public StructureAsset asset;

    public UIOnHoverTooltip buildItemhover;

    public void SetListItem(StructureAsset asset)
    {
        icon.sprite = asset.GetMenuGraphics();
        label.text = asset.GetName();

        buildButton.onClick.AddListener(OnButtonClickAction);

        this.asset = asset;
        buildItemhover.buildMenuAsset = asset;

        gameObject.SetActive(true);
        buildButton.interactable = !GameManager.instance.IsGameOver();
        GameManager.instance.OnGameOverTriggered.AddListener(OnGameOver);
    }
    public void OnButtonClickAction()
    {
        //Set as the current active selection for building

        //Clear zone selection
        PlayerManager.instance.SetZoneSelection(null, false);
        // The zone selection is cleared first, so that only the build selection is active after
        // the click.
        PlayerManager.instance.SetBuildSelection(asset);
    }
    void OnGameOver()
    {
        buildButton.interactable = false;
	}
    void OnDestroy()
    {
        GameManager.instance.OnGameOverTriggered.RemoveListener(OnGameOver);
	}
}
