/*
 * Manages a bed structure with up to two sleeping spots, and tracks three things for each spot on
 * its own: who is lying there now, who owns it permanently, and which inn guest holds a timed
 * reservation. The constructor can build an animated cover sprite as a child object, and it
 * subscribes to the game's minute tick, which counts reservations down until OnDestroy
 * unsubscribes. Occupy and Leave move NPCs in and out of the spots. The static
 * RearrangeBedOwnership sorts an organization's beds by zone and quality, then hands them out to
 * members by work group, couples first. Serialize and LoadSaveData save and restore the spot
 * fields as numeric IDs, using -1 for empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ZoneBehaviors;
using static WorkGroup;

namespace StructureBehavior
{
	/// <summary>
	/// Spot A is used by both single and double beds; spot B only ever matters when doubleBed is
	/// true.
	/// </summary>
	public class BedBehavior : IStructureBehavior, ISerializable
	{
		private Structure parent;
		/// <summary>
		/// Turns on spot B for occupying, owning and inn reservations alike.
		/// </summary>
		private bool doubleBed;

		/// <summary>
		/// Cover child drawn over the sleeper; it exists only when the constructor finds more than
		/// four animation clips, which is what HasBedCover reports.
		/// </summary>
		private GameObject topPartGO;

		private SpritesheetAnimator topPartAnimator;

		/// <summary>
		/// NPCs physically lying in the bed right now; null means that spot can be occupied.
		/// </summary>
		private ActiveNPC spotA;
		private ActiveNPC spotB;

		/// <summary>
		/// Permanent owners; each owner also points back to this bed through SetBed, and
		/// ClearOwners and RemoveOwner undo both sides.
		/// </summary>
		private ActiveNPC ownerSpotA;
		private ActiveNPC ownerSpotB;

		/// <summary>
		/// Inn guest with a timed reservation on spot A; innSpotATimer holds the minutes left and
		/// OnMinuteTick releases the guest when it reaches zero.
		/// </summary>
		private ActiveNPC innOwnerSpotA;
		private int innSpotATimer;
		private ActiveNPC innOwnerSpotB;
		private int innSpotBTimer;

		public BedBehavior(Structure parent, Dictionary<string, SpritesheetAnimation> structureAnimations, bool doubleBed)
		{
			this.parent = parent;
			this.doubleBed = doubleBed;

			spotA = null;
			spotB = null;

			// More than four clips means the set carries cover frames as well, so only then is the
			// cover object built.
			if (structureAnimations.Count > 4) {
				topPartGO = new GameObject("Top part");
				topPartGO.transform.parent = parent.gameObject.transform;
				Vector3 offsetPos = parent.gameObject.transform.position;
				// Cover z is the bed's z minus 0.2, while Occupy places sleepers at the bed's z
				// minus about 0.1, so the cover's z stays below the sleeper's.
				topPartGO.transform.position = new Vector3(offsetPos.x + parent.GetGraphicsOffset().x, offsetPos.y + parent.GetGraphicsOffset().y, offsetPos.z - 0.2f);
				SpriteRenderer topPartSpriteRenderer = topPartGO.AddComponent<SpriteRenderer>();
				topPartSpriteRenderer.sortingLayerName = "Content";
				// Sorting order 13 matches the value handed to SetAnimationClips below.
				topPartSpriteRenderer.sortingOrder = 13;
				topPartSpriteRenderer.material = BuildManager.instance.GetStructureMaterial();

				topPartAnimator = topPartGO.AddComponent<SpritesheetAnimator>();

				Dictionary<string, SpritesheetAnimation> animations = new Dictionary<string, SpritesheetAnimation>();
				// Keeps only the four "S1" clips, one for each rotation key, because the cover
				// animator only ever switches between these.
				foreach (KeyValuePair<string, SpritesheetAnimation> item in structureAnimations) {
					if (item.Key == "R0S1") {
						animations.Add(item.Key, item.Value);
					} else if (item.Key == "R90S1") {
						animations.Add(item.Key, item.Value);
					} else if (item.Key == "R180S1") {
						animations.Add(item.Key, item.Value);
					} else if (item.Key == "R270S1") {
						animations.Add(item.Key, item.Value);
					}
				}

				topPartAnimator.SetAnimationClips(animations, 13);
				// The state key comes from the rotation, so rotation 90 gives "R90S1".
				topPartAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
			}

			// Paired with the RemoveListener in OnDestroy; without that call the tick would keep
			// reaching a destroyed bed.
			GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
		}

		/// <summary>
		/// Each NPC reference is written as its numeric ID, with -1 standing for null; the timers
		/// are copied as they are, and the whole record is stored as JSON inside the generic save
		/// wrapper.
		/// </summary>
		public ISerializableItem Serialize()
		{
			StructureBehaviorSaveData saveData = new StructureBehaviorSaveData();
			BedBehaviorSaveData behaviorSaveData = new BedBehaviorSaveData();
			if (spotA != null) {
				behaviorSaveData.NPCIDspotA = spotA.GetNumID();
			} else {
				behaviorSaveData.NPCIDspotA = -1;
			}
			if (spotB != null) {
				behaviorSaveData.NPCIDspotB = spotB.GetNumID();
			} else {
				behaviorSaveData.NPCIDspotB = -1;
			}

			if (ownerSpotA != null) {
				behaviorSaveData.OwnerNPCIDspotA = ownerSpotA.GetNumID();
			} else {
				behaviorSaveData.OwnerNPCIDspotA = -1;
			}
			if (ownerSpotB != null) {
				behaviorSaveData.OwnerNPCIDspotB = ownerSpotB.GetNumID();
			} else {
				behaviorSaveData.OwnerNPCIDspotB = -1;
			}

			if (innOwnerSpotA != null) {
				behaviorSaveData.innOwnerNPCIDspotA = innOwnerSpotA.GetNumID();
			} else {
				behaviorSaveData.innOwnerNPCIDspotA = -1;
			}
			if (innOwnerSpotB != null) {
				behaviorSaveData.innOwnerNPCIDspotB = innOwnerSpotB.GetNumID();
			} else {
				behaviorSaveData.innOwnerNPCIDspotB = -1;
			}
			behaviorSaveData.innSpotATimer = innSpotATimer;
			behaviorSaveData.innSpotBTimer = innSpotBTimer;

			saveData.behaviorSaveDataAsJSON = JsonUtility.ToJson(behaviorSaveData);

			return saveData;
		}

		public IEnumerator LoadSaveData(ISerializableItem saveData)
		{
			// Reverses Serialize; a saved -1 leaves the field untouched, so it stays null on a
			// freshly built behavior.
			BedBehaviorSaveData behaviorSaveData = (BedBehaviorSaveData)JsonUtility.FromJson(((StructureBehaviorSaveData)saveData).behaviorSaveDataAsJSON, typeof(BedBehaviorSaveData));

			if (behaviorSaveData.NPCIDspotA != -1) {
				spotA = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.NPCIDspotA);
			}
			if (behaviorSaveData.NPCIDspotB != -1) {
				spotB = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.NPCIDspotB);
			}

			// Re-applies the cover state so it matches the loaded rotation.
			if (topPartAnimator != null) {
				topPartAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
			}
			if (behaviorSaveData.OwnerNPCIDspotA != -1) {
				ownerSpotA = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.OwnerNPCIDspotA);
			}
			if (behaviorSaveData.OwnerNPCIDspotB != -1) {
				ownerSpotB = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.OwnerNPCIDspotB);
			}

			if (behaviorSaveData.innOwnerNPCIDspotA != -1) {
				innOwnerSpotA = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.innOwnerNPCIDspotA);
			}
			if (behaviorSaveData.innOwnerNPCIDspotB != -1) {
				innOwnerSpotB = NPCManager.instance.activeNPCDB.GetItemByID(behaviorSaveData.innOwnerNPCIDspotB);
			}
			innSpotATimer = behaviorSaveData.innSpotATimer;
			innSpotBTimer = behaviorSaveData.innSpotBTimer;

			yield break;
		}

		public IEnumerator BindSaveData(ISerializableItem saveData)
		{
			yield break;
		}

		public void InitData()
		{
			;
		}


		/// <summary>
		/// Runs once loading has finished: a saved occupant whose agent is no longer occupying a
		/// targetable is dropped, so a stale spot does not block new sleepers.
		/// </summary>
		public IEnumerator AfterLoadingFinished()
		{
			if (spotA != null) {
				if (!spotA.AIAgent.IsOccupyingTargetable()) {
					spotA = null;
				}
			}
			if (spotB != null) {
				if (!spotB.AIAgent.IsOccupyingTargetable()) {
					spotB = null;
				}
			}

			yield break;
		}

		public bool HasBedCover()
		{
			return topPartGO != null;
		}

		/// <summary>
		/// Call after the structure rotates; it does nothing when there is no cover.
		/// </summary>
		public void RefreshSprite()
		{
			if (topPartAnimator != null) {
				topPartAnimator.SetState("R" + parent.GetRotation().ToString() + "S1");
			}
		}

		public string GetUIBehaviorDetailText()
		{
			// Builds the structure's display name and adds one line break plus "Owner" and a name
			// for each owner present; inn guests are not listed.
			return LocalizationManager.GetDisplayName(parent.GetStructureAsset().structureName) + (ownerSpotA != null ? "\r\n" + LocalizationManager.GetUIText("UI_Owner") + " " + ownerSpotA.baseNPC.GetFullName() : "") + (ownerSpotB != null ? "\r\n" + LocalizationManager.GetUIText("UI_Owner") + " " + ownerSpotB.baseNPC.GetFullName() : "");
		}

		public bool IsDoubleBed()
		{
			return doubleBed;
		}

		/// <summary>
		/// Factor by bed type: straw 1, wooden 0.9, expensive and noble 0.8. Single and double
		/// versions share a value, and unlisted structures get 1.
		/// </summary>
		public float GetSleepingSpeed()
		{
			switch (parent.GetStructureAsset().structureName) {
				case StructureName.StrawBed:
					return 1f;
				case StructureName.StrawDoubleBed:
					return 1f;
				case StructureName.WoodenBed:
					return 0.9f;
				case StructureName.WoodenDoubleBed:
					return 0.9f;
				case StructureName.ExpensiveBed:
					return 0.8f;
				case StructureName.ExpensiveDoubleBed:
					return 0.8f;
				case StructureName.NobleBed:
					return 0.8f;
				case StructureName.NobleDoubleBed:
					return 0.8f;
				default:
					return 1f;
			}
		}

		/// <summary>
		/// Works out the bed cell's world position with z 0.1 in front of the bed. A double bed
		/// fills spot A and then spot B, and a single bed uses only A. When every spot is taken the
		/// NPC is neither recorded nor moved. The agent's type is cast to ActiveNPC, so the agent
		/// must belong to an NPC.
		/// </summary>
		public void Occupy(AIAgent AIAgent)
		{
			Vector3 worldPos = WorldManager.instance.worldGrid.CellToWorld(parent.GetPosInGrid());
			worldPos.z = parent.transform.position.z - 0.1f;
			int rot = parent.GetRotation();
			ActiveNPC NPCScript = (ActiveNPC)AIAgent.AIAgentType;
			if(doubleBed) {
				if (spotA == null) {
					PutInSpotA(NPCScript, rot, worldPos);
				} else if (spotB == null) {
					PutInSpotB(NPCScript, rot, worldPos);
				}
			} else {
				if (spotA == null) {
					PutInSpotASingle(NPCScript, rot, worldPos);
				}
			}
		}

		/// <summary>
		/// False for an empty bed, or for one that holds only the given NPC; true if either spot
		/// holds anyone else.
		/// </summary>
		public bool HasOtherOccupier(ActiveNPC activeNpc)
		{
			return (spotA != null && spotA != activeNpc) || (spotB != null && spotB != activeNpc);
		}

		/// <summary>
		/// Sets facing, visual rotation and offset for bed rotations 0, 90, 180 and 270. Any other
		/// rotation still records spotA but leaves the NPC where it is. Example: at rotation 90 the
		/// NPC faces down, its visuals turn 180 degrees, and it is placed at (x+0.5, y+0.8).
		/// </summary>
		private void PutInSpotASingle(ActiveNPC NPCScript, int rot, Vector3 pos)
		{
			spotA = NPCScript;
			switch (rot) {
				case 0:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R90_Right);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 90));
					NPCScript.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.65f, pos.z - 0.0001f);
					break;
				case 90:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 180));
					NPCScript.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.8f, pos.z);
					break;
				case 180:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, -90));
					NPCScript.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.65f, pos.z);
					break;
				case 270:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 0));
					NPCScript.transform.position = new Vector3(pos.x + 0.55f, pos.y + 0.75f, pos.z);
					break;
			}
		}

		/// <summary>
		/// Same pattern as the single bed, with offsets for the first half of a double bed.
		/// </summary>
		private void PutInSpotA(ActiveNPC NPCScript, int rot, Vector3 pos)
		{
			spotA = NPCScript;
			switch (rot) {
				case 0:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R90_Right);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 90));
					NPCScript.transform.position = new Vector3(pos.x + 0.7f, pos.y + 0.7f, pos.z - 0.0001f);
					break;
				case 90:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 180));
					NPCScript.transform.position = new Vector3(pos.x - 0.4f, pos.y + 0.9f, pos.z);
					break;
				case 180:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, -90));
					NPCScript.transform.position = new Vector3(pos.x + 0.3f, pos.y + 0.46f, pos.z);
					break;
				case 270:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 0));
					NPCScript.transform.position = new Vector3(pos.x + 0.6f, pos.y + 0.75f, pos.z);
					break;
			}
		}

		/// <summary>
		/// Offsets for the second half of a double bed; at rotation 0 spot B sits at y+1.5 against
		/// spot A's y+0.7, and at rotation 270 at x+1.5 against x+0.6.
		/// </summary>
		private void PutInSpotB(ActiveNPC NPCScript, int rot, Vector3 pos)
		{
			spotB = NPCScript;
			switch (rot) {
				case 0:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R90_Right);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 90));
					NPCScript.transform.position = new Vector3(pos.x + 0.7f, pos.y + 1.5f, pos.z);
					break;
				case 90:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 180));
					NPCScript.transform.position = new Vector3(pos.x + 0.4f, pos.y + 0.9f, pos.z);
					break;
				case 180:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R270_Left);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, -90));
					NPCScript.transform.position = new Vector3(pos.x + 0.3f, pos.y - 0.29f, pos.z - 0.0001f);
					break;
				case 270:
					NPCScript.SetFacingDirection(Utils.FacingDirection.R0_Down);
					NPCScript.RotateVisuals(Quaternion.Euler(0, 0, 0));
					NPCScript.transform.position = new Vector3(pos.x + 1.5f, pos.y + 0.75f, pos.z);
					break;
			}
		}

		/// <summary>
		/// Frees every spot that holds this agent; an agent not in the bed changes nothing.
		/// </summary>
		public void Leave(AIAgent AIAgent)
		{
			if (spotA == AIAgent.AIAgentType) {
				spotA = null;
			}
			if (spotB == AIAgent.AIAgentType) {
				spotB = null;
			}
		}

		/// <summary>
		/// Unlinks both owners on the NPC side before clearing the fields; inn reservations are
		/// left alone.
		/// </summary>
		public void ClearOwners()
		{
			if (ownerSpotA != null) {
				ownerSpotA.SetBed(null);
			}
			if (ownerSpotB != null) {
				ownerSpotB.SetBed(null);
			}
			ownerSpotA = null;
			ownerSpotB = null;
		}

		/// <summary>
		/// Checks only spot A, which AddOwner fills before spot B.
		/// </summary>
		public bool HasPartOwners()
		{
			return ownerSpotA != null;
		}

		public bool HasAllOwners()
		{
			if (doubleBed) {
				return ownerSpotA != null && ownerSpotB != null;
			} else {
				return ownerSpotA != null;
			}
		}

		/// <summary>
		/// Writes spot B only for a double bed whose spot A is already owned; otherwise it writes
		/// spot A. The NPC's own bed link is set either way, and the details panel is refreshed if
		/// this bed is selected.
		/// </summary>
		public void AddOwner(ActiveNPC npc)
		{
			if (doubleBed && ownerSpotA != null) {
				ownerSpotB = npc;
			} else {
				ownerSpotA = npc;
			}
			npc.SetBed(this);
			if (parent.IsHighlighted()) {
				UIManager.instance.RefreshSelectedItemDetailText();
			}
		}

		/// <summary>
		/// Clears whichever owner field matches, but always sets the NPC's bed to null, even if the
		/// NPC owned neither spot.
		/// </summary>
		private void RemoveOwner(ActiveNPC npc)
		{
			if (ownerSpotA == npc) {
				ownerSpotA = null;
			} else if (ownerSpotB == npc) {
				ownerSpotB = null;
			}
			npc.SetBed(null);
			if (parent.IsHighlighted()) {
				UIManager.instance.RefreshSelectedItemDetailText();
			}
		}

		public bool IsOwner(ActiveNPC npc)
		{
			return npc == ownerSpotA || npc == ownerSpotB;
		}

		/// <summary>
		/// Releases inn reservations on the guests' side and stops the minute tick; permanent
		/// owners are not cleared here.
		/// </summary>
		public void OnDestroy()
		{
			if (innOwnerSpotA != null) {
				innOwnerSpotA.RemoveInnOwnedBed(this);
			}
			if (innOwnerSpotB != null) {
				innOwnerSpotB.RemoveInnOwnedBed(this);
			}
			GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
		}

		/// <summary>
		/// Redistributes the organization's beds first, then registers this bed with the manager
		/// for its zone type; jail zones register the parent structure rather than this behavior.
		/// </summary>
		public void OnAddedToFamily(ActiveOrganization activeOrganization)
		{
			RearrangeBedOwnership(activeOrganization);

			Zone zone = parent.GetOwningZone();
			if (zone.GetZoneBehaviour() is InnBehavior) {
				VisitorManager.instance.AddInnOwnedBed(activeOrganization, this);
			} else if (zone.GetZoneBehaviour() is HospitalBehavior) {
				ClergyManager.instance.AddHospitalBed(this);
			} else if (zone.GetZoneBehaviour() is JailBehavior) {
				CriminalityManager.instance.AddJailBed(parent);
			}
		}

		/// <summary>
		/// Clears this bed's owners first so they are free for the reshuffle, then unregisters
		/// using the old zone, because the bed's current zone may already be different.
		/// </summary>
		public void OnRemovedFromFamily(ActiveOrganization activeOrganization, Zone oldZone)
		{
			ClearOwners();
			RearrangeBedOwnership(activeOrganization);

			if (oldZone.GetZoneBehaviour() is InnBehavior) {
				VisitorManager.instance.RemoveInnOwnedBed(activeOrganization, this);
			} else if (oldZone.GetZoneBehaviour() is HospitalBehavior) {
				ClergyManager.instance.RemoveHospitalBed(this);
			} else if (oldZone.GetZoneBehaviour() is JailBehavior) {
				CriminalityManager.instance.RemoveJailBed(parent);
			}
		}

		/// <summary>
		/// ALL PARAMETERS CHANGE! INCLUDING LISTS! 
		/// Use this function only with members that CAN have a bed! NOT with any random NPC! Other NPCs can do, but might be included by accident if somebody within those lists is missing a bed.
		/// </summary>
		/// <param name="members">Members to arrange into the beds given. The members that could be arranged properly to a bed MUST be REMOVED from this list!</param>
		/// <param name="sortedBeds">Available beds that members can be arranged into.</param>
		private static void ArrangeNPCsIntoBeds(List<ActiveNPC> members, List<BedBehavior> sortedBeds, HashSet<ActiveNPC> memberSet)
		{
			//Remove members from the list who already have a bed assigned
			for (int i = 0; i < members.Count; i++) {
				// Index steps back after each removal so the element that shifted into slot i is
				// checked as well.
				if (members[i].HasBed()) {
					members.Remove(members[i]);
					i--;
				}
			}

			//First, try to complete unfinished couples
			for (int i = 0; i < members.Count; i++) {
				// A couple is paired only when the partner is in memberSet and still has no bed.
				// Both go into the first double bed with no owners, and that bed leaves the list.
				WorldNPC partner = members[i].GetPartner();
				ActiveNPC partnerNPC = null;
				if (partner != null) {
					partnerNPC = partner.activeNPC;
				}
				if (partnerNPC != null) {
					if (memberSet.Contains(partnerNPC)) {
						if (partnerNPC.HasBed() == false) {
							bool putIntoBed = false;
							for (int j = 0; j < sortedBeds.Count; j++) {
								if (sortedBeds[j].IsDoubleBed()) {
									if (sortedBeds[j].HasPartOwners() == false) {
										putIntoBed = true;
										sortedBeds[j].AddOwner(members[i]);
										sortedBeds[j].AddOwner(partnerNPC);
										sortedBeds.Remove(sortedBeds[j]);
										members.Remove(partnerNPC);
										// Both partners leave the list, so the later passes skip
										// them; i steps back to revisit the slot.
										members.Remove(members[i]);
										i--;
										break;
									}
								}
							}
							// When no empty double bed is left, phase one ends outright, since
							// later couples could not be placed either.
							if (putIntoBed == false) {
								break;
							} else {
								continue;
							}
						}
					}
				}
			}

			//Second, put members in the remaining beds
			for (int i = 0; i < members.Count; i++) {
				// Each remaining member takes the first bed whose spot A is free. Single beds
				// leave the list once taken, but a double bed stays so that phase three can fill
				// its second spot. The loop stops at the first member that finds no bed.
				bool putIntoBed = false;
				for (int j = 0; j < sortedBeds.Count; j++) {
					if (sortedBeds[j].HasPartOwners() == false) {
						sortedBeds[j].AddOwner(members[i]);
						if (sortedBeds[j].IsDoubleBed() == false) {
							sortedBeds.Remove(sortedBeds[j]);
						}
						members.Remove(members[i]);
						putIntoBed = true;
						i--;
						break;
					}
				}
				if (putIntoBed == false) {
					break;
				}
			}

			//Third, fill the remaining beds in order
			int remaining = Mathf.Min(members.Count, sortedBeds.Count);
			while (remaining > 0) {
				sortedBeds[0].AddOwner(members[0]);
				members.RemoveAt(0);
				sortedBeds.RemoveAt(0);
				remaining--;
			}
		}

		/// <summary>
		/// ALL PARAMETERS CHANGE! INCLUDING LISTS!
		/// </summary>
		private static void ArrangeNPCsIntoBeds(List<ActiveNPC> importantMembers, List<ActiveNPC> normalMembers, List<BedBehavior> bedBehaviors, HashSet<ActiveNPC> memberSet)
		{
			// Both calls share the same bed list, so important members pick first and normal
			// members get what is left.
			ArrangeNPCsIntoBeds(importantMembers, bedBehaviors, memberSet);
			ArrangeNPCsIntoBeds(normalMembers, bedBehaviors, memberSet);
		}

		/// <summary>
		/// Quality ranking used by SortBeds, best first; a structure not in this list gets index -1
		/// and sorts ahead of every listed bed.
		/// </summary>
		public static List<StructureName> sortingBedOrder = new List<StructureName> {StructureName.NobleBed,
			StructureName.NobleDoubleBed,
			StructureName.ExpensiveBed,
			StructureName.ExpensiveDoubleBed,
			StructureName.WoodenBed,
			StructureName.WoodenDoubleBed,
			StructureName.StrawBed,
			StructureName.StrawDoubleBed
		};

		private struct BedSortItem
		{
			public int priority;
			public BedBehavior bed;
		}

		private static void SortBeds(List<BedBehavior> bedBehaviors)
		{
			List<BedSortItem> itemsToSort = new List<BedSortItem>(bedBehaviors.Count);
			foreach (BedBehavior bed in bedBehaviors) {
				itemsToSort.Add(new BedSortItem() { bed = bed, priority = sortingBedOrder.IndexOf(bed.GetStructure().GetStructureAsset().structureName) });
			};

			// Ascending by index. List.Sort is not stable, so beds with equal priority may change
			// order.
			itemsToSort.Sort((BedSortItem bedA, BedSortItem bedB) => { return (bedA.priority - bedB.priority); });

			// Rewrites the caller's list in place, which the arrangement code then consumes.
			bedBehaviors.Clear();
			foreach (BedSortItem item in itemsToSort) {
				bedBehaviors.Add(item.bed);
			}
		}

		/// <summary>
		/// After the organization's own zones, a ruling organization hands each villa it owns to
		/// the villa's invited organization, rearranging just that one zone; a villa with no
		/// invited organization has its beds' owners cleared.
		/// </summary>
		public static void RearrangeBedOwnership(ActiveOrganization activeOrganization)
		{
			List<Zone> ownedZones = activeOrganization.GetOwnedZones(false);
			RearrangeBedOwnership(activeOrganization, ownedZones);

			if (activeOrganization.IsRulingOrganization()) {
				foreach (Zone zone in activeOrganization.GetOwnedZones(ZoneName.Villa)) {
					VillaBehavior vb = zone.GetZoneBehaviour() as VillaBehavior;
					if (vb != null) {
						if (vb.invitedOrganization != null && vb.invitedOrganization.activeOrganization != null) {
							ActiveOrganization invOrg = vb.invitedOrganization.activeOrganization;
							List<Zone> invOrgZones = new List<Zone>();
							invOrgZones.Add(zone);
							RearrangeBedOwnership(invOrg, invOrgZones);
						} else {
							foreach (BedBehavior bed in zone.bedBehaviors) {
								bed.ClearOwners();
							}
						}
					}
				}
			}
		}

		public static void RearrangeBedOwnership(ActiveOrganization activeOrganization, List<Zone> ownedZones)
		{
			List<BedBehavior> manorBeds = new List<BedBehavior>();
			List<BedBehavior> barracksBeds = new List<BedBehavior>();
			List<BedBehavior> stableBeds = new List<BedBehavior>();
			List<BedBehavior> innBeds = new List<BedBehavior>();
			List<BedBehavior> workerBeds = new List<BedBehavior>();
			List<BedBehavior> servantBeds = new List<BedBehavior>();
			List<BedBehavior> otherBeds = new List<BedBehavior>();
			// Every bed goes into otherBeds so it is cleared below. Jail and hospital beds go into
			// no other list, so they are never handed out. Precedence is inn, barracks, stables or
			// cottage, villa, ruler zone, then servant beds.
			foreach (Zone zone in ownedZones) {
				List<BedBehavior> zoneBeds = zone.bedBehaviors;
				bool isPrivateZone = zone.GetZoneBehaviour() is JailBehavior || zone.GetZoneBehaviour() is HospitalBehavior;
				bool isInnZone = zone.GetZoneBehaviour() is InnBehavior;
				bool isMilitaryZone = zone.GetZoneBehaviour() is BarracksBehavior;
				// For a non-ruling organization this is true for every zone, so any bed that no
				// earlier test claims becomes a manor bed.
				bool isRulerZone = activeOrganization.IsRulingOrganization() == false || zone.GetZoneBehaviour() is ManorBehavior;
				bool isServantZone = zone.GetZoneBehaviour() is StablesBehavior || zone.GetZoneBehaviour() is CottageBehavior;
				bool isWorkerZone = zone.GetZoneBehaviour() is VillaBehavior || zone.GetZoneBehaviour() is VillaBehavior;
				foreach (BedBehavior bed in zoneBeds) {
					otherBeds.Add(bed);
					if (isPrivateZone == false) {
						if (isInnZone) {
							innBeds.Add(bed);
						} else if (isMilitaryZone) {
							barracksBeds.Add(bed);
						} else if (isServantZone) {
							stableBeds.Add(bed);
						} else if (isWorkerZone) {
							workerBeds.Add(bed);
						} else if (isRulerZone) {
							manorBeds.Add(bed);
						} else {
							servantBeds.Add(bed);
						}
					}
				}
			}

			//Clear all assignments
			foreach (BedBehavior bed in otherBeds) {
				bed.ClearOwners();
			}

			SortBeds(manorBeds);
			SortBeds(barracksBeds);
			SortBeds(stableBeds);
			SortBeds(innBeds);
			SortBeds(servantBeds);
			SortBeds(workerBeds);

			Dictionary<WorkGroupCategory, List<ActiveNPC>> importantMemberMap = new Dictionary<WorkGroupCategory, List<ActiveNPC>>();
			Dictionary<WorkGroupCategory, List<ActiveNPC>> normalMemberMap = new Dictionary<WorkGroupCategory, List<ActiveNPC>>();
			// Creates a list for every enum value, so the lookups below never miss a key.
			foreach (WorkGroupCategory item in System.Enum.GetValues(typeof(WorkGroupCategory))) {
				importantMemberMap.Add(item, new List<ActiveNPC>());
				normalMemberMap.Add(item, new List<ActiveNPC>());
			}

			//Sort NPCs into work categories
			foreach (ActiveNPC member in activeOrganization.GetActiveMembers()) {
				WorkGroupCategory workGroupCategory = member.baseNPC.GetWorkGroupCategory();
				if (member.baseNPC.IsImportantPersonWithPrivileges()) {
					importantMemberMap[workGroupCategory].Add(member);
				} else {
					normalMemberMap[workGroupCategory].Add(member);
				}
				// Also cuts a member loose from a bed held outside these zones, so HasBed is false
				// and ArrangeNPCsIntoBeds considers the member.
				if (member.HasBed()) {
					member.GetBed().RemoveOwner(member);
				}
			}

			// Used by the couple pass so that only partners within this organization are paired.
			HashSet<ActiveNPC> memberHashSet = new HashSet<ActiveNPC>(activeOrganization.GetActiveMembers());

			//Arrange beds by worker category
			List<WorkGroupCategory> workCategoryArrangementOrder = new List<WorkGroupCategory>() { WorkGroupCategory.Ruler, WorkGroupCategory.Noble, WorkGroupCategory.Worker, WorkGroupCategory.Clergy, WorkGroupCategory.Military, WorkGroupCategory.Servant };
			foreach (WorkGroupCategory group in workCategoryArrangementOrder) {
				List<ActiveNPC> importantMembers = importantMemberMap[group];
				List<ActiveNPC> normalMembers = normalMemberMap[group];
				switch (group) {
					case WorkGroupCategory.Undefined:
						break;
					case WorkGroupCategory.Ruler:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, manorBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, servantBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, stableBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, barracksBeds, memberHashSet);
						break;
					case WorkGroupCategory.Noble:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, workerBeds, memberHashSet);
						break;
					case WorkGroupCategory.Worker:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, manorBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, innBeds, memberHashSet);
						break;
					case WorkGroupCategory.Clergy:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, manorBeds, memberHashSet);
						break;
					case WorkGroupCategory.Military:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, barracksBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, servantBeds, memberHashSet);
						break;
					case WorkGroupCategory.Servant:
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, stableBeds, memberHashSet);
						ArrangeNPCsIntoBeds(importantMembers, normalMembers, servantBeds, memberHashSet);
						break;
				}
			}
		}

		public Structure GetStructure()
		{
			return parent;
		}

		/// <summary>
		/// A spot counts as free only when it has neither an owner nor an inn guest; a double bed
		/// is purchasable if either spot is free.
		/// </summary>
		public bool CanBePurchased()
		{
			if(doubleBed) {
				return ((ownerSpotA == null && innOwnerSpotA == null) || (ownerSpotB == null && innOwnerSpotB == null));
			}
			return (ownerSpotA == null && innOwnerSpotA == null);
		}

		/// <summary>
		/// Uses the same rule as CanBePurchased and returns 0 to 2; for example a double bed with
		/// spot A owned and spot B reserved returns 0.
		/// </summary>
		public int GetFreeAmountOfBedSpots()
		{
			int free = 0;
			if (ownerSpotA == null && innOwnerSpotA == null) {
				free++;
			}
			if (doubleBed) {
				if (ownerSpotB == null && innOwnerSpotB == null) {
					free++;
				}
			}
			return free;
		}

		/// <summary>
		/// Counts physical occupancy only and ignores ownership and reservations.
		/// </summary>
		public int GetFreeAmountOfAvailableOccupySpace()
		{
			int free = 0;
			if (spotA == null) {
				free++;
			}
			if (doubleBed) {
				if (spotB == null) {
					free++;
				}
			}
			return free;
		}

		/// <summary>
		/// Reserves the first spot with no owner and no guest and starts its timer from game
		/// settings. If no spot qualifies, it logs an error and changes nothing; CanBePurchased
		/// reports beforehand whether this will succeed.
		/// </summary>
		public void ReserveAsInnBed(ActiveNPC npc)
		{
			if (doubleBed) {
				if (ownerSpotA == null && innOwnerSpotA == null) {
					innOwnerSpotA = npc;
					innSpotATimer = GameManager.instance.gameSettings.innBedReservationMinutes;
					npc.SetInnOwnedBed(this);
				} else if (ownerSpotB == null && innOwnerSpotB == null) {
					innOwnerSpotB = npc;
					innSpotBTimer = GameManager.instance.gameSettings.innBedReservationMinutes;
					npc.SetInnOwnedBed(this);
				} else {
					Logger.LogAllError("Bad bed reserveration");
				}
			} else {
				if (ownerSpotA == null && innOwnerSpotA == null) {
					innOwnerSpotA = npc;
					innSpotATimer = GameManager.instance.gameSettings.innBedReservationMinutes;
					npc.SetInnOwnedBed(this);
				} else {
					Logger.LogAllError("Bad bed reserveration");
				}
			}
		}

		/// <summary>
		/// Subtracts the elapsed minutes from each running timer and releases the guest once it
		/// reaches zero or less; for example a 60-minute reservation with 15-minute ticks expires
		/// on the fourth tick. A running timer with no guest is simply zeroed.
		/// </summary>
		private void OnMinuteTick(uint minute, uint deltaMinutes)
		{
			if (innSpotATimer > 0) {
				if (innOwnerSpotA != null) {
					innSpotATimer -= (int)deltaMinutes;
					if (innSpotATimer <= 0) {
						innOwnerSpotA.RemoveInnOwnedBed(this);
						innOwnerSpotA = null;
					}
				} else {
					innSpotATimer = 0;
				}
			}

			if (innSpotBTimer > 0) {
				if (innOwnerSpotB != null) {
					innSpotBTimer -= (int)deltaMinutes;
					if (innSpotBTimer <= 0) {
						innOwnerSpotB.RemoveInnOwnedBed(this);
						innOwnerSpotB = null;
					}
				} else {
					innSpotBTimer = 0;
				}
			}
		}
	}	
}
