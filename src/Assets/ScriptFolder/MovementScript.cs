using UnityEngine;
using Dig.Common;

namespace Dig
{
    /// <summary>
    /// Moves an object along Utils.gameState.Path, turning corners on quarter circles of half a
    /// tile, and raises Explode when the path runs out or a set distance is covered.
    /// </summary>
    public class MovementScript : MonoBehaviour
    {
	    public delegate void ExplodeEventHandler( int explosionNumber );

	    public event ExplodeEventHandler Explode;

        private bool Activated = false;
        private float Speed = 50;

        private   Vector3 CurrentLocation = Vector3.zero;
	    private   Vector3 CurrentDestination = Vector3.zero;
	    private   int PathIndex = 0;

	    private   float Radius = 0;
	    private   float Circumference = 0;
	    private   bool MovingClockwise = true;
	    private   Vector3 PivotPoint = Vector3.zero;
	    private   bool MovingInCircle = false;
	    private   float MovementAngle = 0;
	    private   float StartAngle = 0;
	    private   float FinishAngle = 0;
	    public enum MovementDirection
	    {
		    East,
		    West,
		    South
	    }
	    private MovementDirection CurrentDirection = MovementDirection.South;
	    private float CurrentAngleDestination = 0;
        private MissileTriggerScript missileTrigger;

	    private bool MoveSetDistance = false;
	    private float FinalDistanceCounter = 0;

        private int ExplosionNumber = 1;

        private Transform PrefabTransform;

        void Awake()
        {
            Radius = Utils.GroundTileSize / 2;
            // Circumference holds only a quarter of the full circle, the arc length of one corner.
            // For example, a tile of 100 gives a radius of 50 and an arc of about 78.54.
            Circumference = 2.0f * Mathf.PI * Radius / 4.0f;
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Utils.gameState.Paused)
            {
                return;
            }

            if (Activated)
            {
                Move();
            }
        }

        public void Activate(Vector3 startLocation, float speed, MissileTriggerScript trigger, Transform prefabTransform)
        {
            Speed = speed;

            PathIndex = 0;
            missileTrigger = trigger;
            Activated = true;
            CurrentLocation = startLocation;
            // Assumes Path has at least two points. The first leg heads South and stops Radius
            // above point 1, matching the offset SetDestination uses for South legs.
            CurrentDestination = Utils.gameState.Path[1].Position + new Vector3(0, Radius, 0);
            PrefabTransform = prefabTransform;

            // Move at once so the object advances on the frame it is activated.
            Move();
        }

        /// <summary>
        /// Moves the laser object.
        /// </summary>
        private void Move()
        {
            float Distance = Speed * Time.deltaTime * Utils.gameState.SpeedModifier;

            // When the remaining set distance fits in this frame, move only that much, then raise
            // Explode with the stored number.
            if (MoveSetDistance && FinalDistanceCounter <= Distance)
            {
                Distance = FinalDistanceCounter;
                FinalDistanceCounter = 0;

                if (MovingInCircle)
                {
                    MoveCircular(Distance);
                }
                else
                {
                    MoveStraight(Distance);
                }

                // Grenade has arrived, explode.
                if (Explode != null)
                {
                    Explode(ExplosionNumber);
                }
            }
            else
            {
                if (MoveSetDistance)
                {
                    FinalDistanceCounter -= Distance;
                }

                if (MovingInCircle)
                {
                    MoveCircular(Distance);
                }
                else
                {
                    MoveStraight(Distance);
                }
            }

            transform.localPosition = CurrentLocation;
            // The angle is left at the last corner's finish angle while moving straight. Clockwise
            // travel turns the sprite a further 180 degrees.
            transform.localEulerAngles = new Vector3(0, 0, MovementAngle + (MovingClockwise ? 180 : 0));
        }   // End of Move().

