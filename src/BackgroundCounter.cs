/*
 * Animates a background counter every frame in one of two modes set in the inspector. In the first
 * mode it slides downward until it falls to a y of -50 or below, then it is parked far away and
 * flagged as off screen until MoveOnScreen places it again. In the second mode it pulses its scale
 * between 0.95 and 1.05 of its starting scale. Awake records that starting scale and, for pulsing,
 * picks a random start size and direction before Update begins calling Manipulate.
 */
using UnityEngine;
using UnityEngine.UI;
using static Counter;
using System;

//Legacy code from 0.3.1, something that I am moving away from. It still works, that's great, but it's just, primitive. 
public class BackgroundCounter : MonoBehaviour
{
    public bool IsOnScreen {get; private set;} = true;
    
    [SerializeField, Tooltip("The way in which the counter will have it's properties changed over time.")] 
    private ManipulationMethods manipulationMethod = ManipulationMethods.MoveDown;
    
    private Vector2 offScreenPosition = new Vector2(-100000, -100000);
    
    /// <summary>
    /// Multiplied by Time.deltaTime in MoveDown, so this is units moved per second, not per frame.
    /// </summary>
    private const float moveSpeedModifier = 60f;

    /// <summary>
    /// In pulse mode exactly one of these is true; it names the direction the scale is heading.
    /// </summary>
    private bool enlarge = true, shrink = false;
    private Vector3 originalScale = Vector3.zero;
    private const float minimumSize = 0.95f, maximumSize = 1.05f;
    [SerializeField, Tooltip("The rate at which the game-object's scale will change over time." +
        "Higher numbers are faster at scaling the object. The default is 0.05, 0 = no change.")] 
    private float scaleSpeed = 0.05f;

    public void MoveOnScreen(Vector2 onScreenPosition)
    {
        transform.position = onScreenPosition;
        IsOnScreen = true;
    }

    private enum ManipulationMethods
    {
        MoveDown,
        EnlargeAndShrink,
    }

    private void Awake()
    {
        originalScale = gameObject.transform.localScale;

        SetupMoveModeProperties();
    }

    private void Update()
    {
        Manipulate();
    }

    private void SetupMoveModeProperties()
    {
        if (manipulationMethod == ManipulationMethods.EnlargeAndShrink)
        {
            // With an original x scale of 2, the start size falls between 1.9 and 2.1. It is
            // applied to all three axes.
            float size = UnityEngine.Random.Range(originalScale.x * minimumSize, originalScale.x * maximumSize); //set size
            Vector3 scale = new Vector3(size, size, size);
            gameObject.transform.localScale = scale;

            // The integer Range excludes its maximum, so this yields 0 or 1 with equal chance.
            int coinFlip = UnityEngine.Random.Range(0,2);
            if (coinFlip > 0) //Start on min
            {
                enlarge = false;
                shrink = true;
            }
        }
    }

    private void Manipulate()
    {
        switch (manipulationMethod)
        {
            case ManipulationMethods.MoveDown:
                MoveDown();
                break;
            case ManipulationMethods.EnlargeAndShrink:
                if (shrink) {
                    if (Scale(originalScale * minimumSize, scaleSpeed))
                    {
                        shrink = false;
                        enlarge = true;
                        break;
                    }
                }
                else if (enlarge)
                {
                    if (Scale(originalScale * maximumSize, scaleSpeed)) {
                        enlarge = false;
                        shrink = true;
                        break;
                    }
                }

                break;
            default:
                MoveDown();
                break;
        }
    }

    private void MoveDown()
    {
        // A parked counter stays where it is until MoveOnScreen sets IsOnScreen again.
        if (!IsOnScreen) return;
        gameObject.transform.Translate(Vector2.down * moveSpeedModifier * Time.deltaTime);
        if (transform.position.y <= -50)
        {
            transform.position = offScreenPosition;
            IsOnScreen = false;
        }
    }

    private bool Scale(Vector3 targetScale, float scaleSpeed)
    {
        float scale = 1;
        // The scale is multiplied by this factor rather than added to. At a speed of 0.05 and 60
        // fps, each frame scales by about 1.00083.
        float valueToChangeBy = scaleSpeed * Time.deltaTime;
        bool negative = false;
        if (gameObject.transform.localScale.magnitude <= targetScale.magnitude)
        {
            scale += valueToChangeBy;
            negative = true;
        }
        else 
        {
            scale -= valueToChangeBy;
        }

        gameObject.transform.localScale *= scale;

        // Returns true once the magnitude reaches or passes the target, which makes Manipulate
        // flip direction. The scale may end slightly beyond the target.
        if (negative)
        {
            if (gameObject.transform.localScale.magnitude >= targetScale.magnitude) { return true; }
        }
        else
        {
            if (gameObject.transform.localScale.magnitude <= targetScale.magnitude) { return true; }
        }

        return false;
    }
}
