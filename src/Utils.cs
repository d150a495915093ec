/*
 * Static helpers for the game. They wrap coroutines so exceptions are logged and reported, map
 * input-binding strings to enums, parse vector strings, and resolve "prefix_number" IDs to items
 * held in the manager singletons' databases. They also cover facing and rotation math,
 * gold/silver/copper conversion, merging resource lists, grid masks and lines, and word-wrapping
 * text. Nearly every method is stateless. The ID resolvers and price helpers read global manager
 * instances, so those managers must already exist when they are called. All money helpers read the
 * two public ratio fields, so changing either field changes every conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public static class Utils
{
    /// <summary>
    /// Copper per gold, 10 * 1000 = 10000. It is a mutable public static, and every money helper
    /// reads it at call time.
    /// </summary>
    public static float GOLD_TO_COPPER_RATIO = 10f * 1000f;
    /// <summary>
    /// Copper per silver, 10 * 10 = 100. With the gold ratio this gives 100 silver per gold.
    /// </summary>
    public static float SILVER_TO_COPPER_RATIO = 10f * 10f;

    /// <summary>
    /// When logData is true, the enumerator's ToString() is recorded in LoadingManager's data
    /// collector first, so LoadingManager.instance must be set. The coroutine runs through
    /// RunThrowingIterator, so done learns of success or failure.
    /// </summary>
    public static Coroutine StartThrowingCoroutine(this MonoBehaviour monoBehaviour, IEnumerator enumerator,
    Action<Exception> done = null, bool logData = true)
    {
        if(logData)
            LoadingManager.instance.loadDataCollector.AddData(enumerator.ToString());
        return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, done));
    }

    /// <summary>
    /// Steps the inner enumerator by hand so MoveNext can sit inside a try-catch; C# forbids yield
    /// return inside a try block that has a catch clause. done is invoked once: with the exception
    /// on failure, with null on normal completion. If the returned coroutine is stopped from
    /// outside, done is never reached.
    /// </summary>
    public static IEnumerator RunThrowingIterator(IEnumerator enumerator, Action<Exception> done)
    {
        while(true)
        {
            // Declared outside the try so the value fetched inside it can still be yielded after
            // the block closes.
            object current;
            try
            {
                if(!enumerator.MoveNext())
                    break;
                current = enumerator.Current;
            }
            catch(Exception e)
            {
                Logger.LogAllError("Coroutine " + enumerator.ToString() + " Threw Exception: " + e.ToString());
                // yield break after reporting keeps the success call at the bottom from also
                // firing.
                done?.Invoke(e);
                yield break;
            }
            // Make sure to run the next iteration outside the try-catch!
            yield return current;
        }
        // A null argument signals that the inner enumerator ran to completion without throwing.
        done?.Invoke(null);
    }

    /// <summary>
    /// Matching is case-insensitive through ToLower, so "Up" and "UP" both give Up. A null val
    /// stays null and falls through to Basic, like any unknown name. "button" maps to Action here,
    /// while ConvertExpectedControlTypeToEnum maps it to Button.
    /// </summary>
    public static ControlTypeName ConvertBindingNameToEnum(string val)
    {
        val = val?.ToLower();
        if(val == "up")
            return ControlTypeName.Up;
        if(val == "down")
            return ControlTypeName.Down;
        if(val == "left")
            return ControlTypeName.Left;
        if(val == "right")
            return ControlTypeName.Right;
        if(val == "negative")
            return ControlTypeName.Negative;
        if(val == "positive")
            return ControlTypeName.Positive;
        if(val == "modifier")
            return ControlTypeName.Modifier;
        if(val == "button")
            return ControlTypeName.Action;
        return ControlTypeName.Basic;
    }

    /// <summary>
    /// Only "axis" and "button" are recognised, in any letter case. Everything else, including
    /// null, yields Basic.
    /// </summary>
    public static ControlTypeName ConvertExpectedControlTypeToEnum(string val)
    {
        val = val?.ToLower();
        if(val == "axis")
            return ControlTypeName.Axis;
        if(val == "button")
            return ControlTypeName.Button;
        return ControlTypeName.Basic;
    }

    /// <summary>
    /// Matches by exact, case-sensitive action name. An action is treated as hold-type only if its
    /// name equals one of these five strings.
    /// </summary>
    public static bool IsActionHoldType(InputAction action)
    {
        return action.name == "Move Camera Boost" || action.name == "Toggle Zone Overlay" ||
               action.name == "Toggle Roof" || action.name == "Brush Mode" || action.name == "Delete Mode";
    }

    /// <summary>
    /// Uses the TypeDescriptor converter for T. Any exception, such as "abc" for int, is caught and
    /// reported as false with value set to default. For example, "42" with T = int gives true and
    /// 42.
    /// </summary>
    public static bool ConvertStringToGenericType<T>(this string input, out T value)
    {
        try
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if(converter != null)
            {
                value = (T)converter.ConvertFromString(input);
                return true;
            }

            value = default(T);
            return false;
        }
        catch(Exception)
        {
            value = default(T);
            return false;
        }
    }

    public static Sprite GetSpriteFromTexture(Texture2D texture)
    {
        // The rect covers the whole texture, the pivot is centred, and 32 pixels make one world
        // unit, so a 32x32 texture becomes a 1x1 sprite.
        return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f),
            32f);
    }

    /// <summary>
    /// Builds a new list on each call, so callers may change it freely. The nine colours always
    /// come in this order.
    /// </summary>
    public static List<Color> GetColorPickerPresetColors()
    {
        List<Color> colors = new List<Color>();
        colors.Add(Color.white);
        colors.Add(Color.black);
        colors.Add(Color.red);
        colors.Add(Color.blue);
        colors.Add(Color.green);
        colors.Add(Color.yellow);
        colors.Add(Color.cyan);
        colors.Add(Color.gray);
        colors.Add(Color.magenta);
        return colors;
    }

    /// <summary>
    /// 10000 / 100 = 100 silver per gold with the default ratios.
    /// </summary>
    public static float GetGoldToSilverRatio()
    {
        return GOLD_TO_COPPER_RATIO / SILVER_TO_COPPER_RATIO;
    }

    /// <summary>
    /// GetComponentsInChildren also returns handlers on the parent itself. The list is sorted
    /// ascending by GetSiblingIndex, and then each handler's transform is given its position in
    /// that list (0, 1, 2, ...). List.Sort is unstable, so handlers that report equal indices may
    /// come out in either order.
    /// </summary>
    public static void SortChildrenBySiblingIndex(GameObject parent)
    {
        List<ISiblingIndexHandler> children = parent.GetComponentsInChildren<ISiblingIndexHandler>().ToList();
        children.Sort((a, b) => a.GetSiblingIndex() == b.GetSiblingIndex()? 0 : (
            a.GetSiblingIndex() > b.GetSiblingIndex()? 1 : -1
        ));

        for(int i = 0; i < children.Count; i++)
            children[i].GetTransform().SetSiblingIndex(i);
    }

    /// <summary>
    /// Accepts "(1.5, 2, 3)" or "1.5,2,3". The parentheses are stripped only when both are present.
    /// Numbers are parsed with the current culture's format. Fewer than three parts throws
    /// IndexOutOfRangeException, and parts after the third are ignored.
    /// </summary>
    public static Vector3 StringToVector3(string sVector)
    {
        // Remove the parentheses
        if(sVector.StartsWith("(") && sVector.EndsWith(")"))
            sVector = sVector.Substring(1, sVector.Length - 2);

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector3
        Vector3 result = new Vector3(
            float.Parse(sArray[0]),
            float.Parse(sArray[1]),
            float.Parse(sArray[2]));

        return result;
    }

    /// <summary>
    /// Rotation 0 points down, and each further 90 degrees turns the direction clockwise. Any other
    /// value, including 360 or negative angles, returns zero.
    /// </summary>
    public static Vector3Int GetDirectionFromRotation(int rot)
    {
        switch(rot)
        {
            case 0: return Vector3Int.down;
            case 90: return Vector3Int.right;
            case 180: return Vector3Int.up;
            case 270: return Vector3Int.left;
            default: return Vector3Int.zero;
        }
    }

    /// <summary>
    /// Same format as StringToVector3 but with int.Parse. "(3, 4, 0)" gives (3,4,0), and a
    /// fractional component such as "1.5" throws FormatException.
    /// </summary>
    public static Vector3Int StringToVector3Int(string sVector)
    {
        // Remove the parentheses
        if(sVector.StartsWith("(") && sVector.EndsWith(")"))
            sVector = sVector.Substring(1, sVector.Length - 2);

        // split the items
        string[] sArray = sVector.Split(',');

        // store as a Vector3Int
        Vector3Int result = new Vector3Int(
            int.Parse(sArray[0]),
            int.Parse(sArray[1]),
            int.Parse(sArray[2]));

        return result;
    }

    /// <summary>
    /// The first underscore-separated segment picks the database, and the last segment must parse
    /// as the int key. For example, "CA_12" looks up key 12 in cartDB. An unknown prefix, a missing
    /// key or a non-numeric tail returns null without logging.
    /// </summary>
    public static IAIDraggable GetDraggableByID(string id)
    {
        var underlines = id.Split('_');
        if(int.TryParse(underlines[underlines.Length - 1], out var parsed))
            switch(underlines[0])
            {
                case "C":
                    if(CorpseManager.instance.CorpseDB.ContainsKey(parsed))
                        return CorpseManager.instance.CorpseDB.GetItemByID(parsed);
                    break;

                case "CA":
                    if(EconomyManager.instance.cartDB.ContainsKey(parsed))
                        return EconomyManager.instance.cartDB.GetItemByID(parsed);
                    break;

                case "AnimalActive":
                    if(AnimalManager.instance.activeAnimalDB.ContainsKey(parsed))
                        return AnimalManager.instance.activeAnimalDB.GetItemByID(parsed);
                    break;
                case "NPCActive":
                    if(NPCManager.instance.activeNPCDB.ContainsKey(parsed))
                        return NPCManager.instance.activeNPCDB.GetItemByID(parsed);
                    break;
            }

        return null;
    }

    /// <summary>
    /// Numeric IDs resolve like GetDraggableByID but over more databases. "POS_(3, 4, 0)" and
    /// "GROUND_(3, 4, 0)" fail the int parse because their tail is a coordinate, so they fall to
    /// the map-cell branches. An unknown prefix with a numeric tail logs and returns null. For
    /// example, "POS_7" parses 7, hits default, logs, and returns null. A known prefix with a
    /// missing key returns null silently.
    /// </summary>
    public static IAITargetable GetTargetableByID(string id)
    {
        var underlines = id.Split('_');
        if(int.TryParse(underlines[underlines.Length - 1], out var parsed))
            switch(underlines[0])
            {
                case "Z":
                    if(BuildManager.instance.zoneDB.ContainsKey(parsed))
                        return (IAITargetable)BuildManager.instance.zoneDB.GetItemByID(parsed);
                    break;

                case "S":
                    if(BuildManager.instance.structureDB.ContainsKey(parsed))
                        return BuildManager.instance.structureDB.GetItemByID(parsed);
                    break;

                case "W":
                    if(BuildManager.instance.wallDB.ContainsKey(parsed))
                        return BuildManager.instance.wallDB.GetItemByID(parsed);
                    break;

                case "F":
                    if(BuildManager.instance.floorDB.ContainsKey(parsed))
                        return BuildManager.instance.floorDB.GetItemByID(parsed);
                    break;

                case "NPCActive":
                    if(NPCManager.instance.activeNPCDB.ContainsKey(parsed))
                        return NPCManager.instance.activeNPCDB.GetItemByID(parsed);
                    break;

                case "C":
                    if(CorpseManager.instance.CorpseDB.ContainsKey(parsed))
                        return CorpseManager.instance.CorpseDB.GetItemByID(parsed);
                    break;

                case "AnimalActive":
                    if(AnimalManager.instance.activeAnimalDB.ContainsKey(parsed))
                        return AnimalManager.instance.activeAnimalDB.GetItemByID(parsed);
                    break;

                case "BP":
                    if(BlueprintManager.instance.blueprintDB.ContainsKey(parsed))
                        return BlueprintManager.instance.blueprintDB.GetItemByID(parsed);
                    break;

                case "TR":
                    if(EconomyManager.instance.trashpileDB.ContainsKey(parsed))
                        return EconomyManager.instance.trashpileDB.GetItemByID(parsed);
                    break;

                case "RO":
                    if(BuildManager.instance.roofDB.ContainsKey(parsed))
                        return BuildManager.instance.roofDB.GetItemByID(parsed);
                    break;

                case "D":
                    if(BuildManager.instance.decorationDB.ContainsKey(parsed))
                        return BuildManager.instance.decorationDB.GetItemByID(parsed);
                    break;
                default:
                    Logger.LogAllError("Failed to parse" + id);
                    break;
            }
        else if(underlines[0] == "POS")
        {
            // The coordinate is read from the second segment, so it must contain no underscore.
            // The boundary check keeps the mapData index in range, and positions outside the map
            // return null.
            var cellPos = StringToVector3Int(underlines[1]);
            if(WorldManager.IsWithinMapBoundaries(cellPos))
                return WorldManager.instance.mapData[cellPos.x, cellPos.y].locationTargetable;
        }
        else if(underlines[0] == "GROUND")
        {
            var cellPos = StringToVector3Int(underlines[1]);
            if(WorldManager.IsWithinMapBoundaries(cellPos))
                return WorldManager.instance.mapData[cellPos.x, cellPos.y].groundTargetable;
        }
        else
        {
            Logger.LogAllError("Failed to parse" + id);
        }

        return null;
    }

    /// <summary>
    /// The broadest resolver. The prefixes separate base, world and active tiers of NPCs, animals
    /// and organizations, so the same number can exist in several databases and the prefix decides
    /// which one. The POS and GROUND forms return the map cell's targetables, which must therefore
    /// convert to IDBItem. Failures log only for an unrecognised prefix or format; a missing key
    /// returns null silently.
    /// </summary>
    public static IDBItem GetDBItemByID(string dbItemID)
    {
        var underlines = dbItemID.Split('_');
        if(int.TryParse(underlines[underlines.Length - 1], out var parsed))
            switch(underlines[0])
            {
                case "Z":
                    if(BuildManager.instance.zoneDB.ContainsKey(parsed))
                        return BuildManager.instance.zoneDB.GetItemByID(parsed);
                    break;
                case "S":
                    if(BuildManager.instance.structureDB.ContainsKey(parsed))
                        return BuildManager.instance.structureDB.GetItemByID(parsed);
                    break;
                case "W":
                    if(BuildManager.instance.wallDB.ContainsKey(parsed))
                        return BuildManager.instance.wallDB.GetItemByID(parsed);
                    break;
                case "F":
                    if(BuildManager.instance.floorDB.ContainsKey(parsed))
                        return BuildManager.instance.floorDB.GetItemByID(parsed);
                    break;
                case "NPCBase":
                    if(NPCManager.instance.baseNPCDB.ContainsKey(parsed))
                        return NPCManager.instance.baseNPCDB.GetItemByID(parsed);
                    break;
                case "NPCWorld":
                    if(NPCManager.instance.worldNPCDB.ContainsKey(parsed))
                        return NPCManager.instance.worldNPCDB.GetItemByID(parsed);
                    break;
                case "NPCActive":
                    if(NPCManager.instance.activeNPCDB.ContainsKey(parsed))
                        return NPCManager.instance.activeNPCDB.GetItemByID(parsed);
                    break;
                case "C":
                    if(CorpseManager.instance.CorpseDB.ContainsKey(parsed))
                        return CorpseManager.instance.CorpseDB.GetItemByID(parsed);
                    break;
                case "AnimalBase":
                    if(AnimalManager.instance.baseAnimalDB.ContainsKey(parsed))
                        return AnimalManager.instance.baseAnimalDB.GetItemByID(parsed);
                    break;
                case "AnimalWorld":
                    if(AnimalManager.instance.worldAnimalDB.ContainsKey(parsed))
                        return AnimalManager.instance.worldAnimalDB.GetItemByID(parsed);
                    break;
                case "AnimalActive":
                    if(AnimalManager.instance.activeAnimalDB.ContainsKey(parsed))
                        return AnimalManager.instance.activeAnimalDB.GetItemByID(parsed);
                    break;
                case "BP":
                    if(BlueprintManager.instance.blueprintDB.ContainsKey(parsed))
                        return BlueprintManager.instance.blueprintDB.GetItemByID(parsed);
                    break;
                case "TR":
                    if(EconomyManager.instance.trashpileDB.ContainsKey(parsed))
                        return EconomyManager.instance.trashpileDB.GetItemByID(parsed);
                    break;
                case "OrganizationBase":
                    if(NPCManager.instance.baseOrganizationDB.ContainsKey(parsed))
                        return NPCManager.instance.baseOrganizationDB.GetItemByID(parsed);
                    break;
                case "OrganizationWorld":
                    if(NPCManager.instance.worldOrganizationDB.ContainsKey(parsed))
                        return NPCManager.instance.worldOrganizationDB.GetItemByID(parsed);
                    break;
                // "NPCF" resolves against activeOrganizationDB, not an NPC database.
                case "NPCF":
                    if(NPCManager.instance.activeOrganizationDB.ContainsKey(parsed))
                        return NPCManager.instance.activeOrganizationDB.GetItemByID(parsed);
                    break;
                // "SG" resolves against workGroupDB.
                case "SG":
                    if(NPCManager.instance.workGroupDB.ContainsKey(parsed))
                        return NPCManager.instance.workGroupDB.GetItemByID(parsed);
                    break;
                case "RO":
                    if(BuildManager.instance.roofDB.ContainsKey(parsed))
                        return BuildManager.instance.roofDB.GetItemByID(parsed);
                    break;
                case "CA":
                    if(EconomyManager.instance.cartDB.ContainsKey(parsed))
                        return EconomyManager.instance.cartDB.GetItemByID(parsed);
                    break;
                case "D":
                    if(BuildManager.instance.decorationDB.ContainsKey(parsed))
                        return BuildManager.instance.decorationDB.GetItemByID(parsed);
                    break;
                case "Arrow":
                    if(NPCManager.instance.arrowDB.ContainsKey(parsed))
                        return NPCManager.instance.arrowDB.GetItemByID(parsed);
                    break;
                case "Herd":
                    if(AnimalManager.instance.herdDB.ContainsKey(parsed))
                        return AnimalManager.instance.herdDB.GetItemByID(parsed);
                    break;
                case "OrganizationRelationship":
                    if(NPCManager.instance.organizationRelationshipDB.ContainsKey(parsed))
                        return NPCManager.instance.organizationRelationshipDB.GetItemByID(parsed);
                    break;
                case "NPCRelationship":
                    if(NPCManager.instance.relationshipDB.ContainsKey(parsed))
                        return NPCManager.instance.relationshipDB.GetItemByID(parsed);
                    break;
                case "ResourceTicket":
                    if(EconomyManager.instance.resourceTicketDB.ContainsKey(parsed))
                        return EconomyManager.instance.resourceTicketDB.GetItemByID(parsed);
                    break;
                case "ActivityPlanStep":
                    if(AIManager.instance.activityPlanStepDB.ContainsKey(parsed))
                        return AIManager.instance.activityPlanStepDB.GetItemByID(parsed);
                    break;
                default:
                    Logger.LogAllError("Failed to parse" + dbItemID);
                    break;
            }
        else if(underlines[0] == "POS")
        {
            var cellPos = StringToVector3Int(underlines[1]);
            if(WorldManager.IsWithinMapBoundaries(cellPos))
                return WorldManager.instance.mapData[cellPos.x, cellPos.y].locationTargetable;
        }
        else if(underlines[0] == "GROUND")
        {
            var cellPos = StringToVector3Int(underlines[1]);
            if(WorldManager.IsWithinMapBoundaries(cellPos))
                return WorldManager.instance.mapData[cellPos.x, cellPos.y].groundTargetable;
        }
        else
        {
            Logger.LogAllError("Failed to parse" + dbItemID);
        }

        return null;
    }

    /// <summary>
    /// Places a dragged object wantedDistance behind a mover heading to nextPos along an
    /// axis-aligned segment. Equal x on previousPos and nextPos means vertical movement, otherwise
    /// horizontal. If the draggable is already at least wantedDistance from nextPos along the
    /// movement axis, it snaps to exactly that distance on its own side. Otherwise it keeps its
    /// axis coordinate and is offset sideways from nextPos by the remaining distance.
    /// </summary>
    public static Vector3 GetDraggablePosOnMovement(float wantedDistance, Vector3 draggablePos, Vector3 previousPos,
    Vector3 nextPos)
    {
        float nextWorldAxis = 0;
        float myWorldAxis = 0;
        Vector3 axis = Vector3.zero;
        Vector3 otherAxis = Vector3.zero;

        float nextLocalAxis = 0;
        float myLocalAxis = 0;

        // For a vertical segment, y is the movement axis and x the sideways one; the else branch
        // swaps them.
        if(nextPos.x == previousPos.x)
        {
            nextWorldAxis = nextPos.y;
            myWorldAxis = draggablePos.y;
            axis = new Vector3(0, 1, 0);
            otherAxis = new Vector3(1, 0, 0);

            nextLocalAxis = nextPos.x;
            myLocalAxis = draggablePos.x;
        }
        else
        {
            nextWorldAxis = nextPos.x;
            myWorldAxis = draggablePos.x;
            axis = new Vector3(1, 0, 0);
            otherAxis = new Vector3(0, 1, 0);

            nextLocalAxis = nextPos.y;
            myLocalAxis = draggablePos.y;
        }

        float difAxis = Mathf.Abs(nextWorldAxis - myWorldAxis);

        Vector3 finalPos = Vector3.zero;
        if(difAxis >= wantedDistance)
        {
            // Example: previous (0,0), next (0,2), draggable (0,-1), wanted 1. difAxis = 3, so the
            // result is (0,2) + Sign(-3) * 1 * (0,1) = (0,1).
            finalPos = nextPos + (Math.Sign(myWorldAxis - nextWorldAxis) * wantedDistance * axis);
        }
        else
        {
            // Example: previous (0,0), next (2,0), draggable (1.5,1), wanted 1. difAxis = 0.5, so
            // difBack = 0.5, and the result is (1.5, 0 + Sign(1) * 0.5) = (1.5,0.5). If the
            // sideways coordinates are equal, Sign gives 0 and there is no offset.
            float difBack = wantedDistance - difAxis;
            finalPos = axis * myWorldAxis +
                       otherAxis * (nextLocalAxis + (Math.Sign(myLocalAxis - nextLocalAxis) * difBack));
        }

        // Depth is always derived from y, overwriting any z from the branches above.
        finalPos.z = finalPos.y - 0.5f;
        return finalPos;
    }

    /// <summary>
    /// The first four values are 0 to 3 in clockwise quarter-turn order, matching rotation / 90.
    /// TranslateFacingDirection adds to these ordinals, so reordering them changes its results.
    /// Neutral is 4.
    /// </summary>
    public enum FacingDirection
    {
        R0_Down,
        R90_Right,
        R180_Up,
        R270_Left,
        Neutral,
    }

    /// <summary>
    /// Adds one step per 90 degrees and wraps past 3. For example, R270_Left (3) rotated 180 gives
    /// 5, minus 4 is 1, which is R90_Right. The largest sum is 3 + 3 = 6, so one subtraction
    /// suffices. Rotations other than 0/90/180/270 add nothing and return the direction unchanged.
    /// Neutral is never rotated.
    /// </summary>
    public static FacingDirection TranslateFacingDirection(FacingDirection direction, int rotation)
    {
        if(direction == FacingDirection.Neutral)
            return FacingDirection.Neutral;
        if(rotation == 0)
            return direction;

        int newDir = (int)direction;
        if(rotation == 90)
            newDir += 1;
        if(rotation == 180)
            newDir += 2;
        if(rotation == 270)
            newDir += 3;

        if(newDir > 3)
            newDir -= 4;

        return (FacingDirection)newDir;
    }

    /// <summary>
    /// Inverse of the degree-to-direction mapping. Values other than the four exact angles give
    /// Neutral.
    /// </summary>
    public static FacingDirection RToFaceDirection(int r)
    {
        if(r == 0)
            return FacingDirection.R0_Down;
        if(r == 90)
            return FacingDirection.R90_Right;
        if(r == 180)
            return FacingDirection.R180_Up;
        if(r == 270)
            return FacingDirection.R270_Left;
        return FacingDirection.Neutral;
    }

    /// <summary>
    /// z is ignored, and zero planar velocity returns the caller's default. Otherwise the axis with
    /// the larger magnitude decides. An exact diagonal (|x| == |y|) picks one of the two adjacent
    /// directions by coin flip. For example, (1,-1) gives Down or Right with equal chance.
    /// </summary>
    public static FacingDirection CalculateFacingDirection(Vector3 velocity, FacingDirection defaultFacingDirection)
    {
        velocity.z = 0;
        if(velocity.sqrMagnitude != 0)
            velocity.Normalize();
        else
            return defaultFacingDirection;

        float xAxis = Mathf.Abs(velocity.x);
        float yAxis = Mathf.Abs(velocity.y);

        float diff = xAxis - yAxis;
        if(diff > 0)
        {
            if(velocity.x > 0)
                return FacingDirection.R90_Right;

            return FacingDirection.R270_Left;
        }

        if(diff < 0)
        {
            if(velocity.y > 0)
                return FacingDirection.R180_Up;

            return FacingDirection.R0_Down;
        }

        if(velocity.x > 0 && velocity.y > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so this yields 0 or 1.
            if(Random.Range(0, 2) != 0)
                return FacingDirection.R180_Up;
            return FacingDirection.R90_Right;
        }

        if(velocity.x > 0 && velocity.y < 0)
        {
            if(Random.Range(0, 2) != 0)
                return FacingDirection.R0_Down;
            return FacingDirection.R90_Right;
        }

        if(velocity.x < 0 && velocity.y > 0)
        {
            if(Random.Range(0, 2) != 0)
                return FacingDirection.R180_Up;
            return FacingDirection.R270_Left;
        }

        if(velocity.x < 0 && velocity.y < 0)
        {
            if(Random.Range(0, 2) != 0)
                return FacingDirection.R0_Down;
            return FacingDirection.R270_Left;
        }

        // Fallback picks uniformly among the four directional values 0 to 3 and never returns
        // Neutral.
        return (FacingDirection)Random.Range(0, 4);
    }

    /// <summary>
    /// For each entry, quantity times salvageRatio is rounded with Mathf.RoundToInt, which rounds
    /// halves to even, and multiplied by the resource's market price. For example, 5 units at 0.5
    /// give 2.5, which rounds to 2, while 3 units give 1.5, which rounds to 2. An empty list gives
    /// 0.
    /// </summary>
    public static int CalculatePrice(List<ResourceCostTupleSO> cost, float salvageRatio)
    {
        int price = 0;
        foreach(ResourceCostTupleSO tuple in cost)
        {
            price += Mathf.RoundToInt(tuple.second * salvageRatio) *
                     MarketManager.instance.GetMarketPrice(tuple.first.resourceName);
        }

        return price;
    }

    /// <summary>
    /// Same pricing as the ScriptableObject overload, but the tuple's first field is already the
    /// resource name.
    /// </summary>
    public static int CalculatePrice(List<ResourceCostTuple> cost, float salvageRatio)
    {
        int price = 0;
        foreach(ResourceCostTuple tuple in cost)
        {
            price += Mathf.RoundToInt(tuple.second * salvageRatio) *
                     MarketManager.instance.GetMarketPrice(tuple.first);
        }

        return price;
    }

    /// <summary>
    /// Counts set bits by clearing the lowest one per iteration. For example, 12 (1100) becomes 8
    /// (1000) and then 0, so the count is 2. Negative inputs count all two's-complement bits, so -1
    /// gives 32; this relies on int.MinValue - 1 wrapping in an unchecked context.
    /// </summary>
    public static int BitCount(int n)
    {
        int count = 0;
        while(n != 0)
        {
            count++;
            n &= (n - 1);
        }

        return count;
    }

    /// <summary>
    /// Unpacks the pair and defers to the (year, season) overload.
    /// </summary>
    public static Tuple<uint, SeasonName> GetPreviousSeasonTuple(Tuple<uint, SeasonName> current)
    {
        return GetPreviousSeasonTuple(current.first, current.second);
    }

    /// <summary>
    /// Spring steps back to Winter of the previous year, and other seasons stay in the same year.
    /// For year 0 the unsigned subtraction wraps to 4294967295 in an unchecked context.
    /// </summary>
    public static Tuple<uint, SeasonName> GetPreviousSeasonTuple(uint year, SeasonName season)
    {
        if(season == SeasonName.Spring)
            return new Tuple<uint, SeasonName>(year - 1, SeasonName.Winter);
        else
            return new Tuple<uint, SeasonName>(year, GetPreviousSeasonName(season));
    }

    public static Tuple<uint, SeasonName> GetNextSeasonTuple(Tuple<uint, SeasonName> current)
    {
        return GetNextSeasonTuple(current.first, current.second);
    }

    /// <summary>
    /// Winter rolls over to Spring of year + 1, and other seasons stay in the same year.
    /// </summary>
    public static Tuple<uint, SeasonName> GetNextSeasonTuple(uint year, SeasonName season)
    {
        if(season == SeasonName.Winter)
            return new Tuple<uint, SeasonName>(year + 1, SeasonName.Spring);
        else
            return new Tuple<uint, SeasonName>(year, GetNextSeasonName(season));
    }

    /// <summary>
    /// Returns a fresh list in calendar order, the same cycle the Next and Previous helpers walk.
    /// </summary>
    public static List<SeasonName> GetSeasons()
    {
        List<SeasonName> list = new List<SeasonName>();
        list.Add(SeasonName.Spring);
        list.Add(SeasonName.Summer);
        list.Add(SeasonName.Autumn);
        list.Add(SeasonName.Winter);
        return list;
    }

    /// <summary>
    /// Cyclic successor in Spring, Summer, Autumn, Winter order. Values outside these four throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static SeasonName GetNextSeasonName(SeasonName seasonName)
    {
        switch(seasonName)
        {
            case SeasonName.Spring:
                return SeasonName.Summer;
            case SeasonName.Summer:
                return SeasonName.Autumn;
            case SeasonName.Autumn:
                return SeasonName.Winter;
            case SeasonName.Winter:
                return SeasonName.Spring;
            default:
                throw new ArgumentOutOfRangeException(nameof(seasonName), seasonName, null);
        }
    }

    /// <summary>
    /// Cyclic predecessor, the inverse of GetNextSeasonName. Unknown values also throw.
    /// </summary>
    public static SeasonName GetPreviousSeasonName(SeasonName seasonName)
    {
        switch(seasonName)
        {
            case SeasonName.Spring:
                return SeasonName.Winter;
            case SeasonName.Summer:
                return SeasonName.Spring;
            case SeasonName.Autumn:
                return SeasonName.Summer;
            case SeasonName.Winter:
                return SeasonName.Autumn;
            default:
                throw new ArgumentOutOfRangeException(nameof(seasonName), seasonName, null);
        }
    }

    /// <summary>
    /// For example, 12345 copper becomes "1 &lt;gold&gt;, 23 &lt;silver&gt;, 45 &lt;copper&gt;",
    /// using the localized coin names.
    /// </summary>
    public static string GetMoneyAsString(int money)
    {
        MoneyDistribution distribution = GetMoneyDistribution(money);
        return distribution.gold+" "+LocalizationManager.GetDisplayName(ResourceName.GoldCoins) + ", " +
        distribution.silver+" "+LocalizationManager.GetDisplayName(ResourceName.SilverCoins) + ", " + distribution.copper+" "+LocalizationManager.GetDisplayName(ResourceName.CopperCoins);
    }

    /// <summary>
    /// Formatting with en-US forces '.' as the decimal separator whatever the user's culture. For
    /// example, 12345 becomes 1.2345 and then "1.23".
    /// </summary>
    public static string GetMoneyAsGoldAsString(int money)
    {
        var f = GetMoneyAsFloat(money);

        return f.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) +" "+LocalizationManager.GetDisplayName(ResourceName.GoldCoins);
    }
    /// <summary>
    /// The uint is cast to int, so amounts above int.MaxValue arrive negative.
    /// </summary>
    public static MoneyDistribution GetMoneyDistribution(uint money)
    {
        return GetMoneyDistribution((int)money);
    }
    /// <summary>
    /// Subtracting the remainder before the float division keeps the quotient exact. Trace for
    /// 12345: 12345 % 10000 = 2345, so gold is 1 and 2345 remains; 2345 % 100 = 45, so silver is 23
    /// and copper is 45. A negative amount yields all-negative parts, because C# % keeps the
    /// dividend's sign: -12345 gives -1, -23, -45.
    /// </summary>
    public static MoneyDistribution GetMoneyDistribution(int money)
    {
        int gold = (int)((money - (money % (int)GOLD_TO_COPPER_RATIO)) / GOLD_TO_COPPER_RATIO);
        money -= gold * (int)GOLD_TO_COPPER_RATIO;

        int silver = (int)((money - (money % (int)SILVER_TO_COPPER_RATIO)) / SILVER_TO_COPPER_RATIO);
        money -= silver * (int)SILVER_TO_COPPER_RATIO;

        int copper = money;

        return new MoneyDistribution(copper, silver, gold);
    }

    /// <summary>
    /// The multiplication happens in float before the cast, so products above 2^24 (16777216)
    /// copper can pick up float rounding.
    /// </summary>
    public static uint GetGoldAsCopperUnsigned(int gold)
    {
        return (uint)(gold * GOLD_TO_COPPER_RATIO);
    }
    public static int GetGoldAsCopper(int gold)
    {
        return (int)(gold * GOLD_TO_COPPER_RATIO);
    }

    public static uint GetSilverAsCopperUnsigned(int silver)
    {
        return (uint)(silver * SILVER_TO_COPPER_RATIO);
    }
    public static int GetSilverAsCopper(int silver)
    {
        return (int)(silver * SILVER_TO_COPPER_RATIO);
    }

    /// <summary>
    /// Splits the amount like GetMoneyDistribution, using truncating int casts, then re-expresses
    /// it in gold: silver is worth 1/100 and copper 1/10000. For example, 12345 gives 1 + 0.23 +
    /// 0.0045 = 1.2345.
    /// </summary>
    public static float GetMoneyAsFloat(int money)
    {
        int gold = (int)(money / GOLD_TO_COPPER_RATIO);
        int silver = (int)((money - gold * GOLD_TO_COPPER_RATIO) / SILVER_TO_COPPER_RATIO);
        int copper = (int)(money - gold * GOLD_TO_COPPER_RATIO - silver * SILVER_TO_COPPER_RATIO);
        return gold + silver / SILVER_TO_COPPER_RATIO + copper / GOLD_TO_COPPER_RATIO;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place. Each slot i swaps with a random index from i to Count - 1,
    /// since the int Range excludes its maximum. Lists of 0 or 1 elements are untouched. It uses
    /// UnityEngine.Random, so Random.InitState seeding makes the order repeatable.
    /// </summary>
    public static void RandomizeList<T>(this List<T> list)
    {
        for(int i = 0; i < list.Count - 1; i++)
        {
            var temp = list[i];
            var randomIndex = Random.Range(i, list.Count);
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }

    /// <summary>
    /// Mutates dict in place. Existing keys are summed, new keys are added, and duplicates within
    /// the list accumulate. For example, [(Wood,2),(Wood,3)] adds 5 to Wood.
    /// </summary>
    public static void AccumulateResourcesToDict(Dictionary<ResourceName, int> dict, List<ResourceCostTuple> list)
    {
        foreach(ResourceCostTuple tuple in list)
        {
            if(dict.ContainsKey(tuple.first))
                dict[tuple.first] += tuple.second;
            else
                dict.Add(tuple.first, tuple.second);
        }
    }
    /// <summary>
    /// Same merge, keyed by the ScriptableObject's resourceName.
    /// </summary>
    public static void AccumulateResourcesToDict(Dictionary<ResourceName, int> dict, List<ResourceCostTupleSO> list)
    {
        foreach(ResourceCostTupleSO tuple in list)
        {
            if(dict.ContainsKey(tuple.first.resourceName))
                dict[tuple.first.resourceName] += tuple.second;
            else
                dict.Add(tuple.first.resourceName, tuple.second);
        }
    }

    /// <summary>
    /// Each quantity is scaled before merging. For example, 3 Wood with multiplier 2 adds 6.
    /// </summary>
    public static void AccumulateResourcesToDict(Dictionary<ResourceName, int> dict, List<ResourceCostTuple> list, int multiplier)
    {
        foreach(ResourceCostTuple tuple in list)
        {
            if(dict.ContainsKey(tuple.first))
                dict[tuple.first] += tuple.second*multiplier;
            else
                dict.Add(tuple.first, tuple.second*multiplier);
        }
    }

    /// <summary>
    /// Merges one dictionary into another. dictFrom is only read.
    /// </summary>
    public static void AccumulateResourcesToDict(Dictionary<ResourceName, int> dict, Dictionary<ResourceName, int> dictFrom)
    {
        foreach(KeyValuePair<ResourceName, int> tuple in dictFrom)
        {
            if(dict.ContainsKey(tuple.Key))
                dict[tuple.Key] += tuple.Value;
            else
                dict.Add(tuple.Key, tuple.Value);
        }
    }
    /// <summary>
    /// Merges with every value scaled by multiplier.
    /// </summary>
    public static void AccumulateResourcesToDict(Dictionary<ResourceName, int> dict, Dictionary<ResourceName, int> dictFrom, int multiplier)
    {
        foreach(KeyValuePair<ResourceName, int> tuple in dictFrom)
        {
            if(dict.ContainsKey(tuple.Key))
                dict[tuple.Key] += tuple.Value*multiplier;
            else
                dict.Add(tuple.Key, tuple.Value*multiplier);
        }
    }

    /// <summary>
    /// One tuple per key, in the dictionary's enumeration order. Zero and negative amounts are
    /// kept.
    /// </summary>
    public static List<ResourceCostTuple> ToList(Dictionary<ResourceName, int> dict)
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();
        foreach(KeyValuePair<ResourceName, int> tuple in dict)
        {
            list.Add(new ResourceCostTuple(tuple.Key, tuple.Value));
        }

        return list;
    }

    /// <summary>
    /// Keeps only strictly positive amounts, so zero and negative entries are dropped.
    /// </summary>
    public static List<ResourceCostTuple> ToListWithZeroCheck(Dictionary<ResourceName, int> dict)
    {
        List<ResourceCostTuple> list = new List<ResourceCostTuple>();
        foreach(KeyValuePair<ResourceName, int> tuple in dict)
        {
            if (tuple.Value > 0)
                list.Add(new ResourceCostTuple(tuple.Key, tuple.Value));
        }

        return list;
    }

    /// <summary>
    /// Builds a new ResourceCostTuple from each entry's first and second, so the result holds its
    /// own tuple objects.
    /// </summary>
    public static List<ResourceCostTuple> DeepCopyResourceList(List<ResourceCostTuple> seizedResources)
    {
        var list = new List<ResourceCostTuple>(seizedResources.Count);
        foreach(ResourceCostTuple tuple in seizedResources)
        {
            list.Add(new ResourceCostTuple(tuple.first, tuple.second));
        }

        return list;
    }
    /// <summary>
    /// Converts ScriptableObject tuples to name-keyed tuples while copying.
    /// </summary>
    public static List<ResourceCostTuple> DeepCopyResourceList(List<ResourceCostTupleSO> resourceList)
    {
        var list = new List<ResourceCostTuple>(resourceList.Count);
        foreach(ResourceCostTupleSO tuple in resourceList)
        {
            list.Add(new ResourceCostTuple(tuple.first.resourceName, tuple.second));
        }

        return list;
    }

    /// <summary>
    /// The grid has side 2r + 1 with its centre at [radius, radius]. A cell is set when its offset
    /// from the centre has squared length of at most r². For r = 1 the grid is 3x3; the corners
    /// have squared length 2, which is greater than 1, so only the five-cell plus shape is true.
    /// Radius 0 gives a single true cell unless ignoreCenter clears it.
    /// </summary>
    public static bool[,] CreateCircleMask(int radius, bool ignoreCenter = false)
    {
        int radiusSquare = radius * radius;
        bool[,] result = new bool[radius * 2 + 1, radius * 2 + 1];
        for(int x = 0; x <= radius * 2; x++)
        {
            for(int y = 0; y <= radius * 2; y++)
            {
                result[x,y] = new Vector3Int(x-radius, y-radius, 0).sqrMagnitude <= radiusSquare;
            }
        }

        if(ignoreCenter)
            result[radius, radius] = false;

        return result;
    }

    /// <summary>
    /// Same test as CreateCircleMask, but it returns offsets relative to the centre (which may be
    /// negative), ordered by x and then y. For r = 1 it gives (-1,0), (0,-1), (0,0), (0,1), (1,0).
    /// </summary>
    public static List<Vector3Int> CreateCircleMaskList(int radius, bool ignoreCenter = false)
    {
        List<Vector3Int> list = new List<Vector3Int>();
        int radiusSquare = radius * radius;
        for(int x = 0; x <= radius * 2; x++)
        {
            for(int y = 0; y <= radius * 2; y++)
            {
                var pos = new Vector3Int(x - radius, y - radius, 0);
                if(pos.sqrMagnitude <= radiusSquare)
                    if(!ignoreCenter || x != radius || y != radius)
                        list.Add(pos);
            }
        }

        return list;
    }

    /// <summary>
    /// Walks one cell at a time along the axis with the larger remaining distance, with ties going
    /// to y. Consecutive cells therefore share an edge, and both endpoints are included. For
    /// example, (0,0) to (2,1) gives (0,0), (1,0), (1,1), (2,1). Equal endpoints yield just posA.
    /// </summary>
    public static List<Vector3Int> CreateConnectedLineBetweenPoints(Vector3Int posA, Vector3Int posB)
    {
        List<Vector3Int> cellReferencePositions = new List<Vector3Int>();

        var newCellPos = posA;
        cellReferencePositions.Add(newCellPos);

        while(newCellPos != posB)
        {
            Vector3Int diff = posB - newCellPos;
            if(Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
                newCellPos += new Vector3Int(Math.Sign(diff.x), 0, 0);
            else
                newCellPos += new Vector3Int(0, Math.Sign(diff.y), 0);

            cellReferencePositions.Add(newCellPos);
        }

        return cellReferencePositions;
    }

    /// <summary>
    /// A resource with exactly one unit that is cart-draggable supplies its first ground sprite,
    /// and later such resources overwrite earlier ones. A resource that BrakesCartDraggable cancels
    /// the sprite by returning null, but only if a sprite was already chosen. The result therefore
    /// depends on the inventory's enumeration order.
    /// </summary>
    public static Sprite GetCartResourceSprite(IInventoryView inventory)
    {
        Sprite resourceSprite = null;
        foreach(KeyValuePair<ResourceName, Resource> res in inventory.GetAllowedResourceContent())
        {
            if(res.Value.GetAmount() == 1 && res.Value.IsCartDraggable())
            {
                var sprites = res.Value.GetGroundSprites();
                if(sprites == null || sprites.Length == 0)
                    Logger.LogAllError("Resource "+res.Key+" is cart draggable but has not ground sprites");
                else
                    resourceSprite = res.Value.GetGroundSprites()[0];
            }
            else if(res.Value.GetAmount() >= 1 && res.Value.BrakesCartDraggable() && resourceSprite != null)
            {
                return null;
            }
        }

        return resourceSprite;
    }

    /// <summary>
    /// Below capacity * inventoryCartThreshold the cart reads as empty. Above it, the fill rises
    /// linearly to 1 at capacity and is clamped. For example, with capacity 100 and threshold 0.2,
    /// weight 60 gives (60 - 20) / 80 = 0.5.
    /// </summary>
    public static float GetCartFilledPercentage(IInventoryView inventory, int capacity)
    {
        int maxCap = capacity;
        int curCap = inventory.GetTotalWeight();
        float minTreshold = maxCap * GameManager.instance.gameSettings.inventoryCartThreshold;
        if(curCap < minTreshold)
            return 0f;

        return Mathf.Clamp01((curCap-minTreshold) / (maxCap-minTreshold));
    }

    /// <summary>
    /// When x is equal, a target above or at the same cell gives 0 and a target below gives 180.
    /// Otherwise only x matters: a target to the left gives 90 and to the right gives 270.
    /// Identical positions give 0.
    /// </summary>
    public static int CalculateRotation(Vector3Int fromPos, Vector3Int toPos)
    {
        if(fromPos.x == toPos.x)
        {
            if(fromPos.y <= toPos.y)
                return 0;

            return 180;
        }

        if(fromPos.x > toPos.x)
            return 90;

        return 270;
    }

    /// <summary>
    /// Projects definitions to their profession names, keeping list order.
    /// </summary>
    public static List<NPCProfessionName> ToEnumList(List<ProfessionDefinition> professionDefinitions)
    {
        List<NPCProfessionName> professions = new List<NPCProfessionName>();
        foreach(ProfessionDefinition pDef in professionDefinitions)
        {
            professions.Add(pDef.professionName);
        }

        return professions;
    }

    /// <summary>
    /// Projects work group definitions to their names, keeping list order.
    /// </summary>
    public static List<WorkGroupName> ToEnumList(List<WorkGroupDefinition> workGroupsForStart)
    {
        List<WorkGroupName> professions = new List<WorkGroupName>();
        foreach(WorkGroupDefinition pDef in workGroupsForStart)
        {
            professions.Add(pDef.workGroupName);
        }

        return professions;
    }

    /// <summary>
    /// Buckets resources by type in a fixed category order, then rebuilds a dictionary by inserting
    /// bucket by bucket. Within a bucket the input order is kept. The result order relies on
    /// Dictionary enumerating in insertion order when nothing has been removed. A type outside
    /// these eight keys throws KeyNotFoundException, and two resources with the same
    /// GetResourceName throw ArgumentException.
    /// </summary>
    public static Dictionary<ResourceName, Resource> SortInventoryByCategory(Dictionary<ResourceName, Resource> resources)
    {
        Dictionary<ResourceType, List<Resource>> dict = new Dictionary<ResourceType, List<Resource>>();
        dict.Add(ResourceType.Money, new List<Resource>());
        dict.Add(ResourceType.Food, new List<Resource>());
        dict.Add(ResourceType.Drink, new List<Resource>());
        dict.Add(ResourceType.Material, new List<Resource>());
        dict.Add(ResourceType.Commodity, new List<Resource>());
        dict.Add(ResourceType.Equipment, new List<Resource>());
        dict.Add(ResourceType.Potions, new List<Resource>());
        dict.Add(ResourceType.Undefined, new List<Resource>());

        foreach(KeyValuePair<ResourceName, Resource> res in resources)
        {
            dict[res.Value.GetResourceType()].Add(res.Value);
        }

        var list = new Dictionary<ResourceName, Resource>();
        foreach(KeyValuePair<ResourceType, List<Resource>> kvp in dict)
        {
            foreach(Resource pDef in kvp.Value)
            {
                list.Add(pDef.GetResourceName(), pDef);
            }
        }

        return list;
    }

    /// <summary>
    /// The collision mask must be non-empty because element 0 seeds the range. The transform is
    /// first placed at the cell's centre in world space, with z derived from y and the pivot. A
    /// local z correction is then added that grows more negative as worldPos.y sits lower within
    /// the mask's y range.
    /// </summary>
    public static void PlaceOnStructureWithZ(Structure structure, Transform transform, Vector3Int cellPos, Vector2 pivot, Vector3 offset)
    {
        List<Vector3Int> collisionMask = structure.GetCollisionMask();
        float min = collisionMask[0].y;
        float max = collisionMask[0].y;
        float centerX = collisionMask[0].x;
        for(int i = 1; i < collisionMask.Count; i++)
        {
            centerX += collisionMask[i].x;
            if(collisionMask[i].y > max)
                max = collisionMask[i].y;
            if(collisionMask[i].y < min)
                min = collisionMask[i].y;
        }
        centerX /= collisionMask.Count;


        var worldPos = (Vector3)cellPos + offset;


        var centerPos =  worldPos + new Vector3(0.5f,0.5f,0);
        // The -0.0001 nudges depth just below y + pivot.y.
        centerPos.z = centerPos.y + pivot.y - 0.0001f;

        transform.position = centerPos;
        Vector3 trLocalPos = transform.localPosition;

        // Widening the range by one on each side keeps the ratio inside (0,1) for rows within the
        // mask. For example, with mask y in {0,1} the range becomes -1 to 2. At worldPos.y = 0,
        // diff = (1 - 1/3) * -0.5 ≈ -0.333. With cellPos.y = 0, local z changes by -0.1 - 0.333 -
        // 1 ≈ -1.433.
        max += 1;
        min -= 1;
        float diff = Mathf.Clamp01(1 - (worldPos.y - min) / (max - min)) * -0.5f;
        transform.localPosition = new Vector3(trLocalPos.x, trLocalPos.y,
            trLocalPos.z + -0.1f + diff + (min - cellPos.y));
    }

    /// <summary>
    /// Rotates a template offset counterclockwise by the given degrees about the origin. For
    /// example, (1,0) at 90 becomes (0,1). Any rotation other than 0, 90 or 180 is treated as 270,
    /// and z is always reset to 0.
    /// </summary>
    public static Vector3Int GetPosByRotation(Vector3Int templatePartPos, int rotation)
    {
        if(rotation == 0)
            return new Vector3Int(templatePartPos.x, templatePartPos.y, 0);
        if(rotation == 90)
            return new Vector3Int(-templatePartPos.y, templatePartPos.x, 0);
        if(rotation == 180)
            return new Vector3Int(-templatePartPos.x, -templatePartPos.y, 0);

        return new Vector3Int(templatePartPos.y, -templatePartPos.x, 0);
    }

    /// <summary>
    /// Collapses duplicate resources into one entry each. For example,
    /// [(Wood,2),(Stone,1),(Wood,3)] becomes Wood 5 and Stone 1, in dictionary enumeration order.
    /// </summary>
    public static List<ResourceCostTuple> ToSingleItemResourceList(List<ResourceCostTuple> resources)
    {
        Dictionary<ResourceName, int> dict = new Dictionary<ResourceName, int>();
        AccumulateResourcesToDict(dict, resources);
        var list = new List<ResourceCostTuple>(dict.Count);
        foreach(KeyValuePair<ResourceName, int> kvp in dict)
            list.Add(new ResourceCostTuple(kvp.Key, kvp.Value));

        return list;
    }

    /// <summary>
    /// Word-wraps text one character at a time. A line breaks at maxCharPerLineMax even mid-word,
    /// or at whitespace once it holds at least maxCharPerLineMin characters. Spaces and tabs at the
    /// start of a new line are dropped. A run of CR/LF characters counts as one forced break, so
    /// blank lines vanish. For example, "aaa bbb ccc" with min 3 and max 10 becomes
    /// "aaa\nbbb\nccc".
    /// </summary>
    public static string ParseLines(string text, int maxCharPerLineMin, int maxCharPerLineMax)
    {
        List<string> result = new List<string>();
        string currentLine = "";
        bool forceBreak = false;
        while(text.Length > 0)
        {
            // Newlines are consumed here rather than copied, so the output only ever contains the
            // '\n' separators added at the end.
            while(text.Length > 0 && (text[0] == '\r' || text[0] == '\n'))
            {
                forceBreak = true;
                text = text.Remove(0, 1);
            }
            if(text.Length == 0)
                break;

            // A forced break while currentLine is still empty adds an empty line. For example,
            // "\nabc" becomes "\nabc".
            if(forceBreak || currentLine.Length >= maxCharPerLineMax ||
               (currentLine.Length >= maxCharPerLineMin &&
                (text[0] == ' ' || text[0] == '\t')))
            {
                forceBreak = false;
                result.Add(currentLine);
                currentLine = "";
                while(text.Length > 0 && (text[0] == ' ' || text[0] == '\t'))
                    text = text.Remove(0, 1);
                // Text that ends in whitespace after a break leaves nothing to start the new line,
                // so the loop stops there.
                if(text.Length == 0)
                    break;
            }

            currentLine += text[0];
            text = text.Remove(0, 1);
        }

        // Keeps the trailing partial line. A text of only newlines or whitespace yields an empty
        // string.
        if(currentLine.Length > 0)
            result.Add(currentLine);

        // Joins the lines with '\n' and no trailing newline.
        string finalText = "";
        for(int i = 0; i < result.Count; i++)
        {
            finalText += result[i];
            if(i < result.Count - 1)
                finalText += "\n";
        }

        return finalText;
    }
}
