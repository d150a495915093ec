/*
 * Plays a chain of sprite animation stages for one rotation, then destroys its GameObject. Awake
 * registers each stage's clips with the animator and listens for clip ends. StartEffect begins at
 * stage 0, each finished clip moves to the next stage, and EndEffect jumps straight to the last
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteEffect : MonoBehaviour
{
    public SpriteAnimationByRotation[] animations;
    public SpritesheetAnimator animator;

    private int currentAnimation;
    private int rotation;

    public void Awake()
    {
        Dictionary<string, SpritesheetAnimation> animationDict = new();

        for (int i = 0; i < animations.Length; i++)
        {
            // Clip keys follow "R{rotation}_{index}". The rotation must be 0, 90, 180 or 270 to
            // match one of them; a rotation left unset is left out, so that stage shows nothing.
            if (animations[i].animationR0 != null)
                animationDict.Add("R0_" + i, animations[i].animationR0);
            if (animations[i].animationR90 != null)
                animationDict.Add("R90_" + i, animations[i].animationR90);
            if (animations[i].animationR180 != null)
                animationDict.Add("R180_" + i, animations[i].animationR180);
            if (animations[i].animationR270 != null)
                animationDict.Add("R270_" + i, animations[i].animationR270);
        }

        animator.SetAnimationClips(animationDict, 15);
        animator.OnAnimationEnded.AddListener(OnAnimationEndedAction);
    }

    public void StartEffect(int rotation = 0)
    {
        this.rotation = rotation;
        currentAnimation = 0;
        // The rotation becomes part of the key, so StartEffect(90) plays "R90_0".
        animator.SetState("R" + rotation + "_" + currentAnimation);
    }

    public void EndEffect()
    {
        // Jumping to the last stage means the object is destroyed when that clip ends.
        currentAnimation = animations.Length - 1;
        animator.SetState("R" + rotation + "_" + currentAnimation);
    }

    public void OnAnimationEndedAction()
    {
        currentAnimation++;

        // Reaching animations.Length means the final stage has just ended.
        if(currentAnimation == animations.Length)
        {
            Destroy(gameObject);
            return;
        }

        animator.SetState("R" + rotation + "_" + currentAnimation);
    }
}
