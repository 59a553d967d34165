/*
 * Animates a tappable sheep that idles with randomly timed head-up and head-down poses. When
 * movement is allowed, each tap makes it walk left in random steps until it is launched by
 * physics, and it explodes a few seconds later. Update eases the walk position and, once
 * detonating, blinks the sprite at shortening intervals until it deals splash damage and destroys
 * itself. PlayNextAnimation and the animator's completion callback form the idle loop, and
 * currentIteration is bumped by each tap action so a waiting idle coroutine can tell its pose
 * change is stale.
 */
using UnityEngine;
using System.Collections;
using Dig.Common;

namespace Dig
{
    public class SheepScript : MonoBehaviour
    {
        [SerializeField]
        private tk2dSprite SheepSprite;

        [SerializeField]
        private tk2dSpriteAnimator Sheep;

        [SerializeField]
        private tk2dButton buttonScript;

        [SerializeField]
        private Rigidbody2D physicsBody;

        [SerializeField]
        private bool allowMovement;
        
        private System.Random random = new System.Random();

        /// <summary>
        /// Tracks the current idle pose so the idle loop alternates between head up and head down.
        /// </summary>
        private bool headIsUp = false;
        /// <summary>
        /// Walk progress counting from 1 down to 0; above 0 a walk is in progress, which also
        /// blocks idle pose changes.
        /// </summary>
        private float walkingCounter = 0f;
        private bool falling = false;
        private bool detonating = false;
        private float startPosition = 0f;
        private float endPosition = 0f;
        /// <summary>
        /// Seconds between blinks once detonating; shrinks by 0.1 after each blink until it reaches
        /// zero and the sheep explodes.
        /// </summary>
        private float detonateTime = 1f;
        private float detonateCounter = 0f;

        /// <summary>
        /// Idle coroutines capture this before waiting and skip their pose change if a tap action
        /// has bumped it meanwhile.
        /// </summary>
        private int currentIteration = 0;

        private float waitTime = 0f;
        /// <summary>
        /// walkingCounter falls by this much per second, so 0.5 gives a 2 second walk and 0.8 gives
        /// 1.25 seconds.
        /// </summary>
        private float walkSpeed = 0.5f;

        void Awake()
        {
            Sheep.AnimationCompleted += HandleAnimationCompleted;
            buttonScript.ButtonPressedEvent += buttonScript_ButtonPressedEvent;
        }

        // Use this for initialization
        void Start()
        {
            StartAnimation();
        }

        // Update is called once per frame
        void Update()
        {
            if (falling == false)
            {
                // The short delay set by StartWalking runs out before the sheep starts moving.
                if (waitTime > 0)
                {
                    waitTime -= Time.deltaTime;
                }
                else if (walkingCounter > 0)
                {
                    walkingCounter -= Time.deltaTime * walkSpeed;
                    // Eases between endPosition and startPosition using walkingCounter as the
                    // parameter, so the walk ends as the counter reaches zero.
                    this.transform.localPosition = new Vector3(Mathfx.Hermite(endPosition, startPosition, walkingCounter), transform.localPosition.y, transform.localPosition.z);
                    
                    // Once x falls to 48 or less the walk stops, x is clamped to 48 and the sheep
                    // is launched.
                    if (transform.localPosition.x <= 48)
                    {
                        transform.localPosition = new Vector3(48, transform.localPosition.y, transform.localPosition.z);
                        walkingCounter = 0;
                        StartFalling();
                    }
                    else if (walkingCounter <= 0)
                    {
                        // A walk that ended normally drops the head; when that clip completes, the
                        // callback restarts the idle loop.
                        headIsUp = false;
                        Sheep.Play("Sheep_HeadDown");
                    }
                }
            }

            // Checked outside the falling test because detonation only ever starts after a fall.
            if(detonating)
            {
                detonateCounter += Time.deltaTime;

                if(detonateCounter >= detonateTime)
                {
                    // Example: starting from 0.7 the waits run 0.7, 0.6, 0.5 and so on, each 0.1
                    // shorter, until detonateTime drops to zero or below.
                    detonateTime -= 0.1f;

                    if (detonateTime <= 0f)
                    {
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Trap_Damage);

                        Utils.gameState.ObjectPool.ShowEnemyDeathEffect(Utils.EnemyType.FireElemental, 1, transform.localPosition);
                        // Splash of radius 100 around the sheep's world position, after which the
                        // sheep object is destroyed.
                        Utils.gameState.DealSplashDamage(transform.position, 100f, new Common.ProjectileData(50), 0f, false, null);
                        Destroy(gameObject);
                    }
                    else
                    {
                        detonateCounter = 0;
                        SheepSprite.color = new Color(249f / 255f, 213f / 255f, 48f / 255f);
                    }
                }
                else
                {
                    // Between blinks the tint shows only for the first 0.1 seconds of each
                    // interval, then returns to white.
                    if (detonateCounter < 0.1f)
                    {
                        SheepSprite.color = new Color(249f / 255f, 213f / 255f, 48f / 255f);
                    }
                    else
                    {
                        SheepSprite.color = Color.white;
                    }
                }
            }
        }

