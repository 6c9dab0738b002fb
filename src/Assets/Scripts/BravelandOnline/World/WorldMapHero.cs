/*
 * Moves the hero across the world map graph. Place snaps the hero to a node and keeps each node's
 * has-hero flag in step. Walk is a coroutine that follows the baked points of the road to a
 * neighbouring node one frame at a time, then calls Place. isMoving is true only while Walk runs.
 */
namespace BravelandOnline
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Герой на миркарте: стоит на споте и ходит по дорогам.
    /// </summary>
    public class WorldMapHero : MonoBehaviour
    {
        public float speed = 300;

        public Node node { get; private set; }
        public bool isMoving { get; private set; }

        /// <summary>
        /// Clears the flag on the node being left before setting it on the new one, so only one
        /// node carries it.
        /// </summary>
        public void Place(Node at)
        {
            if (node)
                node.SetHasHero(false);
            node = at;
            transform.position = at.transform.position;
            at.SetHasHero(true);
        }

        /// <summary>
        /// Проходит дорогу от текущего спота до соседнего.
        /// </summary>
        public IEnumerator Walk(Node to)
        {
            // Throws if the target is not a direct neighbour, because the roads lookup has no
            // entry for it.
            Road road = node.roads[to];
            isMoving = true;
            node.SetHasHero(false);
            Vector3 origin = road.from.transform.position;
            // Baked points are offsets from the road's from end, so walking from the other end
            // reads them backwards.
            bool reverse = road.from != node;
            Vector3 a = transform.position;
            // Starts at the second point because the hero already stands on the first. A segment
            // of 150 units at speed 300 takes 0.5 seconds of frames.
            for (int i = 1; i < road.bakedPath.Length; i++)
            {
                Vector2 p = road.bakedPath[reverse ? road.bakedPath.Length - 1 - i : i];
                Vector3 b = new Vector3(origin.x + p.x, origin.y + p.y, a.z);
                float time = Vector3.Distance(a, b) / speed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    transform.position = Vector3.Lerp(a, b, t / time);
                    yield return null;
                }
                a = b;
            }
            // Snaps exactly onto the node, since the last lerp frame stops short of t equal to 1.
            Place(to);
            isMoving = false;
        }
    }
}
