/*
 * Models tutorial goal groups: each PlayerGoalsGroup owns a list of PlayerGoal objects, listens to
 * their completion events, and once every goal is done deactivates them and activates the chained
 * next group or, at the end of the chain, shows the congratulation dialogue. A group can also
 * spawn a predefined starting family through an accept dialogue. ActivateGoals triggers tutorial
 * tips, the king speech bubble and an optional tutorial sequence before building each goal's list
 * item. PlayerGoal keeps completion state, an optional counter display and its UI item, while
 * subclasses decide when to call CompleteGoal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Arguments handed to NPCManager.GenerateDefinedFamilyBusiness when a group spawns its starting
/// family; extraSkills may be null.
/// </summary>
public class GoalGroupStartingOrganization
{
    public OrganizationTemplateData familySpawnData;
    public NPCProfessionName profession;
    public bool withAnimals;
    public HashSet<Skills.SkillName> extraSkills;

    public GoalGroupStartingOrganization(OrganizationTemplateData familySpawnData, NPCProfessionName profession, bool withAnimals = false, HashSet<Skills.SkillName> extraSkills = null)
    {
        this.familySpawnData = familySpawnData;
        this.profession = profession;
        this.withAnimals = withAnimals;
        this.extraSkills = extraSkills;
    }
}

public class PlayerGoalsGroup
{
    public GoalGroupName groupName;
    public GoalGroupChapterName chapterName;

    List<PlayerGoal> playerGoals;
    GoalGroupStartingOrganization organizationSpawnOnStart;
    List<TutorialTipTrigger> tutorialTipTriggers;
    /// <summary>
    /// Group activated when this one completes; null makes this the last group in the chain.
    /// </summary>
    PlayerGoalsGroup goalGroupToChain;

    GameObject goalsListItemPrefab;
    Transform goalsListItemParentTransform;

    /// <summary>
    /// World time at completion; stays 0 until OnGoalCompletedAction or MarkAsComplete sets it.
    /// </summary>
    uint gameTimeCompleted;
    /// <summary>
    /// Set only through the MarkFamilyAsSpawned callback given to the accept dialogue, so
    /// SpawnFamilyOnStart can run again if that callback never fires.
    /// </summary>
    bool familyOnStartSpawned;
    int kingSpeechPage;
    TutorialSequenceLinkedData sequenceOnStart;

    /// <summary>
    /// Subscribes to every goal's completion event at construction, so a goal completed before
    /// ActivateGoals still triggers the group check.
    /// </summary>
    public PlayerGoalsGroup(GoalGroupName name, GoalGroupChapterName chapterName, List<PlayerGoal> goals, GameObject goalsListItemPrefab, Transform goalsListItemParentTransform, GoalGroupStartingOrganization organizationSpawnOnStart, List<TutorialTipTrigger> tutorialTipTriggers, int kingSpeechPage = 0, TutorialSequenceLinkedData sequenceOnStart = null)
    {
        groupName = name;
        this.chapterName = chapterName;
        this.kingSpeechPage = kingSpeechPage;
        this.sequenceOnStart = sequenceOnStart;
        gameTimeCompleted = 0;
        this.goalsListItemPrefab = goalsListItemPrefab;
        this.goalsListItemParentTransform = goalsListItemParentTransform;
        this.organizationSpawnOnStart = organizationSpawnOnStart;
        this.tutorialTipTriggers = tutorialTipTriggers;

        playerGoals = goals;
        for(int i = 0; i < playerGoals.Count; i++)
        {
            playerGoals[i].goalCompletedEvent.AddListener(OnGoalCompletedAction);
        }
    }

    public List<PlayerGoal> GetGroupGoals()
    {
        return playerGoals;
    }

    public uint GetGameTimeCompleted()
    {
        return gameTimeCompleted;
    }

    public bool GetFamilyOnStartSpawned()
    {
        return familyOnStartSpawned;
    }

    /// <summary>
    /// An empty goal list counts as completed.
    /// </summary>
    public bool IsGroupCompleted()
    {
        foreach(PlayerGoal playerGoal in playerGoals)
        {
            if (!playerGoal.IsCompleted())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Guarded against game over, a missing spawn definition and a repeat spawn; the family is
    /// generated before the dialogue opens, and MarkFamilyAsSpawned is passed as the dialogue's
    /// callback.
    /// </summary>
    public void SpawnFamilyOnStart()
    {
        if(!GameManager.instance.IsGameOver() && organizationSpawnOnStart != null && !familyOnStartSpawned)
        {
            WorldOrganization newWorldOrganization = null;
            newWorldOrganization = NPCManager.instance.GenerateDefinedFamilyBusiness(organizationSpawnOnStart.familySpawnData, organizationSpawnOnStart.profession, organizationSpawnOnStart.withAnimals, organizationSpawnOnStart.extraSkills);

            SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Announcement);
            UIAcceptNewFamily uiAcceptNewFamily = UIManager.instance.InstantiateUIDialogue(UIDialogueName.AcceptNewFamily) as UIAcceptNewFamily;
            uiAcceptNewFamily.Init(newWorldOrganization, true, MarkFamilyAsSpawned);
            uiAcceptNewFamily.Open();
        }

    }

    public void AddGroupToChain(PlayerGoalsGroup groupToChain)
    {
        goalGroupToChain = groupToChain;
    }

    public void ActivateGoals()
    {
        GameManager.instance.activeGoalGroupName = groupName;
        foreach (TutorialTipTrigger tutorialTipTrigger in tutorialTipTriggers)
        {
            NotificationManager.instance.TriggerTutorialTip(tutorialTipTrigger);
        }

        // Passes this group to the speech bubble only while a starting family is still pending,
        // otherwise null.
        UIManager.instance.TriggerKingSpeechBubble(LocalizationManager.GetGoalGroupSpeechText(groupName), kingSpeechPage, organizationSpawnOnStart != null && !familyOnStartSpawned ? this : null);

        if (sequenceOnStart != null)
        {
            //Fade Starting Sequence
            TutorialSequenceManager.instance.ResetLinkedSequence();
            TutorialSequenceManager.instance.StartSequence(sequenceOnStart);
        }

        // Each goal's list item is created before its ActivateGoal runs.
        for (int i = 0; i < playerGoals.Count; i++)
        {
            playerGoals[i].GenerateObjectForActiveGoals(goalsListItemPrefab, goalsListItemParentTransform);
            playerGoals[i].ActivateGoal();
        }
    }

    /// <summary>
    /// Runs on every goal completion but acts only once all goals are done and a UIManager exists.
    /// Example: with three goals, the first two completions return early, and the third deactivates
    /// all goals and advances the chain.
    /// </summary>
    public void OnGoalCompletedAction()
    {
        if(UIManager.instance != null && IsGroupCompleted())
        {
            gameTimeCompleted = GameManager.instance.GetWorldTime();

            for (int i = 0; i < playerGoals.Count; i++)
            {
                playerGoals[i].DeactivateGoal();
            }

            //Show and Close Goals Completed 
            TutorialSequenceManager.instance.ResetLinkedSequence();
            TutorialSequenceManager.instance.StartSequence(null, true);

            if (groupName == GoalGroupName.SpeedupTime)
            {
                UIManager.instance.ToggleUIClock(1);
            }

            // activeGoalGroup is set to the chained group, possibly null, before that group
            // activates.
            GameManager.instance.activeGoalGroup = goalGroupToChain;
            if (goalGroupToChain != null)
            {
                TutorialSequenceManager.instance.CompleteSequence();
                goalGroupToChain.ActivateGoals();
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_GoalComplete);
            }
            else
            {
                GameManager.instance.activeGoalGroupName = GoalGroupName.Undefined;
                SoundManager.instance.sfxSoundGroup.PlayClip(SFXName.Notify_Victory);
                UICongratulationDialogue uiCongratulationDialogue = UIManager.instance.InstantiateUIDialogue(UIDialogueName.CongratulationDialogue) as UICongratulationDialogue;
                uiCongratulationDialogue.Init();
                uiCongratulationDialogue.Open();
                Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.TutorialCompleted, 1);
            }
            GameManager.instance.OnGoalGroupCompleted.Invoke();
        }
    }

    /// <summary>
    /// Each CompleteGoal fires the completion event, so the chain advance happens once, on the last
    /// goal to complete.
    /// </summary>
    public void MarkAsCompleteWhenActive()
    {
        foreach(PlayerGoal playerGoal in playerGoals)
        {
            playerGoal.CompleteGoal();
        }
    }

    /// <summary>
    /// Restores completed state without events, UI updates or chaining; skipped entirely when no
    /// UIManager exists.
    /// </summary>
    public void MarkAsComplete(uint gameTimeCompleted)
    {
        if (UIManager.instance != null)
        {
            this.gameTimeCompleted = gameTimeCompleted;

            foreach (PlayerGoal playerGoal in playerGoals)
            {
                playerGoal.MarkAsCompleted();
            }
        }
    }

    public void MarkFamilyAsSpawned()
    {
        familyOnStartSpawned = true;
    }
}

public abstract class PlayerGoal
{
    public UnityEvent goalCompletedEvent;
    public UnityEvent goalCompletionUndoneEvent;

    /// <summary>
    /// When set, UpdateUIText appends a counter/target suffix to the label.
    /// </summary>
    public bool isCounterType;
    /// <summary>
    /// Controls whether completionTime is written on completion and cleared on undo.
    /// </summary>
    public bool serializeCompletionFlag;

    //serialized
    public uint completionTime;

    protected string uiItemlabelKey;
    protected string uiItemlabelText;
    protected bool completed;
    protected string uiText;
    protected int target;
    protected int counter;
    protected TutorialSequenceLinkedData tutorialSequenceLinkedData;
    protected TutorialChapters chapterName;
    protected int page;
    protected PlayerGoalsListItem uiItem;

    public PlayerGoal(string uiItemLabelKey = null, string uiItemlabelText = null, TutorialSequenceLinkedData tutorialSequenceLinkedData = null, TutorialChapters chapterName = TutorialChapters.Undefined, int page = 0)
    {
        this.chapterName = chapterName;
        this.page = page;
        this.uiItemlabelKey = uiItemLabelKey;
        this.uiItemlabelText = uiItemlabelText;
        this.tutorialSequenceLinkedData = tutorialSequenceLinkedData;
        completed = false;
        goalCompletedEvent = new UnityEvent();
    }

    public abstract void ActivateGoal();
    public abstract void DeactivateGoal();

    public void UpdateUIText()
    {
        // Literal label text takes precedence over the localization key.
        if(uiItemlabelText != null)
        {
            uiText = uiItemlabelText;
        }
        else
        {
            uiText = LocalizationManager.GetUIText(uiItemlabelKey);
        }
        if (isCounterType)
        {
            // The display is clamped to the target: counter 7 with target 5 shows 5/5.
            if(counter > target)
            {
                uiText += " " + target.ToString() + "/" + target.ToString();
            }
            else
            {
                uiText += " " + counter.ToString() + "/" + target.ToString();
            }
        }
        if (uiItem != null)
        {
            uiItem.SetLabel(uiText);
        }
    }

    public bool IsCompleted()
    {
        return completed;
    }

    /// <summary>
    /// completed is set before the event fires, so listeners such as
    /// PlayerGoalsGroup.IsGroupCompleted already see this goal as done; a second call does nothing.
    /// </summary>
    public void CompleteGoal()
    {
        if (!completed)
        {
            if (uiItem != null)
            {
                uiItem.Complete();
            }
            completed = true;
            if (serializeCompletionFlag)
            {
                this.completionTime = GameManager.instance.GetWorldTime();
            }
            goalCompletedEvent.Invoke();

            //tutorial
            if(tutorialSequenceLinkedData != null && TutorialSequenceManager.instance.GetTutorialSequenceData().mainSequence == tutorialSequenceLinkedData.mainSequence)
            {
                TutorialSequenceManager.instance.ResetLinkedSequence();
                TutorialSequenceManager.instance.CompleteSequence();
            }
            
        }
    }

    /// <summary>
    /// Sets the flag only: no event, UI change or completion time.
    /// </summary>
    public void MarkAsCompleted()
    {
        completed = true;
    }

    /// <summary>
    /// Clears completionTime only when it is serialized; no event is fired.
    /// </summary>
    public void UndoCompletion()
    {
        if (completed)
        {
            if (serializeCompletionFlag)
            {
                completionTime = 0;
            }
            if (uiItem != null)
            {
                uiItem.UndoCompletion();
            }
            completed = false;
        }
    }

    /// <summary>
    /// Goals with neither a label key nor label text get no list item. Init takes a linked tutorial
    /// sequence first, then a chapter and page, and otherwise plain text.
    /// </summary>
    public void GenerateObjectForActiveGoals(GameObject goalsListItemPrefab, Transform goalsListItemParentTransform)
    {                
        if(uiItemlabelKey != null || uiItemlabelText != null)
        {
            uiItem = GameObject.Instantiate(goalsListItemPrefab, goalsListItemParentTransform).GetComponent<PlayerGoalsListItem>();
            if (tutorialSequenceLinkedData != null)
            {
                uiItem.Init(uiText, tutorialSequenceLinkedData);
            }
            else if(chapterName != TutorialChapters.Undefined)
            {
                uiItem.Init(uiText, chapterName, page);
            }
            else
            {
                uiItem.Init(uiText);
            }
        }
    }
}
