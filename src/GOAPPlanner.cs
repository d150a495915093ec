using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GOAPPlanner
{
    //contains all states: StateTuple => activity
    private Dictionary<Tuple<string, bool>, List<AIActivity>> activitiesWithEffectDictionary;

    //contains all activities agent can do with a specified inventory resource as production
    //used to find consumption producing activities
    private Dictionary<ResourceName, List<AIActivity>> agentActivitiesWithResourceProduction;
    
    //the following are activities that need special declaring/handling  
    private AIActivity dumpActivity;
    private AIActivity reservePartnerActivity;
    
    //contains all activities other individuals can do
    //used to find resource production activities of external all targets
    private Dictionary<ResourceName, List<AIActivity>> otherActivitiesWithResourceProduction;

    //defined for agent AND all organizations he's member of
    private Dictionary<ResourceName, List<AIActivity>> multipleOthersActivitiesWithResourceProduction;

    private AIAgent AIAgent;

    public bool interruptSearch;
    
    public const float GOAP_STATES_HEURISTIC = 3f;
    public const float GOAP_RESOURCES_HEURISTIC = 0.5f;
    private static int SEARCH_LIMIT = 250;

    /// <summary>
    /// Construct GOAP planner for one agent
    /// </summary>

    public GOAPPlanner(AIAgent aiAgent)
    {
        AIAgent = aiAgent;
        activitiesWithEffectDictionary = new Dictionary<Tuple<string, bool>, List<AIActivity>>();
        agentActivitiesWithResourceProduction = new Dictionary<ResourceName, List<AIActivity>>();
        otherActivitiesWithResourceProduction = new Dictionary<ResourceName, List<AIActivity>>();
        multipleOthersActivitiesWithResourceProduction = new Dictionary<ResourceName, List<AIActivity>>();
    }

    /// <summary>
    /// Dump and reserve-partner activities are held apart and never indexed, so search never
    /// expands them; they are appended only once a plan is found. Adding the same activity twice
    /// lists it twice.
    /// </summary>
    public void AddActivityToPlanner(AIActivity activity)
    {
        if (activity is ACStoreAwayUnusedInventory)
        {
            dumpActivity = activity;
            return;
        }
        if (activity is ACReservePartner)
        {
            reservePartnerActivity = activity;
            return;
        }
        //INDEX STATES
        //should use effects only as there may be more than one state change
        //but if it's a nextNode, we must have one of effect states - if other of effect states not satisfied, it can alternatively also be used
        //if it's a goalNode
        //if it is desired
        //already satisfied node will be marked as satisfied and never expanded
        //to be expanded, node must contain unsatisfied goal state

        //don't merge neighbours!! when you add a neighbour, target of neigbhour will already be set
        //if incorrect, there was a special case of neighbour that had defined target, but this should be declared in a wrapper method

        
        var statesDictionary = activitiesWithEffectDictionary;
        
        Dictionary<ResourceName, List<AIActivity>> resourceProductionDictionary;
        
        // Which production index an activity goes into depends only on its production target type;
        // RemoveActivityFromPlanner must pick the same dictionary.
        if (activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
        {
            resourceProductionDictionary = agentActivitiesWithResourceProduction;
        }
        else if (activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Other)
        {
            resourceProductionDictionary = otherActivitiesWithResourceProduction;
        }
        else
        {
            resourceProductionDictionary = multipleOthersActivitiesWithResourceProduction;
        }

        foreach (var kvp in activity.GetStateEffects())
        {
            if (statesDictionary.ContainsKey(kvp))
            {
                statesDictionary[kvp].Add(activity);    
            }
            else
            {
                statesDictionary.Add(kvp, new List<AIActivity>(){activity});
            }
        }
        
        var resourcesProduced = activity.GetResourcesProduced();

        for (int i = 0; i < resourcesProduced.Count; i++)
        {
            if (resourceProductionDictionary.ContainsKey(resourcesProduced[i]))
            {
                resourceProductionDictionary[resourcesProduced[i]].Add(activity);
            }
            else
            {
                resourceProductionDictionary.Add(resourcesProduced[i], new List<AIActivity>(){activity});
            }
        }
    }

    /// <summary>
    /// Removal checks key and membership first, so removing an activity that was never added does
    /// nothing. Only one occurrence is removed per list, and emptied lists stay as keys.
    /// </summary>
    public void RemoveActivityFromPlanner(AIActivity activity)
    {
        //no need to distinguish individual sets, every individual has all activities from individuals he's member of!
        
        var statesDictionary = activitiesWithEffectDictionary;

        Dictionary<ResourceName, List<AIActivity>> resourceProductionDictionary;
        
        if (activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Agent)
        {
            resourceProductionDictionary = agentActivitiesWithResourceProduction;
        }
        else if (activity.ProductionResourceFlowTargetType == ResourceFlowTargetType.Other)
        {
            resourceProductionDictionary = otherActivitiesWithResourceProduction;
        }
        else
        {
            resourceProductionDictionary = multipleOthersActivitiesWithResourceProduction;
        }

        foreach (var kvp in activity.GetStateEffects())
        {
            if (statesDictionary.ContainsKey(kvp))
            {
                if (statesDictionary[kvp].Contains(activity))
                {
                    statesDictionary[kvp].Remove(activity);    
                }
            }
        }
        
        var resourcesProduced = activity.GetResourcesProduced();

        for (int i = 0; i < resourcesProduced.Count; i++)
        {
            if (resourceProductionDictionary.ContainsKey(resourcesProduced[i]))
            {
                if (resourceProductionDictionary[resourcesProduced[i]].Contains(activity))
                {
                    resourceProductionDictionary[resourcesProduced[i]].Remove(activity);
                }
            }
        }   
    }

    /// <summary>
    /// Collects activities that could close an unsatisfied state or the head target's unsatisfied
    /// resource demand. The HashSet makes an activity matching several demands yield one candidate.
    /// Penalised activities and those whose CalculateContext returns null are skipped.
    /// </summary>
    private List<GOAPNode> CreateNeighbours(GOAPNode node)
    {
        List<GOAPNode> neighbours = new List<GOAPNode>();
        Dictionary<string, StateDefinitionItem> states = node.GetStateDefinition();
        Dictionary<ResourceName, ResourceFlowItem> resources = node.GetResourceFlow();
        HashSet<AIActivity> neighbourActivities = new HashSet<AIActivity>();
        
        //state neighbours
        foreach (var kvp in states)
        {
            if (kvp.Value.IsSatisfied() == false)
            {
                List<AIActivity> selectiveListOfActivitiesWithStateEffect;
                
                activitiesWithEffectDictionary.TryGetValue(kvp.Value.GetStateTuple(), out selectiveListOfActivitiesWithStateEffect);
                
                if (selectiveListOfActivitiesWithStateEffect == null)
                {
                    continue;
                }

                for (int i = 0; i < selectiveListOfActivitiesWithStateEffect.Count; i++)
                {
                    if(selectiveListOfActivitiesWithStateEffect[i].IsPenalised()) {continue;}
                    
                    neighbourActivities.Add(selectiveListOfActivitiesWithStateEffect[i]);
                }   
            }
        }

        foreach (var kvp in resources)
        {
            if (kvp.Value.IsSatisfied() == false)
            {
                List<AIActivity> selectiveListOfActivitiesWithResourceProduction;
                
                // Producers are looked up only in the dictionary matching the head target type, so
                // agent, other and multiple-other production never mix.
                if (node.resourceFlowTargetType == ResourceFlowTargetType.Agent)
                {
                    agentActivitiesWithResourceProduction.TryGetValue(kvp.Key, out selectiveListOfActivitiesWithResourceProduction);
                }
                else if(node.resourceFlowTargetType == ResourceFlowTargetType.Other)
                {
                    otherActivitiesWithResourceProduction.TryGetValue(kvp.Key, out selectiveListOfActivitiesWithResourceProduction);
                }
                else
                {
                    multipleOthersActivitiesWithResourceProduction.TryGetValue(kvp.Key, out selectiveListOfActivitiesWithResourceProduction);
                }
                
                if (selectiveListOfActivitiesWithResourceProduction == null)
                {
                    continue;
                }

                for (int i = 0; i < selectiveListOfActivitiesWithResourceProduction.Count; i++)
                {
                    if(selectiveListOfActivitiesWithResourceProduction[i].IsPenalised()) {continue;}
                    
                    neighbourActivities.Add(selectiveListOfActivitiesWithResourceProduction[i]);
                }           
            }
        }

        foreach (var neighbourActivity in neighbourActivities)
        {
            var edge = neighbourActivity.CalculateContext(node);

            if (edge == null)
            {   
                continue;
            }
            
            // The edge is rejected when any of its preconditions asks for the opposite of a goal
            // value the node already tracks.
            if (TestPreconditionsForGoal(states, edge.preconditions, edge.effects))
            {
                GOAPNode n = new GOAPNode(edge, AIAgent, node.GetGoal());
                neighbours.Add(n);
            }
        }

        return neighbours;
    }

    //if preconditions overlaps a node state......and has the same value, it's fine otherwise not
    private bool TestPreconditionsForGoal(Dictionary<string, StateDefinitionItem> stateDefinition, 
        List<Tuple<string, bool>> preconditions, List<Tuple<string,bool>> effects)
    {
        for (int i = 0; i < preconditions.Count; i++)
        {
            if (stateDefinition.ContainsKey(preconditions[i].first))
            {
                if (stateDefinition[preconditions[i].first].GetGoalEffect() != preconditions[i].second)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Best-first search from the goal node backwards. Returns null when interrupted, when the
    /// queue empties, when more than SEARCH_LIMIT expansions pass without a satisfied node, when a
    /// cooperative goal gets no partner reservation, or when the plan would be empty.
    /// </summary>
    public List<ActivityPlanStep> ConstructPlan(AIGoal goal)
    {
        interruptSearch = false;

        PriorityQueue<GOAPNode> openQueue = new PriorityQueue<GOAPNode>(new GOAPNode.Comparer());
        Dictionary<int, GOAPNode> graph = new Dictionary<int, GOAPNode>();

        bool planFound = false;
        int expandedNodes = 0;

        GOAPNode currentNode = new GOAPNode(goal, AIAgent);
        openQueue.Push(currentNode);
        graph.Add(currentNode.GetHashCode(), currentNode);

        // interruptSearch may be set from outside to stop the loop; it is reset on entry and exit
        // so a stale request never cancels the next search.
        while (openQueue.Count > 0 && !interruptSearch)
        {
            currentNode = openQueue.Pop();

            if (!graph.ContainsKey(currentNode.GetHashCode()))
            {
                throw new Exception("Node in queue but not in graph dictionary in GOAP Planner");
            }

            // Stale queue copies are skipped by checking the closed state of the node stored in
            // the graph under the same hash.
            if (graph[currentNode.GetHashCode()].GetState() == GOAPNodeStates.closed)
            {
                continue;
            }

            // The goal test runs on pop, not on push, so the cheapest node satisfying all
            // conditions is the one returned.
            if (currentNode.TestPlanCondition())
            {
                planFound = true;
                break;
            }

            // Checked after the goal test, so a satisfying node popped on the last allowed step is
            // still accepted.
            if (expandedNodes > SEARCH_LIMIT)
            {
                break;
            }

            List<GOAPNode> neighbours = CreateNeighbours(currentNode);

            for (int i = 0; i < neighbours.Count; i++)
            {
                if (graph.ContainsKey(neighbours[i].GetHashCode()))
                {
                    GOAPNode existingNode = graph[neighbours[i].GetHashCode()];

                    // A known node is replaced and requeued only when it is not closed and the new
                    // path is strictly cheaper; closed nodes are never reopened.
                    if (existingNode.GetState() != GOAPNodeStates.closed && neighbours[i].GetG() < existingNode.GetG())
                    {
                        neighbours[i].SetState(GOAPNodeStates.open);
                        graph[neighbours[i].GetHashCode()] = neighbours[i];
                        openQueue.Push(neighbours[i]);
                    }
                }
                else
                {
                    neighbours[i].SetState(GOAPNodeStates.open);
                    graph[neighbours[i].GetHashCode()] = neighbours[i];
                    openQueue.Push(neighbours[i]);
                }
            }

            currentNode.SetState(GOAPNodeStates.closed);
            expandedNodes++;
        }

        interruptSearch = false;

        if (!planFound)
        {
            return null;
        }

        //dumping of unused inventory is appended to the plan if possible
        if (dumpActivity != null)
        {
            // The dump step is optional: if it cannot apply, the plan keeps going without it.
            GOAPEdge dumpEdge = dumpActivity.CalculateContext(currentNode);

            if (dumpEdge != null)
            {
                currentNode = new GOAPNode(dumpEdge, AIAgent, currentNode.GetGoal());
            }
        }

        //cooperative goals need a reserved partner, otherwise there is no plan
        if (goal is AICooperativeGoal)
        {
            // Assumes reservePartnerActivity was registered whenever cooperative goals are
            // planned; a null here would throw.
            GOAPEdge reserveEdge = reservePartnerActivity.CalculateContext(currentNode);

            if (reserveEdge != null)
            {
                currentNode = new GOAPNode(reserveEdge, AIAgent, currentNode.GetGoal());
            }
            else
            {
                return null;
            }
        }

        // Steps are collected from the last node back to the goal. Because search ran backwards
        // from the goal, this yields execution order with the reserve step first and the
        // goal-satisfying step last.
        List<ActivityPlanStep> plan = currentNode.ConstructPlan(null);

        if (plan.Count == 0)
        {
            return null;
        }

        return plan;
    }

    //applying the plan directly to aiAgentState changes its logic so it would prompt call costly function - not do it
    public class StateDefinitionItem
    {
        private string stateName;
        private bool goalEffect;
        private bool currentValue;

        public StateDefinitionItem(string stateName, bool currentValue, bool goalEffect)
        {
            this.stateName = stateName;
            this.goalEffect = goalEffect;
            this.currentValue = currentValue;
        }

        public StateDefinitionItem(StateDefinitionItem item)
        {
            this.stateName = item.stateName;
            this.goalEffect = item.goalEffect;
            this.currentValue = item.currentValue;
        }

        public Tuple<string, bool> GetStateTuple()
        {
            return new Tuple<string, bool>(stateName, goalEffect);
        }
        
        public override int GetHashCode()
        {
            // Name, goal and current value are mixed with separate multipliers so the node hash
            // changes when only the current value flips.
            return stateName.GetHashCode()*10000 + goalEffect.GetHashCode()*10 + currentValue.GetHashCode();
        }
        
        public void ApplyEffect(bool effect)
        {
            currentValue = effect;
        }

        public bool IsSatisfied()
        {
            return goalEffect == currentValue;
        }
        
        public bool GetGoalEffect()
        {
            return goalEffect;
        }

        public static bool operator == (StateDefinitionItem a, StateDefinitionItem b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a,b))
            {
                return true;
            }
        
            // If one is null, but not both, return false.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator != (StateDefinitionItem a, StateDefinitionItem b)
        {
            if (ReferenceEquals(a,b))
            {
                return false;
            }
        
            // If one is null, but not both, return true.
            if (((object) a == null) || ((object) b == null)) 
            {
                return true;
            }
            return !a.Equals(b);
        }
        
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false
            StateDefinitionItem p = obj as StateDefinitionItem;
            
            if ((object)p == null)
            {
                return false;
            }

            bool hashCheck = stateName == p.stateName;
            bool currentValueCheck = currentValue == p.currentValue;
            bool goalCheck = goalEffect == p.goalEffect;
            return hashCheck && currentValueCheck && goalCheck;
        }

    }
    
    //need to account for production AND consumption for a starting good - goal is only consuming in the beginning, because it is determined
    public class ResourceFlowItem
    {
        private ResourceName resourceName;
        public int goalProduction { get; private set; }
        public int variableProduction { get; private set; }
        public int currentValue { get; private set; }
        

        public ResourceFlowItem(ResourceName resourceName, int currentValue, int goalProduction, int variableProduction)
        {
            this.resourceName = resourceName;
            this.currentValue = currentValue;
            this.goalProduction = goalProduction;
            this.variableProduction = variableProduction;
        }

        /// <summary>
        /// The copy leaves variableProduction at 0, so nodes built from a parent edge cap
        /// production at goalProduction alone.
        /// </summary>
        public ResourceFlowItem(ResourceFlowItem item)
        {
            this.resourceName = item.resourceName;
            this.currentValue = item.currentValue;
            this.goalProduction = item.goalProduction;
        }

        /// <summary>
        /// If there is a chance to produce more than needed, return that there is no specific demand - NOT WHETHER IT IS OR ISN'T NECESSARY
        /// Demand for resources leads to production activities - active resource itself affects GOAP costing - 
        /// there is a distinction between currently available resources and expandable resources, but it isn't input
        /// That means difference between production and consumption will be the same. It is affected in GetMinimumDemand
        /// </summary>
        public void IncreaseProductionUpToConsumption(int production)
        {
            //IT CAN BE ACTIVELY PRODUCED - WILL BE AUTOMATIC AND BE THE SAME
            //this is for states which are by default true to neglect them from demand as they cannot increase gathering of any resource
            currentValue += production;
            // Production is capped at goalProduction + variableProduction; output beyond the goal
            // plus allowed variable amount is discarded. Example: current 2, goal 5, variable 1,
            // production 10 gives min(12, 6) = 6.
            currentValue = Mathf.Min(currentValue, goalProduction + variableProduction);
        }
        
        public void IncreaseConsumption(int consumption)
        {
            goalProduction += consumption;
        }

        public override int GetHashCode()
        {
            // goalProduction and currentValue both enter the hash, so raising consumption or
            // production on a flow gives a new node identity.
            return (int) resourceName*1000 + goalProduction.GetHashCode()*25 + currentValue;
        }

        public int GetVariableProduction()
        {
            return variableProduction;
        }

        public int GetMinimumDemand()
        {
            // Can be negative when current exceeds the goal; unlike GetMaximumDemand it is not
            // clamped at 0.
            return goalProduction - currentValue;
        }

        public int GetMaximumDemand()
        {
            // Example: goal 5, variable 2, current 3 gives 4; current 9 gives 0 rather than
            // negative.
            return Mathf.Max(0, goalProduction + variableProduction - currentValue);
        }

        public bool IsSatisfied()
        {
            return currentValue >= goalProduction; ;
        }
        
        
        public static bool operator == (ResourceFlowItem a, ResourceFlowItem b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a,b))
            {
                return true;
            }
        
            // If one is null, but not both, return false.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator != (ResourceFlowItem a, ResourceFlowItem b)
        {
            if (ReferenceEquals(a,b))
            {
                return false;
            }
        
            // If one is null, but not both, return true.
            if (((object) a == null) || ((object) b == null)) 
            {
                return true;
            }
            return !a.Equals(b);
        }
        
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false
            ResourceFlowItem p = obj as ResourceFlowItem;
            
            if ((object)p == null)
            {
                return false;
            }

            bool hashCheck = resourceName == p.resourceName;
            bool currentValueCheck = currentValue == p.currentValue;
            bool goalCheck = goalProduction == p.goalProduction;
            return hashCheck && currentValueCheck && goalCheck;
        }

    }

    public class GOAPNode
    {
        public GOAPEdge parentEdge;

        private Dictionary<string, StateDefinitionItem> stateDefinition;
        
        //actual change that is being decided upon
        private Dictionary<ResourceName, ResourceFlowItem> currentResourceFlow;

        private Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, ResourceFlowItem>> allResourceFlows;

        private Stack<ResourceFlotTargetItem> resourceFlowTargetStack;
        public ResourceFlowTargetType resourceFlowTargetType;

        private GOAPNodeStates state;
        
        private int hash;

        private int G;
        private int H;
        private int F;

        private AIAgent AIAgent;
        
        private AIGoal goal;

        public AIGoal GetGoal()
        {
            return goal;
        }

        public bool HasResourceInResourceFlow(ResourceName resource)
        {
            return currentResourceFlow.ContainsKey(resource);
        }

        public GOAPNodeStates GetState()
        {
            return state;
        }

        public void SetState(GOAPNodeStates newState)
        {
            state = newState;
        }

        public int GetG()
        {
            return G;
        }
        
        public int GetF()
        {
            return F;
        }
        
        public int GetH()
        {
            return H;
        }

        //needed for construction of plan from edge
        public Dictionary<string, StateDefinitionItem> GetStateDefinition()
        {
            return stateDefinition;
        }
        
        public Dictionary<ResourceName, ResourceFlowItem> GetResourceFlow()
        {
            return currentResourceFlow;
        }

        public Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, ResourceFlowItem>> GetAllResourceFlows()
        {
            return allResourceFlows;
        }

        public static bool operator == (GOAPNode a, GOAPNode b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a,b))
            {
                return true;
            }
        
            // If one is null, but not both, return false.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator != (GOAPNode a, GOAPNode b)
        {
            if (ReferenceEquals(a,b))
            {
                return false;
            }
        
            // If one is null, but not both, return true.
            if (((object) a == null) || ((object) b == null)) 
            {
                return true;
            }
            return !a.Equals(b);
        }
        
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false
            GOAPNode p = obj as GOAPNode;
            
            if ((object)p == null)
            {
                return false;
            }
        
            // Equality is hash equality only, so ConstructPlan's graph keyed by GetHashCode treats
            // colliding nodes as the same search state.
            return this.GetHashCode() == p.GetHashCode();
        }
        
        /// <summary>
        /// The hash is computed lazily once and cached; -1 marks it as not yet computed. Item
        /// hashes are sorted first so the result does not depend on dictionary order. Nodes whose
        /// hashes collide are treated as equal by Equals and share one graph slot.
        /// </summary>
        public override int GetHashCode()
        {
            if (hash == -1)
            {
                List<int> utilityList = new List<int>();
                
                foreach (var kvp in stateDefinition)
                {
                    utilityList.Add(kvp.Value.GetHashCode());
                }

                foreach (var kvp in allResourceFlows)
                {
                    foreach (var resourceKvp in kvp.Value)
                    {
                        // The flow target's hash is scaled so the same resource entry in different
                        // inventories gives different values.
                        int val = kvp.Key.GetHashCode() * 100000 + resourceKvp.Value.GetHashCode();
                        utilityList.Add(val);
                    }
                }

                // The head flow target is part of the hash, so the same states and flows awaiting
                // a different inventory stay distinct nodes.
                utilityList.Add(GetResourceFlowTarget().GetHashCode()*10000000);
                
                utilityList.Sort();

                hash = 17;
                for (int i = 0; i < utilityList.Count; i++)
                {
                    hash = hash*23 + utilityList[i];
                }
            }

            return hash;
        }

        //execute goal if ResourceAmount condition is satisfied and state conditions are satisfied
        public bool TestPlanCondition()
        {
            //list of fields that are not satisfied
            foreach (var kvp in stateDefinition)
            {
                if (kvp.Value.IsSatisfied() == false)
                {
                    return false;
                }
            }

            foreach (var kvp in currentResourceFlow)
            {
                if (kvp.Value.IsSatisfied() == false)
                {
                    return false;
                }
            }
            return true;
        }
        
        private bool GetCurrentStateValue(string name)
        {
            return AIAgent.GetAIStateValue(name);
        }
        
        /// <summary>
        /// H is a constant 1, so F = G + 1 and the queue orders by path cost only; the GOAP
        /// heuristic constants are not used here.
        /// </summary>
        private void UpdateGFH()
        {
            if (parentEdge == null)
            {
                G = 0;
            }
            else
            {
                // G accumulates edge weights from the goal node backwards, so it is the total cost
                // of the partial plan.
                G = parentEdge.parentNode.G + parentEdge.weight;
            }

            H = 1;

            F = G + H;
        }


        public GOAPNode(GOAPEdge parentEdge, AIAgent AIAgent, AIGoal aiGoal)
        {
            this.goal = aiGoal;
            
            this.parentEdge = parentEdge;
            this.AIAgent = AIAgent;
            
            this.stateDefinition = new Dictionary<string, StateDefinitionItem>();
            this.allResourceFlows = new Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName,ResourceFlowItem>>();
            
            //list copy for starting alternative resource flow targets put in stack - necessary to track
            resourceFlowTargetStack = new Stack<ResourceFlotTargetItem>();


            // This constructor requires a non-null edge whose parent node is already fully built;
            // the goal node uses the other constructor.
            var parentStates = parentEdge.parentNode.GetStateDefinition();
            var parentResourceFlows = parentEdge.parentNode.GetAllResourceFlows();
            var production = parentEdge.parentNode.GetResourceFlowTarget();
            var consumption = parentEdge.consumptionTarget;
            
            foreach (var kvp in parentStates)
            {
                stateDefinition.Add(kvp.Key, new StateDefinitionItem(kvp.Value));
            }

            foreach (var kvp in parentResourceFlows)
            {
                allResourceFlows.Add(kvp.Key, new Dictionary<ResourceName, ResourceFlowItem>());
                
                foreach (var kvp2 in kvp.Value)
                {
                    allResourceFlows[kvp.Key].Add(kvp2.Key, new ResourceFlowItem(kvp2.Value));
                }
            }
            
            //it is better be separately than OverrideValue in constructor
            //state effects and preconditions
            for (int i = 0; i < parentEdge.effects.Count; i++)
            {
                if (stateDefinition.ContainsKey(parentEdge.effects[i].first))
                {
                    stateDefinition[parentEdge.effects[i].first].ApplyEffect(parentEdge.effects[i].second);
                }
            }

            //this would only be used if more than one node in node's target!!
            for (int i = 0; i < parentEdge.production.Count; i++)
            {
                // Production is credited to the parent's head target, which must already have an
                // entry in allResourceFlows; only resources already in demand there are increased.
                if (allResourceFlows[production].ContainsKey(parentEdge.production[i].first))
                {
                    allResourceFlows[production][parentEdge.production[i].first].IncreaseProductionUpToConsumption(parentEdge.production[i].second);
                }
            }

            for (int i = 0; i < parentEdge.preconditions.Count; i++)
            {
                //State constructor ("stateName", GetAIStateValue(string name), true (true ~ Goal Condition)
                //gets current value
                string stateName = parentEdge.preconditions[i].first;
                bool goalEffect = parentEdge.preconditions[i].second;
                
                // A precondition is added only when the state is not yet tracked; an existing
                // entry keeps its goal, which TestPreconditionsForGoal has already checked for
                // conflicts.
                if (!stateDefinition.ContainsKey(stateName))
                {
                    stateDefinition.Add(stateName, new StateDefinitionItem(stateName, GetCurrentStateValue(stateName), goalEffect));    
                }
            }

            // The consumption inventory gets an empty flow first so the lookups below never miss
            // the key.
            if (!allResourceFlows.ContainsKey(consumption))
            {
                allResourceFlows.Add(consumption, new Dictionary<ResourceName, ResourceFlowItem>());
            }

            var aiAgent = AIAgent.AIAgentType as ActiveNPC;
            
            Dictionary<ResourceName, int> characterReserved;
            
            // Taxed resources only limit planning when the agent is an ActiveNPC drawing from its
            // own inventory and is not allowed all taxed resources; every other case reads the
            // inventory's free amount unchanged. characterReserved is read only in the else
            // branch, after the call has run and set it.
            if (aiAgent == null || consumption != AIAgent || AIActivity.AllowedToUseAllTaxedResources(goal, this.AIAgent, out characterReserved))
            {
                //resource flow is unconditional
                for (int i = 0; i < parentEdge.consumption.Count; i++)
                {
                    var resource = parentEdge.consumption[i].first;
                    var consumedAmount = parentEdge.consumption[i].second;

                    if (allResourceFlows[consumption].ContainsKey(resource))
                    {
                        allResourceFlows[consumption][resource].IncreaseConsumption(consumedAmount);
                    }
                    else
                    {
                        //this is, however, the first time that inventory is accessed
                        //Agent con use dumping activity independent from current production chain and no demand is set
                        var x = consumption.GetInventory();
                        x?.Equals(null);

                        
                        // A resource seen for the first time in this inventory starts with its
                        // current free amount as supply and the consumed amount as its goal.
                        allResourceFlows[consumption].Add(resource, new ResourceFlowItem(resource, consumption.GetInventory().GetFreeResourceAmount(resource, AIAgent.AIAgentType), consumedAmount, 0));
                    }     
                }
            }
            else
            {
                var organizationAIAgent = aiAgent.GetActiveOrganization();
                
                //resource flow is affected (init in regards to limited demands)
                var organizationInventory = organizationAIAgent.GetOrganizationInanimateCollection(true).GetInventory();

                for (int i = 0; i < parentEdge.consumption.Count; i++)
                {
                    var resource = parentEdge.consumption[i].first;
                    var consumedAmount = parentEdge.consumption[i].second;

                    if (allResourceFlows[consumption].ContainsKey(resource))
                    {
                        allResourceFlows[consumption][resource].IncreaseConsumption(consumedAmount);
                    }
                    else
                    {
                        //this is, however, the first time that inventory is accessed
                        //Agent con use dumping activity independent from current production chain and no demand is set

                        var x = consumption.GetInventory();
                        x?.Equals(null);


                        characterReserved.TryGetValue(resource, out var characterTaxedAmount);
                        
                        var organizationInventoryFreeAmount = organizationInventory.GetFreeResourceAmount(resource);
                        
                        var characterFreeAmount = consumption.GetInventory()
                            .GetFreeResourceAmount(resource, AIAgent.AIAgentType);
                            
                        // The amount the agent may treat as free is its own free amount minus
                        // whatever of its taxed share the organization inventory cannot cover.
                        // Example: free 10, taxed 6, organization free 4 gives 10 - max(0, 6 - 4)
                        // = 8; with organization free 7 the shortfall is 0 and all 10 count.
                        var dummyMinimal = Mathf.Max(0, characterFreeAmount - Mathf.Max(0, characterTaxedAmount - organizationInventoryFreeAmount));
                        
                        allResourceFlows[consumption].Add(resource, new ResourceFlowItem(resource, dummyMinimal, consumedAmount, 0));
                    }     
                }
            }


            // The parent's stack is enumerated top-first, so the enumeration is reversed before
            // rebuilding; without Reverse the copy would come out upside down and Peek would
            // return the bottom target.
            resourceFlowTargetStack = new Stack<ResourceFlotTargetItem>(parentEdge.parentNode.GetResourceFlowTargetStack().Reverse());

            // A new target is pushed only when the consumption inventory or its target type
            // differs from the current head, so chained activities on the same inventory keep
            // sharing one entry instead of stacking duplicates.
            if (production != consumption || parentEdge.parentNode.resourceFlowTargetType != parentEdge.activity.ConsumptionResourceFlowTargetType)
            {
                resourceFlowTargetStack.Push(new ResourceFlotTargetItem
                {
                    resourceFlowTarget = consumption, 
                    resourceFlowTargetType = parentEdge.activity.ConsumptionResourceFlowTargetType
                });
            }
            
            UpdateCurrentResourceFlow();

            UpdateGFH();

            state = GOAPNodeStates.fresh;

            hash = -1;
        }
        
        public GOAPNode(AIGoal goal, AIAgent aiAgent)
        {
            this.goal = goal;
            this.AIAgent = aiAgent;
            
            var states = goal.GetGoalStates();
            var decoys = goal.GetGoalDecoyStates();
            var resources = goal.GetGoalProduction();

            this.stateDefinition = new Dictionary<string, StateDefinitionItem>();
            this.allResourceFlows = new Dictionary<IAIResourceFlowTarget, Dictionary<ResourceName, ResourceFlowItem>>();
            
            resourceFlowTargetStack = new Stack<ResourceFlotTargetItem>();

            for (int i = 0; i < states.Count; i++)
            {
                stateDefinition.Add(states[i].first, new StateDefinitionItem(states[i].first, GetCurrentStateValue(states[i].first), states[i].second));
            }

            for (int i = 0; i < decoys.Count; i++)
            {
                // Decoy states start with the opposite of their goal value, so they are always
                // unsatisfied at the root and force expansion through activities that set them.
                stateDefinition.Add(decoys[i].first, new StateDefinitionItem(decoys[i].first, !decoys[i].second, decoys[i].second));
            }
            
            if (goal.firstResourceFlowTarget == ResourceFlowTargetType.Agent)
            {
                allResourceFlows.Add(AIAgent, new Dictionary<ResourceName, ResourceFlowItem>());
                
                for (int i = 0; i < resources.Count; i++)
                {
                    var currentAgentResourceAmount = AIAgent.inventory.GetFreeResourceAmount(resources[i].first, AIAgent.AIAgentType);
                    // Goal production is stated relative to what the agent holds now: the target
                    // is current free amount plus x, with y allowed as extra variable production.
                    allResourceFlows[AIAgent].Add(resources[i].first, 
                        new ResourceFlowItem(resources[i].first, 
                            currentAgentResourceAmount, 
                            currentAgentResourceAmount + resources[i].second.x, 
                            resources[i].second.y));
                }
            }
            else if (goal.firstResourceFlowTarget == ResourceFlowTargetType.Other)
            {
                allResourceFlows.Add(AIAgent, new Dictionary<ResourceName, ResourceFlowItem>());
            }
            else
            {
                //in this only shared construction part is needed
                allResourceFlows.Add(AIAgent, new Dictionary<ResourceName, ResourceFlowItem>());
            }
            // The root's single stack entry is the bottom entry that UpdateCurrentResourceFlow
            // never pops.
            resourceFlowTargetStack.Push(new ResourceFlotTargetItem
            {
                resourceFlowTarget = AIAgent,
                resourceFlowTargetType = goal.firstResourceFlowTarget
            });

            UpdateCurrentResourceFlow();

            UpdateGFH();
            
            parentEdge = null;

            state = GOAPNodeStates.fresh;

            hash = -1;
        }
        
        private Stack<ResourceFlotTargetItem> GetResourceFlowTargetStack()
        {
            return resourceFlowTargetStack;
        }

        public IAIResourceFlowTarget GetResourceFlowTarget()
        {
            return resourceFlowTargetStack.Peek().resourceFlowTarget;
        }
        
        public struct ResourceFlotTargetItem
        {
            public IAIResourceFlowTarget resourceFlowTarget;
            public ResourceFlowTargetType resourceFlowTargetType;
        }
        
        /// <summary>
        /// It uses head item of resourceFlowStack, where there is exactly one head target
        /// </summary>
        private void UpdateCurrentResourceFlow()
        {
            //if satisfied, take new value 

            while (resourceFlowTargetStack.Count > 1)
            {
                var item = resourceFlowTargetStack.Peek();
                
                var current = allResourceFlows[item.resourceFlowTarget];

                bool allArgumentsSatisfied = true;
                
                foreach (var kvp in current)
                {
                    if (!kvp.Value.IsSatisfied())
                    {
                        allArgumentsSatisfied = false;
                        break;
                    }
                }
                
                //continue until a non-satisfied distribution
                if (!allArgumentsSatisfied)
                {
                    break;
                }
                else
                {
                    resourceFlowTargetStack.Pop();
                }
            }

            // The node's open demand and its target type always come from the stack head;
            // neighbour expansion and TestPlanCondition read only this flow.
            currentResourceFlow = allResourceFlows[resourceFlowTargetStack.Peek().resourceFlowTarget];
            resourceFlowTargetType = resourceFlowTargetStack.Peek().resourceFlowTargetType;

        }
        

        /// <summary>
        /// Recurses up parent edges until the root, which has no edge, and adds one step per edge.
        /// </summary>
        public List<ActivityPlanStep> ConstructPlan(List<ActivityPlanStep> plan)
        {
            if (plan == null)
            {
                plan = new List<ActivityPlanStep>();
            }
            
            if (parentEdge != null)
            {
                plan.Add(AIManager.instance.CreateActivityPlanStep(parentEdge, AIAgent));
                return parentEdge.parentNode.ConstructPlan(plan);
            }
            else
            {
                return plan;
            }
        }


        /// <summary>
        /// Orders by F ascending only; ties are left to the priority queue.
        /// </summary>
        public class Comparer : IComparer<GOAPNode>
        {
            public int Compare(GOAPNode a, GOAPNode b)
            {
                if (a.GetF() > b.GetF())
                {
                    return 1;
                }
                else if (a.GetF() < b.GetF())
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }



    public class GOAPEdge
    {
        //reference to activity for plan construction
        public readonly AIActivity activity;

        public readonly IAIResourceFlowTarget consumptionTarget;
        
        public readonly List<ResourceCostTuple> consumption;

        public readonly List<ResourceCostTuple> production;

        public readonly List<Tuple<string, bool>> effects;
        
        public readonly List<Tuple<string, bool>> preconditions;

        //make sure that node construct function proceeds to parentNode when they connect!
        public readonly GOAPNode parentNode;
        
        //estimate time of activity progress - set to default 1f
        public readonly int weight;
        
        //target of execution for plan
        public readonly IAITargetable executionTarget;

        //if activity is in cooperation with some agent - AIAgent/ActiveNPC modes?
        public readonly AIAgent cooperativePartner;
        
        //for actives use, here it has no impact on planning and no reason to take or ask for whatever
        public readonly ActiveOrganization ActiveOrganizationTarget;
        public readonly Herd HerdTarget;
        public readonly Zone zoneTarget;

        /// <summary>
        /// For actives, active organization target can be defined so its organization AI is used, not passive personal AI
        /// </summary>
        
        /// <param name="nonConsumptionExecutionTarget">This is specified if it is not targeted towards consumptionTarget</param>
        /// <param name="cooperativePartner">If activity is cooperative, this is specified</param>
        public GOAPEdge(AIActivity activity, IAIResourceFlowTarget consumptionTarget,
            List<ResourceCostTuple> consumption, 
            List<ResourceCostTuple> production, 
            List<Tuple<string, bool>> effects,
            List<Tuple<string, bool>> preconditions,
            GOAPNode parentNode,
            int weight,
            IAITargetable nonConsumptionExecutionTarget = null,
            AIAgent cooperativePartner = null, 
            ActiveOrganization activeOrganizationTarget = null,
            Herd herdTarget = null,
            Zone zoneTarget = null)
        {
            // Null lists become empty so node construction can iterate them without checks.
            if (consumption == null)
            {
                this.consumption = new List<ResourceCostTuple>();
            }
            else
            {
                this.consumption = consumption;
            }
            
            if (production == null)
            {
                this.production = new List<ResourceCostTuple>();
            }
            else
            {
                this.production = production;
            }

            if (effects == null)
            {
                this.effects = new List<Tuple<string, bool>>();
            }
            else
            {
                this.effects = effects;
            }
            
            if (preconditions == null)
            {
                this.preconditions = new List<Tuple<string, bool>>();
            }
            else
            {
                this.preconditions = preconditions;
            }
            
            this.activity = activity;

            this.parentNode = parentNode;
            
            this.weight = weight;

            this.consumptionTarget = consumptionTarget;
            
            // When no separate execution target is given, the consumption target is used if it is
            // IAITargetable; otherwise executionTarget stays null.
            if (nonConsumptionExecutionTarget == null && consumptionTarget is IAITargetable target)
            {
                this.executionTarget = target;
            }
            else
            {
                this.executionTarget = nonConsumptionExecutionTarget;
            }

            this.cooperativePartner = cooperativePartner;

            this.ActiveOrganizationTarget = activeOrganizationTarget;
            
            this.HerdTarget = herdTarget;
            
            this.zoneTarget = zoneTarget;
        }
    }
    
    

    //start is never expanded - nodes with different start may appear later
    //major difference is in method of satisfying goal leading to an improved solution costwise - such node can replace old node and be open

    //first, the state is set as closed, open nodes are found, their heuristic is calculated
    //when satisfactory actions leading to state are fetched, if such node already exists, judge whether g improvment on the same state exists

    //state might be marked as open twice but never added twice - minimal g node puts it in queue in order and sets it closed upon expanding,
    //other instances are only considered after set closed
    
    public enum GOAPNodeStates { fresh, open, closed }


}
