// Stand-in for the game (RoR2): the camera parameters a body asks for, their overrides and aim requests.
using System;
using System.Collections.Generic;
using HG.BlendableTypes;
using UnityEngine;

namespace RoR2
{
    public struct CharacterCameraParamsData
    {
        public BlendableFloat minPitch;
        public BlendableFloat maxPitch;
        public BlendableFloat wallCushion;
        public BlendableFloat pivotVerticalOffset;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat fov;
        public BlendableBool isFirstPerson;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, FirstPerson }

        public class AimRequest : IDisposable
        {
            public readonly AimType aimType;
            private readonly Action<AimRequest> _disposeCallback;

            public AimRequest(AimType type, Action<AimRequest> onDispose)
            {
                aimType = type;
                _disposeCallback = onDispose;
            }

            public void Dispose() => _disposeCallback?.Invoke(this);
        }

        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public class CameraParamsOverride
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            public CameraParamsOverride target;
            public bool isValid => target != null;
        }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public bool dontRaycastToPivot;

        private readonly List<CameraParamsOverride> _overrides = new List<CameraParamsOverride>();

        /// <summary>
        /// Only stores the override and ignores transitionDuration; nothing here reads the list,
        /// where the game blends the override's data into the camera over that duration.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var target = new CameraParamsOverride { cameraParamsData = request.cameraParamsData, priority = request.priority };
            _overrides.Add(target);
            return new CameraParamsOverrideHandle { target = target };
        }

        /// <summary>
        /// Removes at once, ignoring transitionDuration; the default handle returned is invalid, as
        /// in the game.
        /// </summary>
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            _overrides.Remove(handle.target);
            return default;
        }
    }

    public class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> Instances = new List<CameraRigController>();
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<CameraRigController> readOnlyInstancesList =
            new System.Collections.ObjectModel.ReadOnlyCollection<CameraRigController>(Instances);

        public Camera sceneCam;
        public GameObject target;
        public bool enableFading = true;
        public LocalUser localUserViewer;

        private void OnEnable() => Instances.Add(this);
        private void OnDisable() => Instances.Remove(this);
    }

    public class SceneCamera : MonoBehaviour
    {
        /// <summary>
        /// Never raised in this stub; the game raises them around each scene camera's culling and
        /// rendering.
        /// </summary>
        public static event Action<SceneCamera> onSceneCameraPreCull;
        public static event Action<SceneCamera> onSceneCameraPostRender;

        public CameraRigController cameraRigController => GetComponentInParent<CameraRigController>();
    }
}
