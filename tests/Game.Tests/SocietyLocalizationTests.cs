/*
 * Checks that LocalizationManager reads one JSON text holding both an English and a German section
 * and serves UI, season and notification texts from the active language. Each lookup falls back to
 * a form built from the key when no text exists, and loading a language with no source keeps the
 * active one. The last test loads a LocalizationLibrary directly to count its books and run their
 * own checks. Init is called at the start of each manager test because LocalizationManager is
 * shared static state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so the shared singletons are never
    /// used by two tests at once.
    /// </summary>
    [Collection("Game singletons")]
    public class SocietyLocalizationTests
    {
        /// <summary>
        /// The German section lacks AnimalDied_1 and adds a key that names no season and a library
        /// no book reads, so the German load must get past all three.
        /// </summary>
        const string Text = @"{""data"":[
            {""languageID"":""en_US"",""library"":[
                {""libraryName"":""UI"",""items"":[{""key"":""UI_Harvest"",""val"":""Harvest""}]},
                {""libraryName"":""SeasonNames"",""items"":[{""key"":""Winter"",""val"":""Winter""}]},
                {""libraryName"":""NotificationNameTitle"",""items"":[{""key"":""AnimalDied_0"",""val"":""An animal died""},{""key"":""AnimalDied_1"",""val"":""Animals died""}]}]},
            {""languageID"":""de_DE"",""library"":[
                {""libraryName"":""UI"",""items"":[{""key"":""UI_Harvest"",""val"":""Ernte""}]},
                {""libraryName"":""SeasonNames"",""items"":[{""key"":""Winter"",""val"":""Winterzeit""},{""key"":""NoSuchSeason"",""val"":""x""}]},
                {""libraryName"":""NoSuchLibrary"",""items"":[]},
                {""libraryName"":""NotificationNameTitle"",""items"":[{""key"":""AnimalDied_0"",""val"":""Ein Tier starb""}]}]}]}";

        /// <summary>
        /// Both sources carry the same text; the section that is read is picked by language ID, as
        /// the third test shows by loading "en_US" out of this same string.
        /// </summary>
        static List<LanguageData> Sources() => new List<LanguageData>
        {
            new LanguageData { languageID = LanguageID.en_US, textAsset = new TextAsset(Text) },
            new LanguageData { languageID = LanguageID.de_DE, textAsset = new TextAsset(Text) },
        };

        [Fact]
        public void LocalisedKeyGivesItsTextInTheChosenLanguage()
        {
            LocalizationManager.Init(LanguageID.de_DE, Sources());

            Assert.Equal(LanguageID.de_DE, LocalizationManager.GetActiveLocale());
            Assert.Equal("Ernte", LocalizationManager.GetUIText("UI_Harvest"));
            Assert.Equal("Winterzeit", LocalizationManager.GetDisplayName(SeasonName.Winter));
            // With no count the title is read from the AnimalDied_0 key.
            Assert.Equal("Ein Tier starb", LocalizationManager.GetNotificationTitle(NotificationName.AnimalDied));

            // The player picks another language in the settings.
            LocalizationManager.LoadLanguage(LanguageID.en_US);
            Assert.Equal("Harvest", LocalizationManager.GetUIText("UI_Harvest"));
            // A count of 1 reads AnimalDied_1, which only the English section has.
            Assert.Equal("Animals died", LocalizationManager.GetNotificationTitle(NotificationName.AnimalDied, 1));
        }

        [Fact]
        public void MissingTextFallsBackToTheKeyAndAnUnknownLanguageKeepsTheActiveOne()
        {
            LocalizationManager.Init(LanguageID.de_DE, Sources());

            Assert.Equal("UI_Missing", LocalizationManager.GetUIText("UI_Missing"));
            Assert.Equal("Summer", LocalizationManager.GetDisplayName(SeasonName.Summer));
            // Unlike UI and season texts, a missing notification title comes back as the count and
            // the name in angle brackets, not as the bare key.
            Assert.Equal("<1, AnimalDied>", LocalizationManager.GetNotificationTitle(NotificationName.AnimalDied, 1));

            // No source is registered for fr_FR.
            LocalizationManager.LoadLanguage(LanguageID.fr_FR);
            Assert.Equal(LanguageID.de_DE, LocalizationManager.GetActiveLocale());
            Assert.Equal("Ernte", LocalizationManager.GetUIText("UI_Harvest"));
            // "Deutsch" is not in the JSON text, so the language's own display name does not come
            // from these sources.
            Assert.Equal("Deutsch", LocalizationManager.GetDisplayName(LanguageID.de_DE));
        }

        [Fact]
        public void BooksLoadOnlyTheChosenLanguageAndPassTheirOwnChecks()
        {
            var library = new LocalizationLibrary();
            Assert.True(library.LoadLanguageData(Text, "en_US"));

            // One book each for UI, SeasonNames and NotificationNameTitle in the English section.
            Assert.Equal(3, library.bookshelve.Count);
            Assert.Equal(new List<SeasonName> { SeasonName.Winter }, library.seasonNameBook.GetKeys());
            Assert.Equal(2, library.notificationNameTitleBook.GetKeyCount());
            foreach (ILocalizationLibraryBook book in library.bookshelve)
                book.UnitTest();

            // The result is not asserted; what matters is that the previous books are dropped and
            // none are added for an unknown ID.
            library.LoadLanguageData(Text, "xx_XX");
            Assert.Empty(library.bookshelve);
        }
    }
}
