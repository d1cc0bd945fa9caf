/*
 * Shows the tournament screen for a mission. On screen initialization it finds the mission's
 * UCPrivateTournament behavior and binds it through a UCTournamentVM to the PTournament movie on a
 * new Gauntlet layer. After the mission starts, it switches to a camera placed in the scene, and
 * finalization removes the layer and releases the view model.
 */
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Missions;

namespace UsefulCompanions.Tournaments.UI
{
    internal class UCMissionUITournamentView : MissionView
    {
        private UCTournamentVM dSource;
        private UCPrivateTournament logic;
        private GauntletLayer gLayer;
        private IGauntletMovie gMovie;
        private Camera cam;

        public UCMissionUITournamentView()
        {
        }

        public override void OnMissionScreenInitialize()
        {
            base.OnMissionScreenInitialize();
            logic = base.Mission.GetMissionBehavior<UCPrivateTournament>();
            gLayer = new GauntletLayer(1);
            dSource = new UCTournamentVM(logic);
            gMovie = gLayer.LoadMovie("PTournament", dSource);
            // All input is restricted while the layer is shown; finalization resets this before
            // removing the layer.
            gLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
            base.MissionScreen.AddLayer(gLayer);
        }

        public override void OnMissionScreenFinalize()
        {
            gLayer.InputRestrictions.ResetInputRestrictions();
            base.MissionScreen.RemoveLayer(gLayer);
            gMovie = null;
            gLayer = null;
            dSource.OnFinalize();
            dSource = null;
            base.OnMissionScreenFinalize();
        }

        public override void AfterStart()
        {
            // The scene must contain an entity tagged camera_instance, because its camera script
            // supplies the custom camera's parameters.
            GameEntity gameEntity = base.Mission.Scene.FindEntityWithTag("camera_instance");
            cam = Camera.CreateCamera();
            Vec3 vec = default;
            gameEntity.GetCameraParamsFromCameraScript(cam, ref vec);
            base.MissionScreen.CustomCamera = cam;
        }
    }
}
