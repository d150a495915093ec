/*
 * Runs one character's goal-driven behaviour. Goals are ranked by priority, a GOAP planner turns
 * the chosen goal into a list of activity steps, and a coroutine state machine carries out each
 * step: it picks targets, reserves resources and access points, walks a path and runs the
 * activity. PickGoal runs without end on the host MonoBehaviour and starts ExecutePlan coroutines.
 * The two coordinate only through shared flags such as interruptCurrentPlan, resetGoalQueue and
 * resetPlanningGoal. Movement is advanced separately by UpdateAgentMovement, which consumes the
 * path FollowPath installs and clears the walking flag FollowPath waits on. Saved games are
 * restored in three ordered phases (LoadSaveData, BindSaveData, AfterLoadingFinished), and a
 * combat layer of HP, fainting, fighting targets and combat states runs beside the planner and
 * interrupts its plans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;
using UnityEngine.Events;
using Math = System.Math;
using Random = UnityEngine.Random;

/// <summary>
/// A plain C# object rather than a component. Coroutines are started on the MonoBehaviour handed to
/// the constructor, and transform is that host's transform, which the walking code moves directly.
/// </summary>
public class AIAgent : ISerializable, IAIResourceFlowTarget
{
	/// <summary>
	/// Built with this agent in the constructor. AddActivity and RemoveActivity keep its activity
	/// set in step with availableActivities, so planned steps only use activities this agent has.
	/// </summary>
	private GOAPPlanner GOAPPlannerScript;
	/// <summary>
	/// Keyed by GetActivityFullName. After loading, plan steps look up their activity here by
	/// activityNameID, and a missing key invalidates the step.
	/// </summary>
	public Dictionary<string, AIActivity> availableActivities;
	/// <summary>
	/// Keyed by GetGoalName. AddGoal ignores a second goal with the same name, and save data refers
	/// to goals by this name.
	/// </summary>
	public Dictionary<string, AIGoal> availableGoals;
	/// <summary>
	/// Named boolean world-state flags. ApplyActivityStateEffects and StopDraggingObject only
	/// overwrite keys that already exist; AddState is the only method here that creates new keys.
	/// </summary>
	private Dictionary<string, bool> NPCAIStates;
	/// <summary>
	/// Set by InterruptCurrentPlan while a goal runs. ExecutePlanSteps turns it into EndState at
	/// the top of its loop, and ExecutePlan clears it only after all cleanup. PickGoal waits on it
	/// before starting the next plan.
	/// </summary>
	private bool interruptCurrentPlan;
	/// <summary>
	/// Read by UpdateWalking, which stops the agent at the next cell centre it reaches rather than
	/// mid-cell, and also raised by PathfinderHasChanged when the current path may no longer exist.
	/// </summary>
	public bool interruptCurrentPath;
	/// <summary>
	/// Rebuilt from scratch on every pass of PickGoal; AIGoalQueueItem's CompareTo puts higher
	/// priorities first.
	/// </summary>
	private PriorityQueue<AIGoalQueueItem> goalQueue;
	/// <summary>
	/// lastGoal is set after every plan ends, while lastGoalIfSuccessful becomes null when that
	/// plan failed.
	/// </summary>
	public AIGoal currentGoal, lastGoalIfSuccessful, lastGoal;
	/// <summary>
	/// Remaining steps of the running plan. SelectPlanStep removes the head as each step starts, so
	/// an empty list at the end means every step was started.
	/// </summary>
	public List<ActivityPlanStep> CAPlan;
	public ActivityPlanStep CAPlanStep;
	/// <summary>
	/// Candidate targets for the current step. SelectActivityTarget consumes them from the front,
	/// and OnTargetableRemoved removes any that disappear.
	/// </summary>
	private List<IAITargetable> CATargetList;
	/// <summary>
	/// Amounts produced so far for the current step. ProcessProduction, ProcessTransaction and
	/// MarkAsTransacted add to it, and ExecuteActivity compares it with CAPlanStep.production to
	/// decide whether the step is finished.
	/// </summary>
	private Dictionary<ResourceName, int> CAStepProduction;
	/// <summary>
	/// Reserved with ReserveAsTarget when chosen. Every path that drops it calls FreeAsTarget(this)
	/// first so the target can be used by others.
	/// </summary>
	private IAITargetable CATarget;
	/// <summary>
	/// Either the ticket of a planning-time contract for CATarget, or a fresh reservation from the
	/// agent's or the target's inventory. TryFreeReservedResources frees only the second kind.
	/// </summary>
	public ResourceTicket CAExecutionCostTicket;
	/// <summary>
	/// The cost reserved for the current target, exposed by GetReservedResources. It is cleared
	/// whenever the target is dropped so the two never disagree.
	/// </summary>
	private Dictionary<ResourceName, int> CAExecutionCostReserved;
	/// <summary>
	/// Candidate access points for CATarget; SelectAccessPoint consumes them from the front.
	/// </summary>
	private List<AccessPoint> CATargetAccessPointList;
	/// <summary>
	/// Reserved only when the step's activity IsReservingAccessPoints for the target; each release
	/// path repeats that test before calling Free.
	/// </summary>
	private AccessPoint CAAccessPoint;
	/// <summary>
	/// Set by FollowPath and cleared by UpdateWalking at the path end or on an interrupt;
	/// FollowPath yields until it drops.
	/// </summary>
	private bool walking;
	/// <summary>
	/// Base factor in GetStaticMovementSpeedMultiplier, set through SetWalkingSpeed.
	/// </summary>
	private float agentWalkingSpeed = 1;
	public Vector3 targetWalkingToPosition;
	/// <summary>
	/// The structure or location the agent is inside. occupiedTargetableAccessPoint records the
	/// cell it entered from, and LeaveTargetable puts the agent back there.
	/// </summary>
	public IAITargetable occupiedTargetable;
	private AccessPoint occupiedTargetableAccessPoint;
	/// <summary>
	/// Current speed relative to the standard movement speed. It is reset to 1 at each movement
	/// update and copied onto a dragged agent so both move alike.
	/// </summary>
	public float finalWalkingSpeedModifier;
	/// <summary>
	/// Together with curentPathMapKey, identifies the current path in the pathfinder's cache, so
	/// PathfinderHasChanged can test whether it survived a partial rebuild.
	/// </summary>
	private Vector2Int currentPathKey = Vector2Int.zero;
	private Tuple<PathfindingMapType, int> curentPathMapKey;
	private List<Vector3Int> currentPath;
	/// <summary>
	/// Saved as an int. IsAICompatible checks it against which CA fields are filled when a game is
	/// loaded.
	/// </summary>
	private ExecutePlanFSMState currentExecutePlanState;
	public Vector3Int posInGrid;
	public IAIAgentType AIAgentType;
	/// <summary>
	/// reservedPartner is the agent this one has reserved; reservedByPartner is the agent that
	/// reserved this one. ReserveAsPartner and FreeAsPartner keep the two links mirrored between
	/// both agents.
	/// </summary>
	public AIAgent reservedPartner;
	public AIAgent reservedByPartner;
	/// <summary>
	/// Set by ReserveAsPlanPartner. While set, TestCooperativePriority refuses offers from any
	/// other agent.
	/// </summary>
	public AIAgent plannedCoopReserver;
	/// <summary>
	/// Priority offered by the reserving partner; -1 means none. TestCooperativePriority accepts a
	/// new offer only if it is strictly higher, and PickGoal resets it to -1 on each queue rebuild.
	/// </summary>
	public float nextPartnerReservedPriority;
	/// <summary>
	/// Makes PickGoal stop walking the current queue and rebuild it. Partner changes, combat state
	/// changes and penalty removal all set it.
	/// </summary>
	private bool resetGoalQueue;
	public bool startedExecuteActivity;
	public Dictionary<Needs.AgentNeedName, Needs.AgentNeed> needs;
	public DebugGUI debugGUI;
	/// <summary>
	/// Once set, the agent stops: PickGoal calls OnShutdown the next time it holds a plan, and
	/// ExecuteActivity ends the plan after the activity returns.
	/// </summary>
	private bool isShuttingDown = false;
	/// <summary>
	/// A reset requested while running. PickGoal performs it once no plan is being interrupted, and
	/// it is saved so a pending reset survives a reload.
	/// </summary>
	private bool resetGoalAndActivitiesTriggered = false;
	/// <summary>
	/// Set by event handlers when a plan waiting in planningPlan refers to something that was
	/// removed. PickGoal then discards that plan instead of starting it.
	/// </summary>
	private bool resetPlanningGoal = false;
	/// <summary>
	/// draggedObject is the main dragged item and drives NPC states; secondaryDraggedVisualObject
	/// only follows the agent's movement and slows it through the cart speed penalty.
	/// </summary>
	public IAIDraggable draggedObject, secondaryDraggedVisualObject;
	public ProgressBar progressBar;
	private bool isRunning;
	/// <summary>
	/// Raised when a contract's ticket is adopted as the execution cost, and the removed event when
	/// such a ticket is spent or released, so listeners can track contracted amounts.
	/// </summary>
	public OnResourceChangeDictEvent executionTicketAddedEvent;
	public OnResourceChangeDictEvent executionTicketRemovedEvent;
	public AudioPlayer audioPlayer;
	public UnityEvent OnDraggableChanged;
	/// <summary>
	/// Why the last target or access point was rejected. FailedByReservation reads it to decide
	/// whether a failure is worth reporting as unreachable.
	/// </summary>
	public TargetAccessStatus lastTestedTargetStatus = TargetAccessStatus.Default;

	//Planning
	public List<ActivityPlanStep> planningPlan;
	/// <summary>
	/// While PickGoal waits for the previous plan to finish, the new goal and its steps wait here.
	/// EvaluateGoalPriority and TestCooperativePriority treat this goal as already reserved, and
	/// removal handlers search planningPlan.
	/// </summary>
	public AIGoalQueueItem planningGoal;
	/// <summary>
	/// The contracts of a plan step that failed to bind on load. With CAPlanStep gone,
	/// TryFreeReservedResources uses them to tell a contract ticket from one this agent owns.
	/// </summary>
	private Dictionary<IAITargetable, GroundResourceContract> contractsOnFailedBinding;
	/// <summary>
	/// World time at which PickGoal reserved the current goal; AllowedCurrentGoalBonus measures
	/// time-based bonuses from it.
	/// </summary>
	private uint reservedGoalTimestamp;
	/// <summary>
	/// Index of the next node in currentPath; the node being walked to is currentPath[pathCount -
	/// 1].
	/// </summary>
	private int pathCount;
	/// <summary>
	/// Compared in OnHourTick with the stable-temperature threshold; below its negative value, new
	/// sickness gets a larger duration multiplier.
	/// </summary>
	public float bodyTemperature;

	private MonoBehaviour coroutineMonoBehaviour;
	public Transform transform;

	private AgentType agentType;

	/// <summary>
	/// Steps of ExecutePlanSteps in the order a successful step visits them. Values are saved as
	/// ints, so their numbering is part of the save format.
	/// </summary>
	private enum ExecutePlanFSMState
	{
		None = 0,
		SelectStep,
		GetStepTargets,
		SelectTarget,
		SelectAccessPoint,
		GoToAccessPoint,
		ExecuteActivity,
		EndState,
	}

	// Execute Activity
	private bool currentTargetableRemoved = false;
	/// <summary>
	/// isConsumingResourceTicket and isExecutingGoalSpecificLogic mark spans in which a removal of
	/// CATarget must not interrupt the plan. OnTargetableRemoved sets removeConsumedTarget instead,
	/// and the running method frees the target when it finishes.
	/// </summary>
	private bool isConsumingResourceTicket = false;
	private bool isExecutingGoalSpecificLogic = false;
	private bool removeConsumedTarget = false;

	// Fighting
	private bool penalizeNextAttack;
	/// <summary>
	/// When false, a blow that would kill is reduced most of the time so that the target faints
	/// instead; see PerformMelee and FireArrow.
	/// </summary>
	private bool intentionToKillFightingTarget;
	private AIAgent fightingTarget;
	/// <summary>
	/// Agents whose fightingTarget is this agent. SetFightingTarget adds to it and
	/// RemoveFightingTarget removes from it on the target's side.
	/// </summary>
	private List<AIAgent> focusedUsFighters;
	public bool isFainted;
	/// <summary>
	/// Recorded by ReceiveDamage before HP changes, so it names the cause of a faint or of a
	/// shutdown.
	/// </summary>
	public AIAgentDamageType lastDamageType;
	public float maxHP;
	public float HP;
	/// <summary>
	/// While set, GoToAccessPoint drops each access point instead of walking to it.
	/// </summary>
	private bool immobilized;
	private bool isMovingToFightingTargetMeetup;
	private FightingStateBase currentFightingState;
	/// <summary>
	/// Sorted by weight in InitializeFighting; UpdateAgentFighting enters the first one in that
	/// order that is valid and can be entered. The dictionary indexes the same objects by state
	/// name for saving.
	/// </summary>
	private List<FightingStateBase> availableFightingStates;
	private Dictionary<string, FightingStateBase> availableFightingStatesDict;
	/// <summary>
	/// SetCombatState accepts only these three values and throws on any other.
	/// </summary>
	public enum CombatState
	{
		None,
		Fighting,
		Fleeing,
	}

	public CombatState combatState;
	public uint startedCombatTimestamp;
	public uint stopFightingTimestamp;
	public uint stopFleeTimestamp;
	public uint startFleeingTimestamp;
	/// <summary>
	/// Agents near a combat this agent may flee from or fight. OnCombatInArea adds fight-worthy
	/// agents to both sets, and UpdateOutOfRangeNearbyAgents prunes them by distance.
	/// </summary>
	private HashSet<AIAgent> fleeWorthyNearbyAgents;
	private HashSet<AIAgent> fightWorthyNearbyAgents;

	/// <summary>
	/// Casts the view returned by the agent type to the concrete Inventory, so the agent type must
	/// return one.
	/// </summary>
	public Inventory inventory => (Inventory)AIAgentType.GetInventory();

	/// <summary>
	/// Pairs a goal with its computed priority for the goal queue.
	/// </summary>
	public class AIGoalQueueItem : IComparable<AIGoalQueueItem>
	{
		public AIGoal goal;
		public float p;

		public AIGoalQueueItem(float p, AIGoal goal)
		{
			this.p = p;
			this.goal = goal;
		}

		/// <summary>
		/// Reversed comparison, so higher p sorts first: p 5 against p 3 returns -1. Equal
		/// priorities compare as 0, which leaves their order to the queue.
		/// </summary>
		public int CompareTo(AIGoalQueueItem b)
		{
			if (p < b.p)
			{
				return 1;
			}
			else if (p > b.p)
			{
				return -1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Stores the collaborators and creates empty collections. needs is not set here and must be
	/// assigned before Serialize or the load methods run. InitializeFighting runs last and fills
	/// the fighting sets and states.
	/// </summary>
	public AIAgent(MonoBehaviour monoBehaviour, Transform transform, AudioPlayer audioPlayer, DebugGUI debugGUI, ProgressBar progressBar,
		AgentType agentType)
	{
		this.agentType = agentType;
		this.progressBar = progressBar;
		this.audioPlayer = audioPlayer;
		this.debugGUI = debugGUI;
		coroutineMonoBehaviour = monoBehaviour;
		this.transform = transform;
		OnDraggableChanged = new UnityEvent();
		GOAPPlannerScript = new GOAPPlanner(this);
		availableActivities = new Dictionary<string, AIActivity>();
		NPCAIStates = new Dictionary<string, bool>();
		goalQueue = new PriorityQueue<AIGoalQueueItem>();
		posInGrid = Vector3Int.zero;
		availableGoals = new Dictionary<string, AIGoal>();
		CAExecutionCostReserved = new Dictionary<ResourceName, int>();
		isShuttingDown = false;
		nextPartnerReservedPriority = -1;
		resetGoalQueue = false;
		startedExecuteActivity = false;
		isRunning = false;
		executionTicketAddedEvent = new OnResourceChangeDictEvent();
		executionTicketRemovedEvent = new OnResourceChangeDictEvent();
		focusedUsFighters = new List<AIAgent>();

		if (GOAPPlannerScript == null)
		{
			throw new Exception("NPC must have GOAPPlanner attached");
		}

		InitializeFighting();
	}

	/// <summary>
	/// Writes plain values directly and refers to other objects by ID. Activities and goals go into
	/// parallel name, type and data arrays indexed alike. Goals are stored as a name plus a zone or
	/// family ID, with -1 for none. Plan steps and tickets use numeric database IDs, and access
	/// points use grid positions.
	/// </summary>
	public ISerializableItem Serialize()
	{
		AIAgentSaveData saveData = new AIAgentSaveData();

		if (occupiedTargetable != null)
		{
			saveData.isOccupyingTargetable = true;
			saveData.occupiedTargetableID = occupiedTargetable.GetID();
			// Only the grid position is stored; BindSaveData reads the access point back from that
			// map cell.
			saveData.occupiedTargetableAccessPoint = occupiedTargetableAccessPoint.PosInGrid;
		}
		else
		{
			saveData.isOccupyingTargetable = false;
		}
		
		saveData.positionInGrid = posInGrid;
		saveData.transformPosition = transform.position;
		saveData.isShuttingDown = isShuttingDown;
		saveData.resetGoalAndActivitiesTriggered = resetGoalAndActivitiesTriggered;

		saveData.availableActivityNames = new string[availableActivities.Count];
		saveData.availableActivitiesTypes = new string[availableActivities.Count];
		saveData.availableActivitiesData = new AIActivitySaveData[availableActivities.Count];

		int i = 0;
		foreach (KeyValuePair<string, AIActivity> keyValuePair in availableActivities)
		{
			saveData.availableActivityNames[i] = keyValuePair.Key;
			saveData.availableActivitiesTypes[i] = keyValuePair.Value.GetType().ToString();
			saveData.availableActivitiesData[i] = (AIActivitySaveData) keyValuePair.Value.Serialize();
			i++;
		}

		saveData.availableGoalNames = new string[availableGoals.Count];
		saveData.availableGoalsTypes = new string[availableGoals.Count];
		saveData.availableGoalsData = new AIGoalSaveData[availableGoals.Count];

		i = 0;
		foreach (KeyValuePair<string, AIGoal> keyValuePair in availableGoals)
		{
			saveData.availableGoalNames[i] = keyValuePair.Key;
			saveData.availableGoalsTypes[i] = keyValuePair.Value.GetType().ToString();
			saveData.availableGoalsData[i] = (AIGoalSaveData) keyValuePair.Value.Serialize();
			i++;
		}

		// An empty state set is saved as null arrays, which LoadSaveData skips.
		if (NPCAIStates.Count > 0)
		{
			saveData.NPCAIStatesNames = new string[NPCAIStates.Count];
			saveData.NPCAIStatesValues = new bool[NPCAIStates.Count];

			i = 0;
			foreach (KeyValuePair<string, bool> keyValuePair in NPCAIStates)
			{
				saveData.NPCAIStatesNames[i] = keyValuePair.Key;
				saveData.NPCAIStatesValues[i] = keyValuePair.Value;
				i++;
			}
		}
		else
		{
			saveData.NPCAIStatesNames = null;
			saveData.NPCAIStatesValues = null;
		}

		if (currentGoal != null)
		{
			saveData.currentGoalNameID = currentGoal.GetGoalName();

			// A zone or family goal is not in availableGoals, so BindSaveData must find it again
			// in the zone's or organization's goal list; these IDs tell it where to look.
			if (currentGoal.IsZoneGoal())
			{
				saveData.currentGoalZoneID = currentGoal.GetZone().GetNumID();
			}
			else
			{
				saveData.currentGoalZoneID = -1;
			}
			
			if (currentGoal.IsFamilyGoal())
			{
				saveData.currentGoalFamilyID = currentGoal.GetOrganization().GetNumID();
			}
			else
			{
				saveData.currentGoalFamilyID = -1;
			}
		}
		else
		{
			saveData.currentGoalNameID = null;
			saveData.currentGoalZoneID = -1;
		}
		
		if (lastGoalIfSuccessful != null)
		{
			saveData.lastSuccessfulGoalNameID = lastGoalIfSuccessful.GetGoalName();

			if (lastGoalIfSuccessful.IsZoneGoal())
			{
				saveData.lastSuccessfulGoalZoneID = lastGoalIfSuccessful.GetZone().GetNumID();
			}
			else
			{
				saveData.lastSuccessfulGoalZoneID = -1;
			}
			
			if (lastGoalIfSuccessful.IsFamilyGoal())
			{
				saveData.lastSuccessfulGoalFamilyID = lastGoalIfSuccessful.GetOrganization().GetNumID();
			}
			else
			{
				saveData.lastSuccessfulGoalFamilyID = -1;
			}
		}

		if (lastGoal != null)
		{
			saveData.lastGoalNameID = lastGoal.GetGoalName();

			if (lastGoal.IsZoneGoal())
			{
				saveData.lastGoalZoneID = lastGoal.GetZone().GetNumID();
			}
			else
			{
				saveData.lastGoalZoneID = -1;
			}
			
			if (lastGoal.IsFamilyGoal())
			{
				saveData.lastGoalFamilyID = lastGoal.GetOrganization().GetNumID();
			}
			else
			{
				saveData.lastGoalFamilyID = -1;
			}
		}

		// Holds only the steps not yet started; the running step is saved separately in
		// CAPlanStep.
		if (CAPlan != null)
		{
			saveData.CAPlan = new int[CAPlan.Count];

			for (i = 0; i < CAPlan.Count; i++)
			{
				saveData.CAPlan[i] = CAPlan[i].GetNumID();
			}
		}
		else
		{
			saveData.CAPlan = null;
		}
		
		if (CAPlanStep != null)
		{
			saveData.CAPlanStep = CAPlanStep.GetNumID();
		}
		else
		{
			saveData.CAPlanStep = -1;
		}
		
		if (CATargetList != null)
		{
			saveData.CATargetListIDs = new string[CATargetList.Count];

			for (i = 0; i < CATargetList.Count; i++)
			{
				saveData.CATargetListIDs[i] = CATargetList[i].GetID();
			}
		}
		else
		{
			saveData.CATargetListIDs = null;
		}
		
		if (CATarget != null)
		{
			saveData.CATargetID = CATarget.GetID();
		}
		else
		{
			saveData.CATargetID = null;
		}

		if (CAStepProduction != null)
		{
			saveData.CAStepProductionKeys = new int[CAStepProduction.Count];
			saveData.CAStepProductionValues = new int[CAStepProduction.Count];

			i = 0;
			foreach (KeyValuePair<ResourceName, int> keyValuePair in CAStepProduction)
			{
				saveData.CAStepProductionKeys[i] = (int) keyValuePair.Key;
				saveData.CAStepProductionValues[i] = keyValuePair.Value;
				i++;
			}
		}
		else
		{
			saveData.CAStepProductionKeys = null;
			saveData.CAStepProductionValues = null;
		}

		if (CAExecutionCostTicket != null)
		{
			saveData.CAExecutionCostResourceTicketID = CAExecutionCostTicket.GetNumID();
		}
		else
		{
			saveData.CAExecutionCostResourceTicketID = -1;
		}
		
		saveData.CAExecutionCostReservedResourceID = new int[CAExecutionCostReserved.Count];
		saveData.CAExecutionCostReservedResourceAmount = new int[CAExecutionCostReserved.Count];

		i = 0;
		foreach (KeyValuePair<ResourceName, int> keyValuePair in CAExecutionCostReserved)
		{
			saveData.CAExecutionCostReservedResourceID[i] = (int) keyValuePair.Key;
			saveData.CAExecutionCostReservedResourceAmount[i] = keyValuePair.Value;
			i++;
		}

		if (CATargetAccessPointList != null)
		{
			saveData.CATargetAccessPointList = new Vector3Int[CATargetAccessPointList.Count];

			for (i = 0; i < CATargetAccessPointList.Count; i++)
			{
				saveData.CATargetAccessPointList[i] = CATargetAccessPointList[i].PosInGrid;
			}
		}
		else
		{
			saveData.CATargetAccessPointList = null;
		}
		
		if (CAAccessPoint != null)
		{
			saveData.hasAccessPoint = true;
			saveData.CAAccessPoint = CAAccessPoint.PosInGrid;
		}
		else
		{
			saveData.hasAccessPoint = false;
		}

		saveData.currentExecutePlanState = (int) currentExecutePlanState;

		saveData.needs = new List<Needs.AgentNeedSaveData>();
		foreach (var needPair in needs)
		{
			saveData.needs.Add((Needs.AgentNeedSaveData) needPair.Value.Serialize());
		}

		if (draggedObject != null)
		{
			saveData.draggableID = draggedObject.GetID();
		}
		else
		{
			saveData.draggableID = null;
		}
		
		if (secondaryDraggedVisualObject != null)
		{
			saveData.secondaryDraggableVisualID = secondaryDraggedVisualObject.GetID();
		}
		else
		{
			saveData.secondaryDraggableVisualID = null;
		}

		if (reservedPartner != null)
		{
			saveData.reservedPartnerID = reservedPartner.AIAgentType.GetID();
		}
		else
		{
			saveData.reservedPartnerID = null;
		}

		if (reservedByPartner != null)
		{
			saveData.reservingPartnerID = reservedByPartner.AIAgentType.GetID();
		}
		else
		{
			saveData.reservingPartnerID = null;
		}

		if (plannedCoopReserver != null)
		{
			saveData.plannedCoopReserverID = plannedCoopReserver.AIAgentType.GetID();
		}
		else
		{
			saveData.plannedCoopReserverID = null;
		}

		saveData.nextPartnerReservedPriority = nextPartnerReservedPriority;
		saveData.bodyTemperature = this.bodyTemperature;

		// Saved for completeness, but AfterLoadingFinished releases and discards a restored
		// planningPlan, so planning restarts after a load.
		if (planningPlan != null)
		{
			saveData.planningPlan = new List<int>();

			foreach (ActivityPlanStep activityPlanStep in planningPlan)
			{
				saveData.planningPlan.Add(activityPlanStep.GetNumID());
			}
		}

		saveData.reservedGoalTimestamp = reservedGoalTimestamp;
		saveData.agentFightingSaveData = FightingOnSerialize();
		
		return saveData;
	}

	/// <summary>
	/// First load phase: restores values that need no other object to exist yet. It finishes before
	/// its first yield, so callers can run it with a single MoveNext.
	/// </summary>
	public IEnumerator LoadSaveData(ISerializableItem _saveData)
	{
		AIAgentSaveData saveData = (AIAgentSaveData) _saveData;

		posInGrid = saveData.positionInGrid;
		transform.position = saveData.transformPosition;

		isShuttingDown = saveData.isShuttingDown;
		resetGoalAndActivitiesTriggered = saveData.resetGoalAndActivitiesTriggered;

		if (saveData.NPCAIStatesNames != null)
		{
			for (int i = 0; i < saveData.NPCAIStatesNames.Length; i++)
			{
				string name = saveData.NPCAIStatesNames[i];
				// Names pass through ValidateAIStateName before lookup. Existing keys are
				// overwritten and unknown ones are added.
				name = VersionPatchUtilities.ValidateAIStateName(name);
				
				if (NPCAIStates.ContainsKey(name))
				{
					NPCAIStates[name] = saveData.NPCAIStatesValues[i];
				}
				else
				{
					NPCAIStates.Add(name, saveData.NPCAIStatesValues[i]);
				}
			}
		}

		if (saveData.CAStepProductionKeys != null)
		{
			CAStepProduction = new Dictionary<ResourceName, int>();

			for (int i = 0; i < saveData.CAStepProductionKeys.Length; i++)
			{
				CAStepProduction.Add((ResourceName) saveData.CAStepProductionKeys[i], saveData.CAStepProductionValues[i]);
			}
		}
		else
		{
			CAStepProduction = null;
		}

		// Uses Add, so CAExecutionCostReserved must still be empty, as the constructor leaves it;
		// a repeated resource key would throw.
		for (int i = 0; i < saveData.CAExecutionCostReservedResourceID.Length; i++)
		{
			CAExecutionCostReserved.Add((ResourceName) saveData.CAExecutionCostReservedResourceID[i], saveData.CAExecutionCostReservedResourceAmount[i]);
		}

		currentExecutePlanState = (ExecutePlanFSMState) saveData.currentExecutePlanState;

		foreach (Needs.AgentNeedSaveData needSave in saveData.needs)
		{
			Needs.AgentNeedName needName = (Needs.AgentNeedName) needSave.needName;

			if (needs.ContainsKey(needName))
			{
				// A single MoveNext only runs the need's loader up to its first yield. A need not
				// created by the agent type is rebuilt from its save data instead.
				needs[needName].LoadSaveData(needSave).MoveNext();
			}
			else
			{
				var newNeed = AIManager.instance.RestoreAgentNeed(agentType, needSave, this);
				needs.Add(newNeed.GetName(), newNeed);
			}
		}

		nextPartnerReservedPriority = saveData.nextPartnerReservedPriority;
		bodyTemperature = saveData.bodyTemperature;

		reservedGoalTimestamp = saveData.reservedGoalTimestamp;
		FightingOnLoadSaveData(saveData.agentFightingSaveData);
		yield break;
	}

	/// <summary>
	/// Second load phase: resolves saved IDs into live objects. Activity and goal data is first
	/// loaded for every entry and only then bound, so bindings can see all loaded values. Entries
	/// whose names no longer exist are skipped.
	/// </summary>
	public IEnumerator BindSaveData(ISerializableItem _saveData)
	{
		AIAgentSaveData saveData = (AIAgentSaveData) _saveData;

		for (int i = 0; i < saveData.availableActivitiesTypes.Length; i++)
		{
			string activityName = saveData.availableActivityNames[i];

			if (availableActivities.TryGetValue(activityName, out var agentActivity))
			{
				agentActivity.LoadSaveData(saveData.availableActivitiesData[i]).MoveNext();
			}
		}

		for (int i = 0; i < saveData.availableGoalsTypes.Length; i++)
		{
			string goalName = saveData.availableGoalNames[i];

			if (availableGoals.TryGetValue(goalName, out var agentGoal))
			{
				agentGoal.LoadSaveData(saveData.availableGoalsData[i]).MoveNext();
			}
		}

		// The access point comes from the map cell at the saved position, matching how Serialize
		// stored it.
		if (saveData.isOccupyingTargetable)
		{
			occupiedTargetable = Utils.GetTargetableByID(saveData.occupiedTargetableID);
			occupiedTargetableAccessPoint =
				WorldManager.instance.mapData[saveData.occupiedTargetableAccessPoint.x, saveData.occupiedTargetableAccessPoint.y]
					.accessPoint;
		}

		for (int i = 0; i < saveData.availableActivitiesTypes.Length; i++)
		{
			string activityName = saveData.availableActivityNames[i];

			if (availableActivities.TryGetValue(activityName, out var agentActivity))
			{
				agentActivity.BindSaveData(saveData.availableActivitiesData[i]).MoveNext();
			}
		}

		for (int i = 0; i < saveData.availableGoalsTypes.Length; i++)
		{
			string goalName = saveData.availableGoalNames[i];

			if (availableGoals.TryGetValue(goalName, out var agentGoal))
			{
				agentGoal.BindSaveData(saveData.availableGoalsData[i]).MoveNext();
			}
		}

		foreach (Needs.AgentNeedSaveData needSave in saveData.needs)
		{
			Needs.AgentNeedName needName = (Needs.AgentNeedName) needSave.needName;

			needs[needName].BindSaveData(needSave).MoveNext();
		}

		// The current goal is resolved in the same order as it was saved: a zone goal for an
		// ActiveNPC, then a family goal of the organization for the NPC's age group, then the
		// agent's own goals. A goal not found in its list leaves currentGoal null.
		if (saveData.currentGoalNameID != null)
		{
			if (saveData.currentGoalZoneID != -1)
			{
				if (AIAgentType is ActiveNPC)
				{
					List<AIGoal> zoneGoals = BuildManager.instance.zoneDB.GetItemByID(saveData.currentGoalZoneID).GetZoneGoals();

					for (int i = 0; i < zoneGoals.Count; i++)
					{
						if (zoneGoals[i].GetGoalName() == saveData.currentGoalNameID)
						{
							currentGoal = zoneGoals[i];
							break;
						}
					}
				}
			}
			else if (saveData.currentGoalFamilyID != -1)
			{
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
				if (activeNPC != null)
				{
					ActiveOrganization activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveData.currentGoalFamilyID);
					
					if (activeOrganization != null)
					{
						List<AIGoal> familyGoals = activeOrganization.GetFamilyGoals(activeNPC.baseNPC.ageGroup);
						
						for (int i = 0; i < familyGoals.Count; i++)
						{
							if (familyGoals[i].GetGoalName() == saveData.currentGoalNameID)
							{
								currentGoal = familyGoals[i];
								break;
							}
						}
					}
				}
			}
			else
			{
				if (availableGoals.ContainsKey(saveData.currentGoalNameID))
				{
					currentGoal = availableGoals[saveData.currentGoalNameID];
				}
			}
		}

		// Same lookup as for the current goal, applied to the last successful goal.
		if (saveData.lastSuccessfulGoalNameID != null)
		{
			if (saveData.lastSuccessfulGoalZoneID != -1)
			{
				if (AIAgentType is ActiveNPC)
				{
					List<AIGoal> zoneGoals = BuildManager.instance.zoneDB.GetItemByID(saveData.lastSuccessfulGoalZoneID).GetZoneGoals();

					for (int i = 0; i < zoneGoals.Count; i++)
					{
						if (zoneGoals[i].GetGoalName() == saveData.lastSuccessfulGoalNameID)
						{
							lastGoalIfSuccessful = zoneGoals[i];
							break;
						}
					}
				}
			}
			else if (saveData.lastSuccessfulGoalFamilyID != -1)
			{
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
				if (activeNPC != null)
				{
					ActiveOrganization activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveData.lastSuccessfulGoalFamilyID);
					
					if (activeOrganization != null)
					{
						List<AIGoal> familyGoals = activeOrganization.GetFamilyGoals(activeNPC.ageGroup);
						
						for (int i = 0; i < familyGoals.Count; i++)
						{
							if (familyGoals[i].GetGoalName() == saveData.lastSuccessfulGoalNameID)
							{
								lastGoalIfSuccessful = familyGoals[i];
								break;
							}
						}
					}
				}
			}
			else
			{
				if (availableGoals.ContainsKey(saveData.lastSuccessfulGoalNameID))
				{
					lastGoalIfSuccessful = availableGoals[saveData.lastSuccessfulGoalNameID];
				}
			}
		}
		
		// Same lookup again for the last goal, whether or not it succeeded.
		if (saveData.lastGoalNameID != null)
		{
			if (saveData.lastGoalZoneID != -1)
			{
				if (AIAgentType is ActiveNPC)
				{
					List<AIGoal> zoneGoals = BuildManager.instance.zoneDB.GetItemByID(saveData.lastGoalZoneID).GetZoneGoals();

					for (int i = 0; i < zoneGoals.Count; i++)
					{
						if (zoneGoals[i].GetGoalName() == saveData.lastGoalNameID)
						{
							lastGoal = zoneGoals[i];
							break;
						}
					}
				}
			}
			else if (saveData.lastGoalFamilyID != -1)
			{
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
				if (activeNPC != null)
				{
					ActiveOrganization activeOrganization = NPCManager.instance.activeOrganizationDB.GetItemByID(saveData.lastGoalFamilyID);
					
					if (activeOrganization != null)
					{
						List<AIGoal> familyGoals = activeOrganization.GetFamilyGoals(activeNPC.ageGroup);
						
						for (int i = 0; i < familyGoals.Count; i++)
						{
							if (familyGoals[i].GetGoalName() == saveData.lastGoalNameID)
							{
								lastGoal = familyGoals[i];
								break;
							}
						}
					}
				}
			}
			else
			{
				if (availableGoals.ContainsKey(saveData.lastGoalNameID))
				{
					lastGoal = availableGoals[saveData.lastGoalNameID];
				}
			}
		}
		
		// Each step is looked up, attached to this agent and given its activity. If any step or
		// activity is missing, every found step releases its reservation and CAPlan becomes null.
		// IsAICompatible then fails for any state that needs a plan.
		if (saveData.CAPlan != null)
		{
			CAPlan = new List<ActivityPlanStep>();

			bool invalidPlan = false;
			
			for (int i = 0; i < saveData.CAPlan.Length; i++)
			{
				var planStep = AIManager.instance.activityPlanStepDB.GetItemByID(saveData.CAPlan[i]);
				CAPlan.Add(planStep);
				
				if (planStep != null)
				{
					CAPlan[i].AIAgent = this;

					if (availableActivities.ContainsKey(CAPlan[i].activityNameID))
					{
						CAPlan[i].activity = availableActivities[CAPlan[i].activityNameID];
					}
					else
					{
						invalidPlan = true;
					}
				}
				else
				{
					invalidPlan = true;
				}
			}

			if (invalidPlan)
			{
				foreach (ActivityPlanStep activityPlanStep in CAPlan)
				{
					if (activityPlanStep != null)
					{
						activityPlanStep.FreeReservation();
					}
				}
				
				CAPlan = null;
			}
		}

		if (saveData.CAPlanStep != -1)
		{
			CAPlanStep = AIManager.instance.activityPlanStepDB.GetItemByID(saveData.CAPlanStep);
		}

		if (CAPlanStep != null)
		{
			CAPlanStep.AIAgent = this;

			// The activity name goes through ValidateActivityName first. If it still cannot be
			// found, the step's contracts are kept in contractsOnFailedBinding before its
			// reservation is freed, so its ticket can still be recognised later.
			string activityName = VersionPatchUtilities.ValidateActivityName(CAPlanStep.activityNameID);
			
			if (availableActivities.ContainsKey(activityName))
			{
				CAPlanStep.activity = availableActivities[activityName];
			}
			else
			{
				contractsOnFailedBinding = CAPlanStep.contracts;
				CAPlanStep.FreeReservation();
				CAPlanStep = null;
			}
		}

		// One unresolved target makes the whole list null rather than keeping a partial list.
		if (saveData.CATargetListIDs != null)
		{
			CATargetList = new List<IAITargetable>();

			for (int i = 0; i < saveData.CATargetListIDs.Length; i++)
			{
				var target = Utils.GetTargetableByID(saveData.CATargetListIDs[i]);
				
				if (target == null)
				{
					CATargetList = null;
					break;
				}
				else
				{
					CATargetList.Add(target);
				}
			}
		}
		else
		{
			CATargetList = null;
		}

		if (saveData.CATargetID != null)
		{
			CATarget = Utils.GetTargetableByID(saveData.CATargetID);

			if (CATarget != null)
			{
				// Re-reserves the restored target for this agent, like SelectActivityTarget does
				// when it picks a target.
				CATarget.ReserveAsTarget(this);
			}
		}
		
		if (saveData.CATargetAccessPointList != null)
		{
			CATargetAccessPointList = new List<AccessPoint>();

			for (int i = 0; i < saveData.CATargetAccessPointList.Length; i++)
			{
				CATargetAccessPointList.Add(WorldManager.instance.mapData[saveData.CATargetAccessPointList[i].x, saveData.CATargetAccessPointList[i].y]
					.accessPoint);
			}
		}

		// Only positive IDs are looked up; -1 marks no ticket and 0 is also treated as none.
		if (saveData.CAExecutionCostResourceTicketID > 0)
		{
			CAExecutionCostTicket = EconomyManager.instance.resourceTicketDB.GetItemByID(saveData.CAExecutionCostResourceTicketID);

			if (CAExecutionCostTicket == null)
			{
				Logger.LogAllError("Failed to bind activity ticket");
			}
		}

		if (saveData.hasAccessPoint)
		{
			CAAccessPoint = WorldManager.instance.mapData[saveData.CAAccessPoint.x, saveData.CAAccessPoint.y].accessPoint;

			// The access point is re-reserved only under the same condition ExecutePlanSteps uses
			// when it reserves one.
			if (CAPlanStep != null && CATarget != null && CAPlanStep.activity.IsReservingAccessPoints(CATarget))
			{
				CAAccessPoint.Reserve();
			}
		}

		if (saveData.draggableID != null)
		{
			draggedObject = Utils.GetDraggableByID(saveData.draggableID);
		}
		
		if (saveData.secondaryDraggableVisualID != null)
		{
			secondaryDraggedVisualObject = Utils.GetDraggableByID(saveData.secondaryDraggableVisualID);
		}

		if (saveData.reservedPartnerID != null)
		{
			// Partner IDs resolve to a database item that must be an IAIAgentType; its agent is
			// then taken.
			reservedPartner = ((IAIAgentType) Utils.GetDBItemByID(saveData.reservedPartnerID)).GetAgent();
		}
		
		if (saveData.reservingPartnerID != null)
		{
			reservedByPartner = ((IAIAgentType) Utils.GetDBItemByID(saveData.reservingPartnerID)).GetAgent();
		}

		if (saveData.plannedCoopReserverID != null)
		{
			plannedCoopReserver = ((IAIAgentType) Utils.GetDBItemByID(saveData.plannedCoopReserverID)).GetAgent();
		}

		// Steps are rebound to this agent and its activities, although AfterLoadingFinished frees
		// them and discards the list.
		if (saveData.planningPlan != null)
		{
			planningPlan =  new List<ActivityPlanStep>();

			for (int i = 0; i < saveData.planningPlan.Count; i++)
			{
				planningPlan.Add(AIManager.instance.activityPlanStepDB.GetItemByID(saveData.planningPlan[i]));
				planningPlan[i].AIAgent = this;

				if (availableActivities.ContainsKey(planningPlan[i].activityNameID))
				{
					planningPlan[i].activity = availableActivities[planningPlan[i].activityNameID];
				}
			}
		}

		FightingOnBindSaveData(saveData.agentFightingSaveData);
		yield break;
	}

	/// <summary>
	/// Third load phase. If the restored state machine is inconsistent, it logs a description,
	/// releases every reservation and resets to None so PickGoal starts fresh. Otherwise it
	/// re-reserves the goal of a plan in progress. It then clears corpse-carrying states when
	/// nothing is dragged, finishes goals, activities and fighting states, drops planningPlan and
	/// registers the agent.
	/// </summary>
	public IEnumerator AfterLoadingFinished()
	{
		if (!IsAICompatible())
		{
			ActiveNPC activeNPC = AIAgentType as ActiveNPC;
			if (activeNPC != null)
			{
				Logger.LogAllError("AI is not compatible:" + activeNPC.baseNPC.GetFullName() + " " + (currentGoal != null ? currentGoal.GetGoalName() : "Goal Null") + " | " + 
				                   currentExecutePlanState.ToString() + " | CAPlan: " + 
				                   (CAPlan == null ? "null" : "not null") + ", CAStepProduction: " + (CAStepProduction == null ? "null" : "not null") + ", CATargetList: " + (CATargetList == null ? "null" : "not null") + ", CAPlanStep: " + (CAPlanStep == null ? "null" : "not null") +
				                   ", CATarget: " + (CATarget == null ? "null" : "not null") + ", CATargetAccessPointList: " + (CATargetAccessPointList == null ? "null" : "not null") + ", CAAccessPoint: " + (CAAccessPoint == null ? "null" : "not null"));
			}
			else
			{
				ActiveAnimal activeAnimal = AIAgentType as ActiveAnimal;
				if (activeAnimal != null)
				{
					Logger.LogAllError("AI is not compatible in: " + currentExecutePlanState.ToString() + " " + activeAnimal.animalName.ToString() + " " + (currentGoal != null ? currentGoal.GetGoalName() : ""));
				}
				else
				{
					Logger.LogAllError("AI is not compatible in: " + currentExecutePlanState.ToString());
				}
			}
		
			// Runs before FreePlanReservations because it needs CAPlanStep's contracts to tell a
			// contract ticket from an owned one, and FreePlanReservations sets CAPlanStep to null.
			TryFreeReservedResources();
			FreePlanReservations();
			currentGoal = null;
			CAStepProduction = null;
			CATargetList = null;
			CATargetAccessPointList = null;
			walking = false;
			currentExecutePlanState = ExecutePlanFSMState.None;

			if (CATarget != null)
			{
				CATarget.FreeAsTarget(this);
				CATarget = null;
				CAExecutionCostReserved.Clear();
			}

			if (CAAccessPoint != null)
			{
				CAAccessPoint.Free();
				CAAccessPoint = null;
				lastTestedTargetStatus = TargetAccessStatus.Default;
			}

			if (occupiedTargetable != null)
			{
				LeaveTargetable();
			}
		}
		else if (currentGoal != null && CAPlan != null)
		{
			// A goal with a resumed plan is reserved again so others cannot take it; OnStartUp
			// will restart ExecutePlan for this plan.
			currentGoal.Reserve(this);
		}

		// With nothing dragged, the corpse-carrying states are set to false so the planner does
		// not believe the agent still holds a corpse.
		if (draggedObject == null)
		{
			if (NPCAIStates.ContainsKey("NPC_has" + ResourceName.NPCCorpse.ToString()))
			{
				NPCAIStates["NPC_has" + ResourceName.NPCCorpse.ToString()] = false;
			}

			if (NPCAIStates.ContainsKey("NPC_has" + ResourceName.AnimalCorpse))
			{
				NPCAIStates["NPC_has" + ResourceName.AnimalCorpse] = false;
			}
		}

		foreach (KeyValuePair<string, AIGoal> keyValuePair in availableGoals)
		{
			keyValuePair.Value.AfterLoadingFinished().MoveNext();
		}

		foreach (KeyValuePair<string, AIActivity> keyValuePair in availableActivities)
		{
			keyValuePair.Value.AfterLoadingFinished().MoveNext();
		}

		// Any plan that was still waiting to start is released; PickGoal plans again after
		// startup.
		if (planningPlan != null)
		{
			foreach (ActivityPlanStep activityPlanStep in planningPlan)
			{
				activityPlanStep.FreeReservation();
			}

			planningPlan = null;
		}
		
		FightingOnAfterLoadingFinished();

		AIManager.instance.RegisterAgent(this);
		
		yield break;
	}

	/// <summary>
	/// Each state needs the fields that the states before it fill. For example, SelectAccessPoint
	/// needs CATarget and CATargetAccessPointList from SelectTarget, and GoToAccessPoint and
	/// ExecuteActivity also need CAAccessPoint. None must have neither a goal nor a plan, and any
	/// unknown value fails.
	/// </summary>
	public bool IsAICompatible()
	{
		switch (currentExecutePlanState)
		{
			case ExecutePlanFSMState.None:
				if (currentGoal != null || CAPlan != null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.SelectStep:
				if (currentGoal == null || CAPlan == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.GetStepTargets:
				if (currentGoal == null || CAPlan == null || CAStepProduction == null || CAPlanStep == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.SelectTarget:
				if (currentGoal == null || CAPlan == null || CAStepProduction == null || CATargetList == null || CAPlanStep == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.SelectAccessPoint:
				if (currentGoal == null || CAPlan == null || CAStepProduction == null || CATargetList == null || CAPlanStep == null || 
				    CATarget == null || CATargetAccessPointList == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.GoToAccessPoint:
				if (currentGoal == null || CAPlan == null || CAStepProduction == null || CATargetList == null || CAPlanStep == null || 
				    CATarget == null || CATargetAccessPointList == null || CAAccessPoint == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.ExecuteActivity:
				if (currentGoal == null || CAPlan == null || CAStepProduction == null || CATargetList == null || CAPlanStep == null || 
				    CATarget == null || CATargetAccessPointList == null || CAAccessPoint == null)
				{
					return false;
				}
				break;
			
			case ExecutePlanFSMState.EndState:
				if (currentGoal == null || CAPlan == null)
				{
					return false;
				}
				break;

			default:
				return false;
		}

		return true;
	}

	/// <summary>
	/// Subscribes to world and manager events, starts PickGoal and, when a plan was restored from a
	/// save, resumes it.
	/// </summary>
	public void OnStartUp()
	{
		isRunning = true;
		WorldManager.instance.pathfinderHasChanged.AddListener(PathfinderHasChanged);
		GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
		GameManager.instance.onHourTick.AddListener(OnHourTick);
		WorldManager.instance.targetHasBeenRemoved.AddListener(OnTargetableRemoved);
		NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnActiveOrganizationRemoved);
		NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnActiveOrganizationChanged);
		AnimalManager.instance.OnHerdRemoved.AddListener(OnHerdRemoved);
		AIManager.instance.onAgentRemoved.AddListener(OnAgentRemoved);
		BuildManager.instance.zoneRemovedEvent.AddListener(OnZoneRemoved);
		AIAgentType.GetHealthConditionDebuffModule().onDebuffAddedOrRemoved.AddListener(AIAgentType.UpdateMaxHP);

		// CAPlan is tested before and after starting PickGoal. Unity runs a new coroutine up to
		// its first yield before StartCoroutine returns, so PickGoal's first pass happens before
		// the resumed plan's coroutine begins.
		bool runExecutePlan = CAPlan != null;
		
		coroutineMonoBehaviour.StartCoroutine(PickGoal());
		
		if (runExecutePlan && CAPlan != null)
		{
			coroutineMonoBehaviour.StartCoroutine(ExecutePlan(currentGoal, CAPlan));
		}
	}

	/// <summary>
	/// Undoes every subscription made in OnStartUp, then deregisters and leaves combat. It is
	/// reached from PickGoal once it holds a new plan and sees isShuttingDown.
	/// </summary>
	private void OnShutdown()
	{
		isRunning = false;
		WorldManager.instance.pathfinderHasChanged.RemoveListener(PathfinderHasChanged);
		GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
		GameManager.instance.onHourTick.RemoveListener(OnHourTick);
		WorldManager.instance.targetHasBeenRemoved.RemoveListener(OnTargetableRemoved);
		NPCManager.instance.OnActiveOrganizationRemoved.RemoveListener(OnActiveOrganizationRemoved);
		NPCManager.instance.OnActiveOrganizationOwnerChanged.RemoveListener(OnActiveOrganizationChanged);
		AnimalManager.instance.OnHerdRemoved.RemoveListener(OnHerdRemoved);
		AIManager.instance.onAgentRemoved.RemoveListener(OnAgentRemoved);
		BuildManager.instance.zoneRemovedEvent.RemoveListener(OnZoneRemoved);
		AIAgentType.GetHealthConditionDebuffModule().onDebuffAddedOrRemoved.RemoveListener(AIAgentType.UpdateMaxHP);

		AIManager.instance.DeregisterAgent(this);
		SetCombatState(CombatState.None);
		AIAgentType.OnAgentShutDown();
	}

	/// <summary>
	/// Interrupts the plan and marks the agent as shutting down. If it never started running, no
	/// PickGoal will call OnShutdown, so it deregisters and notifies the agent type here directly.
	/// </summary>
	public void Shutdown()
	{
		InterruptCurrentPlan();
		isShuttingDown = true;

		if (!isRunning)
		{
			AIManager.instance.DeregisterAgent(this);
			AIAgentType.OnAgentShutDown();
		}
	}

	public void OnDestroy()
	{
		// Iterates over a copy because each fighter's RemoveAndTryFindNewFightingTarget removes it
		// from focusedUsFighters.
		foreach (AIAgent usFleeingFighter in new List<AIAgent>(focusedUsFighters))
		{
			usFleeingFighter.RemoveAndTryFindNewFightingTarget();
		}
		
		SetCombatState(CombatState.None);
	}

	/// <summary>
	/// When the agent is not running, the reset happens at once unless it is shutting down. When it
	/// is running, the reset is deferred to PickGoal and the current plan is interrupted so
	/// PickGoal can reach it.
	/// </summary>
	public void ResetGoalAndActivities()
	{
		if (!isRunning)
		{
			if (!isShuttingDown)
			{
				AIAgentType.OnAgentResetGoalAndActivities();
			}
		}
		else
		{
			resetGoalAndActivitiesTriggered = true;
			
			ActiveNPC activeNPC = AIAgentType as ActiveNPC;
			if (activeNPC != null)
			{
				activeNPC.MarkEquipmentDataDirty();
			}
			
			InterruptCurrentPlan();
		}
	}

	/// <summary>
	/// A full rebuild always interrupts the path. A partial rebuild interrupts only when the cached
	/// path can no longer be found, or when no path key is recorded.
	/// </summary>
	public void PathfinderHasChanged(bool fullRebuild)
	{
		if (fullRebuild)
		{
			interruptCurrentPath = true;
		}
		else
		{
			if (curentPathMapKey != null)
			{
				List<Vector3Int> path =
					WorldManager.instance.pathFinderScript.TryToGetPath(curentPathMapKey, currentPathKey);

				if (path == null)
				{
					interruptCurrentPath = true;
				}
			}
			else
			{
				interruptCurrentPath = true;
			}
		}
	}

	public bool IsShuttingDown()
	{
		return isShuttingDown;
	}

	/// <summary>
	/// Clears the queue and scores the agent's own goals and the goals supplied by the agent type;
	/// EvaluateGoalPriority decides which enter the queue.
	/// </summary>
	private void ConstructGoalQueue()
	{
		goalQueue.Clear();

		foreach (KeyValuePair<string, AIGoal> keyValuePair in availableGoals)
		{
			EvaluateGoalPriority(keyValuePair.Value);
		}
		
		List<AIGoal> externallyOwnedGoals = AIAgentType.GetExternallyOwnedGoals();

		for (int i = 0; i < externallyOwnedGoals.Count; i++)
		{
			EvaluateGoalPriority(externallyOwnedGoals[i]);
		}
	}

	/// <summary>
	/// Multiplies by the integer value of the goal's priority layer. A priority of 30 in a layer
	/// whose value is 2 becomes 60, and a layer whose value is 0 gives 0.
	/// </summary>
	private void AddLayerBonus(AIGoal goal, ref float gP)
	{
		gP *= (int) goal.GetPriorityLayer();
	}

	/// <summary>
	/// With Always, the current goal always gets its bonus. With TimeBased, it gets the bonus only
	/// while the goal was reserved less than 7200 world-time units ago. Any other usage value never
	/// gets it.
	/// </summary>
	public bool AllowedCurrentGoalBonus(AIGoal aiGoal)
	{
		return aiGoal.currentGoalBonusUsage == CurrentGoalBonusUsage.Always ||
		       aiGoal.currentGoalBonusUsage == CurrentGoalBonusUsage.TimeBased &&
		       !WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), reservedGoalTimestamp, 7200);
	}
	
	/// <summary>
	/// Adds 100 to the running goal, except G_LoseBoredom or when AllowedCurrentGoalBonus refuses
	/// it. It is applied before the layer multiplier, so 40 becomes 140 and then 280 in a layer of
	/// value 2.
	/// </summary>
	private void TryGetCurrentGoalBonus(AIGoal goal, ref float priority)
	{
		priority = goal == currentGoal && goal.GetGoalName() != "G_LoseBoredom" && AllowedCurrentGoalBonus(goal) ?
			priority + 100f : priority;
	}

	/// <summary>
	/// The current and planning goals skip CanReserve because this agent already holds their
	/// reservation. Orchestrator and partner adjustments apply only to a non-negative base, and
	/// only strictly positive totals are queued. A base of 20 with an orchestrator change of -25
	/// gives -5 and is left out.
	/// </summary>
	private void EvaluateGoalPriority(AIGoal goal)
	{
		if (goal == currentGoal || (planningGoal != null && goal == planningGoal.goal) || goal.CanReserve(this))
		{
			float gP = goal.CalculatePriority(this);
			
			if (gP >= 0 && AIAgentType.HasOrchestrator())
			{
				gP += AIAgentType.GetOrchestrator().GetPriorityChangeByOrchestrator(this, goal);
			}

			if (gP >= 0 && goal is AICooperativeGoal goalCooperative)
			{
				gP += goalCooperative.CalculatePartnerBonusIfExist(this, reservedByPartner);
			}

			if (gP > 0)
			{
				TryGetCurrentGoalBonus(goal, ref gP);
				AddLayerBonus(goal, ref gP);	
				
				goalQueue.Push(new AIGoalQueueItem(gP, goal));
			}
		}
	}

	/// <summary>
	/// Sums the amount of res reserved by every contract of the steps still in CAPlan; the running
	/// step has already left CAPlan and is not counted. CAPlan must not be null.
	/// </summary>
	public int GetContractedAmountOfResource(ResourceName res)
	{
		int sum = 0;

		foreach (ActivityPlanStep activityPlanStep in CAPlan)
		{
			foreach (KeyValuePair<IAITargetable,GroundResourceContract> contract in activityPlanStep.contracts)
			{
				int amount = 0;

				if (contract.Value.ticket.reservedResources.TryGetValue(res, out amount))
				{
					sum += amount;
				}
			}
		}

		return sum;
	}

	/// <summary>
	/// Releases the reservations of the running step and of every remaining step, then clears both
	/// fields. For an ActiveNPC not leaving the map it also returns the delivery.
	/// </summary>
	private void FreePlanReservations()
	{
		if (CAPlanStep != null)
		{
			CAPlanStep.FreeReservation();
		}

		CAPlanStep = null;

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep activityPlanStep in CAPlan)
			{
				activityPlanStep.FreeReservation();
			}
		}

		// When an agent's goal fails by anything, always return the delivery order. Other solution might need to be implemented
		// if survival deliveries are implemented, this might cause double deliveries once order is returned and the delivery
		// NPC gets to delivery.
		ActiveNPC activeNPC = AIAgentType as ActiveNPC;
		if (activeNPC != null && !activeNPC.IsLeavingMap())
		{
			activeNPC.worldNPC.ReturnDelivery();
		}
		
		CAPlan = null;
	}

	/// <summary>
	/// Used for a plan that was reserved but never given to ExecutePlan.
	/// </summary>
	private void FreeUnstartedPlanReservations(List<ActivityPlanStep> activityPlanSteps)
	{
		foreach (ActivityPlanStep activityPlanStep in activityPlanSteps)
		{
			activityPlanStep.FreeReservation();
		}
	}

	/// <summary>
	/// Only raises the flag; PickGoal checks it after the previous plan has finished.
	/// </summary>
	public void ResetPlanningGoal()
	{
		resetPlanningGoal = true;
	}

	/// <summary>
	/// Runs for the agent's whole life. Each pass rebuilds the queue and pops goals until one keeps
	/// or replaces the current goal. A replacement is planned and reserved, the running plan is
	/// interrupted, and the new plan waits in planningGoal until the old one has unwound; then
	/// ExecutePlan starts. Failed planning costs one frame per goal, and a raised resetGoalQueue
	/// aborts the pass.
	/// </summary>
	public IEnumerator PickGoal()
	{
		while (true)
		{
			if (resetGoalAndActivitiesTriggered)
			{
				//Waits if the plan is being Interrupted
				while (interruptCurrentPlan)
				{
					yield return 0;
				}
				
				AIAgentType.OnAgentResetGoalAndActivities();
				resetGoalAndActivitiesTriggered = false;
			}
			
			ConstructGoalQueue();

			// A partner's offered priority only counts until this rebuild.
			nextPartnerReservedPriority = -1;
			resetGoalQueue = false;

			AIGoalQueueItem newGoal = null;

			while (goalQueue.Count != 0)
			{
				// When the loop moves past a popped goal, the debug view marks that goal as
				// failed.
				if (debugGUI.gameObject.activeInHierarchy)
				{
					if (newGoal != null)
					{
						debugGUI.UpdateGoalStateInQueue(newGoal.goal, DebugGUIItemState.Failed);
					}
				}

				newGoal = goalQueue.Pop();

				// The running goal is still the best choice, so it keeps running without
				// replanning.
				if (newGoal.goal == currentGoal)
				{
					if (debugGUI.gameObject.activeInHierarchy)
					{
						if (newGoal != null)
						{
							debugGUI.UpdateGoalStateInQueue(newGoal.goal, DebugGUIItemState.Success);
						}
					}

					break;
				}

				List<ActivityPlanStep> newPlan = null;

				// Checked again because the queue was built earlier; the current and planning
				// goals entered it without this check.
				if (newGoal.goal.CanReserve(this))
				{
					newPlan = GOAPPlannerScript.ConstructPlan(newGoal.goal);
				}

				if (newPlan != null)
				{
					newGoal.goal.Reserve(this);
					reservedGoalTimestamp = GameManager.instance.GetWorldTime();

					if (currentGoal != null)
					{
						InterruptCurrentPlan();
					}

					planningGoal = newGoal;
					planningPlan = newPlan;

					// ExecutePlan clears interruptCurrentPlan only after its cleanup. When no goal
					// was running the flag is already false and this does not wait.
					while (interruptCurrentPlan)
					{
						yield return 0;
					}

					planningGoal = null;
					planningPlan = null;

					// ExecutePlan may leave the last target reserved, so it is released here
					// before the new plan starts.
					if (CATarget != null)
					{
						CATarget.FreeAsTarget(this);
						CATarget = null;
					}

					// A reset requested during the wait voids the new plan: its step and goal
					// reservations are released, and the queue is rebuilt without yielding.
					if (resetGoalAndActivitiesTriggered || resetPlanningGoal)
					{
						FreeUnstartedPlanReservations(newPlan);
						newGoal.goal.FreeReservation(this);

						resetGoalQueue = true;

						if (resetGoalAndActivitiesTriggered)
						{
							AIAgentType.OnAgentResetGoalAndActivities();
						}
						
						resetPlanningGoal = false;
						resetGoalAndActivitiesTriggered = false;
						break;
					}

					if (isShuttingDown)
					{
						FreeUnstartedPlanReservations(newPlan);
						newGoal.goal.FreeReservation(this);
						OnShutdown();
						yield break;
					}

					// Besides the reference check, Equals(null) is consulted, so an object that
					// compares equal to null counts as absent.
					if (draggedObject != null && !draggedObject.Equals(null))
					{
						string state = draggedObject.GetState();

						// A dragged object whose state is not a precondition of any new step is
						// dropped before the plan starts.
						if (state != null && !PlanRequiresState(state, newPlan))
						{
							StopDraggingObject();
						}
					}

					if (AIAgentType.IsMounting() && !newGoal.goal.CanBeMountedWhileExecuting)
					{
						AIAgentType.Unmount();
					}

					if (debugGUI.gameObject.activeInHierarchy)
					{
						if (newGoal != null)
						{
							debugGUI.UpdateGoalStateInQueue(newGoal.goal, DebugGUIItemState.Success);
							debugGUI.AddGoalToHistory(newGoal.goal, newGoal.p);		
						}
					}

					coroutineMonoBehaviour.StartCoroutine(ExecutePlan(newGoal.goal, newPlan));
					resetGoalQueue = false;
					break;
				}
				else
				{
					// After a failed plan it waits a frame before the next candidate; a reset
					// requested meanwhile ends the pass.
					yield return 0;

					if (resetGoalQueue)
					{
						break;
					}
				}

				newPlan = null;
			}

			// With a reset pending, the next pass starts in the same frame. Otherwise it drops a
			// partner link whose goal no longer matches and waits a frame.
			if (!resetGoalQueue)
			{
				ClearReservedByPartnerOnMismatchGoal();
				
				// Didn't have anything to do this frame, wait until next frame
				yield return 0;
			}

			newGoal = null;
		}
	}

	/// <summary>
	/// Drops the agent that reserved this one when that agent has no goal or a goal with a
	/// different name than ours, clearing the link on both sides and the offered priority.
	/// </summary>
	private void ClearReservedByPartnerOnMismatchGoal()
	{
		if (reservedByPartner != null && currentGoal != null && 
		    (reservedByPartner.currentGoal == null || !reservedByPartner.currentGoal.GetGoalName().Equals(currentGoal.GetGoalName())))
		{
			//Reset partner reservation if cannot pick the same goal
			reservedByPartner.reservedPartner = null;
			reservedByPartner = null;
			
			nextPartnerReservedPriority = -1f;
		}
	}

	/// <summary>
	/// Runs a plan to its end and then undoes everything it held, in order. It frees owned
	/// resources while the step is still set, releases a removed target and any partner, records
	/// the result, releases the step reservations and the goal, and only then clears
	/// interruptCurrentPlan so PickGoal can go on.
	/// </summary>
	public IEnumerator ExecutePlan(AIGoal goal, List<ActivityPlanStep> planToExecute)
	{
		goal.BeginExecution();
		currentGoal = goal;

		AIAgentType.OnExecutionPlanStart();
		ClearReservedByPartnerOnMismatchGoal();
		
		yield return ExecutePlanSteps(planToExecute);

		// Success needs the plan list exhausted and the last step's activity to have succeeded. A
		// three-step plan that ran through gives true; one interrupted with steps left in CAPlan
		// gives false.
		bool successfulPlanExecution = CAPlan != null && CAPlan.Count == 0 &&
		                               (CAPlanStep == null || (CAPlanStep != null && CAPlanStep.activity.HasBeenExecutedSuccesfuly()));

		AIAgentType.OnExecutionPlanEnd(successfulPlanExecution);

		TryFreeReservedResources();
		// Dropped without Free because EndState already freed a reserved access point.
		CAAccessPoint = null;
		lastTestedTargetStatus = TargetAccessStatus.Default;

		// Only a target removed during the plan is released here; otherwise it stays reserved
		// until PickGoal frees it after finding the next plan.
		if (currentTargetableRemoved)
		{
			currentTargetableRemoved = false;

			if (CATarget != null)
			{
				CATarget.FreeAsTarget(this);
				CATarget = null;
			}
		}

		if (reservedPartner != null)
		{
			reservedPartner.FreeAsPartner(this);
		}

		if (successfulPlanExecution)
		{
			debugGUI.MarkResultOfGoalInHistory(goal.GetGoalName(), DebugGUIItemState.Success);
			lastGoalIfSuccessful = currentGoal;
		}
		else
		{
			debugGUI.MarkResultOfGoalInHistory(goal.GetGoalName(), DebugGUIItemState.Failed);
			lastGoalIfSuccessful = null;
		}

		lastGoal = currentGoal;

		FreePlanReservations();

		CATargetList = null;
		CAStepProduction = null;

		currentExecutePlanState = ExecutePlanFSMState.None;

		goal.EndExecution();
		goal.FreeReservation(this);
		currentGoal = null;
		interruptCurrentPlan = false;

		CAExecutionCostReserved.Clear();
		debugGUI.ActivitiesText = "No active plan";
	}

	/// <summary>
	/// A state machine that handles one state per loop iteration. Only GoToAccessPoint and
	/// ExecuteActivity yield; the other states move on in the same frame. A plan resumed from a
	/// save keeps its saved state, and a fresh plan starts at SelectStep. A raised interrupt turns
	/// the next iteration into EndState.
	/// </summary>
	public IEnumerator ExecutePlanSteps(List<ActivityPlanStep> planToExecute)
	{
		CAPlan = planToExecute;
		
		if (currentExecutePlanState == ExecutePlanFSMState.None)
		{
			currentExecutePlanState = ExecutePlanFSMState.SelectStep;
		}
		
		
		while (true)
		{
			if (interruptCurrentPlan)
			{
				currentExecutePlanState = ExecutePlanFSMState.EndState;
			}

			switch (currentExecutePlanState)
			{
				case ExecutePlanFSMState.SelectStep:
					// The finished step is notified before the next one replaces it.
					if (CAPlanStep != null)
					{
						CAPlanStep.OnFinishedProduction();
					}

					CAPlanStep = SelectPlanStep(planToExecute);
					AIAgentType.OnPlanSelected();

					// No step left ends the plan. Removing penalties also requests a goal queue
					// rebuild.
					if (CAPlanStep == null)
					{
						currentExecutePlanState = ExecutePlanFSMState.EndState;
						RemovePenalizationFromActivities();
					}
					else
					{
						CAStepProduction = new Dictionary<ResourceName, int>();
						currentExecutePlanState = ExecutePlanFSMState.GetStepTargets;
					}

					break;

				case ExecutePlanFSMState.GetStepTargets:
					// Asked for new targets each time this state is entered, including when a step
					// comes back for more production.
					CATargetList = CAPlanStep.activity.GetValidTargets(CAPlanStep.production);
					currentExecutePlanState = ExecutePlanFSMState.SelectTarget;
					break;

				case ExecutePlanFSMState.SelectTarget:
					// Each pass releases the target from the previous attempt before choosing
					// again. An exhausted list penalises the step's activity and ends the plan.
					lastTestedTargetStatus = TargetAccessStatus.Default;

					if (CATarget != null)
					{
						CATarget.FreeAsTarget(this);
						CATarget = null;
					}

					CATarget = SelectActivityTarget(CATargetList);

					if (CATarget == null)
					{
						CAPlanStep.activity.Penalise(CAPlanStep);
						currentExecutePlanState = ExecutePlanFSMState.EndState;
						AIAgentType.OnAllTargetsExhausted(CAPlanStep);
						break;
					}

					// When the step has a contract for this target, its planning-time ticket is
					// reused. Otherwise resources are reserved from the agent's or the target's
					// inventory, according to the activity's consumption flow. A failed
					// reservation drops this target, and the state stays SelectTarget so the next
					// candidate is tried.
					List<ResourceCostTuple> cost = CAPlanStep.activity.GetExecutionCost(CATarget);
					CAExecutionCostReserved.Clear();

					if (cost != null && cost.Count > 0)
					{
						if (CAPlanStep.contracts.TryGetValue(CATarget, out GroundResourceContract contract))
						{
							CAExecutionCostTicket = contract.ticket;
							executionTicketAddedEvent.Invoke(CAExecutionCostTicket.reservedResources);
						}
						else
						{
							if (CAPlanStep.activity.ConsumptionResourceFlowTargetType == ResourceFlowTargetType.Agent)
							{
								CAExecutionCostTicket = ((Inventory) GetInventory()).ReserveResources(cost, AIAgentType);
							}
							else
							{
								CAExecutionCostTicket = ((Inventory) CATarget.GetInventory()).ReserveResources(cost, AIAgentType);
							}
						}

						if (CAExecutionCostTicket == null)
						{
							CATarget.FreeAsTarget(this);
							CATarget = null;
							CAExecutionCostReserved.Clear();
							break;
						}

						foreach (ResourceCostTuple resourceCostTuple in cost)
						{
							CAExecutionCostReserved.Add(resourceCostTuple.first,
								resourceCostTuple.second);
						}
					}

					// Informs the step which target it now works on.
					CAPlanStep.ChangePlanReservedTarget(CATarget);

					// When the agent already occupies this target and one of its access points is
					// the agent's own cell, that point is used directly and walking is skipped.
					if (occupiedTargetable != null && occupiedTargetable == CATarget)
					{
						foreach (AccessPoint accessPoint in CATarget.GetAccessPoints(posInGrid, this))
						{
							if (accessPoint.PosInGrid == posInGrid)
							{
								CAAccessPoint = accessPoint;
								lastTestedTargetStatus = TargetAccessStatus.Valid;
								break;
							}
						}

						if (CAAccessPoint != null)
						{
							if (CAPlanStep.activity.IsReservingAccessPoints(CATarget))
							{
								CAAccessPoint.Reserve();
							}

							currentExecutePlanState = ExecutePlanFSMState.ExecuteActivity;
							break;
						}
					}

					// When no access point exists, the failure is reported only if the activity
					// cares, the target is released, and the state stays SelectTarget to try the
					// next candidate.
					CATargetAccessPointList = CATarget.GetAccessPoints(posInGrid, this);

					if (CATargetAccessPointList == null || CATargetAccessPointList.Count == 0)
					{
						if (CAPlanStep.activity.CareForNoAccessPointFound(CATarget))
						{
							lastTestedTargetStatus = TargetAccessStatus.NoAccessPointsAvailable;
							AIAgentType.OnNoPathFoundToTarget(CATarget);
						}

						TryFreeReservedResources();
						CATarget.FreeAsTarget(this);
						CATarget = null;
						CAExecutionCostReserved.Clear();
					}
					else
					{
						currentExecutePlanState = ExecutePlanFSMState.SelectAccessPoint;
					}

					break;

				case ExecutePlanFSMState.SelectAccessPoint:

					// SelectAccessPoint tests candidates and leaves the reason for the last
					// rejection in lastTestedTargetStatus.
					bool wantsToReserveAccessPoint = CAPlanStep.activity.IsReservingAccessPoints(CATarget);
					CAAccessPoint = SelectAccessPoint(CATargetAccessPointList, CATarget.GetPosInGrid(), wantsToReserveAccessPoint);

					if (CAAccessPoint == null)
					{
						// Failures caused only by reservations are not reported as unreachable.
						// Either way the target is released and another one is selected.
						if (!FailedByReservation(lastTestedTargetStatus) && CAPlanStep.activity.CareForNoAccessPointFound(CATarget))
						{
							AIAgentType.OnNoPathFoundToTarget(CATarget);
							CAPlanStep.activity.OnNoAccessPointPathFound(CATarget);
						}
						
						TryFreeReservedResources();
						CATarget.FreeAsTarget(this);
						CATarget = null;
						CAExecutionCostReserved.Clear();
						currentExecutePlanState = ExecutePlanFSMState.SelectTarget;
					}
					else
					{
						if (CAPlanStep.activity.IsReservingAccessPoints(CATarget))
						{
							CAAccessPoint.Reserve();
						}

						currentExecutePlanState = ExecutePlanFSMState.GoToAccessPoint;
					}

					break;

				// Already at the point, being mounted or fainted counts as arrived. An immobilized
				// agent releases the point and tries another with status CantReachForImmobilized.
				case ExecutePlanFSMState.GoToAccessPoint:
					if ((CAAccessPoint.x == posInGrid.x && CAAccessPoint.y == posInGrid.y) || AIAgentType.IsBeingMounted() || isFainted)
					{
						currentExecutePlanState = ExecutePlanFSMState.ExecuteActivity;
					}
					else if (IsImmobilized())
					{
						if (CAPlanStep.activity.IsReservingAccessPoints(CATarget))
						{
							CAAccessPoint.Free();
						}

						lastTestedTargetStatus = TargetAccessStatus.CantReachForImmobilized;
						CAAccessPoint = null;
						currentExecutePlanState = ExecutePlanFSMState.SelectAccessPoint;
					}
					else
					{
						ActiveOrganization pathfinderOrganization = null;
						PathfindingPattern selectedPathfindingPattern = CAPlanStep.activity.PathfindingPattern;
						GuardAwarenessIntensity pathfindingGuardAwarenessIntensity;
						AIAgentType.GetPathfinderMapType(ref selectedPathfindingPattern, out pathfinderOrganization, out pathfindingGuardAwarenessIntensity);

						List<Vector3Int> path = null;
						Tuple<PathfindingMapType, int> foundInMapKey = null;
						HashSet<FindPathRequest> requests = null;

						// When FindPath returns null the path is read straight from the cache.
						// Otherwise it waits frames until all requests leave the queue; if any
						// were not calculated, it issues the search again.
						bool searchingPath = true;
						while (searchingPath)
						{
							requests = WorldManager.instance.pathFinderScript.FindPath(posInGrid, CAAccessPoint.PosInGrid, selectedPathfindingPattern, pathfinderOrganization, pathfindingGuardAwarenessIntensity);
							
							if (requests == null)
							{
								path = WorldManager.instance.pathFinderScript.TryToGetPath(posInGrid, CAAccessPoint.PosInGrid, selectedPathfindingPattern, out foundInMapKey, pathfinderOrganization, pathfindingGuardAwarenessIntensity);
								searchingPath = false;
							}
							else
							{
								do
								{
									yield return 0;
								} while (!WorldManager.instance.pathFinderScript.AllPathRequestsAreOutOfQueue(requests));

								if (WorldManager.instance.pathFinderScript.AllPathRequestsAreCalculated(requests))
								{
									path = WorldManager.instance.pathFinderScript.TryToGetPath(posInGrid, CAAccessPoint.PosInGrid, selectedPathfindingPattern, out foundInMapKey, pathfinderOrganization, pathfindingGuardAwarenessIntensity);
									searchingPath = false;
								}
							}
						}

						// The state stays GoToAccessPoint, so after FollowPath returns the next
						// iteration checks the position again and plans another path if an
						// interruption stopped the walk early.
						if (path != null)
						{
							TryUpdateFocusUsAgentsWithNewTarget();
							
							yield return FollowPath(path,
								WorldManager.instance.pathFinderScript.GetPathKey(posInGrid, CAAccessPoint.PosInGrid),
								foundInMapKey);
						}
						else
						{
							// No path: the point is released and the next candidate point is
							// tried, recording PathNotFound.
							if (CAPlanStep.activity.IsReservingAccessPoints(CATarget))
							{
								CAAccessPoint.Free();
							}

							CAAccessPoint = null;
							currentExecutePlanState = ExecutePlanFSMState.SelectAccessPoint;
							lastTestedTargetStatus = TargetAccessStatus.PathNotFound;
						}
					}

					break;

				// Runs the activity's coroutine and then applies what depends on its outcome:
				// resource spending by consume option, state effects, release of the access point,
				// and the production check.
				case ExecutePlanFSMState.ExecuteActivity:
					if (occupiedTargetable == null)
					{
						AIAgentType.RotateToPositionIdle(posInGrid, CATarget.GetRotateToPosInGrid());
					}
					
					// Consumption is timed by the activity: Start spends before execution, End
					// spends after it, and Condition spends only after a successful execution.
					if (CAExecutionCostTicket != null && CAPlanStep.activity.ActivityResourceConsumeOption == AIActivity.ResourceConsumeOption.Start)
					{
						SpendResourcesWithAnimation(CATarget);
					}

					yield return coroutineMonoBehaviour.StartCoroutine(CAPlanStep.activity.ExecuteActivity(CATarget));

					ExecuteGoalSpecificLogicOnFinishExecution();

					// On failure or shutdown, End costs are still spent, then the plan ends;
					// Condition costs are spent only on success.
					if (!CAPlanStep.activity.HasBeenExecutedSuccesfuly() || isShuttingDown)
					{
						if (CAExecutionCostTicket != null && CAPlanStep.activity.ActivityResourceConsumeOption == AIActivity.ResourceConsumeOption.End)
						{
							SpendResourcesWithAnimation(CATarget);
						}
						
						currentExecutePlanState = ExecutePlanFSMState.EndState;
						RemovePenalizationFromActivities();
					}
					else
					{
						// The target is kept in a local because SpendResourcesWithAnimation can
						// free CATarget when it was removed during spending.
						IAITargetable lastTarget = CATarget;
						CATargetList = null;
						CAExecutionCostReserved.Clear();

						if (CAExecutionCostTicket != null && CAPlanStep.activity.ActivityResourceConsumeOption == AIActivity.ResourceConsumeOption.End)
						{
							SpendResourcesWithAnimation(lastTarget);
						}

						if (CAExecutionCostTicket != null && CAPlanStep.activity.ActivityResourceConsumeOption == AIActivity.ResourceConsumeOption.Condition)
						{
							SpendResourcesWithAnimation(lastTarget);
						}

						ApplyActivityStateEffects(CAPlanStep.activity.GetStateEffectsWithoutDecoys());
						
						if (CAAccessPoint != null)
						{
							if (CAPlanStep.activity.IsReservingAccessPoints(lastTarget))
							{
								CAAccessPoint.Free();
							}

							lastTestedTargetStatus = TargetAccessStatus.FinishedExecution;
							CAAccessPoint = null;
						}

						// Each required amount must be produced in full. A step needing 10 wood
						// that produced 6 returns to GetStepTargets for more targets; one that
						// produced 10 moves on to SelectStep.
						bool success = true;

						foreach (KeyValuePair<ResourceName, int> keyValuePair in CAPlanStep.production)
						{
							int value = 0;

							if (!CAStepProduction.TryGetValue(keyValuePair.Key, out value) || value < keyValuePair.Value)
							{
								success = false;
								break;
							}
						}

						if (success)
						{
							CAStepProduction = null;
							currentExecutePlanState = ExecutePlanFSMState.SelectStep;
						}
						else
						{
							currentExecutePlanState = ExecutePlanFSMState.GetStepTargets;
						}
					}

					break;

				// Frees a reserved access point and any resources this agent owns, then leaves.
				// The target stays reserved for ExecutePlan or PickGoal to release.
				case ExecutePlanFSMState.EndState:
					if (CAAccessPoint != null && CAPlanStep != null && CATarget != null && CAPlanStep.activity.IsReservingAccessPoints(CATarget))
					{
						CAAccessPoint.Free();
					}

					TryFreeReservedResources();
					yield break;
			}
		}
	}

	/// <summary>
	/// Marks a span in which a removal of CATarget is deferred through removeConsumedTarget. A
	/// successful BuildBlueprint step of a GBuildBlueprint goal finishes the blueprint only when no
	/// execution ticket is held at this point.
	/// </summary>
	private void ExecuteGoalSpecificLogicOnFinishExecution()
	{
		isExecutingGoalSpecificLogic = true;

		if (currentGoal is GBuildBlueprint && CAExecutionCostTicket == null && CAPlanStep.activity is BuildBlueprint 
		    && CAPlanStep.activity.HasBeenExecutedSuccesfuly() && CATarget != null)
		{
			((Blueprint)CATarget).BuildBlueprint();
		}

		if (removeConsumedTarget)
		{
			CATarget.FreeAsTarget(this);
			CATarget = null;
			removeConsumedTarget = false;
		}

		isExecutingGoalSpecificLogic = false;
	}

	/// <summary>
	/// Pops the head of CAPlan, which is the same list ExecutePlanSteps received. Before popping,
	/// it writes every remaining activity, the popped one included, to the debug text.
	/// </summary>
	public ActivityPlanStep SelectPlanStep(List<ActivityPlanStep> planToExecute)
	{
		if (planToExecute.Count == 0)
		{
			return null;
		}

		debugGUI.ActivitiesText = "";
		debugGUI.ActivitiesText += CAPlan[0].activity.GetActivityFullName();

		for (int i = 1; i < CAPlan.Count; i++)
		{
			debugGUI.ActivitiesText += "\r\n" + CAPlan[i].activity.GetActivityFullName();
		}

		ActivityPlanStep next = CAPlan[0];
		CAPlan.RemoveAt(0);

		return next;
	}

	/// <summary>
	/// Consumes candidates from the front of the list until one can be reserved, so rejected
	/// targets are gone for later passes. Returns null when the list is null or runs out.
	/// </summary>
	public IAITargetable SelectActivityTarget(List<IAITargetable> activityTargetables)
	{
		if (activityTargetables == null)
		{
			return null;
		}

		IAITargetable target;

		do
		{
			if (activityTargetables.Count == 0)
			{
				return null;
			}

			target = activityTargetables[0];
			activityTargetables.RemoveAt(0);
		} while (!target.CanReserve());

		target.ReserveAsTarget(this);

		return target;
	}

	/// <summary>
	/// A ticket that belongs to a contract of the running step, or to contracts kept from a failed
	/// binding, is left to the contract and only the removal event is raised. Any other ticket is
	/// freed in the inventory of its owner. The field is cleared in both cases.
	/// </summary>
	private void TryFreeReservedResources()
	{
		if (CAExecutionCostTicket != null)
		{
			if ((CAPlanStep != null && (CATarget == null || !CAPlanStep.contracts.ContainsKey(CATarget))) ||
			    (CAPlanStep == null && (contractsOnFailedBinding == null || !contractsOnFailedBinding.ContainsKey(CATarget))))
			{
				if (CAExecutionCostTicket.inventoryOwner == null)
				{
					Logger.LogAllError("Execution Cost Ticket ha sno valid owner when attempting to free resources");
				}
				else
				{
					IInventoryView inventory = CAExecutionCostTicket.inventoryOwner.GetInventory();

					if (inventory != null)
					{
						((Inventory) inventory).FreeResources(CAExecutionCostTicket);
					}
				}
			}
			else
			{
				executionTicketRemovedEvent.Invoke(CAExecutionCostTicket.reservedResources);
			}
			
			CAExecutionCostTicket = null;
		}
	}

	/// <summary>
	/// Corpses never block location targets, nor structures or structure blueprints whose asset
	/// sets allowAccessPointUsageWithCorpse.
	/// </summary>
	private static bool AllowAccessPointWithCorpse(IAITargetable target)
	{
		if (!(target is LocationTargetable))
		{
			if (!(target is Structure structure && structure.GetStructureAsset().allowAccessPointUsageWithCorpse))
			{
				if (!(target is Blueprint blueprint && blueprint.GetBuildableObjectAsset() is StructureAsset asset && asset.allowAccessPointUsageWithCorpse))
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Statuses that mean the point is held by something reserved, a passing condition rather than
	/// an unreachable target.
	/// </summary>
	private static bool FailedByReservation(TargetAccessStatus status)
	{
		return status == TargetAccessStatus.ReservedWhenRequiredFree || 
		       status == TargetAccessStatus.OverlapingWithReservedStructure ||
		       status == TargetAccessStatus.OverlapingWithReservedStructureBlueprint ||
		       status == TargetAccessStatus.OverlapingWithReservedWallBlueprint ||
		       status == TargetAccessStatus.OverlapingWithReservedFloorBlueprint ||
		       status == TargetAccessStatus.OverlapingWithReservedDecorationBlueprint;
	}
	
	/// <summary>
	/// Applies its checks in a fixed order and stops at the first failure, recording it in
	/// targetAccessStatus. The checks are walkability and corpses, then blocking structures,
	/// reservation of the point, a reserved structure on a point other than the target, open
	/// neighbours for blueprints, and reserved blueprints of each kind other than the target
	/// itself.
	/// </summary>
	public static bool IsValidAccessPoint(AccessPoint accessPoint, Vector3Int targetPosInGrid, IAITargetable CATarget, bool wantsToReserveAccessPoint, ref TargetAccessStatus targetAccessStatus)
	{
		if (accessPoint.IsWalkable() && (AllowAccessPointWithCorpse(CATarget) || !WorldManager.instance.IsCorpseAtGridPos(accessPoint.PosInGrid)))
		{
			// A structure on the point that blocks access points rejects it, unless the target is
			// itself such a blocking structure or blueprint, a wall, a floor, or one of the listed
			// target kinds.
			if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structure != null &&
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structure.GetStructureAsset().blockAccessPointAsNonWalkable)
			{
				if (!(CATarget is Blueprint blueprint && blueprint.GetBuildableObjectAsset() is StructureAsset blueprintAsset && blueprintAsset.blockAccessPointAsNonWalkable) &&		                                        !(CATarget is Structure structure && structure.GetStructureAsset().blockAccessPointAsNonWalkable) &&
				    !(CATarget is Wall) 
				    && !(CATarget is Floor))
				{
					if (!(CATarget is Roof) && !(CATarget is Decoration) && !(CATarget is Trashpile) && !(CATarget is LocationTargetable) && !(CATarget is GroundTargetable) && !(CATarget is Corpse))
					{
						targetAccessStatus = TargetAccessStatus.BlockedByObject;
						return false;
					}
				}
			}

			// Only activities that reserve access points need the point to be free.
			if (wantsToReserveAccessPoint && accessPoint.IsReserved())
			{
				targetAccessStatus = TargetAccessStatus.ReservedWhenRequiredFree;
				return false;
			}

			if (targetPosInGrid.x != accessPoint.PosInGrid.x || targetPosInGrid.y != accessPoint.PosInGrid.y)
			{
				if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structure != null &&
				    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structure.IsReserved())
				{
					targetAccessStatus = TargetAccessStatus.OverlapingWithReservedStructure;
					return false;
				}
			}

			// A blueprint target needs at least one walkable, in-bounds neighbour of the point
			// other than the target's own cell.
			if (CATarget is Blueprint)
			{
				//If is a blueprint, check it has at leas one open access point. Cannot use this access point logic because
				//the blueprint informaiton has not been commited yet.
				int numberOfOpenAPs = 0;
				foreach (IGridObject pos in GridObjectUtils.GetSurroundingPositions(accessPoint.PosInGrid, false, true))
				{
					Vector3Int gridPos = pos.GetPosInGrid();
					if (WorldManager.IsWithinMapBoundaries(gridPos) && WorldManager.instance.mapData[gridPos.x, gridPos.y].IsNPCWalkable() && gridPos != targetPosInGrid)
					{
						numberOfOpenAPs++;
					}
				}

				if (numberOfOpenAPs == 0)
				{
					targetAccessStatus = TargetAccessStatus.BlockedByObject;
					return false;
				}
			}

			if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structureBlueprint != null && // check if an structure blueprint blocks the point
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structureBlueprint != CATarget &&
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].structureBlueprint.IsReserved())
			{
				targetAccessStatus = TargetAccessStatus.OverlapingWithReservedStructureBlueprint;
				return false;
			}

			if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].wallBlueprint != null && // check if an wall blueprint blocks the point
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].wallBlueprint != CATarget &&
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].wallBlueprint.IsReserved())
			{
				targetAccessStatus = TargetAccessStatus.OverlapingWithReservedWallBlueprint;
				return false;
			}
			
			if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].floorBlueprint != null && // check if a floor blocks the point
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].floorBlueprint != CATarget &&
			    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].floorBlueprint.IsReserved())
			{
				targetAccessStatus = TargetAccessStatus.OverlapingWithReservedFloorBlueprint;
				return false;
			}
			
			// All five decoration blueprint slots of the cell are checked the same way.
			for (int i = 0; i < 5; i++)
			{
				if (WorldManager.instance.mapData[accessPoint.x, accessPoint.y].decorationBlueprint[i] != null && // check if a decoration blocks the point
				    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].decorationBlueprint[i] != CATarget &&
				    WorldManager.instance.mapData[accessPoint.x, accessPoint.y].decorationBlueprint[i].IsReserved())
				{
					targetAccessStatus = TargetAccessStatus.OverlapingWithReservedDecorationBlueprint;
					return false;
				}
			}

			targetAccessStatus = TargetAccessStatus.Valid;
			return true;
		}
		
		// Reached when the first test failed: either the point is not walkable or a corpse blocks
		// it.
		if (!accessPoint.IsWalkable())
		{
			targetAccessStatus = TargetAccessStatus.NonWalkable;
		}
		else
		{
			targetAccessStatus = TargetAccessStatus.BlockedByCorpseWhenRequiredFree;
		}
	
		return false;
	}

	/// <summary>
	/// Consumes candidates from the front of the list and tests them against the CATarget field,
	/// not a parameter. After a null result, lastTestedTargetStatus holds the reason the last point
	/// was rejected.
	/// </summary>
	public AccessPoint SelectAccessPoint(List<AccessPoint> accessPointlist, Vector3Int targetPosInGrid, bool wantsToReserveAccessPoint)
	{
		AccessPoint ap = null;

		do
		{
			if (accessPointlist.Count == 0)
			{
				return null;
			}

			ap = accessPointlist[0];
			accessPointlist.RemoveAt(0);
		} while (!IsValidAccessPoint(ap, targetPosInGrid, CATarget, wantsToReserveAccessPoint, ref lastTestedTargetStatus));

		return ap;
	}

	/// <summary>
	/// Leaves any occupied targetable first, which puts the agent back at its entry cell. It then
	/// installs the path for UpdateWalking and yields until walking drops.
	/// </summary>
	public IEnumerator FollowPath(List<Vector3Int> path, Vector2Int pathKey, Tuple<PathfindingMapType, int> pathMapKey)
	{
		LeaveTargetable();
		pathCount = 0;
		currentPath = path;
		currentPathKey = pathKey;
		curentPathMapKey = pathMapKey;

		walking = true;

		while (walking)
		{
			yield return 0;
		}

		pathCount = 0;
		currentPath = null;
	}

	/// <summary>
	/// Also requests a goal queue rebuild, so a finished or failed plan always causes a fresh pick.
	/// </summary>
	private void RemovePenalizationFromActivities()
	{
		foreach (KeyValuePair<string, AIActivity> keyValuePair in availableActivities)
		{
			keyValuePair.Value.RemovePenalisation();
		}

		resetGoalQueue = true;
	}

	/// <summary>
	/// Does nothing without a running goal. A plan that is still waiting in planningPlan is
	/// cancelled with ResetPlanningGoal instead.
	/// </summary>
	public void InterruptCurrentPlan()
	{
		if (currentGoal != null)
		{
			interruptCurrentPlan = true;
			interruptCurrentPath = true;
			
			if (CAPlanStep != null && CAPlanStep.activity != null)
			{
				CAPlanStep.activity.InterruptExecution();
			}
		}
	}
	
	/// <summary>
	/// A state that is not present reads as false.
	/// </summary>
	public bool GetAIStateValue(string state)
	{
		return NPCAIStates.ContainsKey(state) && NPCAIStates[state] == true;
	}

	/// <summary>
	/// Spends the execution ticket. For agent-paid zone goals, other than storing away inventory,
	/// it first takes the organization's deductible resources off the zone's season taxes. Ticket
	/// and contract entry are then cleared, and a target removal deferred during spending is
	/// applied last.
	/// </summary>
	private void SpendResourcesWithAnimation(IAITargetable lastTarget)
	{
		isConsumingResourceTicket = true;
		
		if (CAPlanStep.activity.ConsumptionResourceFlowTargetType == ResourceFlowTargetType.Agent)
		{
			ActiveNPC activeNPC = AIAgentType as ActiveNPC;
			if (activeNPC != null && currentGoal.IsZoneGoal() && !(CAPlanStep.activity is ACStoreAwayUnusedInventory))
			{
				Dictionary<ResourceName, int> deductibleResources = new Dictionary<ResourceName, int>();
				HashSet<ResourceName> resourcesThatAreDeductibleByPolicies = activeNPC.GetActiveOrganization().GetResourcesThatAreDeductible();

				if (resourcesThatAreDeductibleByPolicies.Count > 0)
				{
					foreach (KeyValuePair<ResourceName, int> keyValuePair in CAExecutionCostTicket.reservedResources)
					{
						if (resourcesThatAreDeductibleByPolicies.Contains(keyValuePair.Key))
						{
							deductibleResources.Add(keyValuePair.Key, keyValuePair.Value);
						}
					}
				}
				
				if (deductibleResources.Count > 0)
				{
					activeNPC.GetActiveOrganization().RemoveResourcesFromCurrentSeasonTaxesByZone(deductibleResources, GetPosInGrid(), currentGoal.GetZone());
				}
			}
		}
		
		AIAgentType.OnResourcesConsumed(CAExecutionCostTicket.reservedResources, currentGoal);
		Inventory inventory = (Inventory) CAExecutionCostTicket.inventoryOwner.GetInventory();

		if (inventory != null)
		{
			// The change is animated only when the inventory owner is an ActiveNPC.
			if (CAExecutionCostTicket.inventoryOwner is ActiveNPC)
			{
				inventory.AnimateResourceChange(CAExecutionCostTicket.reservedResources, transform.position, false);
			}
			
			inventory.SpendResources(CAExecutionCostTicket);
		}

		// A contract fulfilled by this spend is removed from the step and listeners are told the
		// contracted amounts are gone.
		if (CAPlanStep.contracts.ContainsKey(lastTarget))
		{
			CAPlanStep.contracts.Remove(lastTarget);
			executionTicketRemovedEvent.Invoke(CAExecutionCostTicket.reservedResources);
		}

		CAExecutionCostTicket = null;
		isConsumingResourceTicket = false;

		if (removeConsumedTarget)
		{
			CATarget.FreeAsTarget(this);
			CATarget = null;
			removeConsumedTarget = false;
		}
	}

	public Dictionary<ResourceName, int> GetReservedResources()
	{
		return CAExecutionCostReserved;
	}

	/// <summary>
	/// Looks for the pair (state, true) among each step's preconditions.
	/// </summary>
	private bool PlanRequiresState(string state, List<ActivityPlanStep> plan)
	{
		Tuple<string, bool> tuple = new Tuple<string, bool>(state, true);

		foreach (ActivityPlanStep step in plan)
		{
			if (step.activity.GetStatePreconditions().Contains(tuple))
			{
				return true;
			}
		}

		return false;
	}

	private void ApplyActivityStateEffects(IEnumerable<Tuple<string, bool>> stateEffects)
	{
		// StateEffects included in Precondition: Used to reserve states, it cannot be simultanously executed by two NPCs
		foreach (Tuple<string, bool> stateChange in stateEffects)
		{
			// Unknown states are ignored rather than added.
			if (NPCAIStates.ContainsKey(stateChange.first))
			{
				NPCAIStates[stateChange.first] = stateChange.second;
			}
		}
	}

	/// <summary>
	/// Only structures and location targetables can be occupied. For any other kind, the agent
	/// still leaves its current place and occupies nothing. The entry access point is the one at
	/// the agent's current cell.
	/// </summary>
	public void OccupyTargetable(IAITargetable target, bool noShadows = false)
	{
		//If already in the target, do not do anything
		if (occupiedTargetable == target)
		{
			return;
		}

		//If the agent is already in other target, leave it before occupying the new target
		LeaveTargetable();
		
		Structure structureTarget = target as Structure;
		if (structureTarget != null)
		{
			occupiedTargetable = target;
			occupiedTargetableAccessPoint = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].accessPoint;
			
			AIAgentType.OnOccupyTargetable(target, noShadows);
			structureTarget.GetStructureBehavior().Occupy(this);
			
			return;
		}

		LocationTargetable locationTarget = target as LocationTargetable;
		if (locationTarget != null)
		{
			occupiedTargetable = target;
			occupiedTargetableAccessPoint = WorldManager.instance.mapData[posInGrid.x, posInGrid.y].accessPoint;
			
			AIAgentType.OnOccupyTargetable(target, noShadows);
			locationTarget.Occupy(this);
		}
	}

	/// <summary>
	/// Notifies the occupied object and the agent type, then snaps the agent to the cell it entered
	/// from.
	/// </summary>
	public void LeaveTargetable()
	{
		if (occupiedTargetable == null)
		{
			return;
		}

		Structure occupiedStructureTarget = occupiedTargetable as Structure;
		if (occupiedStructureTarget != null)
		{
			occupiedStructureTarget.GetStructureBehavior().Leave(this);
		}
		else
		{
			LocationTargetable locationTarget = occupiedTargetable as LocationTargetable;
			if (locationTarget != null)
			{
				locationTarget.Leave(this);
			}
		}
		
		AIAgentType.OnLeaveTargetable();
		
		SetPositionByGrid(occupiedTargetableAccessPoint.PosInGrid);

		occupiedTargetableAccessPoint = null;
		occupiedTargetable = null;
	}
	
	public bool IsOccupyingTargetable()
	{
		return occupiedTargetable != null;
	}

	/// <summary>
	/// Reacts to a removed targetable at every level that may refer to it: the occupied object, the
	/// current target, the step's contracts, the candidate list, remaining steps, and the waiting
	/// plan.
	/// </summary>
	public void OnTargetableRemoved(IAITargetable targetable)
	{
		if (occupiedTargetable != null && occupiedTargetable == targetable)
		{
			LeaveTargetable();
		}

		if (targetable == CATarget)
		{
			// While spending or goal logic is in progress, the target is released by that code
			// when it finishes instead of interrupting the plan.
			if (isConsumingResourceTicket || isExecutingGoalSpecificLogic)
			{
				removeConsumedTarget = true;
			}
			else
			{
				currentTargetableRemoved = true;
				InterruptCurrentPlan();
			}
		}

		if (CAPlanStep != null)
		{
			if (CAPlanStep.contracts.ContainsKey(targetable))
			{
				InterruptCurrentPlan();
			}
		}

		if (CATargetList != null && CATargetList.Contains(targetable))
		{
			CATargetList.Remove(targetable);
		}

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep step in CAPlan)
			{
				if (step.executionTarget == targetable || step.consumeTarget == targetable || step.contracts.ContainsKey(targetable))
				{
					InterruptCurrentPlan();
					break;
				}
			}
		}

		if (planningPlan != null)
		{
			foreach (ActivityPlanStep step in planningPlan)
			{
				if (step.executionTarget == targetable || step.consumeTarget == targetable || step.contracts.ContainsKey(targetable))
				{
					ResetPlanningGoal();
					break;
				}
			}
		}
	}

	/// <summary>
	/// An owner change is handled exactly like the organization being removed.
	/// </summary>
	private void OnActiveOrganizationChanged(ActiveOrganization activeOrganization, OrganizationOwner oldOwner, OrganizationOwner newOwner)
	{
		OnActiveOrganizationRemoved(activeOrganization);
	}

	/// <summary>
	/// The running plan is interrupted if the current or any remaining step targets the
	/// organization; a waiting plan that does is cancelled.
	/// </summary>
	private void OnActiveOrganizationRemoved(ActiveOrganization activeOrganization)
	{
		if (CAPlanStep != null && CAPlanStep.activeOrganizationTarget == activeOrganization)
		{
			InterruptCurrentPlan();
		}

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep step in CAPlan)
			{
				if (step.activeOrganizationTarget == activeOrganization)
				{
					InterruptCurrentPlan();
					break;
				}
			}
		}

		if (planningPlan != null)
		{
			foreach (ActivityPlanStep step in planningPlan)
			{
				if (step.activeOrganizationTarget == activeOrganization)
				{
					ResetPlanningGoal();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as organization removal, matched on the step's herd target.
	/// </summary>
	private void OnHerdRemoved(Herd herd)
	{
		if (CAPlanStep != null && CAPlanStep.herdTarget == herd)
		{
			InterruptCurrentPlan();
		}

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep step in CAPlan)
			{
				if (step.herdTarget == herd)
				{
					InterruptCurrentPlan();
					break;
				}
			}
		}

		if (planningPlan != null)
		{
			foreach (ActivityPlanStep step in planningPlan)
			{
				if (step.herdTarget == herd)
				{
					ResetPlanningGoal();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same pattern, matched on the step's zone target.
	/// </summary>
	private void OnZoneRemoved(Zone zone)
	{
		if (CAPlanStep != null && CAPlanStep.zoneTarget == zone)
		{
			InterruptCurrentPlan();
		}

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep step in CAPlan)
			{
				if (step.zoneTarget == zone)
				{
					InterruptCurrentPlan();
					break;
				}
			}
		}

		if (planningPlan != null)
		{
			foreach (ActivityPlanStep step in planningPlan)
			{
				if (step.zoneTarget == zone)
				{
					ResetPlanningGoal();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same pattern, matched on the cooperative partner, then the removed agent is dropped from the
	/// combat bookkeeping.
	/// </summary>
	private void OnAgentRemoved(AIAgent aiAgent)
	{
		if (CAPlanStep != null && CAPlanStep.cooperativePartner == aiAgent)
		{
			InterruptCurrentPlan();
		}

		if (CAPlan != null)
		{
			foreach (ActivityPlanStep step in CAPlan)
			{
				if (step.cooperativePartner == aiAgent)
				{
					InterruptCurrentPlan();
					break;
				}
			}
		}

		if (planningPlan != null)
		{
			foreach (ActivityPlanStep step in planningPlan)
			{
				if (step.cooperativePartner == aiAgent)
				{
					ResetPlanningGoal();
					break;
				}
			}
		}
		
		FightingOnAgentRemoved(aiAgent);
	}

	public List<string> GetAvailableActivities()
	{
		return new List<string>(availableActivities.Keys);
	}

	public string GetCurrentGoalName()
	{
		if (currentGoal != null)
		{
			return currentGoal.GetGoalName();
		}
		else
		{
			return null;
		}
	}
	
	public void ResetGoalQueue()
	{
		resetGoalQueue = true;
	}
	
	public string GetCurrentActivityFullName()
	{
		if (CAPlanStep != null)
		{
			return CAPlanStep.activity.GetActivityFullName();
		}
		else
		{
			return null;
		}
	}

	public IAITargetable GetCurrentActivityTarget()
	{
		return CATarget;
	}

	public void SetCurrentActivityTarget(IAITargetable CATarget)
	{
		this.CATarget = CATarget;
	}

	public AccessPoint GetCurrentAccessPoint()
	{
		return CAAccessPoint;
	}

	public void AddGoal(AIGoal goal)
	{
		if (!availableGoals.ContainsKey(goal.GetGoalName()))
		{
			availableGoals.Add(goal.GetGoalName(), goal);
		}
	}

	/// <summary>
	/// Removing the running goal interrupts its plan first.
	/// </summary>
	public void RemoveGoal(AIGoal goal)
	{
		if (availableGoals.ContainsKey(goal.GetGoalName()))
		{
			if (currentGoal == goal)
			{
				InterruptCurrentPlan();
			}

			availableGoals.Remove(goal.GetGoalName());
		}
	}

	public bool IsExecutingActivity()
	{
		return currentExecutePlanState == ExecutePlanFSMState.ExecuteActivity;
	}

	/// <summary>
	/// Ignores an activity whose full name is already present; otherwise the agent type and the
	/// planner are updated together.
	/// </summary>
	public void AddActivity(AIActivity activity)
	{
		if (!availableActivities.ContainsKey(activity.GetActivityFullName()))
		{
			AIAgentType.OnActivityAdded(activity);
			availableActivities.Add(activity.GetActivityFullName(), activity);
			GOAPPlannerScript.AddActivityToPlanner(activity);
		}
	}

	public void RemoveActivity(AIActivity activity)
	{
		if (availableActivities.ContainsKey(activity.GetActivityFullName()))
		{
			AIAgentType.OnActivityRemoved(activity);
			GOAPPlannerScript.RemoveActivityFromPlanner(activity);
			availableActivities.Remove(activity.GetActivityFullName());
		}
	}

	/// <summary>
	/// Replaces any earlier reserver, which loses its link and rebuilds its queue. The new link is
	/// set on both sides, any planned cooperation lock is dropped, and the offered priority is
	/// stored before this agent rebuilds its queue.
	/// </summary>
	public void ReserveAsPartner(AIAgent agent, float priority)
	{
		if (agent == this)
		{
			Logger.LogAllError("Trying to reserve itself");
		}

		if (reservedByPartner != null)
		{
			reservedByPartner.resetGoalQueue = true;
			reservedByPartner.reservedPartner = null;
		}

		reservedByPartner = agent;
		reservedByPartner.reservedPartner = this;
		plannedCoopReserver = null;
		nextPartnerReservedPriority = priority;
		resetGoalQueue = true;
	}

	/// <summary>
	/// Only the agent that reserved this one can free it. A mutual reservation is cleared in both
	/// directions, and a running cooperative goal triggers a queue rebuild.
	/// </summary>
	public void FreeAsPartner(AIAgent agent)
	{
		if (reservedByPartner == this)
		{
			Logger.LogAllError("Trying to free itself as partner reservation " +
			                   agent.AIAgentType?.ToString() + " " + agent.AIAgentType.GetNumID() + " " + 
			                   currentGoal.GetGoalName() + " " + CAPlanStep.activity.GetActivityFullName());
			return;
		}

		if (reservedByPartner != agent)
		{
			Logger.LogAllError("Trying to free others partner reservation");
			return;
		}

		if (reservedPartner == agent)
		{
			agent.reservedByPartner = null;
			reservedPartner = null;
		}

		reservedByPartner.reservedPartner = null;
		reservedByPartner = null;
		
		if (currentGoal != null && currentGoal is AICooperativeGoal)
		{
			resetGoalQueue = true;
		}
	}

	/// <summary>
	/// Decides whether an offer to join cooperativeGoal beats what this agent is doing. The offer
	/// is scored like EvaluateGoalPriority but with the partner bonus against otherAgent. It must
	/// exceed both the pending partner offer and the current goal's score with its bonuses. With
	/// offer 50, pending 45 and current 40 it returns true with outPriority 50.
	/// </summary>
	public bool TestCooperativePriority(AIGoal cooperativeGoal, AIActivity activity, out float outPriority, AIAgent otherAgent)
	{
		AIGoal goal = null;
		outPriority = 0;

		if (!availableGoals.TryGetValue(cooperativeGoal.GetGoalName(), out goal))
		{
			foreach (AIGoal externallyGoal in AIAgentType.GetExternallyOwnedGoals())
			{
				if (cooperativeGoal == externallyGoal)
				{
					goal = externallyGoal;
					break;
				}
			}
		}
		
		if (goal == null)
		{
			return false;
		}

		if (goal != currentGoal)
		{
			if (planningGoal == null || goal != planningGoal.goal)
			{
				if (goal.CanReserve(this) == false)
				{
					return false;
				}
			}
		}
		
		// A planned cooperation with another agent locks this agent for that partner.
		if (plannedCoopReserver != null && plannedCoopReserver != otherAgent)
		{
			return false;
		}
		
		//If activity is penalized, don't consider it
		string activityName = activity.GetActivityFullName();
		AIActivity aiActivity;

		if (availableActivities.TryGetValue(activityName, out aiActivity))
		{
			// An activity penalised after failing to find targets makes the offer fail.
			if (aiActivity.IsPenalised())
			{
				return false;
			}
		}

		float p = goal.CalculatePriority(this);

		if (p >= 0 && AIAgentType.HasOrchestrator())
		{
			p += AIAgentType.GetOrchestrator().GetPriorityChangeByOrchestrator(this, goal);
		}

		if (p >= 0)
		{
			//Chance priority if there is an agent of the same type
			p += ((AICooperativeGoal) goal).CalculatePartnerBonusIfExist(this, otherAgent);
			AddLayerBonus(goal, ref p);
		}

		// -1 stands for no current goal, so any non-negative offer beats it.
		float currentGoalP = -1;

		if (currentGoal != null)
		{
			currentGoalP = currentGoal.CalculatePriority(this);

			if (currentGoalP >= 0 && AIAgentType.HasOrchestrator())
			{
				currentGoalP += AIAgentType.GetOrchestrator().GetPriorityChangeByOrchestrator(this, currentGoal);
			}
			
			if (currentGoalP >= 0 && currentGoal is AICooperativeGoal cooperativeGoalEvaluated)
			{
				//Chance priority if there is an agent of the same type
				currentGoalP += cooperativeGoalEvaluated.CalculatePartnerBonusIfExist(this, reservedByPartner);
			}

			TryGetCurrentGoalBonus(currentGoal, ref currentGoalP);
			AddLayerBonus(currentGoal, ref currentGoalP);
		}

		if (p > nextPartnerReservedPriority && p > currentGoalP)
		{
			outPriority = p;
			return true;
		}

		return false;
	}

	public void SetWalkingSpeed(float speed)
	{
		agentWalkingSpeed = speed;
	}

	public void ClearStates()
	{
		NPCAIStates.Clear();
	}

	public void AddState(string stateName, bool value)
	{
		NPCAIStates.Add(stateName, value);
	}

	/// <summary>
	/// Nothing moves while the game speed level is 0 or while the agent is being mounted, and the
	/// speed modifier stays at 1.
	/// </summary>
	public void UpdateAgentMovement()
	{
		finalWalkingSpeedModifier = 1;

		if (GameManager.instance.GetGameSpeedLvl() > 0 && !AIAgentType.IsBeingMounted())
		{
			// to fix the tp bug when interrupting path in mid movement
			if (walking && pathCount == 0 && currentPath.Count > 0 && interruptCurrentPath)
			{
				walking = false;
				interruptCurrentPath = false;
			}

			if (walking)
			{
				UpdateWalking();
			}
			else
			{
				UpdateNoWalking();
			}
		}
	}

	/// <summary>
	/// Used for an empty path: the agent's target becomes its own cell centre and both dragged
	/// objects are told they are still.
	/// </summary>
	private void UpdateWithInitNewPath()
	{
		targetWalkingToPosition = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);

		if (draggedObject != null)
		{
			draggedObject.OnNoDraggedMovement();
		}
		
		if (secondaryDraggedVisualObject != null)
		{
			secondaryDraggedVisualObject.OnNoDraggedMovement();
		}

		AIAgentType.OnNoWalkingUpdate();
	}

	/// <summary>
	/// Product of the standard speed, base speed, slowest debuff, mount bonus, carry weight,
	/// dexterity and cart penalty. With strength 5 of a maximum 10 and a carry range of 10 to 30,
	/// the allowed weight is 20; 10 carried gives a ratio of 0.5 for the weight curve.
	/// </summary>
	private float GetStaticMovementSpeedMultiplier()
	{
		float mountedMultiplier = 1;

		if (AIAgentType.IsMountingWithExperience())
		{
			mountedMultiplier = GameManager.instance.gameSettings.mountedMovementSpeedMultiplier;
		}

		int charStrength = AIAgentType.GetStrength();
		int charDexterity = AIAgentType.GetDexterity();
		int maxStatsVal = GameManager.instance.gameSettings.maxStatPoints;
		Vector2 minMaxEquipmentCarryWeightBySTR = GameManager.instance.gameSettings.minMaxEquipmentCarryWeightBySTR;
		float maxEquipmentAllowedByStrength =
			Mathf.Lerp(minMaxEquipmentCarryWeightBySTR.x, minMaxEquipmentCarryWeightBySTR.y, charStrength / (float) maxStatsVal);
		float equipmentCarryWeightRatio = Mathf.Clamp01(AIAgentType.GetEquipmentTotalWeight() / maxEquipmentAllowedByStrength);
		float equipmentCarryWeightSpeedModifier =
			GameManager.instance.gameSettings.equipmentByCarryWeightSpeedImpactGraph.Evaluate(equipmentCarryWeightRatio);
		Vector2 minMaxSpeedModifierByDEX = GameManager.instance.gameSettings.minMaxSpeedModifierByDEX;
		float dexteritySpeedModifier = Mathf.Lerp(minMaxSpeedModifierByDEX.x, minMaxSpeedModifierByDEX.y, charDexterity / (float) maxStatsVal);
		float cartMultiplier = secondaryDraggedVisualObject != null ? GameManager.instance.gameSettings.hasCartPenaltySpeedModifier : 1;

		return GameManager.instance.gameSettings.standardMovementSpeed
		       * agentWalkingSpeed
		       * GetDebuffSpeedMultiplier()
		       * mountedMultiplier
		       * equipmentCarryWeightSpeedModifier
		       * dexteritySpeedModifier
		       * cartMultiplier;
	}

	/// <summary>
	/// Terrain speed for the cell, by agent kind, times the weather factor when the cell has no
	/// roof. Cells outside the map give 1.
	/// </summary>
	private float GetLocationMovementSpeedMultiplier(Vector3Int pos)
	{
		float snowMultiplier = 1;
		float roofMultiplier = 1;

		if (!WorldManager.IsWithinMapBoundaries(pos))
		{
			return 1;
		}

		if (AIAgentType is ActiveNPC)
		{
			snowMultiplier = WorldManager.instance.mapData[pos.x, pos.y].GetNPCWalkSpeed();
		}
		else if (AIAgentType is ActiveAnimal)
		{
			snowMultiplier = WorldManager.instance.mapData[pos.x, pos.y].GetAnimalWalkSpeed();
		}

		if (WorldManager.instance.mapData[pos.x, pos.y].roof == null)
		{
			if (AIAgentType is ActiveNPC)
			{
				roofMultiplier = WeatherManager.instance.GetWeatherEffectNPCSpeedMultiplier();
			}
			else if (AIAgentType is ActiveAnimal)
			{
				roofMultiplier = WeatherManager.instance.GetWeatherEffectAnimalSpeedMultiplier();
			}
		}
		else
		{
			roofMultiplier = 1;
		}

		return snowMultiplier * roofMultiplier;
	}

	/// <summary>
	/// Returns true only on the criminal pattern, when a closed door stands in a zone this agent's
	/// organization does not own. On other patterns an agent type that should open the door locks
	/// and opens it here, and the method returns false.
	/// </summary>
	private bool ShouldUnlockDoorAndOpen(Vector3Int targetWalkingPosition)
	{
		if (WorldManager.instance.mapData[targetWalkingPosition.x, targetWalkingPosition.y].structure != null)
		{
			StructureBehavior.DoorBehavior doorBehavior =
				WorldManager.instance.mapData[targetWalkingPosition.x, targetWalkingPosition.y].structure.GetStructureBehavior() as
					StructureBehavior.DoorBehavior;

			if (doorBehavior != null)
			{
				Zone doorZone = WorldManager.instance.mapData[targetWalkingPosition.x, targetWalkingPosition.y].zone;
				PathfindingPattern pathfindingPattern = CAPlanStep.activity.PathfindingPattern;
				ActiveOrganization pathfinderOrganization;
				GuardAwarenessIntensity pathfindingGuardAwarenessIntensity;
				AIAgentType.GetPathfinderMapType(ref pathfindingPattern, out pathfinderOrganization, out pathfindingGuardAwarenessIntensity);

				if (pathfindingPattern == PathfindingPattern.CriminalPassAllDoors)
				{
					if (doorZone == null || doorZone.GetZoneOwner() != AIAgentType.GetActiveOrganization())
					{
						if (!doorBehavior.IsOpen())
						{
							return true;
						}
					}
				}

				if (pathfindingPattern != PathfindingPattern.CriminalPassAllDoors && AIAgentType.ShouldOpenDoorOnWalking(doorBehavior))
				{
					doorBehavior.TryLock(AIAgentType);
					doorBehavior.Open();
					return false;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Spends one frame's movement budget along the path. The budget is in fixed steps scaled by
	/// game speed: at speed multiplier 2 with a frame as long as the fixed step, it is 2. Door
	/// unlocking and cell arrivals each take their share before the remainder moves the agent
	/// part-way to the next cell.
	/// </summary>
	private void UpdateWalking()
	{
		if (pathCount == 0)
		{
			if (currentPath.Count == 0)
			{
				UpdateWithInitNewPath();
				return;
			}

			targetWalkingToPosition =
				WorldManager.instance.worldGrid.GetCellCenterLocal(new Vector3Int(currentPath[pathCount].x, currentPath[pathCount].y, 0));
			pathCount++;
		}

		float timeDelta = GameManager.instance.GetGameSpeedMultiplierBySpeedLvl() * Time.deltaTime / Time.fixedDeltaTime;
		Vector3 pos = transform.position;
		float movementMod = GetStaticMovementSpeedMultiplier();
		bool waitingToUnlock = false;
		bool touchingCorpseDoor = false;
		Vector2 lastMovedPosition = pos;
		float timeToUnlockSeconds = CriminalityManager.instance.criminalityData.criminalDoorUnlockTimeSeconds;

		while (timeDelta > 0)
		{
			// The cell being entered is currentPath[pathCount - 1]; a locked door there must be
			// unlocked before any movement.
			if (ShouldUnlockDoorAndOpen(currentPath[pathCount - 1]))
			{
				touchingCorpseDoor = true;

				if (interruptCurrentPath)
				{
					interruptCurrentPath = false;
					walking = false;
					waitingToUnlock = true;
					break;
				}

				var doorPosition = currentPath[pathCount - 1];
				var doorBehavior = (StructureBehavior.DoorBehavior) WorldManager.instance.mapData[doorPosition.x , doorPosition.y].structure.GetStructureBehavior();

				// With an unlock time of 3, a timer at 2.5 and a budget of 1, 0.5 is spent
				// unlocking, the door opens, and the remaining 0.5 goes on walking.
				if (doorBehavior.unlockDoorTimer + timeDelta >= timeToUnlockSeconds)
				{
					timeDelta -= (timeToUnlockSeconds - doorBehavior.unlockDoorTimer);
					doorBehavior.unlockDoorTimer = 0f;
					doorBehavior.UnlockAndOpen();
					touchingCorpseDoor = false;
					continue;
				}

				doorBehavior.unlockDoorTimer += timeDelta;
				timeDelta = 0;
				waitingToUnlock = true;
				break;
			}

			touchingCorpseDoor = false;
			float tileMod = GetLocationMovementSpeedMultiplier(posInGrid);
			float speedModifier = tileMod * movementMod;
			finalWalkingSpeedModifier = speedModifier / GameManager.instance.gameSettings.standardMovementSpeed;
			float distance = speedModifier * timeDelta;
			float arrivedDistance = new Vector2(pos.x - targetWalkingToPosition.x, pos.y - targetWalkingToPosition.y).magnitude;

			if (distance >= arrivedDistance)
			{
				posInGrid = WorldManager.instance.WorldToCell(targetWalkingToPosition);
				// Only the time needed to reach the cell centre is spent; the rest carries over to
				// the next cell.
				timeDelta -= (arrivedDistance / speedModifier);
				
				AIAgentType.OnWalkToNewCell(posInGrid);

				pos = targetWalkingToPosition;
				lastMovedPosition = targetWalkingToPosition;

				// An interrupt is honoured only at a cell centre, so the agent never stops between
				// cells.
				if (interruptCurrentPath)
				{
					interruptCurrentPath = false;
					walking = false;
					waitingToUnlock = true;
					break;
				}

				if (pathCount == currentPath.Count)
				{
					//finished moving
					walking = false;
					waitingToUnlock = true;
					break;
				}
				else
				{
					targetWalkingToPosition = WorldManager.instance.worldGrid.GetCellCenterLocal(currentPath[pathCount]);
					pathCount++;
				}
			}
			else
			{
				// The budget cannot reach the cell centre, so the agent moves that distance toward
				// it and the frame ends.
				lastMovedPosition =  new Vector2(pos.x, pos.y) + new Vector2(targetWalkingToPosition.x - pos.x, targetWalkingToPosition.y - pos.y).normalized * distance;
				timeDelta = 0;
				break;
			}
		}

		// The progress bar shows the door unlock timer only while waiting at a door before the
		// path's end.
		if (progressBar != null)
		{
			if (touchingCorpseDoor && pathCount < currentPath.Count)
			{
				var doorPosition = currentPath[pathCount - 1];
				if (WorldManager.instance.mapData[doorPosition.x , doorPosition.y].structure != null)
				{
					var doorBehavior = (StructureBehavior.DoorBehavior) WorldManager.instance.mapData[doorPosition.x , doorPosition.y].structure.GetStructureBehavior();
					if (doorBehavior != null && doorBehavior.unlockDoorTimer > 0f)
					{
						progressBar.Begin(timeToUnlockSeconds, doorBehavior.unlockDoorTimer);
					}
					else
					{
						progressBar.End();
					}
				}
				else
				{
					progressBar.End();
				}
			}
			else
			{
				progressBar.End();
			}
		}

		// z is derived from y, as in SetPositionByGrid.
		transform.position = new Vector3(lastMovedPosition.x, lastMovedPosition.y, lastMovedPosition.y - 0.5f);
		posInGrid = WorldManager.instance.WorldToCell(transform.position);

		if (draggedObject != null)
		{
			// An agent being dragged receives this agent's speed modifier.
			IAIAgentType resourceDraggable = draggedObject as IAIAgentType;
			if (resourceDraggable != null)
			{
				resourceDraggable.GetAgent().finalWalkingSpeedModifier = finalWalkingSpeedModifier;
			}
			
			draggedObject.OnDraggedMovement(pos, transform.position);
		}

		if (secondaryDraggedVisualObject != null)
		{
			secondaryDraggedVisualObject.OnDraggedMovement(pos, transform.position);
		}

		// Set when the agent stops for a door, an interrupt or the path end; it is then turned
		// toward the last path cell and idles.
		if (waitingToUnlock)
		{
			if (draggedObject != null)
			{
				draggedObject.OnNoDraggedMovement();
			}
			
			if (secondaryDraggedVisualObject != null)
			{
				secondaryDraggedVisualObject.OnNoDraggedMovement();
			}

			if (currentPath.Count != 0)
			{
				AIAgentType.RotateToPositionIdle(posInGrid, new List<Vector3Int> {currentPath[pathCount - 1]});
			}
			
			AIAgentType.OnNoWalkingUpdate();
		}
		else
		{
			AIAgentType.RotateToPositionWalking(targetWalkingToPosition);
		}
	}

	private void UpdateNoWalking()
	{
		if (draggedObject != null)
		{
			draggedObject.OnNoDraggedMovement();
		}

		if (secondaryDraggedVisualObject != null)
		{
			secondaryDraggedVisualObject.OnNoDraggedMovement();
		}

		AIAgentType.OnNoWalkingUpdate();
	}

	/// <summary>
	/// The slowest debuff wins, and the result never exceeds 1: multipliers 0.8 and 0.5 give 0.5.
	/// </summary>
	private float GetDebuffSpeedMultiplier()
	{
		var multiplier = 1f;
		
		foreach (var keyValuePair in AIAgentType.GetHealthConditionDebuffModule().GetDebuffDict())
		{
			multiplier = Mathf.Min(multiplier, DebuffManager.instance.debuffFactory.GetHealthConditionDebuffDefinition(keyValuePair.Key).movementSpeedMultiplier);
		}

		return multiplier;
	}

	/// <summary>
	/// Advances both debuff modules each game minute, then the fighting checks.
	/// </summary>
	private void OnMinuteTick(uint minute, uint minutesPassed)
	{
		AIAgentType.GetAgentDebuffModule().OnMinuteTick();
		AIAgentType.GetHealthConditionDebuffModule().OnMinuteTick();
		FightingOnMinuteTick(minute, minutesPassed);
	}

	/// <summary>
	/// Hourly sickness update. An hour asleep without a bed counts as three, every health debuff
	/// may kill or spread, and an agent with no sickness may catch one. Being colder than the
	/// stable-temperature threshold triples the duration multiplier passed on.
	/// </summary>
	private void OnHourTick(uint hour, uint hoursPassed)
	{
		var isSleeping = IsExecutingActivity() && CAPlanStep.activity is ACNPCSleep;
		Structure structure = CATarget as Structure;
		var isSleepingWithoutBed = isSleeping && (structure == null || !(structure.GetStructureBehavior() is StructureBehavior.BedBehavior));
		// Sickness
		var anySicknessPresent = false;

		var timestamp = GameManager.instance.GetWorldTime();
		
		foreach (var keyValuePair in AIAgentType.GetHealthConditionDebuffModule().GetDebuffDict())
		{
			foreach (var debuff in keyValuePair.Value)
			{
				var debuffWithHealthCondition = debuff as Debuffs.DebuffWithHealthCondition<AgentHealthConditionDebuffType>;

				var amountOfHoursPassed = isSleepingWithoutBed ? 3f : 1f;
				anySicknessPresent |= debuffWithHealthCondition.healthConditionDebuffDefinition.healthConditionType == HealthConditionType.Sickness;

				// Death from a debuff is never rolled in tutorial mode. The break leaves only the
				// loop over the current debuff type's list.
				if (GameManager.instance.gameMode != GameMode.Tutorial && debuffWithHealthCondition.TryDeath(maxHP, amountOfHoursPassed, timestamp))
				{
					ReceiveDamage(666, AIAgentDamageType.Sickness);
					break;
				}
				
				if (debuffWithHealthCondition.CanSpread())
				{
					DebuffManager.instance.TrySpread(this, debuffWithHealthCondition.healthConditionDebuffDefinition, amountOfHoursPassed); 
				}
			}
		}
		
		// If there was no sickness before, try to make the NPC sick.
		if (!anySicknessPresent)
		{
			float durationMultiplier = 1f;

			if (needs.ContainsKey(Needs.AgentNeedName.StableTemperature))
			{
				var temperatureNeeds = this.needs[Needs.AgentNeedName.StableTemperature];
				var stableTemperatureDefinition = temperatureNeeds.GetNeedDefinition() as Needs.StableTemperatureAgentNeedDefinition;

				if (bodyTemperature < -stableTemperatureDefinition.bodyTempNeedChangeThreshold)
				{
					durationMultiplier = 3f; // if too cold -> more likely to become sick
				}
			}
			
			DebuffManager.instance.TryApplyNewSickness(this, durationMultiplier, (int) hoursPassed);
		}
	}

	/// <summary>
	/// Only one main object at a time, and only one that allows dragging; listeners of
	/// OnDraggableChanged are told.
	/// </summary>
	public bool StartDraggingObject(IAIDraggable draggable)
	{
		if (draggedObject == null && draggable != null && !draggable.Equals(null) && draggable.CanDrag())
		{
			draggedObject = draggable;
			draggedObject.StartDragging(this);

			OnDraggableChanged.Invoke();
			return true;
		}

		return false;
	}

	public bool StartDraggingSecondaryVisualObject(IAIDraggable draggable)
	{
		if (secondaryDraggedVisualObject == null && draggable != null && !draggable.Equals(null))
		{
			secondaryDraggedVisualObject = draggable;
			secondaryDraggedVisualObject.StartDragging(this);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Stops whichever slot holds the given object; an object in neither slot is ignored.
	/// </summary>
	public void StopDraggingObject(IAIDraggable draggable)
	{
		if (draggable == draggedObject)
		{
			StopDraggingObject();
		}
		else if (draggable == secondaryDraggedVisualObject)
		{
			StopDraggingSecondaryVisualObject();
		}
	}

	/// <summary>
	/// The state named by the dropped object is set to false so plans no longer assume it is held.
	/// </summary>
	public void StopDraggingObject()
	{
		if (draggedObject != null)
		{
			string draggedState = draggedObject.GetState();
			draggedObject.StopDragging();
			draggedObject = null;

			if (draggedState != null && NPCAIStates.ContainsKey(draggedState))
			{
				NPCAIStates[draggedState] = false;
			}
			else
			{
				// No states affected (probably a Plot Drag). No need to change the states directly but setting the event flag to update the goal queue
			}

			OnDraggableChanged.Invoke();
		}
	}

	public void StopDraggingSecondaryVisualObject()
	{
		if (secondaryDraggedVisualObject != null)
		{
			secondaryDraggedVisualObject.StopDragging();
			secondaryDraggedVisualObject = null;
		}
	}

	public IAIDraggable GetDraggedObject()
	{
		return draggedObject;
	}

	public Vector3Int GetPosInGrid()
	{
		return posInGrid;
	}

	/// <summary>
	/// The field keeps the argument as given; only the local copy used for the world position has z
	/// set to 0.
	/// </summary>
	public void SetPositionByGrid(Vector3Int posInGrid)
	{
		this.posInGrid = posInGrid;
		posInGrid.z = 0;
		Vector3 pos = transform.position;
		pos = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
		pos = new Vector3(pos.x, pos.y, pos.y - 0.5f);
		transform.position = pos;
	}

	public void ToggleNeed(Needs.AgentNeedName need, bool val)
	{
		needs[need].ToggleActive(val);
	}

	public void DecreaseNeed(Needs.AgentNeedName needName, float val)
	{
		needs[needName].DecreaseNeed(val);
	}

	public void IncreaseNeed(Needs.AgentNeedName needName, float val)
	{
		needs[needName].IncreaseNeed(val);
	}

	public void SetNeed(Needs.AgentNeedName needName, float val)
	{
		needs[needName].SetValue(val);
	}

	public bool IsWalking()
	{
		return walking;
	}

	public void AddTargetable(IAITargetable targetable, Zone zone)
	{
		foreach (KeyValuePair<string, AIActivity> keyValuePair in availableActivities)
		{
			keyValuePair.Value.AddTarget(targetable, zone);
		}
	}

	public void RemoveTargetable(IAITargetable targetable, Zone zone)
	{
		foreach (KeyValuePair<string, AIActivity> keyValuePair in availableActivities)
		{
			keyValuePair.Value.RemoveTarget(targetable, zone);
		}

		OnTargetableRemoved(targetable);
	}

	public IInventoryView GetInventory()
	{
		return AIAgentType.GetInventory();
	}

	/// <summary>
	/// Lists the shortfall per resource: a step needing 10 wood that has produced 6 yields one
	/// entry of 4 wood.
	/// </summary>
	public List<ResourceCostTuple> GetRemainingProduction()
	{
		List<ResourceCostTuple> step = new List<ResourceCostTuple>();

		foreach (KeyValuePair<ResourceName, int> requireProduction in CAPlanStep.production)
		{
			int production = 0;
			CAStepProduction.TryGetValue(requireProduction.Key, out production);

			if (production < requireProduction.Value)
			{
				step.Add(new ResourceCostTuple(requireProduction.Key, requireProduction.Value - production));
			}
		}

		return step;
	}

	/// <summary>
	/// Finds the first remaining step that consumes from produceTargetID. It is returned only if
	/// matching steps together consume every resource in targetProduction; otherwise the result is
	/// null.
	/// </summary>
	public AIActivity FindNextActivityWithConsumptionTarget(string produceTargetID, Dictionary<ResourceName, int> targetProduction)
	{
		Dictionary<ResourceName, bool> resourceMatching = new Dictionary<ResourceName, bool>();
		
		foreach (KeyValuePair<ResourceName, int> resource in targetProduction)
		{
			resourceMatching.Add(resource.Key, false);
		}

		AIActivity result = null;
		
		foreach (ActivityPlanStep aiActivityStep in CAPlan)
		{
			if (aiActivityStep.consumeTargetID.Equals(produceTargetID))
			{
				if (result == null)
				{
					result = aiActivityStep.activity;
				}
				
				foreach (KeyValuePair<ResourceName, int> resource in targetProduction)
				{
					if (aiActivityStep.consumption.ContainsKey(resource.Key))
					{
						resourceMatching[resource.Key] = true;
					}
				}
			}
		}

		foreach (KeyValuePair<ResourceName, bool> resourceMatch in resourceMatching)
		{
			if (!resourceMatch.Value)
			{
				return null;
			}
		}

		return result;
	}

	/// <summary>
	/// Adds the transacted resources to the agent's or the target's inventory, according to the
	/// production flow. If the agent's own inventory is full it dumps resources as trashpiles to
	/// make room and tries again. On success it records the amounts as step production.
	/// </summary>
	public bool ProcessTransaction(Dictionary<ResourceName, int> transactionAmount)
	{
		bool needsIncreaseExecution = false;
		List<ResourceCostTuple> resources = new List<ResourceCostTuple>();

		foreach (KeyValuePair<ResourceName, int> requireProduction in transactionAmount)
		{
			resources.Add(new ResourceCostTuple(requireProduction.Key, requireProduction.Value));
		}

		Inventory inventory = null;

		if (CAPlanStep.activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
		{
			inventory = (Inventory) GetInventory();
			needsIncreaseExecution = true;
		}
		else
		{
			inventory = (Inventory) CATarget.GetInventory();
		}

		bool success = inventory.AddResources(resources);

		if (!success && CAPlanStep.activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
		{
			int totalWeight = 0;

			foreach (KeyValuePair<ResourceName, int> resourcePair in transactionAmount)
			{
				totalWeight += resourcePair.Value * EconomyManager.instance.GetResourceWeight(resourcePair.Key);
			}

			// Weight that must be freed: 4 wood of weight 5 is 20 against 12 free capacity, so 8.
			int weightRequired = totalWeight - inventory.GetFreeCapacity();

			//Dump all available resources to make room for the new ones
			for (int i = 0; i < resources.Count; i++)
			{
				int resourceWeight = EconomyManager.instance.GetResourceWeight(resources[i].first);

				if (resourceWeight != 0)
				{
					// Starts from what is free plus incoming, minus what later steps consuming
					// this step's product still need, so required resources are kept.
					int amount = inventory.GetFreeResourceAmount(resources[i].first) + resources[i].second;

					foreach (ActivityPlanStep activityPlanStep in CAPlan)
					{
						int requirement;

						if (activityPlanStep.consumeTargetID == CAPlanStep.produceTargetID &&
						    activityPlanStep.consumption.TryGetValue(resources[i].first, out requirement))
						{
							amount -= requirement;
						}
					}

					// Dumps enough to cover the missing weight, rounded up, capped by the unneeded
					// and available amounts and by the incoming amount. Missing 8 with weight 5
					// gives 2.
					int dumpAmount = Mathf.Min(
						Mathf.CeilToInt(weightRequired /
						                (float) resourceWeight),							// Amount of resources required
						Mathf.Min(
							amount,												// Amount of resources not required
							inventory.GetUnblockedResourceAmount(resources[i].first) + resources[i].second)		// Amount of resources available
					);
					
					//Limit the dump amount to the one we have access to
					dumpAmount = Mathf.Min(dumpAmount, resources[i].second);

					if (dumpAmount > 0)
					{
						ActiveOrganization organization = (AIAgentType as ActiveNPC).GetActiveOrganization();
						List<ResourceCostTuple> resourcesToDump = new List<ResourceCostTuple>();
						resourcesToDump.Add(new ResourceCostTuple(resources[i].first, dumpAmount));

						// Incoming resources are dumped straight to a trashpile without entering
						// the inventory.
						EconomyManager.instance.DropTrashpile(resourcesToDump, null, GetPosInGrid(), organization);
						resources[i].second -= dumpAmount;

						if (resources[i].second == 0)
						{
							resources.RemoveAt(i);
							i--;
						}

						weightRequired -= dumpAmount * resourceWeight;

						if (weightRequired <= 0)
						{
							break;
						}
					}
				}
			}

			//Not enough, start removing things not required
			if (weightRequired > 0)
			{
				List<ResourceName> preferedDumpOrder = new List<ResourceName>();

				foreach (KeyValuePair<ResourceName, Resource> resourcePair in inventory.GetAllowedResourceContent())
				{
					if (resourcePair.Value.GetFreeAmount() > 0) //We dont mind it if it has 0 amount. Faster iteration in those cases.
					{
						preferedDumpOrder.Add(resourcePair.Key);
					}
				}
				
				// Ascending weight, so light resources are dumped before heavy ones.
				preferedDumpOrder.Sort((ResourceName resourceA, ResourceName resourceB) => {
					return EconomyManager.instance.GetResourceWeight(resourceA) - EconomyManager.instance.GetResourceWeight(resourceB);
				});

				foreach (ResourceName resourceName in preferedDumpOrder)
				{
					int amount = inventory.GetFreeResourceAmount(resourceName);

					foreach (ActivityPlanStep activityPlanStep in CAPlan)
					{
						int requirement;

						if (activityPlanStep.consumeTargetID == CAPlanStep.produceTargetID &&
						    activityPlanStep.consumption.TryGetValue(resourceName, out requirement))
						{
							amount -= requirement;
						}
					}

					int resourceWeight = EconomyManager.instance.GetResourceWeight(resourceName);

					if (resourceWeight != 0)
					{
						int dumpAmount =
							Mathf.Min(Mathf.CeilToInt(weightRequired / (float) resourceWeight), Mathf.Min(amount, inventory.GetUnblockedResourceAmount(resourceName)));

						if (dumpAmount > 0)
						{
							ActiveOrganization organization = (AIAgentType as ActiveNPC).GetActiveOrganization();
							List<ResourceCostTuple> resourcesToDump = new List<ResourceCostTuple>();
							resourcesToDump.Add(new ResourceCostTuple(resourceName, dumpAmount));

							ResourceTicket resourceTicket = inventory.ReserveResources(resourcesToDump, AIAgentType);
							inventory.SpendResources(resourceTicket);

							EconomyManager.instance.DropTrashpile(resourcesToDump, null, GetPosInGrid(), organization);

							weightRequired -= dumpAmount * resourceWeight;

							if (weightRequired <= 0)
							{
								break;
							}
						}
					}
				}
			}
			
			//Weight space is available to try to add resources!
			if (weightRequired <= 0)
			{
				success = inventory.AddResources(resources);
				if (!success)
				{
					string txt = "Something wrong happened when trying to dump on transaction, not sure if bug";
					ActiveNPC activeNPC = AIAgentType as ActiveNPC;
					Logger.LogAllError(txt + (activeNPC != null ? activeNPC.GetAgentName() + " " + currentGoal.GetGoalName() : "") );
					Logger.LogAllError(CAPlanStep.activity.ProductionResourceFlowTargetType);
					Logger.LogAllError(CAPlanStep.activity.GetActivityFullName());
				}
			}
			else
			{
				string txt = "Plan was possibly created to fail or bad code";
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
				Logger.LogAllError(txt + (activeNPC != null ? activeNPC.GetAgentName() + " " + currentGoal.GetGoalName() : "") );
			}
		}

		if (success)
		{
			if (needsIncreaseExecution)
			{
				//Add a tween effect
				inventory.AnimateResourceChange(resources, transform.position, true);
			}

			//Update step production
			foreach (KeyValuePair<ResourceName, int> keyValuePair in transactionAmount)
			{
				if (CAStepProduction.ContainsKey(keyValuePair.Key))
				{
					CAStepProduction[keyValuePair.Key] += keyValuePair.Value;
				}
				else
				{
					CAStepProduction.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}

			AIAgentType.OnResourcesTransacted(transactionAmount, currentGoal);
		}

		return success;
	}

	/// <summary>
	/// True when a remaining step that consumes this step's product still needs resourceName.
	/// </summary>
	private bool IsRequiredForCurrentPlan(ResourceName resourceName)
	{
		foreach (ActivityPlanStep activityPlanStep in CAPlan)
		{
			int requirement;

			if (activityPlanStep.consumeTargetID == CAPlanStep.produceTargetID &&
			    activityPlanStep.consumption.TryGetValue(resourceName, out requirement))
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Adds produced resources to the agent's or the target's inventory, dumping to make room as in
	/// ProcessTransaction, then counts them as step production and adds them to zone or global
	/// statistics. Returns false only on the guard or when room could not be made.
	/// </summary>
	public bool ProcessProduction(List<ResourceCostTuple> production, IAITargetable target = null)
	{
		bool needsIncreaseExecution = false;

		// Only both being null is rejected; the code below needs CAPlanStep, and CATarget too when
		// the target receives production.
		if (CAPlanStep == null && CATarget == null)
		{
			Logger.LogAllError("Processing outside of activity");
			return false;
		}

		Inventory inventory = null;

		if (CAPlanStep.activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
		{
			inventory = (Inventory) GetInventory();
			needsIncreaseExecution = true;
		}
		else
		{
			inventory = (Inventory) CATarget.GetInventory();
		}

		// A copy taken before dumping. The dump loop shrinks production in place, but step
		// production and statistics use these full amounts.
		List<ResourceCostTuple> resources = new List<ResourceCostTuple>();

		foreach (ResourceCostTuple resourcePair in production)
		{
			resources.Add(new ResourceCostTuple(resourcePair.first, resourcePair.second));
		}

		bool success = inventory.AddResources(production);

		if (!success)
		{
			int totalWeight = 0;

			foreach (ResourceCostTuple resourcePair in production)
			{
				totalWeight += resourcePair.second * EconomyManager.instance.GetResourceWeight(resourcePair.first);
			}

			int weightRequired = totalWeight - inventory.GetFreeCapacity();

			//Dump all available resources to make room for the new ones
			for (int i = 0; i < production.Count; i++)
			{
				int resourceWeight = EconomyManager.instance.GetResourceWeight(production[i].first);

				if (resourceWeight != 0)
				{
					int amount = inventory.GetFreeResourceAmount(production[i].first) + production[i].second;

					foreach (ActivityPlanStep activityPlanStep in CAPlan)
					{
						int requirement;

						if (activityPlanStep.consumeTargetID == CAPlanStep.produceTargetID &&
						    activityPlanStep.consumption.TryGetValue(production[i].first, out requirement))
						{
							amount -= requirement;
						}
					}

					int dumpAmount = Mathf.Min(
						Mathf.CeilToInt(weightRequired /
						                (float) resourceWeight),							// Amount of resources required
						Mathf.Min(
							amount,												// Amount of resources not required
							inventory.GetUnblockedResourceAmount(production[i].first) + production[i].second)		// Amount of resources available
					);

					//Limit the dump amount to the one we have access to
					dumpAmount = Mathf.Min(dumpAmount, production[i].second);

					if (dumpAmount > 0)
					{
						ActiveOrganization organization = (AIAgentType as ActiveNPC).GetActiveOrganization();
						List<ResourceCostTuple> resourcesToDump = new List<ResourceCostTuple>();
						resourcesToDump.Add(new ResourceCostTuple(production[i].first, dumpAmount));

						EconomyManager.instance.DropTrashpile(resourcesToDump, null, GetPosInGrid(), organization);
						production[i].second -= dumpAmount;

						if (production[i].second == 0)
						{
							production.RemoveAt(i);
							i--;
						}

						weightRequired -= dumpAmount * resourceWeight;

						if (weightRequired <= 0)
						{
							break;
						}
					}
				}
			}

			//Not enough, start removing things not required
			if (weightRequired > 0)
			{
				List<ResourceName> preferedDumpOrder = new List<ResourceName>();

				foreach (KeyValuePair<ResourceName, Resource> resourcePair in inventory.GetAllowedResourceContent())
				{
					if (resourcePair.Value.GetFreeAmount() > 0) //We dont mind it if it has 0 amount. Faster iteration in those cases.
					{
						preferedDumpOrder.Add(resourcePair.Key);
					}
				}
				
				preferedDumpOrder.Sort((ResourceName resourceA, ResourceName resourceB) => {
					return EconomyManager.instance.GetResourceWeight(resourceA) - EconomyManager.instance.GetResourceWeight(resourceB);
				});

				foreach (ResourceName resourceName in preferedDumpOrder)
				{
					int amount = inventory.GetFreeResourceAmount(resourceName);

					foreach (ActivityPlanStep activityPlanStep in CAPlan)
					{
						int requirement;

						if (activityPlanStep.consumeTargetID == CAPlanStep.produceTargetID &&
						    activityPlanStep.consumption.TryGetValue(resourceName, out requirement))
						{
							amount -= requirement;
						}
					}

					int resourceWeight = EconomyManager.instance.GetResourceWeight(resourceName);

					if (resourceWeight != 0)
					{
						int dumpAmount =
							Mathf.Min(Mathf.CeilToInt(weightRequired / (float) resourceWeight), Mathf.Min(amount, inventory.GetUnblockedResourceAmount(resourceName)));

						if (dumpAmount > 0)
						{
							ActiveOrganization organization = (AIAgentType as ActiveNPC).GetActiveOrganization();
							List<ResourceCostTuple> resourcesToDump = new List<ResourceCostTuple>();
							resourcesToDump.Add(new ResourceCostTuple(resourceName, dumpAmount));

							ResourceTicket resourceTicket = inventory.ReserveResources(resourcesToDump, AIAgentType);
							inventory.SpendResources(resourceTicket);

							EconomyManager.instance.DropTrashpile(resourcesToDump, null, GetPosInGrid(), organization);

							weightRequired -= dumpAmount * resourceWeight;

							if (weightRequired <= 0)
							{
								break;
							}
						}
					}
				}
			}

			//Weight space available
			if (weightRequired <= 0)
			{
				//Try to add resources
				if (!inventory.AddResources(production))
				{
					string txt = "Something wrong happened when trying to dump on production";
					ActiveNPC activeNPC = AIAgentType as ActiveNPC;
					Logger.LogAllError(txt + (activeNPC != null ? activeNPC.GetAgentName() + " " + currentGoal.GetGoalName() : "") );
					return false;
				}
			}
			else
			{
				string txt = "Plan was created to fail or bad code, losing resources";
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
				Logger.LogAllError(txt + (activeNPC != null ? activeNPC.GetAgentName() + " " + currentGoal.GetGoalName() : "") );
				return false;
			}
		}

		if (needsIncreaseExecution)
		{
			//Add a tween effect
			inventory.AnimateResourceChange(resources, transform.position, true);
		}

		//Update step production
		foreach (ResourceCostTuple keyValuePair in resources)
		{
			if (CAStepProduction.ContainsKey(keyValuePair.first))
			{
				CAStepProduction[keyValuePair.first] += keyValuePair.second;
			}
			else
			{
				CAStepProduction.Add(keyValuePair.first, keyValuePair.second);
			}
		}
		
		//Tracking production via statistics
		Zone zone = null;

		if (currentGoal.IsZoneGoal())
		{
			zone = currentGoal.GetZone();
		}
		else if (CAPlanStep.activity is ACTakeFinishedProductFromOven)
		{
			Vector3Int pos = CATarget.GetPosInGrid();
			zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
		}
		
		if (zone != null)
		{
			ZoneBehaviors.IResourceProductionZone resourceProductionZone = zone.GetZoneBehaviour() as ZoneBehaviors.IResourceProductionZone;
			if (resourceProductionZone != null)
			{
				for (int i = 0; i < resources.Count; i++)
				{
					resourceProductionZone.AddAmount(resources[i].first, resources[i].second);
				}
			}
		}
		else
		{
			for (int i = 0; i < resources.Count; i++)
			{
				WorldManager.instance.allResourceProducedEvent.Invoke(resources[i].first, resources[i].second);
			}
			
			ActiveOrganization organization = AIAgentType.GetActiveOrganization();
			if (organization != null)
			{
				organization.OnNonZoneGoalResourcesProduced(resources);
			}
		}
		
		return true;
	}

	/// <summary>
	/// Records production for the step without moving any resources.
	/// </summary>
	public void MarkAsTransacted(Dictionary<ResourceName, int> transactionAmount)
	{
		//Update step production
		foreach (KeyValuePair<ResourceName, int> keyValuePair in transactionAmount)
		{
			if (CAStepProduction.ContainsKey(keyValuePair.Key))
			{
				CAStepProduction[keyValuePair.Key] += keyValuePair.Value;
			}
			else
			{
				CAStepProduction.Add(keyValuePair.Key, keyValuePair.Value);
			}
		}
		
		AIAgentType.OnResourcesTransacted(transactionAmount, currentGoal);
	}

	public void ReserveAsPlanPartner(AIAgent plannedReserverAgent, ActivityPlanStep activityPlanStep)
	{
		plannedCoopReserver = plannedReserverAgent;
	}

	public void FreeAsPlanPartner(AIAgent plannedReserverAgent, ActivityPlanStep activityPlanStep)
	{
		if (plannedCoopReserver == plannedReserverAgent)
		{
			plannedCoopReserver = null;
		}
	}

	public AIAgentDamageType GetLastDamageType()
	{
		return lastDamageType;
	}

	public Debuffs.DebuffModule<AgentDebuffType> GetDebuffModule()
	{
		return AIAgentType.GetAgentDebuffModule();
	}

	public DebuffModule<AgentHealthConditionDebuffType> GetHealthConditionModule()
	{
		return AIAgentType.GetHealthConditionDebuffModule();
	}
	
	public bool IsCurrentGoalFightingOrFleeing()
	{
		return currentGoal is GMoveToFight || currentGoal is GFight || currentGoal is GFleeFromCombat;
	}

	public void TryFreeTarget()
	{
		if (CATarget != null)
		{
			CATarget.FreeAsTarget(this);
			CATarget = null;
		}
	}
	
	/// <summary>
	/// Builds the fighting states, indexes them by name and sorts the list by ascending weight;
	/// UpdateAgentFighting tries them in that order.
	/// </summary>
	private void InitializeFighting()
	{
		fleeWorthyNearbyAgents = new HashSet<AIAgent>();
		fightWorthyNearbyAgents = new HashSet<AIAgent>();
		
		availableFightingStates = new List<FightingStateBase>
		{
			new FireArrowCombatFightingState(this, 1),
			new MeleeCombatFightingState(this, 2),
			new MeleeVandalizationFightingState(this, 3),
			new FireArrowTrainFightingState(this, 4),
			new MeleeTrainFightingState(this, 5),
		};

		availableFightingStatesDict = new Dictionary<string, FightingStateBase>();

		foreach (FightingStateBase fightingState in availableFightingStates)
		{
			availableFightingStatesDict.Add(fightingState.GetStateName(), fightingState);
		}

		availableFightingStates.Sort((stateA, stateB) => Math.Sign(stateA.GetWeight() - stateB.GetWeight()));
	}

	/// <summary>
	/// Refers to agents by ID and to the current fighting state by name; every state's own data is
	/// saved under its name.
	/// </summary>
	private AIAgentFightingSaveData FightingOnSerialize()
	{
		var saveData = new AIAgentFightingSaveData();
		
		saveData.penalizeNextAttack = penalizeNextAttack;
		saveData.intentionToKillFightingTarget = intentionToKillFightingTarget;
		saveData.fightingTargetID = fightingTarget?.AIAgentType.GetID();
		saveData.focusedUsFightersIDs = new List<string>();

		foreach (AIAgent focusedUsFighter in focusedUsFighters)
		{
			saveData.focusedUsFightersIDs.Add(focusedUsFighter.AIAgentType.GetID());
		}

		saveData.isFainted = isFainted;
		saveData.lastDamageTypeID = (int) lastDamageType;
		saveData.maxHP = maxHP;
		saveData.HP = HP;
		saveData.immobilized = immobilized;
		saveData.isMovingToFightingTargetMeetup = isMovingToFightingTargetMeetup;
		saveData.currentFightingState = currentFightingState?.GetStateName();
		saveData.availableFightingStatesIDs = new List<string>();
		saveData.availableFightingStatesSaveData = new List<FightingStateBaseSaveData>();

		foreach (KeyValuePair<string,FightingStateBase> keyValuePair in availableFightingStatesDict)
		{
			saveData.availableFightingStatesIDs.Add(keyValuePair.Key);
			saveData.availableFightingStatesSaveData.Add((FightingStateBaseSaveData)keyValuePair.Value.Serialize());
		}
		
		saveData.combatState = (int)combatState;
		saveData.startedCombatTimestamp = startedCombatTimestamp;
		saveData.stopFightingTimestamp = stopFightingTimestamp;
		saveData.stopFleeTimestamp = stopFleeTimestamp;
		saveData.startFleeingTimestamp = startFleeingTimestamp;
		saveData.fleeWorthyNearbyAgentsIDs = new List<string>();

		foreach (AIAgent fleeWorthyNearbyAgent in fleeWorthyNearbyAgents)
		{
			saveData.fleeWorthyNearbyAgentsIDs.Add(fleeWorthyNearbyAgent.AIAgentType.GetID());
		}

		saveData.fightWorthyNearbyAgentsIDs = new List<string>();
		foreach (AIAgent fightWorthyNearbyAgent in fightWorthyNearbyAgents)
		{
			saveData.fightWorthyNearbyAgentsIDs.Add(fightWorthyNearbyAgent.AIAgentType.GetID());
		}

		return saveData;
	}

	/// <summary>
	/// Restores plain values; the current fighting state is looked up by name and is null if
	/// unknown.
	/// </summary>
	private void FightingOnLoadSaveData(AIAgentFightingSaveData saveData)
	{
		penalizeNextAttack = saveData.penalizeNextAttack;
		intentionToKillFightingTarget = saveData.intentionToKillFightingTarget;
		isFainted = saveData.isFainted;
		lastDamageType = (AIAgentDamageType) saveData.lastDamageTypeID;
		maxHP = saveData.maxHP;
		HP = saveData.HP;
		immobilized = saveData.immobilized;
		isMovingToFightingTargetMeetup = saveData.isMovingToFightingTargetMeetup;
		currentFightingState = saveData.currentFightingState != null && availableFightingStatesDict.TryGetValue(saveData.currentFightingState, out FightingStateBase fightingState) ? fightingState : null;

		if (saveData.availableFightingStatesIDs != null)
		{
			for (int i = 0; i < saveData.availableFightingStatesIDs.Count; i++)
			{
				if (availableFightingStatesDict.TryGetValue(saveData.availableFightingStatesIDs[i], out FightingStateBase fightingStateSave))
				{
					fightingStateSave.LoadSaveData(saveData.availableFightingStatesSaveData[i]).MoveNext();
				}
			}
		}
		
		combatState = (CombatState)saveData.combatState;
		startedCombatTimestamp = saveData.startedCombatTimestamp;
		stopFightingTimestamp = saveData.stopFightingTimestamp;
		stopFleeTimestamp = saveData.stopFleeTimestamp;
		startFleeingTimestamp = saveData.startFleeingTimestamp;
	}
	
	/// <summary>
	/// Resolves agent IDs through the targetable lookup; IDs that no longer resolve to an agent are
	/// dropped.
	/// </summary>
	private void FightingOnBindSaveData(AIAgentFightingSaveData saveData)
	{
		if (saveData.fightingTargetID != null)
		{
			IAIAgentType aiAgentType = Utils.GetTargetableByID(saveData.fightingTargetID) as IAIAgentType;

			if (aiAgentType != null)
			{
				fightingTarget = aiAgentType.GetAgent();
			}
		}

		if (saveData.focusedUsFightersIDs != null)
		{
			foreach (string focusedUsFighterID in saveData.focusedUsFightersIDs)
			{
				IAIAgentType aiAgentType = Utils.GetTargetableByID(focusedUsFighterID) as IAIAgentType;

				if (aiAgentType != null)
				{
					focusedUsFighters.Add(aiAgentType.GetAgent());
				}
			}
		}

		if (saveData.fleeWorthyNearbyAgentsIDs != null)
		{
			foreach (string fleeWorthyNearbyAgentsID in saveData.fleeWorthyNearbyAgentsIDs)
			{
				IAIAgentType aiAgentType = Utils.GetTargetableByID(fleeWorthyNearbyAgentsID) as IAIAgentType;
			
				if (aiAgentType != null)
				{
					fleeWorthyNearbyAgents.Add(aiAgentType.GetAgent());
				}
			}
		}

		if (saveData.fightWorthyNearbyAgentsIDs != null)
		{
			foreach (string fightWorthyNearbyAgentsID in saveData.fightWorthyNearbyAgentsIDs)
			{
				IAIAgentType aiAgentType = Utils.GetTargetableByID(fightWorthyNearbyAgentsID) as IAIAgentType;

				if (aiAgentType != null)
				{
					fightWorthyNearbyAgents.Add(aiAgentType.GetAgent());
				}
			}
		}
		
		if (saveData.availableFightingStatesIDs != null)
		{
			for (int i = 0; i < saveData.availableFightingStatesIDs.Count; i++)
			{
				if (availableFightingStatesDict.TryGetValue(saveData.availableFightingStatesIDs[i], out FightingStateBase fightingStateSave))
				{
					fightingStateSave.BindSaveData(saveData.availableFightingStatesSaveData[i]).MoveNext();
				}
			}
		}
	}

	private void FightingOnAfterLoadingFinished()
	{
		foreach (KeyValuePair<string,FightingStateBase> keyValuePair in availableFightingStatesDict)
		{
			keyValuePair.Value.AfterLoadingFinished().MoveNext();
		}
	}
	
	/// <summary>
	/// Re-checks whether the target is still worth fighting. A target that flees longer than the
	/// minimum chase time may be given up, with the per-minute chance compounded over the minutes
	/// passed: 0.1 per minute over 3 minutes gives 1 - 0.9³ = 0.271.
	/// </summary>
	private void FightingOnMinuteTick(uint minute, uint deltaMinutes)
	{
		ShouldContinueFighting();

		if (fightingTarget != null && fightingTarget.GetCombatState() == CombatState.Fleeing && 
		    WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), startedCombatTimestamp,
			    AIManager.instance.fightingData.minimumChaseTimeMinutes * WorldTime.ticksPerMinute))
		{
			float stopChanceChacePerMinute = AIManager.instance.fightingData.stopChaseChancePerMinute;

			if (MathUtils.RollChance(1 - Mathf.Pow(1 - stopChanceChacePerMinute, deltaMinutes)))
			{
				RemoveAndTryFindNewFightingTarget();
			}
		}
	}

	private float GetTargetFlatDefenceFromAgent(IAIAgentType targetAIAgentType)
	{
		return targetAIAgentType.GetFlatDefence();
	}

	private float GetTargetFlatDefenceFromStructure(Structure targetStructure)
	{
		return targetStructure.GetStructureAsset().defenceBonus;
	}

	private float GetTargetFlatDefenceFromWall(Wall targetStructure)
	{
		return targetStructure.GetWallAsset().defenceBonus;
	}
	
	/// <summary>
	/// Hits structures and walls always, and agents with a dexterity-based chance: a flat 0.5 plus
	/// 0.4 at dexterity 5 of 10 gives 0.7. An agent standing in a defensive observing station is
	/// defended by the station's defence. Damage is applied, weapon wear recorded, and nearby
	/// agents are told of combat.
	/// </summary>
	public void PerformMelee(IAITargetable target, float durabilityLossPercentage = 1f)
	{
		Structure targetStructure = null;
		Wall targetWall = null;
		IAIAgentType targetAIAgentType = null;

		if (target is Structure structure)
		{
			targetStructure = structure;
		}
		else if (target is Wall wall)
		{
			targetWall = wall;
		}
		else if (target is IAIAgentType aiAgentType)
		{
			targetAIAgentType = aiAgentType;
			var targetAgent = targetAIAgentType.GetAgent();
			if (targetAgent.occupiedTargetable != null && targetAgent.occupiedTargetable is Structure occupiedStructure && occupiedStructure.GetStructureBehavior() is StructureBehavior.ObservingStationBehavior observingStationBehavior && observingStationBehavior.ActsAsDefence())
			{
				targetStructure = occupiedStructure;
			}
		}
		else
		{
			return;
		}
		
		AIAgentType.OnMeleeUsed();

		float hitChance = AIManager.instance.fightingData.meleeHitFlatChance +
		                  AIManager.instance.fightingData.meleeHitStatsChance *
		                  ((float) AIAgentType.GetDexterity()/ GameManager.instance.gameSettings.maxStatPoints);
		float finalDamage = 0f;
		
		// A target that is not an agent skips the hit roll.
		if (targetStructure != null || targetWall != null || Random.Range(0f, 1f) <= hitChance)
		{
			float totalDefence = 0f;
			int targetDexterity = 0;
			float targetEquipmentBonus = 0f;
			
			if (targetStructure != null)
			{
				totalDefence = GetTargetFlatDefenceFromStructure(targetStructure);
			}
			else if (targetWall != null)
			{
				totalDefence = GetTargetFlatDefenceFromWall(targetWall);
			}
			else
			{
				totalDefence = GetTargetFlatDefenceFromAgent(targetAIAgentType);
				targetDexterity = targetAIAgentType.GetDexterity();
				targetEquipmentBonus = targetAIAgentType.GetEquipmentDefenceArmorBonus() + targetAIAgentType.GetAgent().GetDefenceFromBuffs();
			}

			finalDamage = CalculateHitDamage(AIAgentType.GetFlatMeleeDamage(), AIAgentType.GetStrength(), AIAgentType.GetEquipmentMeleeDamageBonus(),
				totalDefence, targetDexterity, targetEquipmentBonus,
				AIManager.instance.fightingData.criticalHitChance,
				true, out float _, out float _);
			
			if (targetAIAgentType != null)
			{
				float hp = targetAIAgentType.GetCurrentHP();

				// Without intent to kill, a lethal blow is reduced 95% of the time. It leaves HP
				// at nine tenths of the faint threshold of max HP, so the target faints rather than dies.
				if (!intentionToKillFightingTarget && hp < finalDamage && MathUtils.RollChance(0.95f))
				{
					// The reason it is not just equal to hp is that if the agent in the next step
					// HiddenFaintOrDeathMechanic triggers, it will go into the TryFaintByHP and could
					// faint freshly unfainted agents, which can soft-lock pathfinders. This means
					// it is thus NOT the best solution and should be changed in the future to avoid
					// that double casting.
					float amountForFaint = AIManager.instance.fightingData.faintPercentageThreshold * 0.9f * targetAIAgentType.GetAgent().GetMaxHealth();
					finalDamage = Mathf.Max(hp - amountForFaint, 0);
				}
			}

			if (targetStructure != null)
			{
				targetStructure.OnHit(finalDamage);
			}
			else if (targetWall != null)
			{
				targetWall.OnHit(finalDamage, audioPlayer);
			}
			else
			{
				// Zero damage counts as a deflection for the target and as an unproductive weapon
				// use.
				if (finalDamage == 0.0f)
				{
					targetAIAgentType.OnDeflectedMelee();
				}
				
				targetAIAgentType.OnHit(this, finalDamage);
			}

			AIAgentType.OnWeaponUsed(finalDamage == 0.0f, durabilityLossPercentage); //Wield the weapon
			AIAgentType.OnSuccessfulMelee();
		}
		else
		{
			AIAgentType.OnMeleeMissed();
		}
		
		AIManager.instance.OnCombatAtPosition(target.GetPosInGrid());
	}

	/// <summary>
	/// Damage is attack total minus defence total, floored at 0, then possibly critical. With flat
	/// 10, stats damage 10 at 6 of 10 and a bonus of 2, the attack is 18. With defence 3, stat
	/// defence 5 at 4 of 10 and a bonus of 1, defence is 6, so damage is 12. A critical on 0 damage
	/// starts from the minimum before multiplying.
	/// </summary>
	public static float CalculateHitDamage(float flatDamage, int attackStat, float damageBonus, float flatDefense, int defenseStat, float bonusDefense, float critChance, 
		bool isMelee, out float totalDamage, out float totalDefence)
	{
		totalDamage = flatDamage + 
		              (isMelee ? AIManager.instance.fightingData.meleeStatsDamage : AIManager.instance.fightingData.rangedStatsDamage) *
			          ((float) attackStat/ GameManager.instance.gameSettings.maxStatPoints) + damageBonus;
		totalDefence = flatDefense +
		               AIManager.instance.fightingData.statDefense * 
		               ((float) defenseStat /GameManager.instance.gameSettings.maxStatPoints) + bonusDefense;
			
		float damage = Mathf.Max(totalDamage - totalDefence, 0);

		if (Random.Range(0f, 1f) < critChance)
		{
			if (damage == 0)
			{
				damage = AIManager.instance.fightingData.criticalHitMinDamage;
			}

			damage *= AIManager.instance.fightingData.criticalHitMultiplier;
		}

		return damage;
	}

	/// <summary>
	/// Hit chance adds flat, dexterity, hunting-profession and elevated-station parts; AIAgentType
	/// must be an ActiveNPC for the profession cast. The arrow carries the precomputed hit and
	/// damage, and the target agent takes this agent as its fighting target if it has none.
	/// </summary>
	public void FireArrow(IAITargetable target, Vector3 shootPosition, float durabilityLossPercentage = 1f)
	{
		var hitChance = AIManager.instance.fightingData.rangedHitFlatChance +
		                AIManager.instance.fightingData.rangedHitStatsChance * ((float) AIAgentType.GetDexterity() / GameManager.instance.gameSettings.maxStatPoints) +
		                AIManager.instance.fightingData.rangedHitProfessionsChance * ((float) ((ActiveNPC) AIAgentType).worldNPC.GetProfessionLevel(NPCProfessionName.Hunting) / GameManager.instance.gameSettings.maxProfessionLevel) +
						(IsInElevatedStructure() ? AIManager.instance.fightingData.rangedHitHideoutChance : 0);

		float finalDamage = 0f;
		bool hit = false;
		IAIAgentType targetAIAgentType = target as IAIAgentType;

		if (Random.Range(0f, 1f) <= hitChance)
		{
			hit = true;
			float totalDefence = 0f;
			int targetDexterity = 0;
			float targetEquipmentBonus = 0f;
			var structure = target as Structure;
			
			if (structure != null)
			{
				totalDefence = GetTargetFlatDefenceFromStructure(structure);
			}
			else
			{
				var wall = target as Wall;
				
				if (wall != null)
				{
					totalDefence = GetTargetFlatDefenceFromWall(wall);
				}
				else
				{
					var targetAgent = target as IAIAgentType;
					
					if (targetAgent != null)
					{
						totalDefence = GetTargetFlatDefenceFromAgent(targetAgent);
						targetDexterity = targetAgent.GetDexterity();
						targetEquipmentBonus = targetAgent.GetEquipmentDefenceArmorBonus() + targetAgent.GetAgent().GetDefenceFromBuffs();
					}
				}
			}
			
			finalDamage = CalculateHitDamage(AIManager.instance.fightingData.rangedFlatDamage, AIAgentType.GetDexterity(), AIAgentType.GetEquipmentRangedDamageBonus(),
				totalDefence, targetDexterity, targetEquipmentBonus,
				AIManager.instance.fightingData.criticalHitChance,
				false, out float _, out float _);
			
			if (targetAIAgentType != null)
			{
				float hp = targetAIAgentType.GetCurrentHP();

				if (!intentionToKillFightingTarget && hp < finalDamage && MathUtils.RollChance(0.95f))
				{
					// The reason it is not just equal to hp is that if the agent in the next step
					// HiddenFaintOrDeathMechanic triggers, it will go into the TryFaintByHP and could
					// faint freshly unfainted agents, which can soft-lock pathfinders. This means
					// it is thus NOT the best solution and should be changed in the future to avoid
					// that double casting.
					float amountForFaint = AIManager.instance.fightingData.faintPercentageThreshold * 0.9f * targetAIAgentType.GetAgent().GetMaxHealth();
					finalDamage = Mathf.Max(hp - amountForFaint, 0);
				}
			}

			AIAgentType.OnSuccessfulRanged();
		}

		AIAgentType.OnWeaponUsed(true, durabilityLossPercentage); //Wield the bow
		NPCManager.instance.CreateArrow(this, target, shootPosition, hit, finalDamage);
		
		targetAIAgentType?.GetAgent().SetFightingTarget(this, intentionToKillFightingTarget);
	}

	/// <summary>
	/// Sums the values of all ToughSkin debuffs that carry a float.
	/// </summary>
	public float GetDefenceFromBuffs()
	{
		float defence = 0;
		if (GetDebuffModule().HasDebuff(AgentDebuffType.ToughSkin))
		{
			foreach (var debuff in GetDebuffModule().GetDebuffDict()[AgentDebuffType.ToughSkin])
			{
				var debuffFloat = debuff as DebuffWithFloat<AgentDebuffType>;
				if (debuffFloat != null)
				{
					defence += debuffFloat.value;
				}
			}
		}

		return defence;
	}

	/// <summary>
	/// The faint check runs before the shutdown check, so an agent can faint and shut down from the
	/// same blow.
	/// </summary>
	public void ReceiveDamage(float damage, AIAgentDamageType damageType)
	{
		lastDamageType = damageType;
		HP -= damage;
		TryFaintByHP();
		TryShutdownByHP();
	}

	public void TryFaintByHP()
	{
		if (!isFainted && HP / maxHP < AIManager.instance.fightingData.faintPercentageThreshold)
		{
			Faint();
		}
	}

	/// <summary>
	/// Skipped while the game makes agents invulnerable.
	/// </summary>
	public void TryShutdownByHP()
	{
		if (HP <= 0 && !IsShuttingDown() && !GameManager.instance.agentInvulnerable)
		{
			Shutdown();
		}
	}

	/// <summary>
	/// Ignored while a target is set. The target records that it is focused, two NPCs starting a
	/// fight that is not mutual trigger a notification, and the plan is interrupted so combat goals
	/// can take over.
	/// </summary>
	public void SetFightingTarget(AIAgent target, bool wantsTargetDead = false)
	{
		if (fightingTarget == null)
		{
			isMovingToFightingTargetMeetup = false;

			fightingTarget = target;
			intentionToKillFightingTarget = wantsTargetDead;
			startedCombatTimestamp = GameManager.instance.GetWorldTime();
			combatState = CombatState.Fighting;
			
			fightingTarget.AddFighterFocusesUs(this);

			if (fightingTarget.fightingTarget != this)
			{
				ActiveNPC activeNPC = AIAgentType as ActiveNPC;
			
				if (activeNPC != null)
				{
					ActiveNPC fightingNPC = fightingTarget.AIAgentType as ActiveNPC;

					if (fightingNPC != null)
					{
						NotificationManager.instance.TriggerNotification(NotificationName.VillagersFighting, NotificationContextTypeName.Default, null,
							new List<INotificationTarget> {activeNPC, fightingNPC});
					}
				}
			}

			InterruptCurrentPlan();
		}
	}

	public bool IntentionToKillFightingTarget()
	{
		return intentionToKillFightingTarget;
	}

	public void OverrideIntentionToKillFightingTarget(bool value)
	{
		intentionToKillFightingTarget = value;
	}

	/// <summary>
	/// The target is usually dropped from the fight-worthy set too, so it is not picked again;
	/// fleeing keeps it there.
	/// </summary>
	public void RemoveFightingTarget(bool removeNearbyAgent = true)
	{
		if (fightingTarget != null)
		{
			if (removeNearbyAgent)
			{
				fightWorthyNearbyAgents.Remove(fightingTarget);
			}

			fightingTarget.RemoveFighterFocusesUs(this);
			fightingTarget = null;
		}
	}

	/// <summary>
	/// After dropping the target, entering Fighting again picks the next candidate, or falls back
	/// to None if none exists.
	/// </summary>
	public void RemoveAndTryFindNewFightingTarget()
	{
		RemoveFightingTarget();
		// When a fighting target was removed, try to find the next closest, that maybe cannot be reached
		SetCombatState(CombatState.Fighting);
	}

	/// <summary>
	/// Copies are iterated because RemoveFightingTarget changes focusedUsFighters and the sets are
	/// edited in the loop.
	/// </summary>
	public void RemoveNPCFightingTargetsAndUsTargets()
	{
		foreach (AIAgent aiAgent in new List<AIAgent>(focusedUsFighters))
		{
			if (aiAgent.AIAgentType is ActiveNPC)
			{
				aiAgent.RemoveFightingTarget(true);
			}
		}

		foreach (AIAgent aiAgent in new HashSet<AIAgent>(fightWorthyNearbyAgents))
		{
			if (aiAgent.AIAgentType is ActiveNPC)
			{
				fightWorthyNearbyAgents.Remove(aiAgent);
			}
		}

		foreach (AIAgent aiAgent in new HashSet<AIAgent>(fleeWorthyNearbyAgents))
		{
			if (aiAgent.AIAgentType is ActiveNPC)
			{
				fleeWorthyNearbyAgents.Remove(aiAgent);
			}
		}

		if (fightingTarget?.AIAgentType is ActiveNPC)
		{
			RemoveFightingTarget();
		}
	}

	public AIAgent GetFightingTarget()
	{
		return fightingTarget;
	}

	public List<AIAgent> GetFightersFocusedUs()
	{
		return focusedUsFighters;
	}

	public void AddFighterFocusesUs(AIAgent agent)
	{
		focusedUsFighters.Add(agent);
	}

	public void RemoveFighterFocusesUs(AIAgent agent)
	{
		focusedUsFighters.Remove(agent);
		AIAgentType.FighterFocusUsWasRemoved(agent);
	}

	/// <summary>
	/// With intent to kill the fight lasts while the target has HP; otherwise only until it faints.
	/// A finished target is replaced through RemoveAndTryFindNewFightingTarget.
	/// </summary>
	public bool ShouldContinueFighting()
	{
		if (fightingTarget != null && ((intentionToKillFightingTarget && fightingTarget.HP > 0) || (!intentionToKillFightingTarget && !fightingTarget.isFainted)))
		{
			return true;
		}
		else if (fightingTarget != null)
		{
			RemoveAndTryFindNewFightingTarget();
			return false;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Flat time plus a dexterity part that shrinks as dexterity rises, minus the hit penalty when
	/// set. Flat 1 and stats 2 at dexterity 5 of 10 give 2.
	/// </summary>
	public float GetAttackCooldownSeconds()
	{
		return AIManager.instance.fightingData.attackCooldownFlatSeconds 
		       + AIManager.instance.fightingData.attackCooldownStatsSeconds * (1 - (float)AIAgentType.GetDexterity()/GameManager.instance.gameSettings.maxStatPoints)
		       - (penalizeNextAttack ? AIManager.instance.fightingData.attackCooldownHitPenalty : 0);
	}

	public static float GetMinimumAttackCooldownSeconds()
	{
		return AIManager.instance.fightingData.attackCooldownFlatSeconds;
	}

	public void ResetAttackPenality()
	{
		penalizeNextAttack = false;
	}

	private bool IsInElevatedStructure()
	{
		if (occupiedTargetable != null)
		{
			var structure = occupiedTargetable as Structure;

			if (structure != null)
			{
				StructureBehavior.ObservingStationBehavior observingStationBehavior = structure.GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;

				if (observingStationBehavior != null)
				{
					return observingStationBehavior.HasElevatedBonus();
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Health is capped at maxHP. Recovery uses its own threshold, separate from the faint
	/// threshold, and unfainting interrupts the plan so goals are re-picked.
	/// </summary>
	public void RegenerateHealth(float healthRegenerated)
	{
		HP = Mathf.Min(maxHP, HP + healthRegenerated);

		if (isFainted && HP / maxHP >= AIManager.instance.fightingData.faintRecoverPercentageThreshold)
		{
			isFainted = false;
			InterruptCurrentPlan();
			ResetGoalQueue();
			ResetPlanningGoal();
			AIAgentType.GetActiveOrganization()?.OnMemberAgentUnfainted(this);
		}
	}

	public void InitializeHealth(float health)
	{
		maxHP = health;
		HP = health;
	}

	/// <summary>
	/// Keeps the HP percentage: 50 of 100 with a new maximum of 80 becomes 40. A non-positive
	/// result takes one point of damage, which triggers the faint and shutdown checks.
	/// </summary>
	public void SetMaxHP(float newMaxHP)
	{
		float currentPercentage = HP / maxHP;
		maxHP = newMaxHP;
		HP = maxHP * currentPercentage;

		if (HP <= 0 || maxHP <= 0)
		{
			// This should not happen, but it happened at least once, so to be safe.
			ReceiveDamage(1f, AIAgentDamageType.OldAge);
		}
	}

	public float GetCurrentHealth()
	{
		return HP;
	}

	public float GetMaxHealth()
	{
		return maxHP;
	}

	public float GetCurrentHealthPercentage()
	{
		return HP / maxHP;
	}

	/// <summary>
	/// Leaves combat, interrupts the plan, cancels any waiting plan and tells the organization.
	/// </summary>
	private void Faint()
	{
		isFainted = true;
		AIAgentType.OnFainted();
		SetCombatState(CombatState.None);
		InterruptCurrentPlan();
		ResetGoalQueue();
		ResetPlanningGoal();
		AIAgentType.GetActiveOrganization()?.OnMemberAgentFainted(this);
	}
	
	public bool IsImmobilized()
	{
		return immobilized;
	}

	public void SetImmobilized()
	{
		immobilized = true;
	}

	public void RemoveImmobilized()
	{
		immobilized = false;
	}

	public void SetMovingToFightingTargetMeetup(bool val)
	{
		isMovingToFightingTargetMeetup = val;
	}

	public bool IsMovingToFightingTargetMeetup()
	{
		return isMovingToFightingTargetMeetup;
	}

	public HashSet<AIAgent> GetFleeWorthyNearbyAgents()
	{
		return fleeWorthyNearbyAgents;
	}

	public HashSet<AIAgent> GetFightWorthyNearbyAgents()
	{
		return fightWorthyNearbyAgents;
	}

	private void FightingOnAgentRemoved(AIAgent aiAgent)
	{
		fleeWorthyNearbyAgents.Remove(aiAgent);
		fightWorthyNearbyAgents.Remove(aiAgent);

		if (fightingTarget == aiAgent)
		{
			RemoveAndTryFindNewFightingTarget();
		}
	}

	/// <summary>
	/// Leaves a state that became invalid or whose agent fainted. Without a state, it enters the
	/// first valid one in weight order. A state whose RunState returns false is dropped without
	/// LeaveState.
	/// </summary>
	public void UpdateAgentFighting()
	{
		if (currentFightingState != null && (!currentFightingState.IsValidState() || isFainted))
		{
			currentFightingState.LeaveState();
			currentFightingState = null;
		}

		if (currentFightingState == null && !isFainted)
		{
			foreach (FightingStateBase fightingState in availableFightingStates)
			{
				if (fightingState.IsValidState() && fightingState.CanEnter())
				{
					currentFightingState = fightingState;
					currentFightingState.EnterState();
					break;
				}
			}
		}

		if (currentFightingState != null)
		{
			if (!currentFightingState.RunState())
			{
				currentFightingState = null;
			}
		}
	}

	public CombatState GetCombatState()
	{
		return combatState;
	}

	/// <summary>
	/// Entering Fighting without a target first looks for one and falls back to None if none is
	/// found. It then clears or keeps the target by state, stamps the start of fleeing and the end
	/// of fleeing or fighting, and always asks for a goal queue rebuild.
	/// </summary>
	public void SetCombatState(CombatState combatState)
	{
		CombatState previousCombatState = this.combatState;
		if (combatState == CombatState.Fighting && fightingTarget == null)
		{
			FindNewFightingTarget();
			// If found a combat target, re-enter the state, this avoids zone and state name check, because it will have the same name as the current activity
			// but for a different target. Recalculating the correct plan requires different goal and changes priority which is unnecessary.
			if (fightingTarget == null)
			{
				combatState = CombatState.None;
			}
		}

		this.combatState = combatState;

		switch (combatState)
		{
			case CombatState.None:
				RemoveFightingTarget();
				break;
			
			case CombatState.Fleeing:
				RemoveFightingTarget(removeNearbyAgent: false);
				break;
			
			case CombatState.Fighting:
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(combatState), combatState, null);
		}

		if (previousCombatState != CombatState.Fleeing && this.combatState == CombatState.Fleeing)
		{
			startFleeingTimestamp = GameManager.instance.GetWorldTime();
		}

		if (previousCombatState == CombatState.Fleeing && this.combatState == CombatState.None)
		{
			stopFleeTimestamp = GameManager.instance.GetWorldTime();
		}

		if (previousCombatState == CombatState.Fighting && this.combatState == CombatState.None)
		{
			stopFightingTimestamp = GameManager.instance.GetWorldTime();
		}
		
		ResetGoalQueue();
	}

	/// <summary>
	/// Prunes nearby agents by squared grid distance; flee-worthy agents that stopped fighting are
	/// dropped too. Fleeing ends when no threat is left or the hard time cap passes, and chasing a
	/// fleeing target ends beyond the stop-chase distance.
	/// </summary>
	public void UpdateOutOfRangeNearbyAgents()
	{
		FightingData fightingData = AIManager.instance.fightingData;
		
		// Distance checks for fighting/fleeing agents
		float maxCombatDist = fightingData.combatDistance;
		maxCombatDist *= maxCombatDist;

		HashSet<AIAgent> agentsToRemove = new HashSet<AIAgent>();

		foreach (AIAgent aiAgent in fleeWorthyNearbyAgents)
		{
			Vector3Int dist = posInGrid - aiAgent.posInGrid;
			
			if (dist.sqrMagnitude > maxCombatDist || aiAgent.GetCombatState() != CombatState.Fighting)
			{
				agentsToRemove.Add(aiAgent);
			}
		}
		
		fleeWorthyNearbyAgents.ExceptWith(agentsToRemove);

		agentsToRemove = new HashSet<AIAgent>();

		foreach (AIAgent aiAgent in fightWorthyNearbyAgents)
		{
			Vector3Int dist = posInGrid - aiAgent.posInGrid;

			if (dist.sqrMagnitude > maxCombatDist)
			{
				agentsToRemove.Add(aiAgent);
			}
		}

		fightWorthyNearbyAgents.ExceptWith(agentsToRemove);

		// Flee until stopping timer has expired to return now
		if (GetCombatState() == CombatState.Fleeing && (fleeWorthyNearbyAgents.Count == 0 ||
		                                                WorldTime.TimestampIsDeltaTimeAgo(
			                                                GameManager.instance.GetWorldTime(), startFleeingTimestamp,
			                                                fightingData.stopFleeingHardCapHours * 60 * 60)))
		{
			SetCombatState(CombatState.None);
		}
		
		// Fight until nobody is fleeing
		if (currentGoal is GMoveToFight && fightingTarget != null && fightingTarget.combatState == CombatState.Fleeing)
		{
			Vector3Int dist = posInGrid - fightingTarget.posInGrid;
			int distSquared = dist.sqrMagnitude;
			int maxDistSquared = AIManager.instance.fightingData.stopChaseDistance;
			maxDistSquared *= maxDistSquared;
			
			if (distSquared > maxDistSquared)
			{
				RemoveAndTryFindNewFightingTarget();
			}
		}
	}
	
	/// <summary>
	/// Only agents with fewer fighters on them than the limit qualify. Agents already fighting this
	/// one come first, then the nearest: at distances 4 and 2, one fighting us wins over the closer
	/// one. The chosen agent's own intent to kill is copied.
	/// </summary>
	private void FindNewFightingTarget()
	{
		if (fightWorthyNearbyAgents.Count == 0)
		{
			return;
		}
		
		List<AIAgent> agentsToSelect = new List<AIAgent>(fightWorthyNearbyAgents.Count);

		foreach (AIAgent aiAgent in fightWorthyNearbyAgents)
		{
			if (aiAgent.GetFightersFocusedUs().Count < AIManager.instance.fightingData.maxFightersPerTarget)
			{
				agentsToSelect.Add(aiAgent);
			}
		}

		if (agentsToSelect.Count == 0)
		{
			return;
		}
		
		agentsToSelect.Sort((agentA, agentB) =>
		{
			// First compare keys in order of preference

			// Fight agent who is already targeting us.
			int agentAFightingUs = agentA.GetFightingTarget() == this ? 1 : 0;
			int agentBFightingUs = agentB.GetFightingTarget() == this ? 1 : 0;

			if (agentAFightingUs != agentBFightingUs)
			{
				return agentBFightingUs - agentAFightingUs;
			}

			// Then sort by closest agent.
			int firstAgentSqrDist = (agentA.posInGrid - posInGrid).sqrMagnitude;
			int secondAgentSqrDist = (agentB.posInGrid - posInGrid).sqrMagnitude;

			return firstAgentSqrDist - secondAgentSqrDist;
		});

		SetFightingTarget(agentsToSelect[0], agentsToSelect[0].IntentionToKillFightingTarget());
	}

	/// <summary>
	/// Only idle, conscious agents react, with a chance that depends on distance to the combat.
	/// Fight-worthy agents are also flee-worthy. A roll, or a fight that ended recently, makes the
	/// agent fight; otherwise it flees.
	/// </summary>
	public void OnCombatInArea(Vector3Int combatPos, List<AIAgent> fleeingAgents, List<AIAgent> fightingAgents)
	{
		if (!isFainted && combatState == CombatState.None)
		{
			float distance = (combatPos - posInGrid).magnitude;

			if (MathUtils.RollChance(AIManager.instance.fightingData.probabilityToResolveTriggeredCombatByDistance.Evaluate(distance)))
			{
				foreach (AIAgent otherAgent in fightingAgents)
				{
					if (otherAgent != this)
					{
						if (AIAgentType.IsFightWorthyToAgent(otherAgent))
						{
							fightWorthyNearbyAgents.Add(otherAgent);
							fleeWorthyNearbyAgents.Add(otherAgent);
						}
						else if (AIAgentType.IsFleeWorthyToAgent(otherAgent))
						{
							fleeWorthyNearbyAgents.Add(otherAgent);
						}
					}
				}

				if (fightWorthyNearbyAgents.Count > 0)
				{
					if (MathUtils.RollChance(AIAgentType.GetInitialFightBackOnCombatTriggerChance()) || 
					    !WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), stopFightingTimestamp,
						    AIManager.instance.fightingData.timeSinceLastFightEndToOverruleFleeingMinutes * WorldTime.ticksPerMinute))
					{
						SetCombatState(CombatState.Fighting);
					}
					else
					{
						SetCombatState(CombatState.Fleeing);
					}
				}
				else if (fleeWorthyNearbyAgents.Count > 0)
				{
					SetCombatState(CombatState.Fleeing);
				}
			}
		}
	}

	/// <summary>
	/// A fleeing agent may turn and fight when hit. A fighter chasing its target switches to an
	/// attacker that targets it and is closer than the current target.
	/// </summary>
	public void OnHitByOtherAgent(AIAgent dealer)
	{
		if (GetCombatState() == CombatState.Fleeing && MathUtils.RollChance(AIAgentType.GetFightBackOnDamageTakenChance()))
		{
			SetCombatState(CombatState.Fighting);
		}
		else if (GetCombatState() == CombatState.Fighting && dealer.GetFightingTarget() == this &&
		         currentGoal is GMoveToFight && fightingTarget != null)
		{
			if ((dealer.posInGrid - posInGrid).sqrMagnitude <
			    (fightingTarget.posInGrid - posInGrid).sqrMagnitude)
			{
				RemoveFightingTarget(removeNearbyAgent: false);
				SetFightingTarget(dealer, dealer.IntentionToKillFightingTarget());
			}
		}
	}

	/// <summary>
	/// True while less than the cool-down time has passed since fleeing last ended.
	/// </summary>
	public bool IsCoolingDownFromFleeing()
	{
		return !WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), stopFleeTimestamp, AIManager.instance.fightingData.fleeCoolDownTimeInMinutes * WorldTime.ticksPerMinute);
	}

	/// <summary>
	/// Chasers heading for a spot next to this agent re-plan when that spot is no longer next to
	/// the access point this agent now walks to.
	/// </summary>
	private void TryUpdateFocusUsAgentsWithNewTarget()
	{
		Vector3Int myPos = CAAccessPoint.PosInGrid;

		foreach (AIAgent fightWorthyFleeingAgent in focusedUsFighters)
		{
			if (fightWorthyFleeingAgent.currentGoal is GMoveToFight && fightWorthyFleeingAgent.CAPlanStep != null && 
			    fightWorthyFleeingAgent.CAPlanStep.activity is ACMoveToFight && fightWorthyFleeingAgent.CAAccessPoint != null)
			{
				if (!GridObjectUtils.TestPositionIsNeighbour(myPos, fightWorthyFleeingAgent.CAAccessPoint.PosInGrid))
				{
					fightWorthyFleeingAgent.InterruptCurrentPlan();
				}
			}
		}
	}
}
