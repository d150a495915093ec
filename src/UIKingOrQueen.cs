/*
 * Animates two portraits, a king and a queen, between three poses. The raised pose sits at
 * maxHeight on the top layer, the neutral pose at normalHeight, and the lowered pose at minHeight,
 * slid sideways by sideShiftLength and faded to hiddenAlpha. SetAnimationState picks one of three
 * animations, and Update then drives both portraits each frame through four helper methods. Each
 * helper moves one portrait one frame-sized step along one leg and reports whether distance is
 * left. The leg is chosen from the portrait's current height, so a state set mid-animation carries
 * on from wherever the portraits are.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIKingOrQueen : MonoBehaviour {
    /// <summary>
    /// Decides which way each portrait slides: the queen gets queenIsLeft and the king its
    /// negation, and the left one is pushed toward positive x when lowered, the right one toward
    /// negative x.
    /// </summary>
    public bool queenIsLeft = true;

    public RectTransform kingAnimatedTransform;
    public RectTransform queenAnimatedTransform;

    public Transform toplayer;
    public Transform bottomLayer;

    public Image kingImage;
    public Image queenImage;

    /// <summary>
    /// Seconds for one full leg: each step moves a fraction Time.deltaTime / transitionSpeed of the
    /// leg, so at 0.25 and a 0.02 s frame each frame covers 8% of it.
    /// </summary>
    public float transitionSpeed = 0.25f;

    /// <summary>
    /// The legs rely on minHeight &lt; normalHeight &lt; maxHeight; heights are read from
    /// sizeDelta.y and clamped to these exact values at the end of each leg.
    /// </summary>
    public float maxHeight;
    public float normalHeight;
    public float minHeight;
    public float hiddenAlpha;
    public float sideShiftLength;

    /// <summary>
    /// Starts as Nobody, so a first SetAnimationState(Nobody) call does nothing.
    /// </summary>
    UIKingOrQueenAnimationState targetState = UIKingOrQueenAnimationState.Nobody;
    UIKingOrQueenAnimation currentAnimation;
    bool animating;

    private void Update() {
        if(animating) {
            // The flags start true and are cleared only by a helper that finishes its leg. A
            // portrait still on an earlier leg, whose result is ignored below, keeps the animation
            // running into its next leg on later frames.
            bool isKingStillAssignedAnim = true;
            bool isQueenStillAssignedAnim = true;

            switch(currentAnimation) {
                case UIKingOrQueenAnimation.IntoNobody:
                    if(kingAnimatedTransform.sizeDelta.y < normalHeight) {
                        isKingStillAssignedAnim = AnimateTransformBackToNormal(kingAnimatedTransform, kingImage, !queenIsLeft);
                    } else if(kingAnimatedTransform.sizeDelta.y > normalHeight) {
                        isKingStillAssignedAnim = AnimateTransformBigToNormal(kingAnimatedTransform, kingImage, !queenIsLeft);
                    }

                    if(queenAnimatedTransform.sizeDelta.y < normalHeight) {
                        isQueenStillAssignedAnim = AnimateTransformBackToNormal(queenAnimatedTransform, queenImage, queenIsLeft);
                    } else if(queenAnimatedTransform.sizeDelta.y > normalHeight) {
                        isQueenStillAssignedAnim = AnimateTransformBigToNormal(queenAnimatedTransform, queenImage, queenIsLeft);
                    }

                    // Moves the queen's holder (the parent of the animated transform) to the top
                    // layer and the king's to the bottom; the grandparent check keeps the
                    // reparenting from repeating every frame.
                    if(queenAnimatedTransform.parent.parent != toplayer) {
                        queenAnimatedTransform.parent.SetParent(toplayer);
                        kingAnimatedTransform.parent.SetParent(bottomLayer);
                    }

                    animating = isKingStillAssignedAnim || isQueenStillAssignedAnim;
                    break;



                case UIKingOrQueenAnimation.IntoKing:
                    // The king first climbs back to normal if lowered, and only from normal does
                    // it grow to maxHeight and move above the queen, so going from Queen to King
                    // takes two legs for each portrait.
                    if(kingAnimatedTransform.sizeDelta.y < normalHeight) {
                        AnimateTransformBackToNormal(kingAnimatedTransform, kingImage, !queenIsLeft);
                    } else if(kingAnimatedTransform.sizeDelta.y < maxHeight) {
                        if(kingAnimatedTransform.parent.parent != toplayer) {
                            kingAnimatedTransform.parent.SetParent(toplayer);
                            queenAnimatedTransform.parent.SetParent(bottomLayer);
                        }
                        isKingStillAssignedAnim = AnimateTransformNormalToBig(kingAnimatedTransform, kingImage, !queenIsLeft);
                    }

                    // Meanwhile the queen shrinks from big to normal, then drops and slides to the
                    // lowered pose; only the last leg's result feeds the animating flag.
                    if(queenAnimatedTransform.sizeDelta.y > normalHeight) {
                        AnimateTransformBigToNormal(queenAnimatedTransform, queenImage, queenIsLeft);
                    } else if(queenAnimatedTransform.sizeDelta.y > minHeight) {
                        isQueenStillAssignedAnim = AnimateTransformNormalToBack(queenAnimatedTransform, queenImage, queenIsLeft);
                    }

                    animating = isKingStillAssignedAnim || isQueenStillAssignedAnim;
                    break;

                case UIKingOrQueenAnimation.IntoQueen:
                    if(queenAnimatedTransform.sizeDelta.y < normalHeight) {
                        AnimateTransformBackToNormal(queenAnimatedTransform, queenImage, queenIsLeft);
                    } else if(queenAnimatedTransform.sizeDelta.y < maxHeight) {
                        if(queenAnimatedTransform.parent.parent != toplayer) {
                            queenAnimatedTransform.parent.SetParent(toplayer);
                            kingAnimatedTransform.parent.SetParent(bottomLayer);
                        }
                        isQueenStillAssignedAnim = AnimateTransformNormalToBig(queenAnimatedTransform, queenImage, queenIsLeft);
                    }

                    if(kingAnimatedTransform.sizeDelta.y > normalHeight) {
                        AnimateTransformBigToNormal(kingAnimatedTransform, kingImage, !queenIsLeft);
                    } else if(kingAnimatedTransform.sizeDelta.y > minHeight) {
                        isKingStillAssignedAnim = AnimateTransformNormalToBack(kingAnimatedTransform, kingImage, !queenIsLeft);
                    }

                    animating = isKingStillAssignedAnim || isQueenStillAssignedAnim; break;

                
            }
        }
    }

    /// <summary>
    /// Raises a lowered portrait toward normalHeight, stepping by the max-normal span, and slides
    /// it back to x = 0. Alpha follows distance from centre: hiddenAlpha + (1 - hiddenAlpha) *
    /// (sideShiftLength - |x|) / sideShiftLength, so hiddenAlpha 0.4, sideShiftLength 50 and x = 25
    /// give 0.7. Returns true while still short; on arrival it snaps size, position and colour to
    /// exact values and returns false.
    /// </summary>
    bool AnimateTransformBackToNormal(RectTransform animatedTransform, Image animatedImage, bool isLeft) {
        float computedPercentChange = (Time.deltaTime / transitionSpeed);
        float computedHeightChange = (maxHeight - normalHeight) * computedPercentChange;
        float computedSideShift = sideShiftLength * computedPercentChange;

        if(animatedTransform.sizeDelta.y < normalHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, Mathf.Min(animatedTransform.sizeDelta.y + computedHeightChange, normalHeight));

            // x only moves while it is still on the lowered side; the Min/Max clamps stop it at 0
            // instead of overshooting.
            if(!isLeft && animatedTransform.localPosition.x < 0f) {
                float computedPosition = Mathf.Min(animatedTransform.localPosition.x + computedSideShift, 0f);
                animatedImage.color = new Color(1, 1, 1, hiddenAlpha + (((1f - hiddenAlpha)) * (sideShiftLength - Mathf.Abs(computedPosition)) / sideShiftLength));
                animatedTransform.localPosition = new Vector3(computedPosition, 0f, 0f);
            } else if(isLeft && animatedTransform.localPosition.x > 0f) {
                float computedPosition = Mathf.Max(animatedTransform.localPosition.x - computedSideShift, 0f);
                animatedImage.color = new Color(1, 1, 1, hiddenAlpha + (((1f - hiddenAlpha)) * (sideShiftLength - Mathf.Abs(computedPosition)) / sideShiftLength));
                animatedTransform.localPosition = new Vector3(computedPosition, 0f, 0f);
            }
        }

        if(animatedTransform.sizeDelta.y >= normalHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, normalHeight);
            animatedTransform.localPosition = new Vector3(0f, 0f, 0f);
            animatedImage.color = new Color(1, 1, 1, 1);
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Grows height toward maxHeight, leaving position and colour untouched; returns false once
    /// clamped at maxHeight.
    /// </summary>
    bool AnimateTransformNormalToBig(RectTransform animatedTransform, Image animatedImage, bool isLeft) {
        float computedPercentChange = (Time.deltaTime / transitionSpeed);
        float computedHeightChange = (maxHeight - normalHeight) * computedPercentChange;

        if(animatedTransform.sizeDelta.y < maxHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, Mathf.Min(animatedTransform.sizeDelta.y + computedHeightChange, maxHeight));
        }

        if(animatedTransform.sizeDelta.y >= maxHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, maxHeight);
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Lowers a portrait from normal toward minHeight while sliding it out to plus or minus
    /// sideShiftLength. It fades by the same alpha rule, so alpha reaches hiddenAlpha exactly when
    /// x reaches the side. On arrival it snaps to minHeight, the side position and hiddenAlpha, and
    /// returns false.
    /// </summary>
    bool AnimateTransformNormalToBack(RectTransform animatedTransform, Image animatedImage, bool isLeft) {
        float computedPercentChange = (Time.deltaTime / transitionSpeed);
        float computedHeightChange = (normalHeight - minHeight) * computedPercentChange;
        float computedSideShift = sideShiftLength * computedPercentChange;

        if(animatedTransform.sizeDelta.y > minHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, Mathf.Max(animatedTransform.sizeDelta.y - computedHeightChange, minHeight));

            if(!isLeft && animatedTransform.localPosition.x > -sideShiftLength) {
                float computedPosition = Mathf.Max(animatedTransform.localPosition.x - computedSideShift, -sideShiftLength);
                animatedImage.color = new Color(1, 1, 1, hiddenAlpha + (((1f - hiddenAlpha)) * (sideShiftLength - Mathf.Abs(computedPosition)) / sideShiftLength));
                animatedTransform.localPosition = new Vector3(computedPosition, 0f, 0f);
            } else if(isLeft && animatedTransform.localPosition.x < sideShiftLength) {
                float computedPosition = Mathf.Min(animatedTransform.localPosition.x + computedSideShift, sideShiftLength);
                animatedImage.color = new Color(1, 1, 1, hiddenAlpha + (((1f - hiddenAlpha)) * (sideShiftLength - computedPosition) / sideShiftLength));
                animatedTransform.localPosition = new Vector3(computedPosition, 0f, 0f);
            }
        }

        if(animatedTransform.sizeDelta.y <= minHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, minHeight);
            animatedTransform.localPosition = new Vector3(isLeft ? sideShiftLength : -sideShiftLength, 0f, 0f);
            animatedImage.color = new Color(1, 1, 1, hiddenAlpha);
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Shrinks a raised portrait back to normalHeight without touching position or colour; returns
    /// true until it gets there.
    /// </summary>
    bool AnimateTransformBigToNormal(RectTransform animatedTransform, Image animatedImage, bool isLeft) {
        float computedPercentChange = (Time.deltaTime / transitionSpeed);
        float computedHeightChange = (maxHeight - normalHeight) * computedPercentChange;

        if(animatedTransform.sizeDelta.y > normalHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, Mathf.Max(animatedTransform.sizeDelta.y - computedHeightChange, normalHeight));
        }

        if(animatedTransform.sizeDelta.y <= normalHeight) {
            animatedTransform.sizeDelta = new Vector2(animatedTransform.sizeDelta.x, normalHeight);
            return false;
        } else {
            return true;
        }
    }

    /// <summary>
    /// Repeating the current target is ignored, so calling this every frame restarts nothing; a new
    /// target only swaps the animation and wakes Update, leaving current sizes as they are.
    /// </summary>
    public void SetAnimationState(UIKingOrQueenAnimationState toState) {
        if(targetState != toState) {
            targetState = toState;
            animating = true;

            switch(targetState) {
                case UIKingOrQueenAnimationState.Nobody: currentAnimation = UIKingOrQueenAnimation.IntoNobody; break;
                case UIKingOrQueenAnimationState.King: currentAnimation = UIKingOrQueenAnimation.IntoKing; break;
                case UIKingOrQueenAnimationState.Queen: currentAnimation = UIKingOrQueenAnimation.IntoQueen; break;
            }
        }
    }
}
