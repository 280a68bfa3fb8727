/*
 * Moves the player sprite along one horizontal strip of the shop and plays its animations and
 * footstep sounds. Intro walks the player in from the edge they entered by and then hands over
 * control; after that, each Tick merges keyboard, touch and a one-frame direction set from outside
 * into a move, and crossing either bound leaves the shop. LateUpdate reads the animation state
 * Tick and the intro leave behind to time step sounds. Initialize must run before Intro, Tick or
 * LateUpdate, since they use the sprite animation and the shoppe reference it stores.
 */
using UnityEngine;
using System.Collections;


public class ItanPlayer: MonoBehaviour
{
    //==============================================================================
    // Inspector Serialized Variables
    //==============================================================================

    [SerializeField]
    PackedSprite _packedSprite;
    [SerializeField]
    AudioSource[] _woodStepSounds;
    [SerializeField]
    PackedSprite _fireSword;
    [SerializeField]
    PackedSprite _portalWand;
    [SerializeField]
    PackedSprite _iceWand;

    [SerializeField]
    AudioSource _launchSound;
    //==============================================================================
    const float leftMostPosition = -3.5f;
    /// <summary>
    /// The start positions sit inside the outer bounds: the intro walks from a bound to its start
    /// position, and Tick treats stepping past leftMostPosition or rightMostPosition as leaving the
    /// shop.
    /// </summary>
    const float leftStartPosition = -2.0f;
    const float rightMostPosition = 5.0f;
    const float rightStartPosition = 4.0f;

    SpriteAnimation sprite;
    /// <summary>
    /// Only Introing and Tick assign this, so after GotItem or ForceIdle it can name a clip other
    /// than the one showing.
    /// </summary>
    string currentAnimation;
    string previousAnimation;

    ItansShoppe shoppe;
    System.Random random=new System.Random();


    /// <summary>
    /// Last walk frame seen by LateUpdate, kept so a step sound fires once when a frame is entered
    /// rather than on every update while it holds.
    /// </summary>
    int previousFrame;

    /// <summary>
    /// Non-null only while the intro walk runs, which is what IsAnimating reports.
    /// </summary>
    Coroutines.ICoroutineID introCoroutine;

    public float PositionFraction
    {
        get
        {
            // Maps the walkable span of 8.5 units onto 0 to 1: x = -3.5 gives 0, x = 5 gives 1,
            // and x = 0.75 gives 4.25 / 8.5 = 0.5.
            return (transform.position.x -leftMostPosition)/(rightMostPosition-leftMostPosition);
        }
    }

    public bool PlayerControl
    {
        get;
        set;
    }

    public bool IsAnimating
    {
        get
        {
            return (introCoroutine!=null);
        }
    }

    //------------------------------------------------------------------------------
    public void Initialize(ItansShoppe shoppe)
    {
        this.shoppe=shoppe;

        sprite=new SpriteAnimation(_packedSprite);
        PlayerControl=false;
    }

    //------------------------------------------------------------------------------
    public void Cleanup()
    {
        if(_packedSprite!=null)
        {
            _packedSprite.Delete();

            if(_packedSprite!=null)
            {
                Object.Destroy(_packedSprite.gameObject);
            }
        }
    }

    //------------------------------------------------------------------------------
    public void SelectItem(ItansShoppe.EItemSelected item)
    {
        // Control returns only when no item is selected.
        PlayerControl=item==ItansShoppe.EItemSelected.None;
    }

    //------------------------------------------------------------------------------
    public void Intro()
    {
        introCoroutine=Services.CoroutineManager.StartCoroutine(Introing());
    }

    //------------------------------------------------------------------------------
    IEnumerator Introing()
    {
        float startPos;
        float mostPos;

        // Coming from the teleport room starts at the right bound facing left; any other entry
        // starts at the left bound facing right.
        if(shoppe.CameFromTeleportRoom)
        {
            startPos=rightStartPosition;
            mostPos=rightMostPosition;

            sprite.Play(currentAnimation="Left");
        }
        else
        {
            startPos=leftStartPosition;
            mostPos=leftMostPosition;

            sprite.Play(currentAnimation="Right");
        }

        float counter=0;

        // The walk-in takes half of IntroOutroTime.
        float time=Core.Constants.ItansShoppe.IntroOutroTime/2.0f;

        while(counter<(time))
        {
            float distance=(startPos-mostPos);
            float fraction=counter/time;

            Vector3 position=transform.position;
            // Interpolates from the bound toward the start position: entering from the left,
            // distance is 1.5, so halfway through x = -3.5 + 1.5 * 0.5 = -2.75. The counter is
            // advanced after the move, so the last frame's fraction stays below 1.
            position.x=mostPos+distance*fraction;
            transform.position=position;

            counter+=Core.Constants.Elapsed;
            yield return null;
        }

        sprite.Play(currentAnimation=shoppe.CameFromTeleportRoom ? "IdleLeft" : "IdleRight");

        // Input is ignored until the walk-in has finished.
        PlayerControl=true;
        introCoroutine=null;
    }

