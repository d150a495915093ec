/*
 * Declares a UnityEvent type whose listeners receive one ActiveAnimal argument.
 */
using UnityEngine.Events;

public class ActiveAnimalEvent : UnityEvent<ActiveAnimal>
{
}
