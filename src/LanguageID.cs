using System;
/// <summary>
/// Editor tag: any new language being added will need to go through all localization dicts, they will need translation or they won't display it correctly.
/// </summary>
[Flags]
public enum LanguageID
{
    /// <summary>
    /// Each language is one bit, so a set of languages fits in one value; a new language needs the
    /// next power of two, 64.
    /// </summary>
    Undefined = 0,
    en_US = 1,
    de_DE = 2,
    fr_FR = 4,
    cs_CZ = 8,
    ru_RU = 16,
    zh_CN = 32
}
