/*
 * Replaces the stock ragdoll of a character whose model holds a V1ModelAnimatorSync rig with a
 * physics ragdoll built from the rig's own bones. Init hooks RagdollController.BeginRagdoll, and
 * the hook lets the stock ragdoll start, stills its bones, then calls Begin, which walks Parts and
 * gives each bone found by FindDeep a rigidbody, capsule and joint. Parts lists each parent before
 * its children, since a joint only links to a parent that already has a rigidbody.
 */
using RoR2;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Builds a ragdoll for the character's rig when its RagdollController begins ragdolling:
    /// the rig's animation stops, and each listed bone gets a rigidbody and a capsule spanning
    /// to the next joint, linked to its parent bone by a CharacterJoint.
    /// </summary>
    public static class V1Ragdoll
    {
        public static void Init()
        {
            // Init has to run before a character dies, or that death's BeginRagdoll runs without
            // this hook.
            On.RoR2.RagdollController.BeginRagdoll += RagdollController_BeginRagdoll;
        }

        static void RagdollController_BeginRagdoll(On.RoR2.RagdollController.orig_BeginRagdoll orig, RagdollController self, Vector3 force)
        {
            // The stock ragdoll runs first; a character without the rig returns below and keeps it
            // unchanged.
            orig(self, force);
            var rig = self ? self.GetComponentInChildren<V1ModelAnimatorSync>(true) : null;
            if (!rig)
                return;
            // Switch off the stock ragdoll bones so only the rig's own ragdoll falls.
            if (self.bones != null)
            {
                foreach (var stockBone in self.bones)
                {
                    if (!stockBone)
                        continue;
                    // Disabled colliders and kinematic bodies leave the stock bones inert, so they
                    // neither fall nor collide with the new capsules.
                    foreach (var collider in stockBone.GetComponents<Collider>())
                        collider.enabled = false;
                    var stockBody = stockBone.GetComponent<Rigidbody>();
                    if (stockBody)
                        stockBody.isKinematic = true;
                }
            }
            Begin(rig, force);
        }

        static void Begin(V1ModelAnimatorSync rig, Vector3 force)
        {
            var animator = rig.GetComponentInChildren<Animator>(true);
            if (animator)
                animator.enabled = false;
            // Both the Animator and the rig sync are switched off before bodies are added, so
            // nothing keeps posing the bones the physics now moves.
            rig.enabled = false;
            var ragdollLayer = LayerIndex.ragdoll.intVal;
            Transform chest = null;
            foreach (var part in Parts)
            {
                var bone = FindDeep(rig.transform, part.Bone);
                var lengthTo = FindDeep(rig.transform, part.LengthTo);
                if (!bone || !lengthTo)
                    continue;
                if (part.Bone == "spine.003")
                    chest = bone;
                bone.gameObject.layer = ragdollLayer;
                var body = bone.gameObject.AddComponent<Rigidbody>();
                body.mass = part.Mass;
                body.drag = 0.1f;
                body.angularDrag = 0.5f;
                body.interpolation = RigidbodyInterpolation.Interpolate;
                // The same force vector becomes the starting velocity of every bone, so the whole
                // body is flung as one.
                body.velocity = force;
                // tip is the next joint in this bone's local space; the capsule runs from the
                // bone's origin to it.
                var tip = bone.InverseTransformPoint(lengthTo.position);
                var length = tip.magnitude;
                var capsule = bone.gameObject.AddComponent<CapsuleCollider>();
                // Capsule axis along the longest component: X=0, Y=1, Z=2.
                var span = new Vector3(Mathf.Abs(tip.x), Mathf.Abs(tip.y), Mathf.Abs(tip.z));
                // Example: tip (0.02, 0.4, -0.05) gives span (0.02, 0.4, 0.05), so the capsule
                // lies along Y; ties favour X, then Y.
                capsule.direction = span.x >= span.y && span.x >= span.z ? 0 : span.y >= span.z ? 1 : 2;
                capsule.center = tip * 0.5f;
                // Radius is a fraction of the bone length: a 0.4-long forearm at 0.25 gets radius
                // 0.1 and height 0.5, since height adds one radius to the length. The 0.01 floor
                // keeps a zero-length bone from getting a zero radius.
                capsule.radius = Mathf.Max(0.01f, length * part.Radius);
                capsule.height = length + capsule.radius;
                if (part.Parent != null)
                {
                    var parent = FindDeep(rig.transform, part.Parent);
                    var parentBody = parent ? parent.GetComponent<Rigidbody>() : null;
                    // A parent bone that was not found has no rigidbody, so its child gets no
                    // joint and falls loose.
                    if (parentBody)
                    {
                        var joint = bone.gameObject.AddComponent<CharacterJoint>();
                        joint.connectedBody = parentBody;
                        joint.enableProjection = true;
                        joint.lowTwistLimit = new SoftJointLimit { limit = -25f };
                        joint.highTwistLimit = new SoftJointLimit { limit = 25f };
                        joint.swing1Limit = new SoftJointLimit { limit = 40f };
                        joint.swing2Limit = new SoftJointLimit { limit = 40f };
                    }
                }
            }
            // Pivot the camera on the falling chest.
            var model = rig.GetComponentInParent<CharacterModel>();
            var cameraTargetParams = model && model.body ? model.body.GetComponent<CameraTargetParams>() : null;
            if (cameraTargetParams && chest)
                cameraTargetParams.cameraPivotTransform = chest;
        }

        /// <summary>
        /// Returns the first transform under root, root itself and inactive ones included, whose
        /// name matches exactly, or null if none does.
        /// </summary>
        static Transform FindDeep(Transform root, string name)
        {
            foreach (var transform in root.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == name)
                    return transform;
            }
            return null;
        }

        readonly struct Part
        {
            /// <summary>
            /// Parent is null for the root spine, which gets no joint; LengthTo names the bone the
            /// capsule reaches, and Radius scales with that length.
            /// </summary>
            public readonly string Bone;
            public readonly string Parent;
            public readonly string LengthTo;
            public readonly float Radius;
            public readonly float Mass;

            public Part(string bone, string parent, string lengthTo, float radius, float mass)
            {
                Bone = bone;
                Parent = parent;
                LengthTo = lengthTo;
                Radius = radius;
                Mass = mass;
            }
        }

        static readonly Part[] Parts =
        {
            new Part("spine", null, "spine.003", 0.45f, 12f),
            new Part("spine.003", "spine", "spine.005", 0.5f, 10f),
            new Part("spine.005", "spine.003", "spine.006", 0.9f, 4f),
            new Part("upper_arm.L", "spine.003", "forearm.L", 0.25f, 3f),
            new Part("forearm.L", "upper_arm.L", "hand.L", 0.25f, 2f),
            new Part("upper_arm.R", "spine.003", "forearm.R", 0.25f, 3f),
            new Part("forearm.R", "upper_arm.R", "hand.R", 0.25f, 2f),
            new Part("thigh.L", "spine", "shin.L", 0.22f, 5f),
            new Part("shin.L", "thigh.L", "foot.L", 0.2f, 4f),
            new Part("thigh.R", "spine", "shin.R", 0.22f, 5f),
            new Part("shin.R", "thigh.R", "foot.R", 0.2f, 4f)
        };
    }
}