        /// <summary>
        /// Moves the object in a straight line.
        /// </summary>
        /// <param name="distance">The distance to move.</param>
        private void MoveStraight(float distance)
        {
            // Check the current distance to the destination.
            float LocationDistance = Vector3.Distance(CurrentLocation, CurrentDestination);

            if (LocationDistance < 0)
            {
                LocationDistance *= -1;
            }

            // See if we have reached the destination, or if we have to keep moving.
            if (distance < LocationDistance)
            {
                CurrentLocation = Vector3.MoveTowards(CurrentLocation, CurrentDestination, distance);
            }
            else
            {
                // Leftover distance carries past the waypoint so no speed is lost there. For
                // example, moving 10 with 4 to go arrives and carries 6 onward.
                distance -= LocationDistance;

                // PathIndex must advance before SetDestination, which reads Path[PathIndex].
                PathIndex++;

                CurrentLocation = CurrentDestination;

                SetDestination();

                if (MovingInCircle)
                {
                    MoveCircular(distance);
                }
                else
                {
                    // MoveTowards stops at the destination, so leftover beyond the next waypoint
                    // is not used this frame.
                    CurrentLocation = Vector3.MoveTowards(CurrentLocation, CurrentDestination, distance);
                }
            }
        }

        /// <summary>
        /// Moves in a cicular motion.
        /// </summary>
        /// <param name="distance">The distance to move</param>
        private void MoveCircular(float distance)
        {
            // Get how many degrees we'll be moving based on the distance we have to travel.
            float MovingAngle = 90 * distance / Circumference;

            // Are we moving in a clockwise or counter clockwise direction?
            if (MovingClockwise == true)
            {
                // Check if moving the distance will take us all the way around the curve.
                if (MovementAngle - MovingAngle > FinishAngle)
                {
                    // It won't.  All we have to do is set the new angle.
                    MovementAngle -= MovingAngle;
                    // The whole distance was spent on the curve, so nothing carries to the next
                    // leg.
                    distance = 0;
                }
                else
                {
                    // Moving the distance WILL take us all the way around the curve(not leftover distance to move).

                    // Get the new moving angle.
                    MovingAngle = FinishAngle - (MovementAngle - MovingAngle);

                    // Set the new distance to what it should be whewn MovingAngle is set to 90.
                    distance = Circumference * (MovingAngle / 90);
                    // Converts the overshoot angle back to distance. For example, clockwise at 190
                    // degrees with 20 to move and a finish of 180 overshoots by 10 degrees,
                    // leaving Circumference * 10 / 90.
                    MovementAngle = FinishAngle;

                    // We are done moving in a circle.
                    MovingInCircle = false;
                }
            }
            else
            {
                // Check if moving the distance will take us all the way around the curve.
                if (MovementAngle + MovingAngle < FinishAngle)
                {
                    // It won't.  All we need to do is set the new angle.
                    MovementAngle += MovingAngle;
                    distance = 0;
                }
                else
                {
                    // Moving the distance WILL take us all the way around the curve(not leftover distance to move).

                    // Get the new moving angle.
                    MovingAngle = (MovementAngle + MovingAngle) - FinishAngle;

                    // Set the new distance to what it should be whewn MovingAngle is set to 90.
                    distance = Circumference * (MovingAngle / 90);
                    MovementAngle = FinishAngle;

                    // We are done moving in a circle.
                    MovingInCircle = false;
                }
            }

            // Find the new X,Y location.
            float XLocation = Mathf.Cos(MovementAngle * Mathf.Deg2Rad) * Radius;
		    float YLocation = Mathf.Sin(MovementAngle * Mathf.Deg2Rad) * Radius;

            // Angles are in degrees, 0 pointing along +x, on a circle of Radius around PivotPoint.
            CurrentLocation = new Vector3(XLocation, YLocation, 0) + PivotPoint;
           

            // Do we still have distance left to move?
            if (distance > 0)
            {
                // Leftover distance continues onto the next leg within the same frame.
                PathIndex++;

                SetDestination();

                if (MovingInCircle)
                {
                    MoveCircular(distance);
                }
                else
                {
                    MoveStraight(distance);
                }
            }
        }   // End of MoveCircular().

