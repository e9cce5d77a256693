// Stand-in for the game (RoR2): the run, the stage, the scene and the teleporter; none is under way by default, so each instance is null.
using System;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }

    public class DifficultyDef
    {
        public readonly float scalingValue;
        public readonly string nameToken;

        public DifficultyDef(float scalingValue, string nameToken)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
        }
    }

    public static class DifficultyCatalog
    {
        private static readonly DifficultyDef[] Defs =
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME"),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME"),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME")
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) =>
            difficultyIndex >= 0 && (int)difficultyIndex < Defs.Length ? Defs[(int)difficultyIndex] : null;
    }

    public class Run : NetworkBehaviour
    {
        public struct FixedTimeStamp
        {
            public readonly float t;

            public FixedTimeStamp(float t) { this.t = t; }
            public static FixedTimeStamp now => new FixedTimeStamp(instance ? instance.fixedTime : 0f);
        }

        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;

        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public float fixedTime;

        /// <summary>
        /// Only time and difficulty count here, while the game's coefficient also grows with player
        /// count and cleared stages. On Normal (scaling 2) at fixedTime 600 it gives 1 + 0.0506 × 2
        /// × 600 / 60 = 2.012.
        /// </summary>
        public float difficultyCoefficient => 1f + 0.0506f * DifficultyCatalog.GetDifficultyDef(selectedDifficulty).scalingValue * fixedTime / 60f;

        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * Mathf.Pow(difficultyCoefficient, 1.25f));

        private void OnEnable()
        {
            instance = this;
            onRunStartGlobal?.Invoke(this);
        }

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        private void FixedUpdate() => fixedTime += Time.fixedDeltaTime;
    }

    public class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onStageStartGlobal;

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }
        private void Start() => onStageStartGlobal?.Invoke(this);
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }
        public NodeGraph groundNodes;

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }
    }

    public class TeleporterInteraction : NetworkBehaviour
    {
        public static TeleporterInteraction instance { get; private set; }
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal;

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }
    }
}
