// Stand-in for the game (RoR2, EntityStates): a state type as a skill or state machine stores it, instantiated on demand.
using System;

namespace EntityStates
{
    public struct SerializableEntityStateType
    {
        private Type _stateType;

        public SerializableEntityStateType(Type stateType) { _stateType = stateType; }
        public SerializableEntityStateType(string typeName) { _stateType = Type.GetType(typeName); }

        public Type stateType
        {
            get => _stateType;
            set => _stateType = value;
        }
        public string typeName => _stateType?.AssemblyQualifiedName ?? "";

        internal EntityState Instantiate() => _stateType != null ? (EntityState)Activator.CreateInstance(_stateType) : null;
    }
}
