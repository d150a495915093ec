/*
 * Social class flags Peasant=1, Artisan=2, Noble=4; Peasant|Noble gives 5.
 */
using System;

[Flags]
public enum SocialClassType
{
    Undefined,
    Peasant = 1,
    Artisan = 2,
    Noble = 4
}