        public void StartAnimation()
        {
            Sheep.Play("Sheep_IdleDown");
            StartCoroutine(PlayNextAnimation());
        }

        private IEnumerator PlayNextAnimation()
        {
            // Schedules a pose only while standing; walking or falling ends the loop until a
            // completed clip restarts it.
            if (walkingCounter <= 0f && falling == false)
            {
                int startingIteration = currentIteration;

                if (headIsUp)
                {
                    // Head stays up for 0.5 to 7.5 seconds before dropping.
                    yield return new WaitForSeconds((float)(random.NextDouble() * 7.0) + 0.5f);
                    // The flag flips even when the pose change below is skipped as stale.
                    headIsUp = false;

                    if (startingIteration == currentIteration && walkingCounter <= 0f && falling == false)
                    {
                        Sheep.Play("Sheep_HeadDown");
                    }
                }
                else
                {
                    // Head stays down for 1 to 16 seconds before lifting.
                    yield return new WaitForSeconds((float)(random.NextDouble() * 15.0) + 1f);
                    headIsUp = true;

                    if (startingIteration == currentIteration && walkingCounter <= 0f && falling == false)
                    {
                        Sheep.Play("Sheep_HeadUp");
                    }
                }
            }
        }

        void HandleAnimationCompleted(tk2dSpriteAnimator caller, tk2dSpriteAnimationClip currentClip)
        {
            if(currentClip.name == "Sheep_CartBaa")
            {
                // The cart baa hands over to head-up idle, matching headIsUp set on the tap, and
                // restarts the idle loop.
                Sheep.Play("Sheep_IdleUp");
                StartCoroutine(PlayNextAnimation());
            }
            else if (currentClip.name == "Sheep_Baa")
            {
                // The baa played at the start of a walk chains straight into the walk cycle.
                Sheep.Play("Sheep_Walk");
            }
            else if (walkingCounter <= 0 && falling == false)
            {
                // Any other completed clip while standing returns to the idle pose that matches
                // headIsUp.
                if (headIsUp)
                {
                    Sheep.Play("Sheep_IdleUp");
                }
                else
                {
                    Sheep.Play("Sheep_IdleDown");
                }

                StartCoroutine(PlayNextAnimation());
            }
        }

        void buttonScript_ButtonPressedEvent(tk2dButton source)
        {
            // Movable sheep: at x of 50 or less a tap launches it, otherwise it starts a walk only
            // if none is running; taps while falling are ignored.
            if (allowMovement)
            {
                if (falling == false)
                {
                    if (transform.localPosition.x <= 50)
                    {
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Sheep);
                        StartFalling();
                    }
                    else if (walkingCounter <= 0)
                    {
                        Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Sheep);
                        StartWalking();
                    }
                }
            }
            else
            {
                // Sheep that cannot move only baa in place, cancelling any pending idle pose
                // change.
                currentIteration++;
                headIsUp = true;
                Sheep.Play("Sheep_CartBaa");
                Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.Sheep);
            }
        }

        private void StartWalking()
        {
            currentIteration++;
            Sheep.Play("Sheep_Baa");

            startPosition = transform.localPosition.x;
            // One of three steps: 80 units at speed 0.5 taking 2 seconds, 60 at 0.65 taking about
            // 1.5 seconds, or 40 at 0.8 taking 1.25 seconds.
            switch (random.Next(0, 3))
            {
                case 0:
                    endPosition = transform.localPosition.x - 80f;
                    walkSpeed = 0.5f;
                    break;
                case 1:
                    endPosition = transform.localPosition.x - 60f;
                    walkSpeed = 0.65f;
                    break;
                case 2:
                    endPosition = transform.localPosition.x - 40f;
                    walkSpeed = 0.8f;
                    break;
            }

            waitTime = 0.2f;
            walkingCounter = 1f;
        }

        private void StartFalling()
        {
            currentIteration++;
            falling = true;
            // Turning off kinematic hands the body to physics so the force and torque below take
            // effect.
            physicsBody.isKinematic = false;
            // Horizontal push between -2500 and -3000 with an upward 1000, plus a fixed spin.
            physicsBody.AddForce(new Vector2(-2500f + ((float)random.NextDouble() * -500f), 1000f));
            physicsBody.AddTorque(13000f);
            Sheep.Play("Sheep_Fall");

            // Detonation begins five seconds after the launch.
            StartCoroutine(StartDetonate());
        }

        private IEnumerator StartDetonate()
        {
            yield return new WaitForSeconds(5f);
            detonateCounter = 0f;
            detonateTime = 0.7f;
            detonating = true;
        }
    }
}
