/*
 * The first test builds the player controller from bare GameObjects and advances time with
 * PlayerLoop.Run. It checks that BeginWork moves and turns the player onto a stand and switches to
 * the work field of view, and that EndWork brings the view back. The second test builds the scene
 * and stands the view before each station of four kinds at two distances. It then checks which
 * station the room focuses from the ray through the middle of the view.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The player controller's work-stand placement, and the room's station targeting in the host scene.
public class StationTests
{
    [Fact]
    public void BeginWorkBringsThePlayerOntoTheStandAndEndWorkStepsOff()
    {
        PlayerLoop.Reset();
        var body = new GameObject("Player");
        body.transform.position = new Vector3(0, 0, -3);
        // The CharacterController is added before ForgeFirstPerson, and the camera is made a child
        // so that its local height can be set to the eye height.
        body.AddComponent<CharacterController>();
        var view = new GameObject("Player view").AddComponent<Camera>();
        view.transform.SetParent(body.transform, false);
        var player = body.AddComponent<ForgeFirstPerson>();
        view.transform.localPosition = new Vector3(0, player.eyeHeight, 0);
        var stand = new GameObject("Work stand").transform;
        // The stand sits about 2.2 units from the start at z −3, turned 20° about the vertical.
        stand.SetPositionAndRotation(new Vector3(.4f, 0, -.85f), Quaternion.Euler(0, 20, 0));

        player.actionLocked = true;                       // the room locks input before BeginWork
        player.BeginWork(stand);
        // After 0.6 seconds the player must be within 0.16 of the stand, facing 20°, at the work
        // field of view.
        PlayerLoop.Run(.6f);
        Assert.True(player.working);
        Assert.True(Vector3.Distance(player.transform.position, stand.position) <= .16f);
        Assert.Equal(20f, player.transform.eulerAngles.y, 1);
        Assert.Equal(player.workFieldOfView, view.fieldOfView, 1);

        player.EndWork();
        PlayerLoop.Run(.6f);
        Assert.False(player.working);
        // The view returns to 60, Unity's default camera field of view, at eye height.
        Assert.Equal(60f, view.fieldOfView, 1);
        Assert.Equal(player.eyeHeight, view.transform.localPosition.y, 2);
    }

    [Fact]
    public void TheRoomTargetsTheStationInFrontOfTheViewWithinReach()
    {
        PlayerLoop.Reset();
        ForgeRoom room = null;
        // The scene builder is registered with SceneManager, and the lambda stores the built room
        // in the local variable.
        SceneManager.RegisterScene(() => room = ForgeScene.Build());
        var kinds = new[] { ForgeInteractable.Kind.Furnace, ForgeInteractable.Kind.Anvil,
            ForgeInteractable.Kind.Reroll, ForgeInteractable.Kind.SwordDeposit };
        int visited = 0;
        foreach (var station in Object.FindObjectsByType<ForgeInteractable>(FindObjectsSortMode.None))
        {
            // Stations of other kinds are skipped, and visited counts the rest, so a missing kind
            // fails the final count.
            if (System.Array.IndexOf(kinds, station.kind) < 0) continue;
            Aim(room, station.transform, 1.5f);
            Assert.Same(station, room.FocusedStation);
            Aim(room, station.transform, 3.6f);           // beyond Reach
            Assert.Null(room.FocusedStation);
            visited++;
        }
        Assert.Equal(kinds.Length, visited);
    }

    // Stands the player in front of the target (its area's front, toward the room) and looks at it.
    static void Aim(ForgeRoom room, Transform target, float distance)
    {
        // The parent's backward direction, flattened onto the ground plane, is where the eye
        // stands, so the view always faces the station from the room side.
        var front = Vector3.ProjectOnPlane(-target.parent.forward, Vector3.up).normalized;
        var eye = target.position + front * distance;
        // The height is replaced by the eye height, so the look direction tilts as needed to reach
        // the target.
        eye.y = room.player.eyeHeight;
        room.player.AdoptViewPose(eye, Quaternion.LookRotation(target.position - eye));
        // Focus is refreshed from the ray through the viewport center (0.5, 0.5), the same point
        // the player aims with.
        room.RefreshInteractionTarget(room.view.ViewportPointToRay(new Vector3(.5f, .5f, 0)));
    }
}
