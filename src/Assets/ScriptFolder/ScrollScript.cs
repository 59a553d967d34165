/*
 * Moves this object's local position to a target over a set duration, after an optional wait,
 * using the easing curve named by ScrollType. ScrollToPosition takes an absolute target while
 * ScrollVertical and ScrollHorizontal take offsets; all of them only set fields, and Update then
 * advances a 0 to 1 progress value each frame and snaps to the target once it reaches 1. A new
 * call replaces any move in progress, starting from wherever the object is at that moment.
 */
using UnityEngine;

namespace Dig
{
    public class ScrollScript : MonoBehaviour
    {

        public enum ScrollType
        {
            None,
            EaseInAndOut,
            EaseOut,
            EaseIn
        }

        private float duration = 1.0f;
        private ScrollType scrollType;
        /// <summary>
        /// Held as a Vector2, so only x and y are interpolated; the current z is kept during the
        /// move, and the final snap uses destinationPosition's z.
        /// </summary>
        private Vector2 startPosition = Vector3.zero;
        private Vector3 destinationPosition = Vector3.zero;
        private bool scroll = false;
        private float distance = 0.0f;
        private float waitTimer = 0.0f;

        // Use this for initialization
        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (scroll)
            {
                if (waitTimer > 0.0f)
                {
                    waitTimer -= Time.deltaTime;
                }
                else
                {
                    // With a duration of 0.5, progress rises by twice the frame time, so the move
                    // ends after half a second; with the None type the object stays still until
                    // that final snap.
                    distance += Time.deltaTime / duration;

                    if (distance >= 1.0f)
                    {
                        transform.localPosition = destinationPosition;
                        scroll = false;
                    }
                    else if (scrollType == ScrollType.EaseInAndOut)
                    {
                        transform.localPosition = new Vector3(Mathfx.Hermite(startPosition.x, destinationPosition.x, distance), Mathfx.Hermite(startPosition.y, destinationPosition.y, distance), transform.localPosition.z);
                    }
                    else if (scrollType == ScrollType.EaseOut)
                    {
                        transform.localPosition = new Vector3(Mathfx.Sinerp(startPosition.x, destinationPosition.x, distance), Mathfx.Sinerp(startPosition.y, destinationPosition.y, distance), transform.localPosition.z);
                    }
                    else if (scrollType == ScrollType.EaseIn)
                    {
                        transform.localPosition = new Vector3(Mathfx.Coserp(startPosition.x, destinationPosition.x, distance), Mathfx.Coserp(startPosition.y, destinationPosition.y, distance), transform.localPosition.z);
                    }
                }
            }
        }

        public void ScrollToPosition(Vector3 destination, float scrollDuration, ScrollType type)
        {
            ScrollToPosition(destination, scrollDuration, type, 0.0f);
        }

        public void ScrollToPosition(Vector3 destination, float scrollDuration, ScrollType type, float wait)
        {
            // A zero vector serves as the unset marker, so the first call seeds
            // destinationPosition from the current position.
            if (destinationPosition == Vector3.zero)
            {
                startPosition = transform.localPosition;
                destinationPosition = transform.localPosition;
            }

            duration = scrollDuration;
            scrollType = type;
            waitTimer = wait;
            startPosition = transform.localPosition;
            destinationPosition = destination;
            distance = 0.0f;

            // A zero duration or the None type jumps straight to the target without starting a
            // scroll.
            if (duration == 0.0f || scrollType == ScrollType.None)
            {
                transform.localPosition = destination;
                scroll = false;
            }
            else
            {
                scroll = true;
            }
        }

        public void ScrollVertical(float scrollYOffset, float scrollDuration, ScrollType type)
        {
            ScrollVertical(scrollYOffset, scrollDuration, type, 0.0f);
        }

        public void ScrollVertical(float scrollYOffset, float scrollDuration, ScrollType type, float wait)
        {
            if (destinationPosition == Vector3.zero)
            {
                startPosition = transform.localPosition;
                destinationPosition = transform.localPosition;
            }

            duration = scrollDuration;
            scrollType = type;
            waitTimer = wait;
            startPosition = transform.localPosition;
            // The offset is added to the previous destination, not the current position, so two
            // calls of 50 made while one scroll is still running add up to 100 above the earlier
            // base.
            destinationPosition.y += scrollYOffset;
            distance = 0.0f;
            scroll = true;
        }

        public void ScrollHorizontal(float scrollXOffset, float scrollDuration, ScrollType type)
        {
            if (destinationPosition == Vector3.zero)
            {
                startPosition = transform.localPosition;
                destinationPosition = transform.localPosition;
            }

            duration = scrollDuration;
            scrollType = type;
            // There is no wait overload here, so a horizontal scroll always begins moving on the
            // next frame.
            waitTimer = 0.0f;
            startPosition = transform.localPosition;
            destinationPosition.x += scrollXOffset;
            distance = 0.0f;
            scroll = true;
        }

    }
}
