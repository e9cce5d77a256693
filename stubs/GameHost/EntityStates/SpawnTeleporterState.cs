// Stand-in for the game (RoR2, EntityStates): the spawn state a survivor's body machine starts in; here it hands over to the main state on its first tick.
namespace EntityStates
{
    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority) outer.SetNextStateToMain();
        }
    }
}