    //------------------------------------------------------------------------------
    public IEnumerator GotItem(bool withLaunchSound=true)
    {
        if(withLaunchSound)
        {
            Services.AudioManager.PlayOneShot(_launchSound, AudioManager.AudioLayer.World);
        }

        // currentAnimation is not updated, so while the player stands still, Tick sees an idle
        // state and does not replace the pickup clip.
        sprite.Play("PickUp");
        // A caller that yields on this enumerator waits one second for the pickup to show.
        yield return Core.Utility.Coroutines.WaitForTime(1.0f);
    }

    /// <summary>
    /// Set by SetMoveDirection and cleared by the next Tick that uses it, so it acts for a single
    /// frame and overrides keys and touch.
    /// </summary>
    Vector2 moveDirThisFrame;

    public void SetMoveDirection(Vector2 dir)
    {
        moveDirThisFrame=dir;
    }

    //------------------------------------------------------------------------------
    public void Tick()
    {
        if(!PlayerControl)
        {
            // Returning here also leaves any pending moveDirThisFrame in place until control comes
            // back.
            return;
        }

        // figure out what kind of movement we have
        float dirAxis=UnityEngine.Input.GetAxisRaw("Horizontal");
        bool leftIsDown=UnityEngine.Input.GetKey(InputUtil.LeftKey);
        bool rightIsDown=UnityEngine.Input.GetKey(InputUtil.RightKey);

        // Held keys replace the raw axis value; left wins if both are held.
        if(leftIsDown)
        {
            dirAxis=-1;
        }
        else if(rightIsDown)
        {
            dirAxis=1;
        }

        if(Platform.HasTouch)
        {
            if(UnityEngine.Input.GetMouseButton(0))
            {
                Camera shopCamera=Services.World.ItansShoppe.Camera;

                Vector3 mousePos=UnityEngine.Input.mousePosition;
                Vector3 leftPoint=shopCamera.WorldToScreenPoint(transform.position-Vector3.right*1);
                Vector3 rightPoint=shopCamera.WorldToScreenPoint(transform.position+Vector3.right*1);

                // A press more than one world unit to either side of the player, measured in
                // screen space, walks that way; a press inside that band leaves dirAxis as it was.
                if(mousePos.x<leftPoint.x)
                {
                    dirAxis=-1;
                }
                else if(mousePos.x>rightPoint.x)
                {
                    dirAxis=1;
                }
            }
        }

        // Only the x part of the external direction is used, and a near-zero vector does not
        // override the other inputs.
        if(moveDirThisFrame.sqrMagnitude>0.001f)
        {
            dirAxis=moveDirThisFrame.x;
            moveDirThisFrame=Vector2.zero;
        }

        // Normalizing keeps only the sign, so any nonzero axis, such as 0.3, moves at full
        // MoveSpeed, while zero stays zero and the player stands still.
        Vector3 newPosition=transform.position+new Vector3(dirAxis, 0, 0).normalized*Core.Constants.Elapsed*Core.Constants.ItansShoppe.MoveSpeed;

        // do bounds checking
        if(newPosition.x<leftMostPosition)
        {
            // Exits are checked before the position is applied, so the player is never placed
            // beyond either bound.
            shoppe.Exit(World.Interfaces.ETeleportDestinations.EXIT_TO_PLAYER_TELEPORT_ROOM);
            return;
        }
        else if(newPosition.x>rightMostPosition)
        {
            shoppe.Exit(World.Interfaces.ETeleportDestinations.EXIT_TO_TORIS_TOWN);
            return;
        }

        transform.position=newPosition;

        // set anim
        if(dirAxis<0)
        {
            sprite.Play(currentAnimation="Left");
        }
        else if(dirAxis>0)
        {
            sprite.Play(currentAnimation="Right");
        }
        else if((currentAnimation!="IdleRight")&&(currentAnimation!="IdleLeft"))
        {
            // Idle faces the way the player last walked; any other prior state, including none,
            // falls back to IdleRight.
            sprite.Play(currentAnimation=(currentAnimation=="Left") ? "IdleLeft" : "IdleRight");
        }
    }

