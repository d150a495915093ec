/*
 * Saved notification list plus triggered and completed tutorial tip triggers as int arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NotificationManagerSaveData : ISerializableItem {
    public List<NotificationSaveData> inGameNotificationSaveData;
    
    public int[] triggeredTutorialTipTriggers;
    public int[] completedTutorialTipTriggers;
}
