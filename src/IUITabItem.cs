using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UITabItem does not bear the touch of animation it self, and goes by method Activate and Deactivate. The ui item can look as it wishes, and does not need to have a "Font Awesome Symbol" 
/// </summary>
public interface IUITabItem
{
    GameObject GetParentGameObject();
    RectTransform GetAnimatedRectTransform();
    Button GetButton();
    void Init();
    IUITab GetUITab();
    GameObject GetUITabGameObject();
    void Destroy();
    /// <summary>
    /// Tab items have no animation of their own and are shown or hidden only through activation
    /// state.
    /// </summary>
    void Deactivate();
    bool IsActive();
}
