/*
 * Base class for things a shot can detonate. Each enabled instance sits in the static Active list,
 * and three searches run over it. FindOnRay returns the nearest visible core along a ray. AllOnRay
 * returns every core on a ray, ignoring walls. FindNear returns the visible core closest to a
 * point among those within range of a shooter. Subclasses supply Targetable and Detonate, and may
 * change Center and HitRadius.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    public abstract class V1Explosive : MonoBehaviour
    {
        public static readonly List<V1Explosive> Active = new List<V1Explosive>();

        public enum Hit
        {
            Revolver,
            Coin,
            Railcannon,
        }

        /// <summary>
        /// Keeps Active matched to enabled components, so overrides must call the base methods.
        /// </summary>
        protected virtual void OnEnable() => Active.Add(this);
        protected virtual void OnDisable() => Active.Remove(this);

        public abstract bool Targetable { get; }
        public virtual Vector3 Center => transform.position;
        public virtual float HitRadius => 1.2f;

        public abstract void Detonate(GameObject attacker, Hit hit);

        /// <summary>
        /// The core's centre is projected onto the ray. It counts if it lies ahead, within the
        /// current best distance and within HitRadius of the axis. For example, 10 along and 1 off
        /// a 1.2 radius passes, since 1 &lt; 1.44. bestDistance shrinks with each pick, so later
        /// picks must be nearer. A wall between the ray origin and the core rules it out.
        /// </summary>
        public static V1Explosive FindOnRay(Ray ray, float maxDistance)
        {
            V1Explosive best = null;
            float bestDistance = maxDistance;
            Vector3 dir = ray.direction.normalized;

            foreach (V1Explosive core in Active)
            {
                if (!core || !core.Targetable)
                    continue;
                Vector3 toCore = core.Center - ray.origin;
                float along = Vector3.Dot(toCore, dir);
                if (along < 0f || along > bestDistance)
                    continue;
                if ((toCore - dir * along).sqrMagnitude > core.HitRadius * core.HitRadius)
                    continue;
                if (Physics.Linecast(ray.origin, core.Center, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    continue;
                best = core;
                bestDistance = along;
            }
            return best;
        }

        /// <summary>
        /// Runs the same projection test as FindOnRay but does no wall check, so the caller must
        /// clip maxDistance itself.
        /// </summary>
        public static List<V1Explosive> AllOnRay(Ray ray, float maxDistance)
        {
            List<V1Explosive> found = new List<V1Explosive>();
            Vector3 dir = ray.direction.normalized;
            foreach (V1Explosive core in Active)
            {
                if (!core || !core.Targetable)
                    continue;
                Vector3 toCore = core.Center - ray.origin;
                float along = Vector3.Dot(toCore, dir);
                if (along >= 0f && along <= maxDistance && (toCore - dir * along).sqrMagnitude <= core.HitRadius * core.HitRadius)
                    found.Add(core);
            }
            return found;
        }

        /// <summary>
        /// Range is measured from shooter, while ranking and line of sight use from.
        /// </summary>
        public static V1Explosive FindNear(Vector3 from, Vector3 shooter, float range)
        {
            V1Explosive found = null;
            float best = float.MaxValue;
            foreach (V1Explosive core in Active)
            {
                if (!core || !core.Targetable || Vector3.Distance(shooter, core.Center) > range)
                    continue;
                float distance = Vector3.Distance(from, core.Center);
                if (distance >= best)
                    continue;
                if (Physics.Linecast(from, core.Center, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    continue;
                found = core;
                best = distance;
            }
            return found;
        }
    }
}
