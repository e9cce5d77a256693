// Stand-in for the game (RoR2, EntityStates): a state type as a skill or state machine stores it, instantiated on demand.
using System;

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        private Type _stateType;

        public SerializableEntityStateType(Type stateType) { _stateType = stateType; }

        public Type stateType
        {
            get => _stateType;
        }

        internal EntityState Instantiate() => _stateType != null ? (EntityState)Activator.CreateInstance(_stateType) : null;
    }
}
