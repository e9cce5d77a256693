// Stand-in for the game (RoR2): BullseyeSearch finds the hurt boxes of living bodies in a cone, by team and distance, sorted as asked (no line-of-sight test here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float minAngleFilter;
        public float maxAngleFilter = 360f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public SortMode sortMode = SortMode.Distance;

        private List<HurtBox> _candidates = new List<HurtBox>();

        /// <summary>
        /// Takes one candidate per living body, the main hurt box of its model's HurtBoxGroup,
        /// where the game scans its list of bullseye hurt boxes.
        /// </summary>
        public void RefreshCandidates()
        {
            _candidates = new List<HurtBox>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                HurtBoxGroup group = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
                HurtBox hurtBox = group ? group.mainHurtBox : null;
                if (!hurtBox || !teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 to = hurtBox.transform.position - searchOrigin;
                float distance = to.magnitude;
                if (distance < minDistanceFilter || distance > maxDistanceFilter) continue;
                float angle = distance > 0f ? Vector3.Angle(searchDirection, to) : 0f;
                if (angle < minAngleFilter || angle > maxAngleFilter) continue;
                _candidates.Add(hurtBox);
            }
            if (sortMode == SortMode.Distance)
                _candidates = _candidates.OrderBy(h => (h.transform.position - searchOrigin).sqrMagnitude).ToList();
            else if (sortMode == SortMode.Angle)
                _candidates = _candidates.OrderBy(h => Vector3.Angle(searchDirection, h.transform.position - searchOrigin)).ToList();
            else if (sortMode == SortMode.DistanceAndAngle)
                _candidates = _candidates.OrderBy(h => (h.transform.position - searchOrigin).magnitude * Vector3.Angle(searchDirection, h.transform.position - searchOrigin)).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) =>
            _candidates.RemoveAll(h => h.healthComponent && h.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => _candidates;
    }
}
