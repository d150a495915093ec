using System.Collections.Generic;
using System.IO;
using System.Linq;
using OdinSerializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Saves written from the pause menu's save screen and loaded or deleted on the load screen;
    /// save files through LoadingManager (.sgz, legacy .sgx, autosave slots) and building templates
    /// through BuildingTemplatesManager.</summary>
    [Collection("Game singletons")]
    public class SaveTests
    {
        /// <summary>What the player sees of a running game: the time, each family with its members
        /// (name, age, needs) and goods, the structures and the zones.</summary>
        static List<string> Snapshot()
        {
            var seen = new List<string> { "time " + GameManager.instance.GetWorldTime() };
            foreach (ActiveOrganization family in NPCManager.instance.activeOrganizationDB.GetAllItems().OrderBy(f => f.id))
            {
                seen.Add("family " + family.id + " " + family.baseOrganization.GetOrganizationName() + " "
                    + string.Join(",", family.allInventoryCollection.GetInventory().GetExistingResourceContentAmounts().OrderBy(r => r.Key).Select(r => r.Key + "=" + r.Value)));
                foreach (WorldNPC member in family.familyMembers.OrderBy(m => m.baseNPC.id))
                    seen.Add("  " + member.baseNPC.GetFullName() + " " + member.baseNPC.GetAgeInYears() + " "
                        + string.Join(",", member.activeNPC.AIAgent.needs.OrderBy(n => n.Key).Select(n => n.Key + "=" + System.Math.Round(n.Value.GetValue(), 1))));
            }
            foreach (Structure structure in BuildManager.instance.structureDB.GetAllItems().OrderBy(s => s.GetNumID()))
                seen.Add("structure " + structure.GetNumID() + " " + structure.GetStructureAsset().structureName + " " + structure.GetPosInGrid()
                    + " " + structure.GetInventory()?.GetResourceAmount(ResourceName.Wood));
            foreach (Zone zone in BuildManager.instance.zoneDB.GetAllItems().OrderBy(z => z.GetNumID()))
                seen.Add("zone " + zone.GetNumID() + " " + zone.GetZoneName() + " " + zone.GetZoneTilesCount());
            return seen;
        }

        [Fact]
        public void AGameSavedFromThePauseMenuIsListedOnTheLoadScreenAndLoadsBackAsItWasAndRunsOn()
        {
            using StartGame game = StartGame.NewGame();
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            game.Frames(300);

            // A chest the builders finished beside the ruling family holds goods.
            Vector3Int home = NPCManager.instance.activeNPCDB.GetAllItems().First().GetPosInGrid();
            var chest = (Structure)BuildManager.instance.structureAssetLibrary[StructureName.Chest].ConstructObject(home + new Vector3Int(2, 2, 0), 0, 0, false);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Wood, 30);

            // The player opens the pause menu, which stops the clock, and saves to a slot named on the
            // save screen; the save is written at the end of the frame.
            StartGame.Click(Object.FindObjectOfType<MainMenuToggle>().menuButton);
            game.Frames(1);
            List<string> saved = Snapshot();
            StartGame.Click(StartGame.MenuButtons.saveGameButton);
            UIMainMenuSaveGame save = StartGame.Open<UIMainMenuSaveGame>();
            Assert.Equal("Oakvale", save.input.text);
            save.input.text = "Oakvale day one";
            StartGame.Click(save.saveGameButton);
            for (int i = 0; i < 10 && !save.successOutput.activeSelf; i++)
                game.Frames(1);
            Assert.True(save.successOutput.activeSelf);
            Assert.Equal(new[] { "Oakvale day one" }, save.saveGamesScrollviewContent.GetComponentsInChildren<UIMainMenuSaveGameItem>().Select(item => item.fileText.text));
            // Saved again under that name, the screen offers to overwrite the slot.
            StartGame.Click(save.saveGameButton);
            for (int i = 0; i < 10 && !save.overwriteButton.gameObject.activeSelf; i++)
                game.Frames(1);
            Assert.True(save.fileExistsOutput.activeSelf);
            StartGame.Click(save.overwriteButton);
            for (int i = 0; i < 10 && !save.successOutput.activeSelf; i++)
                game.Frames(1);
            Assert.True(save.successOutput.activeSelf);
            StartGame.Click(save.goBackButton);

            // The load screen lists the slot and loads it.
            StartGame.Click(StartGame.MenuButtons.loadGameButton);
            UIMainMenuLoadGameItem slot = StartGame.Open<UIMainMenuLoadGame>().scrollviewContent.GetComponentsInChildren<UIMainMenuLoadGameItem>().Single();
            Assert.Equal("Oakvale day one", slot.fileText.text);
            StartGame.Click(slot.loadButton);
            game.FramesWhileLoading();
            Assert.False(game.loading.IsInMainMenu());
            Assert.Equal("Oakvale", GameManager.instance.settlementName);
            Assert.Equal(saved, Snapshot());

            // It runs on.
            uint time = GameManager.instance.GetWorldTime();
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            game.Frames(300);
            Assert.True(GameManager.instance.GetWorldTime() > time);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheLoadScreenDeletesASaveOnceTheDeletionIsConfirmed()
        {
            using StartGame game = StartGame.First();
            string slot = Path.Combine(StartGame.SaveFolder, "slot.sgz");
            Directory.CreateDirectory(StartGame.SaveFolder);
            File.WriteAllText(slot, "save");
            game.FramesUntilMainMenu();
            StartGame.Click(StartGame.MenuButtons.loadGameButton);
            UIMainMenuLoadGame load = StartGame.Open<UIMainMenuLoadGame>();
            UIMainMenuLoadGameItem item = load.scrollviewContent.GetComponentsInChildren<UIMainMenuLoadGameItem>().Single();

            // Delete asks first: cancelled, the save stays.
            StartGame.Click(item.deleteButton);
            Assert.Equal(new[] { "ConfirmFileDelete" }, StartGame.ConfirmMessages());
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().cancelButton);
            Assert.True(File.Exists(slot));

            // Confirmed, the save and its row go, and the screen says there are no saves.
            StartGame.Click(item.deleteButton);
            StartGame.Click(StartGame.Open<UIConfirmMessageDialogue>().okButton);
            Assert.False(File.Exists(slot));
            game.Frames(1);
            Assert.Empty(load.scrollviewContent.GetComponentsInChildren<UIMainMenuLoadGameItem>());
            Assert.True(load.noSavedGamesText.activeSelf);
            game.AssertNoExceptionsLogged();
        }

        [Fact]
        public void TheOrganizationsOfANewGameHaveTheWorkGroupsALoadGivesThem()
        {
            using StartGame game = StartGame.NewGame();
            static string WorkGroups() => string.Join("; ", NPCManager.instance.worldOrganizationDB.GetAllItems().OrderBy(o => o.GetNumID())
                .Select(o => o.organizationType + ": " + string.Join(",", o.GetWorkGroups().Keys.OrderBy(k => k))));

            // The royal family, made once the new game's organizations are set up, gets its groups too.
            Assert.Contains(WorkGroupName.NobleFamily, RoyaltyManager.instance.royalFamily.GetWorkGroups().Keys);
            string started = WorkGroups();
            Assert.True(game.loading.SaveGame("slot", false));
            game.loading.LoadGame("slot.sgz");
            game.FramesWhileLoading();
            Assert.Equal(started, WorkGroups());
        }

        [Fact]
        public void TheClergyTaxesLeftOnAZoneAreOwedStillAfterALoad()
        {
            using StartGame game = StartGame.NewGame();
            Zone zone = BuildManager.instance.zoneDB.GetAllItems().First();
            zone.unassignedClergyTaxesToPay[ResourceName.Wheat] = 3;
            Assert.True(game.loading.SaveGame("slot", false));
            game.loading.LoadGame("slot.sgz");
            game.FramesWhileLoading();
            Zone loaded = BuildManager.instance.zoneDB.GetAllItems().Single(z => z.GetNumID() == zone.GetNumID());
            Assert.Equal(3, loaded.unassignedClergyTaxesToPay.GetValueOrDefault(ResourceName.Wheat));
        }

        [Fact]
        public void APetLoverKeepsItsDogOrCatPreferenceAfterALoad()
        {
            using StartGame game = StartGame.NewGame();
            WorldOrganization family = NPCManager.instance.worldOrganizationDB.GetAllItems().OrderBy(o => o.GetNumID()).First();
            family.isPetLover = true;
            family.petDogCatPercentagePreference = 0.75f;
            Assert.True(game.loading.SaveGame("slot", false));
            game.loading.LoadGame("slot.sgz");
            game.FramesWhileLoading();
            WorldOrganization loaded = NPCManager.instance.worldOrganizationDB.GetItemByID(family.GetNumID());
            Assert.True(loaded.isPetLover);
            Assert.Equal(0.75f, loaded.petDogCatPercentagePreference);
        }

        [Fact]
        public void AMarriageOfferLeftStandingWithoutAnExtraPairDoesNotStopTheGameSaving()
        {
            using StartGame game = StartGame.NewGame();
            WorldOrganization ruling = PlayerManager.instance.GetWorldRulingOrganization();
            WorldOrganization family = NPCManager.instance.worldOrganizationDB.GetAllItems().First(o => o != ruling && o.HasRelationship(ruling) && o.GetMembers().Count > 0);
            WorldNPC suitor = ruling.GetMembers()[0], bride = family.GetMembers()[0];
            suitor.baseNPC.likeMale = suitor.baseNPC.likeFemale = bride.baseNPC.likeMale = bride.baseNPC.likeFemale = true;
            family.ChangeRelationship(ruling, 2f);
            // The family is the wealthier, so it asks for no extra pair; the player closes the
            // dialogue without answering the offer.
            ruling.totalLastDayFamilyWealth = NPCManager.instance.relationshipData.marriageProposalWealthThreshold;
            family.totalLastDayFamilyWealth = ruling.totalLastDayFamilyWealth * 10 + 1000;
            Assert.Equal(MarriageRequestResponse.Accept, family.OnRulingFamilyRequestedMarriage(suitor, bride, out MarriageCounterOffer offer));
            Assert.Null(offer.extraOurFamilyNPC);

            Assert.True(game.loading.SaveGame("slot", false));
            game.loading.LoadGame("slot.sgz");
            game.FramesWhileLoading();
            Assert.False(game.loading.IsInMainMenu());
        }

        [Fact]
        public void ACelebrationJustHeldStillHoldsOffTheNextOneAfterALoad()
        {
            using StartGame game = StartGame.NewGame();
            PublicCelebrationManager celebrations = PublicCelebrationManager.instance;
            StartGame.Click(Object.FindObjectOfType<UIClock>().speedIV);
            // A celebration set for tomorrow is held then and over the morning after.
            celebrations.ScheduleNextCelebration(null, null, 1);
            for (int morning = 0; morning < 2; morning++)
            {
                uint day = WorldTime.GetWorldTimeInDays(GameManager.instance.GetWorldTime()) + 1;
                GameManager.instance.SetWorldTime(day * (uint)WorldTime.SecondsPerDay + 5 * 3600 - 1);
                for (int i = 0; i < 100 && WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < 5; i++)
                    game.Frames(1);
            }
            Assert.False(celebrations.IsPublicCelebrationDaySet());
            Assert.False(celebrations.CanScheduleAgainstCooldown(0));

            Assert.True(game.loading.SaveGame("slot", false));
            game.loading.LoadGame("slot.sgz");
            game.FramesWhileLoading();
            Assert.False(PublicCelebrationManager.instance.CanScheduleAgainstCooldown(0));
        }

        [Fact]
        public void SavingKeepsExistingSavesUnlessOverwrittenAndTheOldSaveWhenWritingFails()
        {
            using StartGame game = StartGame.First();
            string slot = Path.Combine(StartGame.SaveFolder, "slot.sgz");
            File.WriteAllText(slot, "old save");
            File.WriteAllText(Path.Combine(StartGame.SaveFolder, "legacy.sgx"), "legacy save");

            // A name in use, also by a legacy save or once the characters a file name cannot hold
            // are dropped, is refused without overwrite.
            Assert.False(game.loading.SaveGame("slot", false));
            Assert.False(game.loading.SaveGame("legacy", false));
            Assert.False(game.loading.SaveGame("sl/ot", false));
            Assert.Equal("old save", File.ReadAllText(slot));

            // At the main menu no game is running, so the managers cannot write one: the overwrite
            // fails, the old save (or the legacy one of the name) stays and the player is told.
            Assert.False(game.loading.SaveGame("slot", true));
            Assert.Equal("old save", File.ReadAllText(slot));
            Assert.False(File.Exists(slot + ".safeCopy"));
            Assert.False(game.loading.SaveGame("legacy", true));
            Assert.Equal("legacy save", File.ReadAllText(Path.Combine(StartGame.SaveFolder, "legacy.sgx")));
            Assert.False(File.Exists(Path.Combine(StartGame.SaveFolder, "legacy.sgz")));
            game.Frames(1);
            Assert.Contains("UI_saveFailErrorTitle", StartGame.ConfirmMessages());
        }

        [Fact]
        public void AutosavesTakeTheFirstFreeSlotAndFreeTheNextOne()
        {
            using StartGame game = StartGame.First();
            GameManager.instance.settlementName = "Oak/vale";
            string Slot(int i) => Path.Combine(StartGame.SaveFolder, "Oakvale_autosave_" + i + ".sgz");
            foreach (int i in new[] { 0, 1, 2, 4 })
                File.WriteAllText(Slot(i), "autosave");

            // Slot 3 is free, so slot 4 is cleared for the autosave after it.
            game.loading.AutoSave();
            Assert.True(File.Exists(Slot(2)));
            Assert.False(File.Exists(Slot(4)));

            // All six slots taken: the last one is written again and the first one cleared.
            foreach (int i in new[] { 3, 4, 5 })
                File.WriteAllText(Slot(i), "autosave");
            game.loading.AutoSave();
            Assert.False(File.Exists(Slot(0)));
            Assert.True(File.Exists(Slot(1)));
        }

        [Fact]
        public void LoadingASaveChecksItsFormatAndAsksBeforeLoadingAnotherVersion()
        {
            using StartGame game = StartGame.First();
            List<string> Load(string fileName)
            {
                int open = StartGame.ConfirmMessages().Count;
                game.loading.StartCoroutine(game.loading.StreamSaveData(Path.Combine(StartGame.SaveFolder, fileName), false));
                game.Frames(1);
                return StartGame.ConfirmMessages().Skip(open).ToList();
            }

            // Older patches, another major version and saves without a version ask first.
            foreach (string version in new[] { "1.2.10", "1.2.4", "2.0.0", "" })
            {
                StartGame.WriteSave("v" + version + ".sgz", new SaveData { version = version });
                Assert.Equal(new[] { "UI_VersionMismatch_Title" }, Load("v" + version + ".sgz"));
            }
            string legacy = Path.Combine(StartGame.SaveFolder, "legacy.sgx");
            File.WriteAllBytes(legacy, SerializationUtility.SerializeValue(new SaveData { version = "1.1.0" }, DataFormat.Binary));
            Assert.Equal(new[] { "UI_VersionMismatch_Title" }, Load("legacy.sgx"));

            // A file of another format marker is not read.
            StartGame.WriteSave("marker.sgz", new SaveData { version = "1.3.0" }, marker: 0x02);
            Assert.Empty(Load("marker.sgz"));
            Assert.Contains("Bad save file or unsupported serialization", game.Log);

            // The running version and later patches or minor versions of it load without asking.
            foreach (string version in new[] { "1.3.0", "1.3.2", "1.4.0" })
            {
                StartGame.WriteSave("v" + version + ".sgz", new SaveData { version = version });
                Assert.Empty(Load("v" + version + ".sgz"));
                Assert.Contains("Loading game: " + Path.Combine(StartGame.SaveFolder, "v" + version + ".sgz"), game.Log);
            }
        }

        [Fact]
        public void SavedBuildingTemplatesAreOfferedAtTheNextStart()
        {
            // Template files as BuildingTemplatesManager writes them: the format marker, then the
            // LZ4-compressed binary of the template.
            void WriteTemplate(string fileName, ZoneName zone, byte marker = 1)
            {
                var saveData = new BuildableTemplateAssetSaveData
                {
                    userDefinedName = "Field " + fileName,
                    createdZoneName = (int)zone,
                    createdSize = new Vector2Int(3, 2),
                    zoneTilePositions = new List<Vector3Int> { new Vector3Int(0, 0, 0), new Vector3Int(2, 1, 0) },
                    prioritizedResources = new List<int> { (int)ResourceName.Wheat },
                    templateObjects = new List<BuildableTemplatePartSaveData>(),
                };
                byte[] compressed = LZ4.compressBuffer(SerializationUtility.SerializeValue(saveData, DataFormat.Binary), 9, true);
                File.WriteAllBytes(Path.Combine(StartGame.TemplateFolder, fileName), new[] { marker }.Concat(compressed).ToArray());
            }

            using (StartGame.First())
            {
                WriteTemplate("farm.bt", ZoneName.Farmland);
                WriteTemplate("obsolete.bt", ZoneName.OBSOLETE2);
                WriteTemplate("marker.bt", ZoneName.Farmland, marker: 2);
                WriteTemplate("farm.txt", ZoneName.Farmland);
            }

            // Only the template of a zone still in the game, in the template format, is offered.
            using StartGame next = new StartGame();
            BuildableTemplateAsset template = Assert.Single(BuildingTemplatesManager.instance.GetTemplates().Cast<BuildableTemplateAsset>());
            Assert.Equal("Field farm.bt", template.GetName());
            Assert.Equal(ZoneName.Farmland, template.GetCreatedZoneName());
            Assert.Equal(new[] { new Vector3Int(0, 0, 0), new Vector3Int(2, 1, 0) }, template.GetZoneTilesPositions());
            Assert.True(BuildingTemplatesManager.instance.BuildingTemplateNameWithZoneExist(ZoneName.Farmland, "Field farm.bt"));
        }
    }
}
