/*
 * Drives a LineRenderer as a placement preview, drawn either as a thin white two-point pointer or
 * as a 25-point arc. The arc widens from 0.1 to 1, shades from white to green, and is lifted by a
 * sine bump over a straight or two-leg path. ClosestPointTo and Midpoint read back whatever points
 * the last Set call wrote, so their answers depend on which shape was drawn most recently.
 */
using UnityEngine;

public class PreviewLine : MonoBehaviour {

    public LineRenderer lineRenderer;

    public void SetThinPointer(Vector3 start, Vector3 end) {
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 0.1f;
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.white;
        // Two positions give a straight segment from start to end with no height offset, unlike
        // the arcs below.
        int arcHighlightPoints = 2;
        lineRenderer.positionCount = arcHighlightPoints;
        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);
    }

    /// <summary>
    /// Returns the nearest stored vertex, not the nearest point along a segment, compared by
    /// squared distance to avoid square roots. Because the test is strict, a tie keeps the lower
    /// index.
    /// </summary>
    public Vector3 ClosestPointTo(Vector3 worldPos) {
        float minSqrDist = Mathf.Infinity;
        int closestIndex = 0;
        for (int i = 0; i < lineRenderer.positionCount; i++) {
            var nextPoint = lineRenderer.GetPosition(i);
            var dist = (worldPos - nextPoint).sqrMagnitude;
            if (dist < minSqrDist) {
                minSqrDist = dist;
                closestIndex = i;
            }
        }
        return lineRenderer.GetPosition(closestIndex);
    }

    public Vector3 Midpoint() {
        // A two-point pointer has no middle vertex, so its midpoint is interpolated halfway
        // between the ends.
        if (lineRenderer.positionCount == 2) {
            return Vector3.Lerp(lineRenderer.GetPosition(0), lineRenderer.GetPosition(1), 0.5f);
        } else if (lineRenderer.positionCount > 2) {
            // For the 25-point arcs this is index 12, which in the two-point SetArc is t = 12/24 =
            // 0.5, the top of the bump.
            int pointIndex = lineRenderer.positionCount / 2;
            return lineRenderer.GetPosition(pointIndex);
        }
        // Zero or one stored points fall through to the world origin.
        return Vector3.zero;
    }

    public void SetArc(Vector3 start, Vector3 end) {
        int arcHighlightPoints = 25;
        lineRenderer.positionCount = arcHighlightPoints;
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 1f;
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.green;
        for (int i = 0; i < arcHighlightPoints; i++) {
            // Dividing by 24 (points minus one) makes t run from 0 at i = 0 to exactly 1 at i =
            // 24, so the first and last points land on start and end.
            float t = i / (arcHighlightPoints - 1f);
            var newVector = Vector3.Lerp(start, end, t);
            // The sine is 0 at both ends and 1 at t = 0.5, so the arc rises to 3 units above the
            // straight line at i = 12 and touches down at start and end.
            float height = Mathf.Sin(t * Mathf.PI) * 3;
            lineRenderer.SetPosition(i, newVector + new Vector3(0, height, 0));
        }
    }

    /// <summary>
    /// Bends the path through mid. The first leg covers indices 0 to 12, index 13 is pinned to mid,
    /// and the second leg covers indices 14 to 24.
    /// </summary>
    public void SetArc(Vector3 start, Vector3 mid, Vector3 end) {
        int arcHighlightPoints = 25;
        int switchTime = 13;
        lineRenderer.positionCount = arcHighlightPoints;
        lineRenderer.startWidth = 0.1f;
        lineRenderer.endWidth = 1f;
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.green;
        for (int i = 0; i < arcHighlightPoints; i++) {
            Vector3 newVector;
            if (i < switchTime) {
                // localT is i/13, so the first leg stops at 12/13 of the way to mid and index 13
                // supplies mid itself.
                float localT = Mathf.InverseLerp(0, switchTime, i);
                newVector = Vector3.Lerp(start, mid, localT);
            } else if (i == switchTime) {
                newVector = mid;
            } else {
                // Maps i from 13 to 24 onto 0 to 1, so index 24 lands exactly on end.
                float localT = Mathf.InverseLerp(switchTime, arcHighlightPoints - 1, i);
                newVector = Vector3.Lerp(mid, end, localT);
            }
            // The bump follows the overall index rather than either leg and peaks at only 1 unit
            // at i = 12. Mid at i = 13 therefore sits about 0.99 above its grid point,
            // sin(13π/24).
            float height = Mathf.Sin(i / (arcHighlightPoints - 1f) * Mathf.PI) * 1;
            lineRenderer.SetPosition(i, newVector + new Vector3(0, height, 0));
        }
    }
}
