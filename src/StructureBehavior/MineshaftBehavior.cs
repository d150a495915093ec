/*
 * Turns NPC work into resources salvaged from underground map cells around a mineshaft, and
 * animates a shaft cycle while NPCs are inside. The constructor builds a top overlay and four
 * inventory-part animators and averages the collision mask into a center. AfterLoadingFinished
 * subscribes to minute ticks, sets the starting animations and lists nearby cells holding
 * underground resources, so the mining methods need it to have run. While any NPC is inside,
 * minute ticks step the cycle GoingDown, Loading, RisingUp, Unloading. ApplyMiningProgress
 * accumulates work, and at each threshold it salvages one weighted random cell, may add clay and
 * spends one supply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace StructureBehavior
{
    /// <summary>
    /// JSON record of the mineshaft's saved values. Occupants are stored as numeric NPC IDs and
    /// turned back into NPCs in BindSaveData.
    /// </summary>
    [System.Serializable]
    public class MineshaftBehaviorSaveData : ISerializableItem
    {
        public bool isPrioritized;
        public float currentProgress;
        public int supplies;
        public List<int> occupyingNPCs;
    }

    public class MineshaftBehavior : IStructureBehavior, ISerializable
    {
        /// <summary>
        /// Order of the shaft cycle. TryUpdateAnimationByState moves through it in this order and
        /// wraps from Unloading back to GoingDown. A member's integer value plus one is also used
        /// as the S part of some animator state names.
        /// </summary>
        public enum MineShaftAnimationState
        {
            GoingDown,
            Loading,
            RisingUp,
            Unloading
        }

        private Structure parent;
        /// <summary>
        /// Average of the collision-mask cells, set once in the constructor. Example: cells (0,0),
        /// (1,0), (0,1) and (1,1) give (0.5, 0.5).
        /// </summary>
        private Vector3 mineshaftCenter = Vector3.zero;
        /// <summary>
        /// Number of minutes that each of the Loading and Unloading phases lasts, counted in
        /// loadUnloadMinutes.
        /// </summary>
        private int timeToLoadOrUnloadMinutes = 5;
        private List<ActiveNPC> occupyingNPCs;
        private List<SpritesheetAnimator> inventoryAnimators;
        private SpritesheetAnimator topAnimator;
        /// <summary>
        /// Cells within the mine radius that still hold underground resources. The list is null
        /// until AfterLoadingFinished and is pruned as cells run out.
        /// </summary>
        private List<Vector3Int> remainingMineLocations;
        private bool isAnimationActive;
        private MineShaftAnimationState mineShaftAnimationState;
        private int loadUnloadMinutes;
        private bool isPrioritized;
        private float currentProgress;
        /// <summary>
        /// Remaining mining uses. ApplyMiningProgress spends one per salvage, and Resupply adds to
        /// it.
        /// </summary>
        private int supplies;

        public MineshaftBehavior(Structure parent, Dictionary<string, SpritesheetAnimation> structureAnimations)
        {
            this.parent = parent;
            occupyingNPCs = new List<ActiveNPC>();

            // Keeps the inventory-part sprites in step when resources are taken out. OnDestroy
            // removes this listener.
            parent.GetInventory().GetOnResourcesSpentEvent().AddListener(OnResourcesSpent);

            //Create group mineshaft animator
            GameObject tempObject = new GameObject("MineshaftTop");
            // Overlay sprite drawn above NPCs. It shares the parent's animation clips and is
            // placed relative to the second collision-mask cell.
            tempObject.transform.parent = parent.GetGraphicsTransform();
            SpriteRenderer tempSpriteRenderer = tempObject.AddComponent<SpriteRenderer>();
            topAnimator = tempObject.AddComponent<SpritesheetAnimator>();
            tempSpriteRenderer.sortingLayerName = "Content";
            tempSpriteRenderer.sortingOrder = 13; //Taller than NPCs
            tempSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();
            topAnimator.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 13);
            Vector3 offsetTop = new Vector3(0, -1, 0);
            Utils.PlaceOnStructureWithZ(parent, tempSpriteRenderer.transform, parent.GetCollisionMask()[1], new Vector2(0, 0), offsetTop);

            inventoryAnimators = new List<SpritesheetAnimator>();
            //Create parts for npc and inventory
            //Create part0-3 for displaying inventory
            for (int i = 0; i < 4; i++)
            {
                GameObject tempObject2 = new GameObject("MineshaftInventoryPart");
                tempObject2.transform.parent = parent.GetGraphicsTransform();
                SpriteRenderer tempSpriteRenderer2 = tempObject2.AddComponent<SpriteRenderer>();
                SpritesheetAnimator tempAnimator2 = tempObject2.AddComponent<SpritesheetAnimator>();
                tempSpriteRenderer2.sortingLayerName = "Content";
                tempSpriteRenderer2.sortingOrder = 13; //Taller than NPCs
                tempSpriteRenderer2.material = BuildManager.instance.GetStructureMaterial();
                tempAnimator2.SetAnimationClips(parent.GetSpritesheetAnimator().GetAnimationClips(), 13);
                inventoryAnimators.Add(tempAnimator2);
                // Parts sit one unit apart on x, starting at -0.25, so they form a row.
                // RefreshInventoryVisuals later decides how many are active.
                Vector3 offset = new Vector3(-0.25f + i, 1.75f, 0);
                Utils.PlaceOnStructureWithZ(parent, tempSpriteRenderer2.transform, parent.GetCollisionMask()[1], new Vector2(0, -0.7f), offset);
            }


            List<Vector3Int> placementPositions = parent.GetCollisionMask();
            //Calculate a mineshaft center position for mining calculations
            foreach (Vector3Int pos in placementPositions)
            {
                mineshaftCenter += pos;
            }
            // Mask positions are integer cells, so the center can fall between cells.
            mineshaftCenter /= placementPositions.Count;
        }
        public ISerializableItem Serialize()
        {
            StructureBehaviorSaveData structureBehaviorSaveData = new StructureBehaviorSaveData();
            MineshaftBehaviorSaveData mineshaftBehaviorSaveData = new MineshaftBehaviorSaveData();

            mineshaftBehaviorSaveData.isPrioritized = isPrioritized;
            mineshaftBehaviorSaveData.currentProgress = currentProgress;
            mineshaftBehaviorSaveData.supplies = supplies;
            // Only IDs are written. BindSaveData skips any ID that no longer resolves to an NPC.
            mineshaftBehaviorSaveData.occupyingNPCs = new List<int>();
            foreach (ActiveNPC npc in occupyingNPCs)
            {
                mineshaftBehaviorSaveData.occupyingNPCs.Add(npc.GetNumID());
            }
            structureBehaviorSaveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(mineshaftBehaviorSaveData);
            return structureBehaviorSaveData;
        }

        /// <summary>
        /// Restores plain values only. remainingMineLocations is rebuilt in AfterLoadingFinished,
        /// and the animation phase is not saved, so it starts again from its default GoingDown.
        /// </summary>
        public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            MineshaftBehaviorSaveData mineshaftBehaviorSaveData = JsonUtility.FromJson<MineshaftBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            isPrioritized = mineshaftBehaviorSaveData.isPrioritized;
            currentProgress = mineshaftBehaviorSaveData.currentProgress;
            supplies = mineshaftBehaviorSaveData.supplies;
            yield break;
        }

        public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
        {
            MineshaftBehaviorSaveData mineshaftBehaviorSaveData = JsonUtility.FromJson<MineshaftBehaviorSaveData>(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON);
            foreach (int npcID in mineshaftBehaviorSaveData.occupyingNPCs)
            {
                ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(npcID);
                if (npc != null)
                {
                    occupyingNPCs.Add(npc);
                }
            }
            yield break;
        }

        /// <summary>
        /// Subscribing to minute ticks here means the cycle only runs once loading has finished.
        /// The mine location list is also built here, so any mining query before this finds it
        /// null.
        /// </summary>
        public System.Collections.IEnumerator AfterLoadingFinished()
        {
            //For some reason setting the animation here works. If set in the constructor, the animator stalls unless interacted with after save load
            //or re-placed
            int rotation = parent.GetRotation();
            // State names take the form "R<rotation>S<n>". With GoingDown as 0, the top overlay
            // starts at S1, for example "R90S1".
            topAnimator.SetState("R" + rotation.ToString() + "S" + ((int)MineShaftAnimationState.GoingDown + 1).ToString());

            foreach (SpritesheetAnimator animator in inventoryAnimators)
            {
                // Every part uses S4. Which parts show is decided by RefreshInventoryVisuals,
                // which activates or deactivates their objects.
                animator.SetState("R" + rotation.ToString() + "S" + 4); //Set last frame to see how many inventory parts to display
            }
            GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);

            TryUpdateAnimationByState();
            RefreshInventoryVisuals();

            CreateRemainingMineLocationsList();
            yield break;
        }
        public void InitData()
        {
            //Do nothing
        }

        /// <summary>
        /// Scans a square around the truncated center and keeps cells that lie strictly inside the
        /// radius circle, are on the map and have underground resources. Example: radius 3 with
        /// center (10.5, 10.5), cast to (10, 10), scans x and y from 7 to 14. Cell (12, 11) has a
        /// squared distance of 2.5, which is under 9, so it is kept if it has resources.
        /// </summary>
        private void CreateRemainingMineLocationsList()
        {
            remainingMineLocations = new List<Vector3Int>();
            int undergroundRadius = WorldManager.instance.worldData.mineshaftUndergroundMineRadius;
            int undergroundRadiusSQR = undergroundRadius * undergroundRadius;
            // undergroundRadius is already an int, so taking the ceiling leaves it unchanged.
            int undergroundRadiusCeiled = Mathf.CeilToInt(undergroundRadius);
            Vector3Int centerPosInInt = new Vector3Int((int)mineshaftCenter.x, (int)mineshaftCenter.y, 0);
            for (int i = -undergroundRadiusCeiled; i <= undergroundRadiusCeiled + 1; i++)
            {
                for (int j = -undergroundRadiusCeiled; j <= undergroundRadiusCeiled + 1; j++)
                {
                    Vector3Int pos = centerPosInInt + new Vector3Int(i, j, 0);
                    if ((mineshaftCenter - pos).sqrMagnitude < undergroundRadiusSQR
                        && WorldManager.IsWithinMapBoundaries(pos)
                        && WorldManager.instance.mapData[pos.x, pos.y].groundTargetable.HasUndergroundResources())
                    {
                        remainingMineLocations.Add(pos);
                    }
                }
            }
        }

        private void OnResourcesSpent(Dictionary<ResourceName, int> resources)
        {
            RefreshInventoryVisuals();
        }

        /// <summary>
        /// deltaMinutes is only added during Loading and Unloading, so those phases end by game
        /// time. GoingDown and RisingUp instead wait for the parent animator to finish.
        /// </summary>
        private void OnMinuteTick(uint minute, uint deltaMinutes)
        {
            //Continue animation and loading if active
            if (isAnimationActive)
            {
                if (mineShaftAnimationState == MineShaftAnimationState.Loading || mineShaftAnimationState == MineShaftAnimationState.Unloading)
                {
                    loadUnloadMinutes += (int)deltaMinutes;
                }
                TryUpdateAnimationByState();
            }
        }

        /// <summary>
        /// Recomputes whether any NPC is inside, then advances at most one phase per call and sets
        /// visuals for the resulting phase. With nobody inside, both animators stop, but the phase
        /// and loadUnloadMinutes are kept, so the cycle resumes where it paused when someone
        /// enters.
        /// </summary>
        private void TryUpdateAnimationByState()
        {
            //Advance animation states if needed
            isAnimationActive = occupyingNPCs.Count > 0;
            if (isAnimationActive)
            {
                switch (mineShaftAnimationState)
                {
                    case MineShaftAnimationState.GoingDown:
                        if (!parent.GetSpritesheetAnimator().IsAnimating())
                        {
                            mineShaftAnimationState = MineShaftAnimationState.Loading; //Start load phase
                            loadUnloadMinutes = 0;
                        }
                        break;
                    case MineShaftAnimationState.Loading:
                        // Example: with 5 minutes per phase and ticks of 2 minutes,
                        // loadUnloadMinutes reaches 2, 4 and then 6, so the phase switches on the
                        // third tick.
                        if (loadUnloadMinutes >= timeToLoadOrUnloadMinutes)
                        {
                            mineShaftAnimationState = MineShaftAnimationState.RisingUp; //Start rising phase
                        }
                        break;
                    case MineShaftAnimationState.RisingUp:
                        if (!parent.GetSpritesheetAnimator().IsAnimating())
                        {
                            mineShaftAnimationState = MineShaftAnimationState.Unloading; //Start unload phase
                            loadUnloadMinutes = 0;
                        }
                        break;
                    case MineShaftAnimationState.Unloading:
                        if (loadUnloadMinutes >= timeToLoadOrUnloadMinutes)
                        {
                            mineShaftAnimationState = MineShaftAnimationState.GoingDown; //Start going down phase
                            // Inventory sprites refresh at the end of each unloading phase, as
                            // well as whenever resources are spent.
                            RefreshInventoryVisuals();
                        }
                        break;
                    default:
                        //Do nothing
                        break;
                }
            }


            //Set visuals depending on state
            if (isAnimationActive)
            {
                switch (mineShaftAnimationState)
                {
                    case MineShaftAnimationState.GoingDown:
                        topAnimator.ToggleAnimation(true);
                        int rotation = parent.GetRotation();
                        parent.GetSpritesheetAnimator().ToggleAnimation(true);
                        // Restarts the parent animator on S2 for the current rotation, for example
                        // "R180S2". Later calls wait until it stops animating.
                        parent.GetSpritesheetAnimator().SetState("R" + rotation.ToString() + "S" + 2.ToString());
                        break;
                    case MineShaftAnimationState.Loading:
                        topAnimator.ToggleAnimation(false);
                        break;
                    case MineShaftAnimationState.RisingUp:
                        topAnimator.ToggleAnimation(true);
                        int rotation2 = parent.GetRotation();
                        parent.GetSpritesheetAnimator().ToggleAnimation(true);
                        // RisingUp plus one gives S3 for the current rotation.
                        parent.GetSpritesheetAnimator().SetState("R" + rotation2.ToString() + "S" + ((int)MineShaftAnimationState.RisingUp + 1).ToString());
                        break;
                    case MineShaftAnimationState.Unloading:
                        topAnimator.ToggleAnimation(false);
                        break;
                    default:
                        //Do nothing
                        break;
                }
            }
            else
            {
                topAnimator.ToggleAnimation(false);
                parent.GetSpritesheetAnimator().ToggleAnimation(false);
            }
        }

        /// <summary>
        /// Activates the first parts up to the count given in enabled and deactivates the rest. A
        /// count above 4, the number of parts, would index past the list.
        /// </summary>
        private void ToggleInventoryAnimators(int enabled)
        {
            for (int i = 0; i < enabled; i++)
            {
                inventoryAnimators[i].spriteRenderer.gameObject.SetActive(true);
            }
            for (int i = enabled; i < inventoryAnimators.Count; i++)
            {
                inventoryAnimators[i].spriteRenderer.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Shows parts by fill ratio: above 0.9 all four, above 0.6 three, above 0.3 two, above 0
        /// one, and otherwise none. Example: a weight of 45 against a capacity of 100 gives 0.45,
        /// so two parts show.
        /// </summary>
        private void RefreshInventoryVisuals()
        {
            Inventory inv = (Inventory)parent.GetInventory();

            float weightMultiplier = (inv.GetTotalWeight() / (float)inv.GetCapacity());
            if (weightMultiplier > 0.9f)
            {
                ToggleInventoryAnimators(4);
            }
            else if (weightMultiplier > 0.6f)
            {
                ToggleInventoryAnimators(3);
            }
            else if (weightMultiplier > 0.3f)
            {
                ToggleInventoryAnimators(2);
            }
            else if (weightMultiplier > 0f)
            {
                ToggleInventoryAnimators(1);
            }
            else
            {
                ToggleInventoryAnimators(0);
            }
        }
        public string GetUIBehaviorDetailText()
        {
            // Shows the name, then a line with current supplies over the configured maximum, for
            // example "12 / 20".
            return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + "\n" + LocalizationManager.GetUIText("UI_SupplyOfRopes") + ": " + supplies.ToString() + " / " + WorldManager.instance.worldData.undergroundMiningSupplyMaxStored.ToString();
        }
        public void OnDestroy()
        {
            parent.GetInventory().GetOnResourcesSpentEvent().RemoveListener(OnResourcesSpent);
            if (GameManager.instance != null)
            {
                GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
            }
        }
        public void RefreshSprite()
        {
            //No sprites for this trigger event
        }
        /// <summary>
        /// The NPC is added before the animation update, so the cycle starts with this occupant.
        /// Its sprite is hidden and its visual moved to the center of a random collision-mask cell,
        /// at z 0.1 beyond the structure.
        /// </summary>
        public void Occupy(AIAgent AIAGent)
        {
            ActiveNPC npc = AIAGent.AIAgentType as ActiveNPC;
            occupyingNPCs.Add(npc);
            TryUpdateAnimationByState();

            List<Vector3Int> positions = parent.GetCollisionMask();
            npc.ToggleVisuals(false);
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1
            // can be picked.
            Vector3 posPicked = positions[Random.Range(0, positions.Count)];
            posPicked += new Vector3(0.5f, 0.5f, 0);
            posPicked.z = parent.transform.position.z + 0.1f;
            npc.visualNPC.transform.position = posPicked;
        }
        public void Leave(AIAgent AIAgent)
        {
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            // Removing first means the update sees the new count and pauses the cycle if this was
            // the last NPC.
            occupyingNPCs.Remove(AIAgent.AIAgentType as ActiveNPC);
            TryUpdateAnimationByState();
            npc.ToggleVisuals(true);
        }
        public void OnAddedToFamily(ActiveOrganization activeOrganization)
        {
        }
        public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone zone)
        {
        }

        /// <summary>
        /// Returns true when any existing resource in the inventory has a free amount above zero.
        /// </summary>
        public bool ShouldBeEmptied()
        {
            foreach (KeyValuePair <ResourceName, Resource> pair in ((Inventory)parent.GetInventory()).GetExistingResourceContent())
            {
                if (pair.Value.GetFreeAmount() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsPrioritized()
        {
            return isPrioritized;
        }

        /// <summary>
        /// Weight grows linearly toward the center: 1 at the radius edge and 1 + alpha at the
        /// center. Example: radius 4, alpha 2 and distance 1 give 1 + 2 × 3/4 = 2.5.
        /// </summary>
        private float CalculateMiningPositionWeight(Vector3Int location, Vector3 center, int supportedRadius, float alpha)
        {
            float distToMaxRadiusCenter = (center - location).magnitude;
            return 1 + alpha * ((supportedRadius - distToMaxRadiusCenter) / supportedRadius);
        }
        /// <summary>
        /// Prunes exhausted cells, then picks one cell with probability proportional to its weight
        /// and salvages it. Example: weights 2.5, 1 and 1.5 total 5, and a roll of 3.2 passes the
        /// running sums 2.5 and then 3.5, so the second cell is salvaged. If no cells remain, an
        /// empty list is returned.
        /// </summary>
        private List<ResourceCostTuple> MineSurrounding(float salvageAmount)
        {
            WorldManager.MapData[,] mapData = WorldManager.instance.mapData;
            //Remove missing positions from list
            for (int i = 0; i < remainingMineLocations.Count; i++)
            {
                Vector3Int pos = remainingMineLocations[i];
                if (!mapData[pos.x, pos.y].groundTargetable.HasUndergroundResources())
                {
                    remainingMineLocations.RemoveAt(i);
                    // Stepping back after a removal makes sure the element that moved into index i
                    // is still checked.
                    i--;
                }
            }
            int undergroundRadius = WorldManager.instance.worldData.mineshaftUndergroundMineRadius;
            float alpha = WorldManager.instance.worldData.mineshaftUndergroundMinePowerAlpha;


            //Sum weight total
            float totalWeight = 0f;
            foreach (Vector3Int pos in remainingMineLocations)
            {
                float positionWeight = CalculateMiningPositionWeight(pos, mineshaftCenter, undergroundRadius, alpha);
                totalWeight += positionWeight;
            }

            //Assign per-position weight according to roll
            float weightRolled = Random.Range(0f, totalWeight);
            List<ResourceCostTuple> salvagingResults = new List<ResourceCostTuple>();

            totalWeight = 0f;
            for (int i = 0; i < remainingMineLocations.Count; i++)
            {
                float positionWeight = CalculateMiningPositionWeight(remainingMineLocations[i], mineshaftCenter, undergroundRadius, alpha);
                totalWeight += positionWeight;
                if (weightRolled <= totalWeight)
                {
                    Vector3Int pos = remainingMineLocations[i];
                    salvagingResults = mapData[pos.x, pos.y].groundTargetable.SalvageUnderground(salvageAmount);
                    break;
                }
            }

            return salvagingResults;
        }
        public void ApplyMiningProgress(AIAgent aiAgent, float progress)
        {
            float maxMiningValue = WorldManager.instance.worldData.undergroundGeneratedMountainResourceMultiplyAmount
                * BuildManager.instance.mountainAssetLibrary[MountainType.StoneMountain].salvageProduction.recipeTimeTotalInSeconds;

            float singleMountainPartRatio = 0.5f / WorldManager.instance.worldData.undergroundGeneratedMountainResourceMultiplyAmount; //The normal salvage amount per resource is defined as 0.5. Divide this evenly to get the ratio needed for individual parts
            // The ratio divides by the same multiplier, so amountNeeded reduces to half the stone
            // mountain recipe time; a 10-second recipe gives 5.
            float amountNeeded = maxMiningValue * singleMountainPartRatio;
            currentProgress += progress;
            // Progress carries over: with 5 needed, 7 accumulated salvages once and leaves 2. Only
            // one salvage happens per call, even when progress covers several thresholds.
            if (currentProgress >= amountNeeded)
            {
                currentProgress -= amountNeeded;
                List<ResourceCostTuple> resultingResources = MineSurrounding(singleMountainPartRatio);
                Vector2Int minMaxClayOnMining = WorldManager.instance.worldData.undergroundMiningMinMaxClayOnMiningAction;
                // The int form of Random.Range excludes the maximum, so (0, 3) yields 0, 1 or 2
                // clay, and 0 adds no clay.
                int clayToProduce = Random.Range(minMaxClayOnMining.x, minMaxClayOnMining.y);
                if (clayToProduce > 0)
                {
                    resultingResources.Add(new ResourceCostTuple(ResourceName.Clay, clayToProduce));
                }

                // The collapse sound plays on every threshold crossing, even when nothing was
                // salvaged.
                aiAgent.audioPlayer.PlaySFX(new SFXData(SFXName.MountainCollapse, 0, 0, false));
                if (resultingResources.Count > 0)
                {
                    aiAgent.ProcessProduction(resultingResources, parent);
                }

                // One supply is spent per threshold crossing, whether or not any resources
                // resulted.
                supplies--;
            }
        }

        /// <summary>
        /// Mining is allowed only with supplies above zero, the inventory under 90% full by weight,
        /// and at least one cell left. The last check also prunes exhausted cells.
        /// </summary>
        public bool CanMineFromMineshaft()
        {
            if (supplies <= 0)
            {
                return false;
            }

            //If the inventory is at least 90% full, don't mine
            Inventory inv = (Inventory)parent.GetInventory();
            float weightMultiplier = (inv.GetTotalWeight() / (float)inv.GetCapacity());
            if (weightMultiplier >= 0.9f)
            {
                return false;
            }

            //Check if there are still mining positions remaining
            return HasRemainingGroundResourcesToMine();
        }

        public bool HasRemainingGroundResourcesToMine()
        {
            WorldManager.MapData[,] mapData = WorldManager.instance.mapData;
            //Remove missing positions from list
            for (int i = 0; i < remainingMineLocations.Count; i++)
            {
                Vector3Int pos = remainingMineLocations[i];
                if (!mapData[pos.x, pos.y].groundTargetable.HasUndergroundResources())
                {
                    remainingMineLocations.RemoveAt(i);
                    i--;
                }
            }

            return remainingMineLocations.Count > 0;
        }

        public bool RequiresSupplies()
        {
            // Example: a maximum of 20 gives a threshold of 5, so supplies of 4 or less ask for
            // resupply.
            return supplies < Mathf.RoundToInt(0.25f * WorldManager.instance.worldData.undergroundMiningSupplyMaxStored);
        }

        public void Resupply(int multiplier)
        {
            // Each unit of multiplier adds the configured number of mining actions.
            supplies += multiplier * WorldManager.instance.worldData.undergroundMiningSuppliedResourcesLastForNormalMiningActionAmount;
        }

        public int GetRequiredSupplies()
        {
            int resupplyAmountPerRopeUse = WorldManager.instance.worldData.undergroundMiningSuppliedResourcesLastForNormalMiningActionAmount;
            // Returns the units needed to refill to the maximum, rounded up and never negative.
            // Example: maximum 20, supplies 7 and 5 actions per unit give (20 - 7) / 5 = 2.6, so
            // 3.
            return Mathf.Max(0, Mathf.CeilToInt((WorldManager.instance.worldData.undergroundMiningSupplyMaxStored - supplies) / (1.0f * resupplyAmountPerRopeUse)));
        }

        public void SetPrioritized(bool value)
        {
            isPrioritized = value;
        }
    }
}
