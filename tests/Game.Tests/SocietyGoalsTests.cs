/*
 * Sets up a tutorial-mode game and builds three goal groups in the intro chapter by hand, each
 * chained to the next. It then checks that triggering the first activates it, and that completing
 * each group's goal by changing the game speed activates the one after. It also checks how
 * IsUnlockedByGoals and IsChapterActiveOrCompleted answer for active versus completed groups, and
 * that outside tutorial mode everything is unlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyGoalsTests
    {
        static GameManager Campaign(SocietyTestScene scene)
        {
            // Adds one localised entry, keyed by the PauseGame group.
            SocietyTestScene.Localise(("GoalGroupNameSpeech", "PauseGame", "Pause the game."));
            scene.Loading();
            scene.UI();
            GameManager game = scene.Game(GameMode.Tutorial);
            // Goal groups are built with this prefab, so it must be set before IntroGoals runs.
            game.goalsListItemPrefab = scene.Prefab<PlayerGoalsListItem>();
            scene.Add<NotificationManager>();
            scene.Add<TutorialSequenceManager>();
            return game;
        }

        /// <summary>The intro's pause and speed-up groups and the one after, chained as SetupGoals chains the campaign.</summary>
        static void IntroGoals(GameManager game)
        {
            game.goalGroupLibrary = new Dictionary<GoalGroupName, PlayerGoalsGroup>();
            game.orderedGoalGroupCollection = new List<PlayerGoalsGroup>();
            game.chapterGoalsLibrary = new Dictionary<GoalGroupChapterName, List<PlayerGoalsGroup>> { { GoalGroupChapterName.Intro, new List<PlayerGoalsGroup>() } };
            // OpenZones is given a pause goal; the test only checks that this third group becomes
            // active.
            var goals = new (GoalGroupName, PlayerGoal)[] { (GoalGroupName.PauseGame, new PGPauseGame()), (GoalGroupName.SpeedupTime, new PGSpeedupTime()), (GoalGroupName.OpenZones, new PGPauseGame()) };
            foreach (var (name, goal) in goals)
            {
                var group = new PlayerGoalsGroup(name, GoalGroupChapterName.Intro, new List<PlayerGoal> { goal }, game.goalsListItemPrefab,
                    UIManager.instance.GetGoalsListTransform(), null, new List<TutorialTipTrigger>());
                game.goalGroupLibrary.Add(name, group);
                game.orderedGoalGroupCollection.Add(group);
                game.chapterGoalsLibrary[GoalGroupChapterName.Intro].Add(group);
            }
            // Chains each group to the one after it; the last group has no successor.
            for (int i = 0; i < game.orderedGoalGroupCollection.Count - 1; i++)
                game.orderedGoalGroupCollection[i].AddGroupToChain(game.orderedGoalGroupCollection[i + 1]);
        }

        [Fact]
        public void CampaignGoalsActivateInOrderAndCompletingOneStartsTheNext()
        {
            using var scene = new SocietyTestScene();
            GameManager game = Campaign(scene);
            IntroGoals(game);

            game.TriggerFirstGoalGroup();
            Assert.True(game.IsGoalGroupActive(GoalGroupName.PauseGame));
            // With true, an active group counts as unlocked, and with false it does not;
            // SpeedupTime, not yet active, is locked even with true.
            Assert.True(game.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.PauseGame, true));
            Assert.False(game.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.PauseGame, false));
            Assert.False(game.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.SpeedupTime, true));

            // The player pauses, then speeds the game up: each goal completes its group.
            game.SetGameSpeedLvl(0);
            // Pausing at speed 0 completes the pause goal, so the next group is active and
            // PauseGame now counts as unlocked with false too.
            Assert.True(game.IsGoalGroupActive(GoalGroupName.SpeedupTime));
            Assert.True(game.IsUnlockedByGoals(GoalGroupChapterName.Undefined, GoalGroupName.PauseGame, false));
            game.SetGameSpeedLvl(1);
            // Speed 1 leaves the speed-up goal unfinished; speed 3 completes it.
            Assert.True(game.IsGoalGroupActive(GoalGroupName.SpeedupTime));
            game.SetGameSpeedLvl(3);
            Assert.True(game.IsGoalGroupActive(GoalGroupName.OpenZones));
            // OpenZones is still active, so the chapter does not count with true but does with
            // false.
            Assert.False(game.IsChapterActiveOrCompleted(GoalGroupChapterName.Intro, true));
            Assert.True(game.IsChapterActiveOrCompleted(GoalGroupChapterName.Intro, false));

            // Outside the campaign everything is unlocked.
            game.gameMode = GameMode.Standard;
            Assert.True(game.IsUnlockedByGoals(GoalGroupChapterName.Criminality, GoalGroupName.SendSoldierToWar, false));
        }
    }
}