        /// <summary>
        /// Sets the destination point.
        /// </summary>
        public void SetDestination()
        {
            // Get the current location and destination of the grenade.
            Vector3 CurrentLocation;
            // These locals hide the fields of the same name; the fields are not changed here.
            Vector3 DestinationLocation;

            // Check if the PathIndex location is valid.
            if (PathIndex + 1 <= Utils.gameState.Path.Count - 1)
            {
                // Path Index is valid.
                CurrentLocation = Utils.gameState.Path[PathIndex].Position;
                DestinationLocation = Utils.gameState.Path[PathIndex + 1].Position;
            }
            else if (PathIndex <= Utils.gameState.Path.Count -1)
            {
                CurrentLocation = Utils.gameState.Path[PathIndex].Position;

                // Use the default direction.
                if (Utils.gameState.BossTileDug)
                {
                    DestinationLocation = CurrentLocation + new Vector3(0, -Radius, 0);
                }
                else
                {
                    if (CurrentDirection == MovementDirection.East)
                    {
                        DestinationLocation = CurrentLocation + new Vector3(Radius, 0, 0);
                    }
                    else if ( CurrentDirection == MovementDirection.West)
                    {
                        DestinationLocation = CurrentLocation + new Vector3(-Radius, 0, 0);
                    }
                    else
                    {
                        DestinationLocation = CurrentLocation + new Vector3(0, -Radius, 0);
                    }
                }
            }
            else
            {
                // One step past the end, explode, or after the boss tile is dug, head straight
                // down 335 below the last point.
                if (PathIndex <= Utils.gameState.Path.Count )
                {
                    if (!Utils.gameState.BossTileDug)
                    {
                        // The grenade has gone as far as the path, explode.
                        if (Explode != null)
                        {
                            Explode(ExplosionNumber);
                        }
                    }
                    else
                    {
                        // Shoot through the tile.
                        CurrentDirection = MovementDirection.South;
                        CurrentDestination = Utils.gameState.Path[PathIndex - 1].Position + new Vector3(0, -335, 0);
                    }
                   
                    return;
                }
                else
                {
                    if (Explode != null)
                    {
                        Explode(ExplosionNumber);
                    }

                    return;
                }
            }

            // Direction comes from comparing x of the two path points; equal x means South. Only
            // turns to or from South get a quarter arc.
            if (CurrentLocation.x < DestinationLocation.x)
            {
                // If we are switching to East, we need to setup circular movement.
                if (CurrentDirection == MovementDirection.South)
                {
                    // At 180 degrees the arc point is CurrentLocation + (0, Radius), where a South
                    // leg stops. At 270 it is CurrentLocation + (Radius, 0), where this East leg
                    // starts.
                    SetupCircleMovement(180, 270, CurrentLocation + new Vector3(Radius, Radius, 0));
                }

                // Moving East.
                CurrentDirection = MovementDirection.East;
                // Stop Radius short of the point to leave room for the next corner.
                CurrentDestination = DestinationLocation - new Vector3(Radius, 0, 0);
            }
            else if (CurrentLocation.x > DestinationLocation.x)
            {
                // If we are switching to West, we need to setup circular movement.
                if (CurrentDirection == MovementDirection.South)
                {
                    SetupCircleMovement(360, 270, CurrentLocation + new Vector3(-Radius, Radius, 0));
                }

                // Moving West.
                CurrentDirection = MovementDirection.West;
                CurrentDestination = DestinationLocation + new Vector3(Radius, 0, 0);
            }
            else
            {
                // If we are switching to South, we need to setup circular movement.
                if (CurrentDirection == MovementDirection.East)
                {
                    SetupCircleMovement(90, 0, CurrentLocation + new Vector3(-Radius, -Radius, 0));
                    
                }
                else if (CurrentDirection == MovementDirection.West)
                {
                    SetupCircleMovement(90, 180, CurrentLocation + new Vector3(Radius, -Radius, 0));
                    
                }

                // Moving South.
                CurrentDirection = MovementDirection.South;
                // Stop Radius above the point for the same reason.
                CurrentDestination = DestinationLocation + new Vector3(0, Radius, 0);
            }

        }   // End of SetDestination().

        /// <summary>
        /// Setups the circle movement.
        /// </summary>
        /// <param name="startAngle">Start angle.</param>
        /// <param name="finishAngle">Finish angle.</param>
        /// <param name="pivotPoint">Pivot point.</param>
        public void SetupCircleMovement(float startAngle, float finishAngle, Vector3 pivotPoint)
        {
            StartAngle = startAngle;
            FinishAngle = finishAngle;
            MovementAngle = startAngle;
            PivotPoint = pivotPoint;

            // Setup which direction we'll moving around the curve.
            MovingClockwise = ((finishAngle < startAngle) ? true : false);

            // Set flag to tell class we are rotating around a curve.
            MovingInCircle = true;
        }

        /// <summary>
        /// The distance counts down in the same units as Speed * deltaTime * SpeedModifier.
        /// </summary>
        public void SetNextExplosion(int explosionNumber, float distance)
        {
            MoveSetDistance = true;
            FinalDistanceCounter = distance;
            ExplosionNumber = explosionNumber;
        }
    }   // End of class MovementScript.
}   // End of namespace Dig.
