/*
 * UnityEvent type whose listeners receive the ResourceName passed to Invoke.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnWarehouseItemChange : UnityEvent<ResourceName> { }
