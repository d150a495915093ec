/*
 * UnityEvent type whose listeners receive the StructureBehavior.StoreBehavior passed to Invoke.
 */
using ProjectDawn.Collections;
using UnityEngine;
using UnityEngine.Events;

public class StoreOpenCloseEvent : UnityEvent<StructureBehavior.StoreBehavior> { }
