// The scene builder's part for production in play: the build manager's prefabs that its structures copy while
// they work, the falling tree of a felled tree and the smoke and dust effects (of a bloomery, an oven, a beehive),
// and the wall tile that a door stands on.
using UnityEngine;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The build manager's falling tree (the tree's sprite, masked by its trunk) and effects, and the
        /// wall tile under a door, drawn as the shipped walls are (one blank sprite).</summary>
        static void ProductionPrefabs(BuildManager buildManager)
        {
            buildManager.fallingTree = Prefab<FallingTree>("Falling Tree").gameObject;
            buildManager.smokeFX = Effect("Smoke FX");
            buildManager.dustFX = Effect("Dust FX");
            buildManager.wallDummyTile.behavior = WallTileBehavior.Single;
            buildManager.wallDummyTile.sprites = new[] { BlankSprite() };
        }

        /// <summary>An effect with its animator: a stage played once as it starts, one that loops until the
        /// effect is ended and one played once as it ends, after which the effect goes (blank art).</summary>
        static GameObject Effect(string name)
        {
            GameObject prefab = Prefab(name, typeof(SpriteRenderer), typeof(SpritesheetAnimator), typeof(SpriteEffect));
            SpriteEffect effect = prefab.GetComponent<SpriteEffect>();
            effect.animator = prefab.GetComponent<SpritesheetAnimator>();
            effect.animations = new[] { EffectStage(false), EffectStage(true), EffectStage(false) };
            return prefab;
        }

        static SpriteAnimationByRotation EffectStage(bool loop)
        {
            SpritesheetAnimation clip = Data<SpritesheetAnimation>();
            clip.keyFrames = new[] { BlankSprite(), BlankSprite() };
            clip.loopAnimation = loop;
            return new SpriteAnimationByRotation { animationR0 = clip, animationR90 = clip, animationR180 = clip, animationR270 = clip };
        }
    }
}
