/*
 * A projectile that flies in the XY plane from its spawn point toward an aim position and applies
 * its effect when it arrives. Spawn sets the aim from the target's position and scatters it by up
 * to one unit when hits is false. Update advances the arrow each frame and, once it arrives, marks
 * it for destruction in NPCManager's arrowDB. Damage is not applied in Update: it runs from
 * OnPrepareDestroyDBItem through TryDealDamage, and OnDestroyDBItem stops movement and destroys
 * the GameObject. Saving stores the target as a string ID, which BindSaveData resolves after
 * LoadSaveData has restored the plain fields.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Arrow : MonoBehaviour, IDBItem, ISerializable
{
    /// <summary>
    /// Cleared in OnDestroyDBItem so that Update stops moving the arrow.
    /// </summary>
    private bool isAlive = true;

    public int id;
    public AIAgent owner;
    public IAITargetable target;
    /// <summary>
    /// Set before Spawn. When false, Spawn scatters the aim point and TryDealDamage only plays a
    /// miss sound.
    /// </summary>
    public bool hits;
    public float damage;
    public Vector3 aimPosition;

    private bool hasExecutedAfterLoadingFinished;

    #region Serialization

    private void Awake()
    {
    }

    /// <summary>
    /// Needs a non-null target, because its string ID is written. Current position and aim are
    /// stored so the flight resumes from the same place.
    /// </summary>
    public ISerializableItem Serialize()
    {
        ArrowSaveData saveData = new ArrowSaveData()
        {
            id = this.id,
            targetID = this.target.GetID(),
            hits = this.hits,
            damage = this.damage,
            aimPosition = this.aimPosition,
            currPosition = this.transform.position
        };
        return saveData;
    }


    /// <summary>
    /// Restores plain values only. The target reference is left for BindSaveData, which resolves
    /// IDs in a separate pass.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ArrowSaveData fetchedData = (ArrowSaveData)saveData;
        this.id = fetchedData.id;
        this.hits = fetchedData.hits;
        this.damage = fetchedData.damage;
        this.aimPosition = fetchedData.aimPosition;
        this.transform.position = fetchedData.currPosition;
        yield break;
    }

    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        ArrowSaveData fetchedData = (ArrowSaveData)saveData;
        // Looks the target up by the string that Serialize wrote from GetID.
        IAITargetable target = Utils.GetTargetableByID(fetchedData.targetID);
        this.target = target;

        yield break;
    }

    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        // The flag stops a repeated call from redoing the rotation.
        if (hasExecutedAfterLoadingFinished) yield break;

        hasExecutedAfterLoadingFinished = true;

        Vector3 forward = this.aimPosition - this.transform.position;
        forward.Normalize();
        // LookRotation keeps the local Z axis on world forward and turns the local up axis toward
        // the aim point, so the sprite's top faces the direction of flight.
        this.transform.rotation = Quaternion.LookRotation(Vector3.forward, forward);

        yield break;
    }
    #endregion
    /// <summary>
    /// Call after target and hits are set. If the target is neither a Structure nor an
    /// IAIAgentType, aimPosition keeps the value it already had.
    /// </summary>
    public void Spawn(Vector3 spawnPosition)
    {
        this.transform.position = spawnPosition;

        Structure structure = this.target as Structure;
        if(structure != null)
        {
            this.aimPosition = structure.transform.position;
        }
        else
        {
            IAIAgentType agentTarget = this.target as IAIAgentType;

            if(agentTarget != null)
                this.aimPosition = agentTarget.GetAgent().transform.position;
        }

        if(!hits)
        {
            // insideUnitCircle returns a point within radius 1, so a miss lands up to one unit
            // from the target. For example, (0.4, -0.3) moves an aim of (10, 5) to (10.4, 4.7).
            Vector2 randomCirclePosition = UnityEngine.Random.insideUnitCircle;

            this.aimPosition += new Vector3(randomCirclePosition.x, randomCirclePosition.y, 0);
        }
    }

    void Update()
    {
        // A game speed level of 0 freezes the arrow in place.
        if (isAlive && GameManager.instance.GetGameSpeedLvl() > 0)
        {
            // Converts the per-fixed-step fly speed into this frame's step. With speed 0.2,
            // multiplier 2, deltaTime 0.01 and fixedDeltaTime 0.02, the arrow moves 0.2 units this
            // frame.
            float addSpeed = AIManager.instance.fightingData.arrowFlySpeed * GameManager.instance.GetGameSpeedMultiplierBySpeedLvl() * Time.deltaTime / Time.fixedDeltaTime;
        
            Vector3 currentPosition = this.transform.position;
        
            // Z is dropped so that the arrival check uses only the flat XY gap.
            Vector3 currentVectorToAimPos = new Vector3(aimPosition.x - currentPosition.x, aimPosition.y - currentPosition.y, 0);
            float remainingDistance = currentVectorToAimPos.magnitude;
        
            // Snapping when the step would reach or pass the aim point ends the flight exactly on
            // it. Arrival is what leads to destruction and, through it, to damage.
            if(addSpeed >= remainingDistance)
            {
                //go to target position
        
                this.transform.position = aimPosition;
        
                NPCManager.instance.arrowDB.MarkItemToBeDestroyed(this);
            }
            else
            {
                //move forward
                Vector3 estimatedNewPosition = currentPosition + currentVectorToAimPos.normalized * addSpeed;
                // Z is set from the new Y minus 0.5, so the arrow's depth follows its vertical
                // position.
                this.transform.position = new Vector3(estimatedNewPosition.x, estimatedNewPosition.y, estimatedNewPosition.y - 0.5f);
            }
        }
    }

    /// <summary>
    /// Judges the outcome against the target's current position, not the one aimed at during Spawn.
    /// A hit counts only if the arrow landed within arrowMissOnTargetMoveDistance of the target.
    /// With that distance at 0.5, a target that moved 0.8 away after launch takes no damage.
    /// </summary>
    private void TryDealDamage()
    {
        if (target == null || owner == null)
       	{
       	    return;
       	}

        Vector3 currentPosition = this.transform.position;

        //check whether structure is gone
        Structure targetStructure = this.target as Structure;
        if (targetStructure != null && !targetStructure.Equals(null))
        {
            aimPosition = targetStructure.transform.position;
            //Structure
            if (hits)
            {
                if((currentPosition - aimPosition).magnitude <= AIManager.instance.fightingData.arrowMissOnTargetMoveDistance)
                {
                    targetStructure.audioPlayer.PlaySFX(new SFXData(SFXName.ProjectileMissed));
                    targetStructure.OnHit(damage);
                }
                else
                {
                    targetStructure.audioPlayer.PlaySFX(new SFXData(SFXName.ProjectileMissed));
                }
            }
            else
            {
                targetStructure.audioPlayer.PlaySFX(new SFXData(SFXName.ProjectileMissed));
            }
        }
        else
        {
            IAIAgentType agentTarget = this.target as IAIAgentType;
            // An agent target whose transform compares equal to null gets no sound or damage, but
            // the combat report below still runs.
            if (agentTarget != null && !agentTarget.GetAgent().transform.Equals(null))
            {
                aimPosition = agentTarget.GetAgent().transform.position;

                AIAgent targetAgent = agentTarget.GetAgent();
            
                if (hits)
                {
                    if((currentPosition - aimPosition).magnitude <= AIManager.instance.fightingData.arrowMissOnTargetMoveDistance)
                    {
                        targetAgent.audioPlayer.PlaySFX(new SFXData(SFXName.AgentHit_Projectile));
                        agentTarget.OnHit(owner, damage);
                    }
                    else
                    {
                        targetAgent.audioPlayer.PlaySFX(new SFXData(SFXName.ProjectileMissed));
                    }
                }
                else
                {
                    targetAgent.audioPlayer.PlaySFX(new SFXData(SFXName.ProjectileMissed));
                }
            }
        }

        // Runs for every target that passed the first null check, whether it was hit or missed.
        AIManager.instance.OnCombatAtPosition(target.GetPosInGrid());
    }

    public string GetID()
    {
        return "Arrow_" + this.id;
    }

    public int GetNumID()
    {
        return this.id;
    }

    /// <summary>
    /// Damage is resolved here, while the arrow is being removed, not while it moves.
    /// </summary>
    public void OnPrepareDestroyDBItem()
    {
        //trigger damage
        TryDealDamage();
    }

    public void OnDestroyDBItem()
    {
        isAlive = false;
        GameObject.Destroy(this.gameObject);
    }
}
