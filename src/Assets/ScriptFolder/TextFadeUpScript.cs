/*
 * Floats a text label upward while fading it out, then destroys it: Setup places the label, sets
 * its text and a target 35 units higher, and Update waits one second, lowers alpha over 1.5
 * seconds and eases the position toward the target throughout. Setup relies on the text mesh
 * fetched in Awake.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
    public class TextFadeUpScript : MonoBehaviour
    {

        private tk2dTextMesh textMesh;

        Color transparencyColor = new Color(1, 1, 1, 1);
        float fadeEffectWaitTime = 1.0f;
        float fadeEffectTime = 1.5f;

        Vector3 endPosition;

        void Awake()
        {
            textMesh = GetComponent<tk2dTextMesh>();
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

            if (fadeEffectWaitTime > 0.0f)
            {
                fadeEffectWaitTime -= Time.deltaTime;
            }
            else
            {
                // Alpha falls by the frame time divided by 1.5, so starting from 1 it runs out
                // after about 1.5 seconds and the object is destroyed.
                float alpha = transparencyColor.a - Time.deltaTime / fadeEffectTime;
                if (alpha > 0)
                {
                    transparencyColor.a = alpha;
                    textMesh.color = transparencyColor;
                    textMesh.Commit();
                }
                else
                {
                    Destroy(this.gameObject);
                    return;
                }
            }

            // Moving a fixed fraction of the remaining gap each frame makes the label slow down as
            // it nears the target.
            gameObject.transform.localPosition = Vector3.Lerp(gameObject.transform.localPosition, endPosition, Time.deltaTime * 1.5f);
        }

        public void Setup(Transform parent, Vector3 localStartPosition, string labelText)
        {
            transform.parent = parent;
            transform.localPosition = localStartPosition;
            textMesh.text = labelText;
            textMesh.Commit();

            endPosition.x = localStartPosition.x;
            endPosition.y = localStartPosition.y + 35;
            endPosition.z = localStartPosition.z;
        }

    }
}
