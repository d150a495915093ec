using System.Collections.Generic;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// A settlement for the society tests, on the AI helper's world (AIWorld): families whose members get the settlement's
    /// goals, zones drawn as the zone tool finishes them, finished structures, and the clock run to the tick a job waits for.
    /// </summary>
    static class SocietyTown
    {
        /// <summary>A new 16x16 game with a settlement farming family of the given size class (0: one person, 1: a couple...) at the centre.</summary>
        internal static ActiveOrganization NewGameWithFamily(AIWorld world, int size)
        {
            ActiveOrganization family = null;
            world.NewGame(16, 16, w => family = w.npcs.SpawnFamilyImmediate(
                w.npcs.GenerateFamilyBusiness(size, NPCProfessionName.Farming, false, 0, false), new Vector3Int(8, 8, 0)));
            return family;
        }

        /// <summary>
        /// The work group a family business starts with, as the game's data has it (the test world puts every group in the
        /// demesne): its members get the settlement's goals and activities.
        /// </summary>
        internal static WorkGroupDefinition FamilyWorkGroup(AIWorld world)
        {
            world.OpenWorkGroup(WorkGroupName.BusinessOwner, WorkGroupCategory.Worker, OrganizationType.FamilyBusiness);
            // Members equip themselves: every kind of equipment is known.
            AIWorld.PlainLibraries(SocietyTestScene.Get<EquipmentFactory>(world.economy, "equipmentFactory"));
            return world.npcs.workGroupFactory.GetWorkGroupDefinition(WorkGroupName.BusinessOwner);
        }

        /// <summary>Runs the game at its fastest speed for the given in-game minutes.</summary>
        internal static void RunMinutes(AIWorld world, uint minutes)
        {
            // With the clock on screen its speed buttons set the speed.
            UIClock clock = SocietyTestScene.Get<UIClock>(UIManager.instance, "uiClock");
            if (clock != null)
                clock.speedIII.isOn = true;
            world.game.SetGameSpeedLvl(3);
            uint end = world.game.GetWorldTime() + minutes * 60;
            for (int frame = 0; frame < 100000 && world.game.GetWorldTime() < end; frame++)
                PlayerLoopDriver.RunFrame(0.1f);
        }

        /// <summary>Sets the clock half a minute before the next full hour and runs the game through the hour tick.</summary>
        internal static void RunThroughHourTick(AIWorld world)
        {
            uint hour = world.game.GetWorldTime() / 3600 + 1;
            world.game.SetWorldTime(hour * 3600 - 30);
            RunMinutes(world, 1);
        }

        /// <summary>A zone of the kind drawn over the cells from one corner to the other, as the zone tool finishes it.</summary>
        internal static Zone DrawZone(ZoneName name, Vector3Int from, Vector3Int to, bool ruling = false, ActiveOrganization tenant = null)
        {
            ZoneAsset asset = WorldScene.Zone(name);
            asset.isPlayerRestrictedZone = ruling;
            // The warning of a missing warehouse shows on the game-over banner.
            UIManager ui = UIManager.instance;
            if (SocietyTestScene.Get<GameObject>(ui, "gameOverHUD") == null)
            {
                SocietyTestScene.Set(ui, "gameOverHUD", new GameObject("Game over"));
                SocietyTestScene.Set(ui, "gameOverLabelMain", new GameObject("Main").AddComponent<TMPro.TextMeshProUGUI>());
                SocietyTestScene.Set(ui, "gameOverLabelReason", new GameObject("Reason").AddComponent<TMPro.TextMeshProUGUI>());
            }
            Controls();
            var cells = new List<Vector3Int>();
            for (int x = from.x; x <= to.x; x++)
                for (int y = from.y; y <= to.y; y++)
                    cells.Add(new Vector3Int(x, y, 0));
            ZoneAsset.FinishChanges(null, cells, asset);
            Zone zone = WorldManager.instance.mapData[from.x, from.y].zone;
            // Given to a family as the tenure dialogue gives it.
            if (tenant != null)
                zone.SetTenure(new ZoneTenure(new ZoneTenureSaveData { ownerFamilyID = tenant.GetNumID(), tenureType = (int)ZoneTenure.TenureType.stewardry }, tenant));
            return zone;
        }

        /// <summary>The input actions bound to the player (with the grid cursor) and the camera, as LoadingManager binds them at start.</summary>
        internal static void Controls()
        {
            if (PlayerManager.instance.stateMachine != null)
                return;
            var cursor = new GameObject("Cursor");
            cursor.SetActive(false);
            Cursor script = PlayerManager.instance.cursorScript = cursor.AddComponent<Cursor>();
            var tilemap = new GameObject("Cursor tilemap").AddComponent<UnityEngine.Tilemaps.Tilemap>();
            tilemap.gameObject.AddComponent<UnityEngine.Tilemaps.TilemapRenderer>();
            WorldScene.Set(script, "cursorTilemapPrefab", tilemap);
            WorldScene.Set(script, "accessPointTilemap", new GameObject("Access point tilemap").AddComponent<UnityEngine.Tilemaps.Tilemap>());
            cursor.SetActive(true);
            var actions = new MainInputActions();
            PlayerManager.instance.BindInputActions(actions);
            CameraManager.instance.BindInputActions(actions);
        }

        /// <summary>A finished structure of the kind on one cell, reached from the cells below and above it, with an inventory of the kind if given.</summary>
        internal static Structure Build(WorldScene scene, StructureName name, Vector3Int cell, InventoryType inventory = InventoryType.None)
        {
            StructureAsset asset = scene.Structure(name);
            asset.inventoryType = inventory;
            asset.accessPointsWithDirection = new[]
            {
                new AccessPointPosition { relativePosition = new Vector2Int(0, -1), direction = Utils.FacingDirection.R180_Up },
                new AccessPointPosition { relativePosition = new Vector2Int(0, 1), direction = Utils.FacingDirection.R0_Down },
            };
            return asset.CreateInstanceOf(cell, new List<Vector3Int> { cell });
        }

        /// <summary>Sets the clock half a minute before the next morning (5 o'clock) and runs the game through it.</summary>
        internal static void RunThroughMorning(AIWorld world)
        {
            uint day = world.game.GetWorldTime() / WorldTime.GetDayLengthInSeconds() + 1;
            world.game.SetWorldTime(day * WorldTime.GetDayLengthInSeconds() + 5 * 3600 - 30);
            RunMinutes(world, 1);
        }
    }
}
