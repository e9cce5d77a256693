// Stand-in for the game (RoR2.Navigation): NodeGraph, a stage's walking graph; a stand-in graph has no nodes.
using UnityEngine;

namespace RoR2.Navigation
{
    public enum HullMask { None = 0, Golem = 2 }

    [System.Flags]
    public enum NodeFlags : byte { None = 0, NoChestSpawn = 8 }

    public class NodeGraph : ScriptableObject
    {
        public struct NodeIndex
        {
        }

        public NodeIndex[] FindNodesInRangeWithFlagConditions(Vector3 position, float minRange, float maxRange, HullMask hullMask,
            NodeFlags requiredFlags, NodeFlags forbiddenFlags, bool preventOverhead) => new NodeIndex[0];

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            position = Vector3.zero;
            return false;
        }
    }
}
