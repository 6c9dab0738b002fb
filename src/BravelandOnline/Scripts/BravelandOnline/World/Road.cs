/*
 * Road segment between two spots. It bakes a polyline in coordinates relative to the from spot:
 * either a straight two-point line or one or more cubic Bezier pieces through the midpoints. The
 * path and its length are stored. Setting isVisible to true places copies of the scene's dot
 * prototype evenly along the path, centred on its length, under one opacity controller; setting it
 * false destroys them. BakePath must run before dots are shown, and scene must be set before
 * isVisible changes.
 */
namespace BravelandOnline
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Выстриваемый прямо в сцене участок дороги между двумя споботами.
    /// </summary>
    public class Road : MonoBehaviour
    {
        public Node from;

        /// <summary>
        /// Спот, в который ведет дорога.
        /// </summary>
        public Node to;

        /// <summary>
        /// Дорога ли в виде кривой Безье?
        /// </summary>
        public bool isBezier;

        /// <summary>
        /// Промежуточная точка дороги - пересечение с кривой бежье.
        /// </summary>
        public RoadBezierMidpoint[] midpoints;
        /// <summary>
        /// Control point of the first Bezier piece, given as an offset from the start, which is
        /// (0,0).
        /// </summary>
        public Vector2 a;
        /// <summary>
        /// Offset from the end point to the last piece's control point near the end.
        /// </summary>
        public Vector2 b;

        /// <summary>
        /// Points relative to the from spot's position. The first point is always (0,0).
        /// </summary>
        public Vector2[] bakedPath;
        public float bakedLength;

        public WorldMap scene { get; set; }
        private bool _isVisible;

        public bool isVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                // Only a real change rebuilds or removes the dots.
                if (_isVisible == value)
                    return;
                _isVisible = value;

                SetDots(value);
            }
        }

        private List<GameObject> _dots;
        private WorldMapOpacityController _opacityController;

        private void Awake()
        {
        }

        private void SetDots(bool show)
        {
            // Without a dot prototype nothing happens, neither adding nor removing dots.
            if (!scene.roadDotPrototype)
                return;

            if (!show)
            {
                if (_dots == null || _dots.Count == 0)
                    return;

                foreach (GameObject dot in _dots)
                    Destroy(dot);

                _dots.Clear();

                if (_opacityController != null)
                {
                    Destroy(_opacityController);
                    _opacityController = null;
                }

                return;
            }

            // A path needs at least two points before any dots can be placed.
            if (bakedPath == null || bakedPath.Length < 2)
                return;

            if (_opacityController == null)
            {
                _opacityController = gameObject.AddComponent<WorldMapOpacityController>();
                _opacityController.startOpacity = 0;
                _opacityController.Start();
            }

            // For example, with bakedLength 100, padding 10 and spacing 25: the usable length is
            // 80, count = floor(80/25) + 1 = 4, the span is 3 × 25 = 75, and the first dot sits at
            // (100 − 75) / 2 = 12.5. That places dots at 12.5, 37.5, 62.5 and 87.5, centred on the
            // road.
            float spacing = scene.roadDotSpacing;
            float padding = scene.roadDotPadding;
            float totalLength = bakedLength - 2 * padding;

            // Roads shorter than twice the padding get no dots.
            if (totalLength < 0)
                return;

            int count = Mathf.FloorToInt(totalLength / spacing) + 1;
            float firstDotOffset = 0.5f * (bakedLength - (count - 1) * spacing);

            if (_dots == null)
                _dots = new List<GameObject>(count);
            else if (_dots.Capacity < count)
                _dots.Capacity = count;

            float curLen = 0;
            float nextDotLen = firstDotOffset;
            Transform parent = transform;
            // The z value comes from this road's transform, not from either spot.
            float z = transform.position.z;

            //fill dots alongside the curve
            //since road are baked in local coords, add node position
            Vector3 nodePos = from.transform.position;

            // Walks the segments while accumulating length. Each dot falls inside the segment
            // whose accumulated end first reaches the dot's target length.
            for (int i = 1; i < bakedPath.Length; i++)
            {
                float sectionLen = (bakedPath[i] - bakedPath[i - 1]).magnitude;
                curLen += sectionLen;

                // Interpolates back from point i. For example, a 20-long segment ending at length
                // 50 with a dot at 37.5 gives the fraction 12.5 / 20 = 0.625, measured from the
                // end towards the start.
                while (nextDotLen <= curLen)
                {
                    //find point, place instance
                    Vector2 p = Vector2.Lerp(bakedPath[i], bakedPath[i - 1], (curLen - nextDotLen) / sectionLen);

                    var dot = Instantiate(scene.roadDotPrototype, new Vector3(nodePos.x + p.x, nodePos.y + p.y, z), Quaternion.identity);
                    dot.transform.parent = parent;
                    _dots.Add(dot);

                    PPSprite s = dot.GetComponent<PPSprite>();
                    if (s != null)
                        s.opacityController = _opacityController;

                    // Placement stops once the computed number of dots exists, even if the float
                    // sums would allow another one.
                    count--;
                    if (count <= 0)
                        break;
                    nextDotLen += spacing;
                }

                if (count <= 0)
                    break;
            }

            _opacityController.opacity = 1;
            return;
        }

        /// <summary>
        /// Caches the path and its length as the sum of segment lengths. It must be called again
        /// after moving either spot or editing the midpoints, because MakePath reads their current
        /// positions.
        /// </summary>
        public void BakePath()
        {
            bakedPath = MakePath().ToArray();
            bakedLength = 0;
            for (int i = 1; i < bakedPath.Length; i++)
                bakedLength += (bakedPath[i] - bakedPath[i - 1]).magnitude;
        }

        /// <summary>
        /// The throwaway bezier machinery.
        /// </summary>
        private class Curve
        {
            /// <summary>
            /// Largest allowed chord between successive sampled points. Split halves a parameter
            /// range until both halves' chords are at most this long.
            /// </summary>
            public const float MinSplitSegment = 10;

            /*
             * param = (1 - t)³ * ancor1 + 3t(1 - t)² * ctrl1 + 3t²(1 - t) * ctrl2 + t³ * anchor2
             */

            public Vector2 a;
            public Vector2 b;
            public Vector2 c;
            public Vector2 d;

            /// <summary>
            /// Evaluates the cubic Bezier with a and d as ends and b and c as controls. For
            /// example, t = 0.5 gives (a + 3b + 3c + d) / 8.
            /// </summary>
            public Vector2 GetPoint(float t)
            {
                var iT = 1 - t;
                var sqT = t * t;
                var sqI = iT * iT;

                return sqI * iT * a + 3 * sqI * t * b + 3 * iT * sqT * c + sqT * t * d;
            }

            /// <summary>
            /// Appends points for the range (from, to] in order, left half first, and never re-adds
            /// the start point, which must already be in the list. A half whose chord exceeds
            /// MinSplitSegment is split again.
            /// </summary>
            public void Split(float from, float to, List<Vector2> points)
            {
                float mid = 0.5f * (from + to);

                var pFrom = GetPoint(from);
                var pMid = GetPoint(mid);
                var pTo = GetPoint(to);

                if ((pMid - pFrom).sqrMagnitude <= MinSplitSegment * MinSplitSegment)
                    points.Add(pMid);
                else
                    Split(from, mid, points);

                if ((pTo - pMid).sqrMagnitude <= MinSplitSegment * MinSplitSegment)
                    points.Add(pTo);
                else
                    Split(mid, to, points);
            }
        }
        /// <summary>
        /// The start is forced to (0,0) and the end is to's position minus from's, so the path is
        /// relative to the from spot.
        /// </summary>
        public List<Vector2> MakePath()
        {
            //calc from node position
            Vector2 aPoint = from.transform.position;
            Vector2 bPoint = (Vector2)to.transform.position - aPoint;

            //from this point, everything in local space
            aPoint = Vector2.zero;

            List<Vector2> points = new List<Vector2>();

            points.Add(aPoint);

            // Straight roads consist of just the start and end points.
            if (!isBezier)
            {
                points.Add(bPoint);
                return points;
            }

            // A missing midpoint array becomes an empty one, which gives a single Bezier piece
            // from start to end.
            if (midpoints == null)
            {
                midpoints = new RoadBezierMidpoint[0];
            }

            Curve c;

            // With n midpoints there are n + 1 pieces. The handle entering a midpoint is offset +
            // tangent and the handle leaving it is offset − tangent, so both handles lie on one
            // line through the midpoint.
            for (int i = 0; i <= midpoints.Length; i++)
            {
                c = new Curve();

                if (i == 0)
                {
                    c.a = Vector2.zero;
                    c.b = this.a;
                }
                else
                {
                    c.a = midpoints[i - 1].offset;
                    c.b = c.a - midpoints[i - 1].tangent;
                }

                if (i < midpoints.Length)
                {
                    c.d = midpoints[i].offset;
                    c.c = c.d + midpoints[i].tangent;
                }
                else
                {
                    // Because aPoint is zero here, this equals bPoint.
                    c.d = bPoint - aPoint;
                    c.c = c.d + this.b;
                }

                c.Split(0, 1, points);
            }

            return points;
        }
    }

    /// <summary>
    /// Координаты одной регулирующей точки бежье-дороги.
    /// </summary>
    [System.Serializable]
    public class RoadBezierMidpoint
    {
        /// <summary>
        /// Координаты точки.
        /// </summary>
        public Vector2 offset;

        /// <summary>
        /// Направление касательной в точке.
        /// </summary>
        public Vector2 tangent;
    }
}
