/*
 * Turns a single touch, or the left mouse button when no touch is active, into swipe gestures.
 * LateUpdate records the start position on press and raycasts through UICamera. A hit stores the
 * object and emits one particle there. On release, ProcessSwipe drops moves shorter than
 * minDistance, sorts the angle into one of eight sectors and raises the static onSwipe event.
 * Because the event is static, every detector instance reports to the same subscribers.
 */
using UnityEngine;

public class SimpleTouchDetector : MonoBehaviour
{
    public enum SwipDirection
    {
        NONE = 0,
        UP = 1,
        LEFT = 2,
        RIGHT = 3,
        DOWN = 4,
        UP_LEFT = 5,
        UP_RIGHT = 6,
        DOWN_LEFT = 7,
        DOWN_RIGHT= 8
    }

    public class SwipGesture
    {
        public GameObject gameObject;
        public SwipDirection direction;
        public float distance;
    }

    public delegate void SwipeListener(SwipGesture gesture);
    public static event SwipeListener onSwipe;

    /// <summary>
    /// Diagnostic: logs how many handlers are attached, or that none are.
    /// </summary>
    public static void DetectSwipHook()
    {
        if (onSwipe == null)
        {
            Log.Error("SimpleTouchDetector.onSwip is none.");
            return;
        }

        Log.Error("SimpleTouchDetector.onSwip:" + onSwipe.GetInvocationList().Length);
    }

    /// <summary>
    /// Measured in screen pixels, since both touch.position and mousePosition are screen
    /// coordinates.
    /// </summary>
    public float minDistance = 300f;
    public ParticleSystem touchParticle;

    /// <summary>
    /// Keeps the last hit object. It is not cleared when a press hits nothing, so a gesture reports
    /// whichever object was hit most recently.
    /// </summary>
    private GameObject mSwipedObj;

    private bool mStartTouch = false;
    private Vector2 beginTouchOrClickPos;

    void LateUpdate()
    {
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            bool began = touch.phase == TouchPhase.Began;
            // Canceled counts as an end, so an interrupted touch still completes its swipe.
            bool ended = (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended);

            if (began)
            {
                mStartTouch = true;
                beginTouchOrClickPos = touch.position;

                Ray ray = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                if (UICamera.Raycast(Input.mousePosition, out hit))
                {
                    mSwipedObj = hit.collider.gameObject;
                    ProcessTouch(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));
                }
            }
            else if (ended && onSwipe != null && mStartTouch)
            {
                ProcessSwipe(beginTouchOrClickPos, touch.position);
                mStartTouch = false;
            }
        }
        else if (Input.GetMouseButtonDown(0)) // begin
        {
            mStartTouch = true;
            beginTouchOrClickPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            Ray ray = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (UICamera.Raycast(Input.mousePosition, out hit))
            {
                mSwipedObj = hit.collider.gameObject;
                ProcessTouch(UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition));
            }
        }
        else if (Input.GetMouseButtonUp(0) && onSwipe != null && mStartTouch) // end
        {
            ProcessSwipe(beginTouchOrClickPos, new Vector2(Input.mousePosition.x, Input.mousePosition.y));
            mStartTouch = false;
        }
    }
   
    void ProcessSwipe(Vector2 beginPos, Vector2 endPos)
    {
        Vector2 touchVector = endPos - beginPos;
        float distance = Vector2.Distance(beginPos, endPos);

        if (distance < minDistance)
        {
            return;
        }
        
        SwipGesture swipGesture = new SwipGesture();
        swipGesture.gameObject = mSwipedObj;
        swipGesture.distance = distance;

        // Atan2 gives -180 to 180 degrees; adding 360 to negatives and taking the remainder maps
        // every angle into 0 up to 360.
        float swipAngle = Mathf.Atan2(touchVector.y, touchVector.x) * Mathf.Rad2Deg;
        if (swipAngle < 0)
        {
            swipAngle += 360;
        }

        swipAngle %= 360;

        // Straight directions span 30 degrees and diagonals 60, so all 360 degrees are covered.
        // Example: (0,0) to (300,300) has distance about 424, at least 300, and angle 45, giving
        // UP_RIGHT. (0,0) to (-250,0) has distance 250 and is dropped.
        if (swipAngle >= 75 && swipAngle <= 105) // up
        {
            swipGesture.direction = SwipDirection.UP;
        }
        else if (swipAngle > 105 && swipAngle <= 165) // up left
        {
            swipGesture.direction = SwipDirection.UP_LEFT;
        }
        else if (swipAngle > 165 && swipAngle <= 195) // left
        {
            swipGesture.direction = SwipDirection.LEFT;
        }
        else if (swipAngle > 195 && swipAngle <= 255) // down left
        {
            swipGesture.direction = SwipDirection.DOWN_LEFT;
        }
        else if (swipAngle > 255 && swipAngle <= 285) // down
        {
            swipGesture.direction = SwipDirection.DOWN;
        }
        else if (swipAngle > 285 && swipAngle <= 345) // down right
        {
            swipGesture.direction = SwipDirection.DOWN_RIGHT;
        }
        else if ((swipAngle > 345 && swipAngle <= 375) || (swipAngle > -15 && swipAngle <= 15)) // right
        {
            swipGesture.direction = SwipDirection.RIGHT;
        }
        else if (swipAngle > 15 && swipAngle <= 75) // up right
        {
            swipGesture.direction = SwipDirection.UP_RIGHT;
        }

        if (onSwipe != null)
        {
            onSwipe.Invoke(swipGesture);
        }
    }

    /// <summary>
    /// Moves the particle system to the pressed point converted to world space through
    /// UICamera.mainCamera, then emits a single particle.
    /// </summary>
    void ProcessTouch(Vector3 position)
    {
        touchParticle.transform.position = position;
        touchParticle.Emit(1);
    }
}