    //------------------------------------------------------------------------------
    public void ForceIdle()
    {
        // Does not update currentAnimation, so LateUpdate and Tick keep acting on the earlier
        // state.
        sprite.Play("Idle");
    }

    //------------------------------------------------------------------------------
    public void LateUpdate()
    {
        if((currentAnimation=="Left")||(currentAnimation=="Right"))
        {
            int currentFrame=sprite.GetAnimation(currentAnimation).CurrentFrame;

            // Step sounds fire on entering frames 6 and 13 of a walk clip; comparing with
            // previousFrame keeps a held frame from repeating the sound.
            if(((previousFrame!=6)&&(currentFrame==6))||((previousFrame!=13)&&(currentFrame==13)))
            {
                Services.AudioManager.PlayOneShot(_woodStepSounds, AudioManager.AudioLayer.World);
            }

            previousFrame=currentFrame;
        }
        else if((currentAnimation=="IdleLeft")||(currentAnimation=="IdleRight"))
        {
            // One extra step sounds on the frame walking turns into idle.
            if((previousAnimation=="Left")||(previousAnimation=="Right"))
            {
                Services.AudioManager.PlayOneShot(_woodStepSounds, AudioManager.AudioLayer.World);
            }
        }

        previousAnimation=currentAnimation;
    }

    //------------------------------------------------------------------------------
    public void DropTools()
    {
        // Each lost tool gets its own coroutine, so all of them fly out at the same time.
        if(Profile.ActiveProfile.LostFireSword)
        {
            Services.CoroutineManager.StartCoroutine(DoDrop(_fireSword));
        }
        if(Profile.ActiveProfile.LostPortalWand)
        {
            Services.CoroutineManager.StartCoroutine(DoDrop(_portalWand));
        }
        if(Profile.ActiveProfile.LostIceWand)
        {
            Services.CoroutineManager.StartCoroutine(DoDrop(_iceWand));
        }
    }

    IEnumerator DoDrop(PackedSprite tool)
    {
        tool.transform.position=_packedSprite.transform.position;
        tool.GetComponent<Renderer>().enabled=true;

        // All three curve points share z = -8.9; the landing x is random within a fixed range at y
        // = -3, and the control point sits halfway across at a random height.
        Vector3 startP=new Vector3(tool.transform.position.x, tool.transform.position.y, -8.9f);
        Vector3 endP=new Vector3(Core.Utility.Misc.LinearStep(-2.285591f, 4.694094f, (float)random.NextDouble()), -3f, -8.9f);
        Vector3 midP=new Vector3(Core.Utility.Misc.LinearStep(startP.x, endP.x, 0.5f), Core.Utility.Misc.LinearStep(1.4922147f, 3.4922147f, (float)random.NextDouble()), -8.9f);

        float counter=0;
        float time=2.2f;

        float rotation=Core.Utility.Misc.LinearStep(-360, 360, (float)random.NextDouble());
        if(rotation>=0)
        {
            // Pushes the spin away from zero: a random value of 100 becomes 820, so the magnitude
            // lies between 720 and 1080 with a random sign.
            rotation+=720;
        }
        else
        {
            rotation-=720;
        }

        while(counter<(time))
        {
            // The counter is advanced before use, so the last frame's fraction is at or just above
            // 1 and the tool ends at or slightly past endP.
            counter+=Core.Constants.Elapsed;

            float fraction=counter/time;
            tool.transform.position=Core.Utility.Misc.QuadraticBezierCurve(startP, midP, endP, fraction);
            tool.transform.Rotate(new Vector3(0, 0, 1), rotation*Core.Constants.Elapsed);

            yield return null;
        }
    }


    //------------------------------------------------------------------------------
    void GUI_BuyAccept()
    {
        // Sets the flag on the shoppe; nothing here clears it.
        shoppe.ClickedAccept=true;
    }

    //------------------------------------------------------------------------------
    void GUI_BuyDecline()
    {
        shoppe.ClickedDecline=true;
    }
}
