/*
 * Checks that TutorialSequenceManager lights tutorial elements one step at a time and returns to
 * an interrupted sequence. Element adds a glow component that has only a button and an
 * ElementGlowAnimator on its glow image, and Glowing reads whether that image is active. Donate
 * runs the DonateResources sequence click by click, and the test runs it inside OpenZones, which
 * is resumed afterwards, and inside OpenKnowledgeBook, which is not.
 */
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class SocietyTutorialTests
    {
        static UITutorialElementGlow Element(SocietyTestScene scene, GlowElementID id) => scene.Add<UITutorialElementGlow>(g =>
        {
            g.glowID = id;
            // Elements marked active on start take part in sequences from the beginning.
            g.activeOnStart = true;
            // A button element: it has none of the other controls.
            g.toggle = null;
            g.dropdown = null;
            g.input = null;
            g.slider = null;
            g.glowImage.gameObject.AddComponent<ElementGlowAnimator>();
        });

        static bool Glowing(UITutorialElementGlow element) => element.glowImage.gameObject.activeSelf;

        [Fact]
        public void TutorialSequenceLightsEachStepInTurnAndResumesTheSequenceItInterrupted()
        {
            using var scene = new SocietyTestScene();
            scene.Loading();
            scene.UI();
            scene.Game(GameMode.Tutorial);
            // The BuildManager is added but disabled.
            scene.Add<BuildManager>().enabled = false;
            TutorialSequenceManager tutorial = scene.Add<TutorialSequenceManager>();
            UITutorialElementGlow zones = Element(scene, GlowElementID.ZoneVisibility);
            UITutorialElementGlow book = Element(scene, GlowElementID.TutorialBook);
            UITutorialElementGlow warehouse = Element(scene, GlowElementID.WarehouseBook);
            UITutorialElementGlow amount = Element(scene, GlowElementID.WarehouseResourceItemAmountInput);
            UITutorialElementGlow confirm = Element(scene, GlowElementID.WarehouseResourceItemActionButton);
            void Donate()
            {
                tutorial.StartSequence(new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.DonateResources));
                Assert.True(Glowing(warehouse));
                // Clicking a later step's element before its turn does not move the sequence on;
                // the warehouse still glows.
                amount.button.onClick.Invoke();
                Assert.True(Glowing(warehouse));
                // The right click passes the glow from the warehouse to the amount input.
                warehouse.button.onClick.Invoke();
                Assert.False(Glowing(warehouse));
                Assert.True(Glowing(amount));
                amount.button.onClick.Invoke();
                confirm.button.onClick.Invoke();
                // The confirm click ends the donation steps and turns the last glow off.
                Assert.False(Glowing(confirm));
            }

            // OpenZones is started as the main sequence that the donation steps will interrupt.
            tutorial.StartSequence(new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.OpenZones));
            Assert.True(Glowing(zones));

            // A goal starts the donation steps while the zones button glows; after them it glows again.
            Donate();
            Assert.Equal(GlowSequenceID.OpenZones, tutorial.GetActiveGlowSequence());
            Assert.True(Glowing(zones));
            zones.button.onClick.Invoke();
            Assert.False(Glowing(zones));
            // Clicking the zones button ends OpenZones, leaving no active sequence.
            Assert.Equal(GlowSequenceID.Undefined, tutorial.GetActiveGlowSequence());

            // The knowledge book is never resumed.
            tutorial.StartSequence(new TutorialSequenceLinkedData(mainSequence: GlowSequenceID.OpenKnowledgeBook));
            Assert.True(Glowing(book));
            Donate();
            // After the donation steps OpenKnowledgeBook is not active again, unlike OpenZones
            // above.
            Assert.Equal(GlowSequenceID.Undefined, tutorial.GetActiveGlowSequence());
        }
    }
}
