/*
 * Animal identifiers numbered 1 to 12, with Undefined at 0; a blank line separates the first five
 * from the rest.
 */
using UnityEngine;

public enum AnimalName
{
    Undefined = 0,

    Pig = 1,
    Chicken = 2,
    Cow = 3,
    Sheep = 4,
    Horse = 5,

    Bear = 6,
    Boar = 7,
    Deer = 8,
    Wolf = 9,
    Dog = 10,
    Cat = 11,
    Rabbit = 12,
}
