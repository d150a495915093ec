/*
 * Clears all notifications through NotificationManager when the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ClearAllNotificationsButton : MonoBehaviour
{
    public Button button;

    public void Awake()
    {
        button.onClick.AddListener(OnButtonClick);
    }

    public void OnButtonClick()
    {
        NotificationManager.instance.ClearAllItems();
    }
}
