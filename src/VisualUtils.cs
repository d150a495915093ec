/*
 * Coroutines for short sprite effects timed in game seconds through GameManager: a hit tint, and a
 * jump that scales and lifts an animal.
 */
using System.Collections;
using UnityEngine;

public static class VisualUtils
{
    public static IEnumerator HitAnimation(bool blocked, SpriteRenderer renderer)
    {
        float lastGameSeconds = 60;
        // Cyan marks a blocked hit and red a landed one. Afterwards the colour is set to white,
        // not back to what it was before.
        renderer.color = blocked ? Color.cyan : Color.red;
        while (lastGameSeconds > 0f)
        {
            yield return 0;
            lastGameSeconds -= GameManager.instance.GetGameTimeSecondsDelta();
        }
        renderer.color = Color.white;
    }

    public static IEnumerator JumpAnimation(VisualAnimal visualAnimal)
    {
        float lastGameSeconds = 30;
        float timer = 0f;
        float scaleIncrease = 0.2f;
        float heightIncrease = 0.2f;

        while (timer < lastGameSeconds)
        {
            yield return 0;

            // The sine over the run rises from 0 to 1 and back, so at timer 15 the scale peaks at
            // 1.2 and the lift at 0.2. Both are reset at the end.
            var normalized = Mathf.Sin(timer / lastGameSeconds * Mathf.PI);
            float scale = 1.0f + scaleIncrease * normalized;
            visualAnimal.SetTransformJumpScale(new Vector3(scale, scale, scale));
            visualAnimal.SetTransformJumpAnimationOffset(new Vector3(0, normalized * heightIncrease, 0));

            timer += GameManager.instance.GetGameTimeSecondsDelta();
        }

        visualAnimal.SetTransformJumpScale(new Vector3(1f, 1f, 1f));
        visualAnimal.SetTransformJumpAnimationOffset(new Vector3(0, 0, 0));
    }
}
