/*
 * Shows frame _frame of the "Decoration" animation at this object, held still, and sets its depth
 * to the shadow layer.
 */
using Core;
using UnityEngine;

public class WallShadow : MonoBehaviour
{
    [SerializeField]
    private int _frame;
    private SpriteAnimation spriteAnimation;

    private void Start()
    {
        spriteAnimation = Services.AnimationManager.CreateAnimation("Decoration", transform);
        spriteAnimation.PlaySingleFrame("Decoration", _frame);
        Position2D.SetDepth(transform, Constants.DepthOrder.Shadow);
    }
}
