/*
 * Adds the anvil's parts to the scene being built. A board under the anvil holds one label and one
 * chance text per outcome, plus value, result and frenzy texts, all handed to a ForgeAnvilDisplay
 * kept on the room. The audio object, the furnace light and the strike sparks are then added and
 * kept on the room as well.
 */
using UnityEngine;

// The anvil's board (five outcome tiles, value, result and frenzy counter), the forge's sound, the furnace light
// and the strike sparks. The board stands behind the anvil, its text facing the work stand (-z).
public static partial class ForgeScene
{
    static readonly string[] OutcomeLabels = { "파괴", "손상", "유지", "성공", "대성공" };

    static partial void BuildAnvil(SceneContext c)
    {
        var room = c.Room;

        var board = SceneContext.Empty("Anvil board", c.Anvil, new Vector3(0, 1.12f, .32f));
        // The collider is disabled so raycasts pass through the panel and ForgeHost takes its aim
        // centre from the renderer.
        SceneContext.Box("Anvil board panel", board, new Vector3(0, .04f, .02f), new Vector3(1f, .46f, .02f)).GetComponent<Collider>().enabled = false;
        var display = board.gameObject.AddComponent<ForgeAnvilDisplay>();
        display.tiles = new ForgeAnvilTile[OutcomeLabels.Length];
        for (int i = 0; i < OutcomeLabels.Length; i++)
            display.tiles[i] = new ForgeAnvilTile
            {
                label = SceneContext.Text("Anvil tile " + (i + 1), board, Vector3.zero, OutcomeLabels[i]),
                chance = SceneContext.Text("Anvil tile " + (i + 1) + " chance", board, Vector3.zero, "", .016f),
            };
        display.valueText = SceneContext.Text("Anvil value", board, Vector3.zero, "", .022f);
        display.resultText = SceneContext.Text("Anvil result", board, Vector3.zero, "", .02f);
        display.streakText = SceneContext.Text("Anvil frenzy counter", board, Vector3.zero, "", .014f);
        room.anvilDisplay = display;

        var sound = SceneContext.Empty("Forge audio", c.Anvil, new Vector3(0, 1, 0));
        room.sound = sound.gameObject.AddComponent<ForgeAudio>();

        room.furnaceLight = SceneContext.Empty("Furnace light", c.Furnace, new Vector3(0, 1.1f, -.7f)).gameObject.AddComponent<Light>();
        room.furnaceLight.color = new Color(1f, .55f, .2f);
        room.furnaceLight.range = 6;
        room.furnaceLight.intensity = room.furnaceIntensity;

        // Placed under the anvil at strikeContact's local position, so strikeContact must be set
        // before this runs.
        room.strikeSparks = SceneContext.Empty("Strike sparks", c.Anvil, room.strikeContact.localPosition).gameObject.AddComponent<ParticleSystem>();
        // Stopped at once so that no sparks emit until something plays the system.
        room.strikeSparks.Stop();
    }
}
