/*
 * Runs small economy towns to check production. One test has a glassmaker family turn sand into
 * glass in a mill granted to it, while the mill keeps its tax share. Another has a heating step
 * interrupted so that it yields no bottle, and a third clears and refills a brewing barrel. Each
 * town test sets up recipes and families in the NewGame callback, places structures and zones, and
 * grants the zone to the family. It then steps the simulation with RunUntil until a condition
 * holds or the bound runs out, and ends by checking that no exception was logged. The last test
 * drives a sprite effect frame by frame in a bare scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class EconomyProductionTests
    {
        [Fact]
        public void AGlassmakerCraftsGlassFromTheSandOfItsMillAtTheFurnaceAndTheMillTaxesItsShare()
        {
            using var town = new EconomyTown();
            ActiveOrganization family = null;
            town.NewGame(w =>
            {
                town.Recipe("MakeGlass", ResourceName.Sand, 2, ResourceName.Glass, 1, 1800);
                family = town.Family(NPCProfessionName.Glassmaking, new Vector3Int(8, 8, 0));
            });
            EconomyTown.Resource(ResourceName.Glass).taxable = true;
            Structure furnace = town.Build(StructureName.GlassFurnace, new Vector3Int(5, 5, 0), InventoryType.WorkStation);
            Structure chest = town.Build(StructureName.Chest, new Vector3Int(7, 5, 0), InventoryType.Chest);
            Zone mill = town.Zone(ZoneName.GlassMill, new Vector3Int(4, 3, 0), new Vector3Int(8, 7, 0), ResourceName.Glass, ResourceName.GlassBottle, ResourceName.Sand);
            // A socage grant with a 0.5 share: this is the land's half that the taxed amount is
            // checked against at the end.
            EconomyTown.Grant(mill, family, ZoneTenure.TenureType.socage, 0.5f);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Sand, 10);

            // The mill's tracker counts what is produced there; both the made and the taxed
            // amounts are read from it.
            var tracker = ((ZoneBehaviors.IResourceProductionZone)mill.GetZoneBehaviour()).GetProductionTracker();
            // Ten sand at two per glass allow five glass at most, so a count of 5 means all the
            // sand was used.
            town.RunUntil(() => tracker.GetAmount(ResourceName.Glass) == 5, 1000);

            // Two sand make one glass: the furnace takes them in and the crafter puts the glass away.
            Assert.Equal(0, family.GetInventory().GetResourceAmount(ResourceName.Sand));
            Assert.Equal(0, furnace.GetInventory().GetResourceAmount(ResourceName.Sand));
            Assert.Equal(5, tracker.GetAmount(ResourceName.Glass));
            // The tracker can reach 5 before the crafter has put the last glass away, so the
            // family's own inventory is waited on separately.
            town.RunUntil(() => family.GetInventory().GetResourceAmount(ResourceName.Glass) == 5, 200);
            Assert.Equal(5, family.GetInventory().GetResourceAmount(ResourceName.Glass));
            // Half of what the mill makes is the land's: 2 of 5 whole pieces so far, half a piece carried.
            Assert.Equal(2, tracker.GetTaxedAmount(ResourceName.Glass));
            town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AGlassmakerCalledAwayFromTheBlastFurnaceMakesNoBottle()
        {
            using var town = new EconomyTown();
            ActiveOrganization family = null;
            town.NewGame(w =>
            {
                town.Recipe("MakeGlassBottle", ResourceName.Glass, 1, ResourceName.GlassBottle, 1, 1800);
                family = town.Family(NPCProfessionName.Glassmaking, new Vector3Int(8, 8, 0));
            });
            // The furnace smokes while it heats (the scene gives the build manager its smoke).
            BuildManager.instance.smokeFX = town.world.Prefab<SpriteEffect>("Smoke");
            town.Build(StructureName.BlastFurnace, new Vector3Int(5, 5, 0), InventoryType.WorkStation);
            Structure chest = town.Build(StructureName.Chest, new Vector3Int(7, 5, 0), InventoryType.Chest);
            Zone mill = town.Zone(ZoneName.GlassMill, new Vector3Int(4, 3, 0), new Vector3Int(8, 7, 0), ResourceName.Glass, ResourceName.GlassBottle, ResourceName.Sand);
            // Granted without a share argument, unlike the mill in the first test.
            EconomyTown.Grant(mill, family, ZoneTenure.TenureType.socage);
            ((Inventory)chest.GetInventory()).AddResource(ResourceName.Glass, 10);
            ActiveNPC heater = null;
            // The assignment inside the condition keeps the first member whose current plan step
            // is a heating activity already being executed, so the interrupt below lands after
            // heating has begun.
            town.RunUntil(() => (heater = family.GetActiveMembers().FirstOrDefault(n => n.AIAgent.CAPlanStep?.activity is ACHeatInOpenOven && n.AIAgent.IsExecutingActivity())) != null, 1000);
            // Kept by reference: a new heating activity planned after the interrupt counts as a
            // different one.
            AIActivity heating = heater.AIAgent.CAPlanStep.activity;

            // Called away as soon as he started: the furnace is left and nothing came of it.
            heater.AIAgent.InterruptCurrentPlan();
            // The condition is reference inequality, so it also ends when the plan step has become
            // null.
            town.RunUntil(() => heater.AIAgent.CAPlanStep?.activity != heating, 100);
            Assert.NotSame(heating, heater.AIAgent.CAPlanStep?.activity);
            Assert.Equal(0, heater.GetInventory().GetResourceAmount(ResourceName.GlassBottle));
            Assert.Equal(0, family.GetInventory().GetResourceAmount(ResourceName.GlassBottle));
            // Besides no bottle appearing, the activity object itself must not report success.
            Assert.False(heating.HasBeenExecutedSuccesfuly());
            town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void ABarrelClearedOfItsBrewTakesAWholeFillAgain()
        {
            using var town = new EconomyTown();
            town.NewGame(w => { });
            // Built without an inventory type; the behaviour is cast to reach the barrel calls.
            var station = (StructureBehavior.BrewingStationBehavior)town.Build(StructureName.BrewingStation, new Vector3Int(5, 5, 0)).GetStructureBehavior();
            Assert.True(station.CreateBarrel());
            // Three units of mead go in first, so the clear below has a brew to remove.
            Assert.True(station.Fill(ResourceName.MeadBarrel, 3));

            // Emptied of its brew, one unit of a new one does not fill it: it takes four.
            station.ClearBarrel();
            Assert.True(station.Fill(ResourceName.WineBarrel, 1));
            Assert.False(station.IsFull());
            // Covering is refused while the barrel is not full.
            Assert.False(station.Cover());
            town.world.AssertNoExceptionsLogged();
        }

        [Fact]
        public void AnEffectStartedInARotationItsFirstStageIsNotDrawnInShowsNothingThenEndsAndGoes()
        {
            using var scene = new WorldScene();
            // A beehive's dust as the scene builds it: a stage played once, one looping and one played once as it
            // ends; the first is drawn facing down only.
            SpriteAnimationByRotation Stage(bool loop)
            {
                var clip = ScriptableObject.CreateInstance<SpritesheetAnimation>();
                // A blank 32 by 32 sprite serves as every key frame; the test only checks whether
                // any sprite is assigned.
                Sprite blank = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero, 32);
                clip.keyFrames = new[] { blank, blank };
                clip.loopAnimation = loop;
                return new SpriteAnimationByRotation { animationR0 = clip, animationR90 = clip, animationR180 = clip, animationR270 = clip };
            }
            var dust = new GameObject("Dust FX");
            dust.SetActive(false);
            dust.AddComponent<SpriteRenderer>();
            var animator = dust.AddComponent<SpritesheetAnimator>();
            var effect = dust.AddComponent<SpriteEffect>();
            effect.animator = animator;
            effect.animations = new[] { Stage(false), Stage(true), Stage(false) };
            // The first stage loses its 90 degree clip, which is the rotation passed to
            // StartEffect below.
            effect.animations[0].animationR90 = null;
            dust.SetActive(true);

            effect.StartEffect(90);
            // At 90 degrees the first stage has nothing to draw, so the renderer is left without a
            // sprite.
            Assert.Null(dust.GetComponent<SpriteRenderer>().sprite);
            effect.EndEffect();
            // Ending moves to a stage that has a 90 degree clip, so a sprite is now set.
            Assert.NotNull(dust.GetComponent<SpriteRenderer>().sprite);
            // Two frames at four a second, and the effect is gone.
            for (int frame = 0; frame < 10 && dust != null; frame++)
                PlayerLoopDriver.RunFrame(0.3f);
            // Compared with == rather than Assert.Null: a destroyed object is still a live
            // reference, and only Unity's overloaded equality reports it as null.
            Assert.True(dust == null);
        }
    }
}
