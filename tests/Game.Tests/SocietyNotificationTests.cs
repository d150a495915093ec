/*
 * Builds a NotificationManager in a test scene and checks which notifications are posted, stacked,
 * shown once or suppressed. Notifications registers the texts, creates the loading, game and UI
 * managers only when they are missing, and fills the manager's definition table in code. Titles
 * then reads the label of every scroll item under the manager's content. The tests read posted
 * items either through those labels or through the manager's serialized save data.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyNotificationTests
    {
        internal static NotificationManager Notifications(SocietyTestScene scene, params NotificationName[] more)
        {
            // Each tuple is library, key and text. The stacking test shows a Sickness death
            // reading the VillagerDied_10 text and a Hunger death the VillagerDied_2 one.
            SocietyTestScene.Localise(("TutorialTipTitle", "TaxPaymentDay", "Taxes are due"),
                ("NotificationNameTitle", "CaravanArrived_0", "A caravan arrived"), ("NotificationNameTitle", "VillagerDied_10", "A villager died of sickness"),
                ("NotificationNameTitle", "VillagerDied_2", "A villager starved"), ("NotificationNameDescription", "CaravanArrived_0", "Traders wait at the market."));
            // Managers a caller has already built are kept, so this helper can be called on a
            // scene that is partly set up.
            if (LoadingManager.instance == null)
                scene.Loading();
            if (GameManager.instance == null)
                scene.Game();
            if (UIManager.instance == null)
                scene.UI();
            GameObject prefab = scene.Prefab<UINotificationScrollItem>();
            // The scroll item prefab is written into the manager's notificationUIPrefab field
            // inside the Add callback.
            NotificationManager manager = scene.Add<NotificationManager>(m => SocietyTestScene.Set(m, "notificationUIPrefab", prefab));
            // The definitions are assets under Resources in the game; here they are made in code.
            var definitions = SocietyTestScene.Get<Dictionary<NotificationName, NotificationDefinition>>(manager, "notificationDefinitions");
            // CaravanArrived and VillagerDied are always defined; callers add further names
            // through more.
            foreach (NotificationName name in new[] { NotificationName.CaravanArrived, NotificationName.VillagerDied }.Concat(more))
            {
                var definition = ScriptableObject.CreateInstance<NotificationDefinition>();
                definition.name = name.ToString();
                // Only VillagerDied stacks by context, so deaths of one cause share one item while
                // CaravanArrived does not stack.
                definition.stacksByContext = name == NotificationName.VillagerDied;
                // Unity calls OnValidate only in the editor, so it is invoked by hand on
                // definitions made in code.
                definition.OnValidate();
                definitions[name] = definition;
            }
            return manager;
        }

        /// <summary>
        /// Items are read in child order; callers sort the titles where order is not part of the
        /// check.
        /// </summary>
        internal static List<string> Titles(NotificationManager manager) => manager.notificationUIContent.GetComponentsInChildren<UINotificationScrollItem>()
            .Select(item => SocietyTestScene.Get<TMP_Text>(item, "labelField").text).ToList();

        [Fact]
        public void NotificationIsPostedWithItsTextAndClearedByTheClearAllButton()
        {
            using var scene = new SocietyTestScene();
            NotificationManager manager = Notifications(scene);

            manager.TriggerNotification(NotificationName.CaravanArrived);

            UINotificationScrollItem item = manager.notificationUIContent.GetComponentInChildren<UINotificationScrollItem>();
            Assert.Equal("A caravan arrived", SocietyTestScene.Get<TMP_Text>(item, "labelField").text);
            Assert.Equal("Traders wait at the market.", SocietyTestScene.Get<TMP_Text>(item, "contentTextField").text);
            // A posted notification is also kept in the save data, once.
            Assert.Single(((NotificationManagerSaveData)manager.Serialize()).inGameNotificationSaveData);

            // The button is added to the scene and its click handler is called directly.
            scene.Add<ClearAllNotificationsButton>().OnButtonClick();

            Assert.Empty(Titles(manager));
            Assert.Empty(((NotificationManagerSaveData)manager.Serialize()).inGameNotificationSaveData);
        }

        [Fact]
        public void DeathsOfOneCauseStackIntoOneNotificationAndTipsShowOnce()
        {
            using var scene = new SocietyTestScene();
            NotificationManager manager = Notifications(scene);
            var sickness = new DeathNotificationContextData { lastDamageType = AIAgentDamageType.Sickness };

            manager.TriggerNotification(NotificationName.VillagerDied, contextData: sickness);
            manager.TriggerNotification(NotificationName.VillagerDied, contextData: new DeathNotificationContextData { lastDamageType = AIAgentDamageType.Sickness });
            // Three deaths give two items: the two Sickness deaths stack and the Hunger death has
            // its own.
            manager.TriggerNotification(NotificationName.VillagerDied, contextData: new DeathNotificationContextData { lastDamageType = AIAgentDamageType.Hunger });
            Assert.Equal(new[] { "A villager died of sickness", "A villager starved" }, Titles(manager).OrderBy(t => t));

            // A tutorial tip is shown once however often it is raised.
            manager.TriggerTutorialTip(TutorialTipTrigger.TaxPaymentDay);
            manager.TriggerTutorialTip(TutorialTipTrigger.TaxPaymentDay);
            Assert.Single(Titles(manager), t => t == "Taxes are due");

            // No notification is shown in the main menu.
            SocietyTestScene.Set(LoadingManager.instance, "isInMainMenu", true);
            manager.TriggerNotification(NotificationName.CaravanArrived);
            // Three means the two death items plus the tip; the caravan was not added.
            Assert.Equal(3, Titles(manager).Count);
        }

        [Fact]
        public void AShownTipStaysWhenAFirstDeathIsPosted()
        {
            using var scene = new SocietyTestScene();
            NotificationManager manager = Notifications(scene);

            manager.TriggerTutorialTip(TutorialTipTrigger.TaxPaymentDay);
            manager.TriggerNotification(NotificationName.VillagerDied, contextData: new DeathNotificationContextData { lastDamageType = AIAgentDamageType.Sickness });
            // Sorted, "A villager died of sickness" comes before "Taxes are due", so both items
            // are present.
            Assert.Equal(new[] { "A villager died of sickness", "Taxes are due" }, Titles(manager).OrderBy(t => t));
        }
    }
}
