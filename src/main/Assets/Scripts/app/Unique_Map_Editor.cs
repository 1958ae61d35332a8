/*
 * Draws an editor gizmo of an 8 by 8 grid of 32-unit cells, centred on the world origin in the XY
 * plane.
 */
using UnityEngine;

namespace app
{
    public class UniqueMapEditor : MonoBehaviour
    {
        void OnDrawGizmos()
        {
            // Half of 8 cells of 32 units, so v is 128 and the outline spans -128 to 128.
            float v = 32.0f * 8 * 0.5f;
            {
                Vector3 p0, p1;
                p0 = new Vector3(v, v, 0);
                p1 = new Vector3(v, -v, 0);
                Gizmos.color = Color.red;
                Gizmos.DrawLine(p0, p1);
                p0 = new Vector3(-v, -v, 0);
                Gizmos.DrawLine(p1, p0);
                p1 = new Vector3(-v, v, 0);
                Gizmos.DrawLine(p0, p1);
                p0 = new Vector3(v, v, 0);
                Gizmos.DrawLine(p1, p0);
            }
            // Vertical lines at x = -128, -96 and so on up to 96. The line at -128 repeats the
            // border, and x = 128 comes from the outline.
            for (int i = 0; i < 8; ++i)
            {
                Vector3 p0, p1;
                p0 = new Vector3(-v + i * 32, v, 0);
                p1 = new Vector3(-v + i * 32, -v, 0);
                Gizmos.color = Color.red;
                Gizmos.DrawLine(p0, p1);
            }
            // Horizontal lines at y = -128 up to 96, built the same way as the vertical ones.
            for (int i = 0; i < 8; ++i)
            {
                Vector3 p0, p1;
                p0 = new Vector3(v, -v + i * 32, 0);
                p1 = new Vector3(-v, -v + i * 32, 0);
                Gizmos.color = Color.red;
                Gizmos.DrawLine(p0, p1);
            }
        }
    }
}
