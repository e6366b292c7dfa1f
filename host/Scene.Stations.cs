using UnityEngine;

// The player and the stations: furnace, anvil with its work stand and hammer, the relic vending
// machine, the relic shelf, the weapon rack and the room's text fields. Every anchor's front (-z
// locally) faces the room, so stations are laid out with their faces at negative local z.
public static partial class ForgeScene
{
    static partial void BuildStations(SceneContext c)
    {
        var room = c.Room;

        // Player: body on the floor at the spawn, camera at eye height, carried swords under the camera.
        var player = new GameObject("Player");
        player.transform.SetPositionAndRotation(c.Spawn.position, c.Spawn.rotation);
        var controller = player.AddComponent<CharacterController>();
        controller.height = 1.8f; controller.radius = .3f; controller.center = new Vector3(0, .9f, 0);
        var eye = SceneContext.Empty("Player view", player.transform, Vector3.zero);
        room.view = eye.gameObject.AddComponent<Camera>();
        room.player = player.AddComponent<ForgeFirstPerson>();
        eye.localPosition = new Vector3(0, room.player.eyeHeight, 0);
        room.carrySocket = SceneContext.Empty("Carry socket", eye, new Vector3(.28f, -.3f, .55f), Quaternion.Euler(55, 0, -8));

        // Furnace: the sword enters blade first (its up axis) through the mouth.
        var furnace = StationTarget("Furnace", c.Furnace, new Vector3(0, .75f, .1f), new Vector3(1.3f, 1.5f, 1.1f));
        furnace.AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.Furnace;
        room.furnaceMouth = SceneContext.Empty("Furnace mouth", c.Furnace, new Vector3(0, .95f, -.6f), Quaternion.Euler(90, 0, 0));
        room.furnaceInside = SceneContext.Empty("Furnace inside", c.Furnace, new Vector3(0, .95f, .05f), Quaternion.Euler(90, 0, 0));

        // Anvil: the sword lies flat with its blade along +x; the hammer hangs off the anvil area,
        // whose transform is the space the room poses the hammer in.
        var anvil = StationTarget("Anvil", c.Anvil, new Vector3(0, .41f, 0), new Vector3(.8f, .82f, .36f));
        anvil.AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.Anvil;
        room.anvilSocket = SceneContext.Empty("Anvil socket", c.Anvil, new Vector3(-.35f, .83f, 0), Quaternion.LookRotation(Vector3.up, Vector3.right));
        room.strikeContact = SceneContext.Empty("Strike contact", c.Anvil, new Vector3(.1f, .85f, 0));
        room.workStand = SceneContext.Empty("Work stand", c.Anvil, new Vector3(0, 0, -.85f));
        room.hammerReady = SceneContext.Empty("Hammer ready", c.Anvil, new Vector3(.45f, 1.15f, -.1f), Quaternion.Euler(0, 0, 30));
        room.hammerPark = SceneContext.Empty("Hammer park", c.Anvil, new Vector3(.62f, .62f, .1f), Quaternion.Euler(0, 0, 90));
        room.hammer = SceneContext.Empty("Hammer", c.Anvil, room.hammerPark.localPosition, room.hammerPark.localRotation);
        StationModel("Hammer handle", room.hammer, new Vector3(0, .15f, 0), new Vector3(.035f, .32f, .035f));
        StationModel("Hammer head", room.hammer, new Vector3(0, .28f, 0), new Vector3(.36f, .09f, .09f));
        room.valueText = SceneContext.Text("Value text", c.Anvil, new Vector3(-.75f, 1.25f, .3f), "");
        room.qualityText = SceneContext.Text("Quality text", c.Anvil, new Vector3(-.75f, 1.15f, .3f), "");
        room.riskText = SceneContext.Text("Risk text", c.Anvil, new Vector3(-.75f, 1.05f, .3f), "");

        // Vending machine: shop slots, reroll button and intake stand proud of the cabinet face
        // (local z -.3) so the aiming ray meets them first. Button and intake point into the machine.
        var machine = SceneContext.Empty("Vending machine", c.Vending, new Vector3(0, 1.05f, 0));
        SceneContext.Box("Vending cabinet", machine, new Vector3(0, 0, .05f), new Vector3(1.4f, 2.1f, .7f));
        var vending = machine.gameObject.AddComponent<ForgeRelicVending>();
        room.vending = vending;
        room.shopSlots = new ForgeItemSlot[3];
        for (int i = 0; i < 3; i++)
        {
            var slot = StationSlot("Shop slot " + (i + 1), machine, new Vector3(-.4f + .4f * i, .35f, -.38f), new Vector3(.34f, .34f, .12f), true, i);
            slot.caption = SceneContext.Text("Shop slot " + (i + 1) + " price", slot.transform, new Vector3(0, -.25f, -.02f), "");
            room.shopSlots[i] = slot;
        }
        var reroll = StationTarget("Reroll button", machine, new Vector3(.55f, -.15f, -.34f), new Vector3(.14f, .14f, .08f));
        reroll.AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.Reroll;
        vending.redButton = reroll.transform;
        var intake = StationTarget("Sword intake", machine, new Vector3(-.5f, -.15f, -.36f), new Vector3(.24f, .24f, .12f));
        intake.AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.SwordDeposit;
        vending.intake = intake.transform;
        room.walletText = SceneContext.Text("Wallet text", machine, new Vector3(0, 1.2f, -.3f), "");

        // Relic shelf: two rows of four desk slots in front of a back panel.
        var shelf = SceneContext.Empty("Relic shelf", c.Shelf, new Vector3(0, 1.1f, 0));
        SceneContext.Box("Relic shelf back", shelf, new Vector3(0, .2f, .2f), new Vector3(2.1f, 1.1f, .06f));
        SceneContext.Box("Relic shelf upper board", shelf, new Vector3(0, .23f, .02f), new Vector3(2.1f, .04f, .34f));
        SceneContext.Box("Relic shelf lower board", shelf, new Vector3(0, -.27f, .02f), new Vector3(2.1f, .04f, .34f));
        room.deskSlots = new ForgeItemSlot[8];
        for (int i = 0; i < 8; i++)
            room.deskSlots[i] = StationSlot("Shelf slot " + (i + 1), shelf, new Vector3(-.75f + .5f * (i % 4), i < 4 ? .45f : -.05f, -.02f), new Vector3(.4f, .4f, .3f), false, i);
        room.deskText = SceneContext.Text("Desk text", shelf, new Vector3(0, .8f, -.05f), "");

        // Weapon rack: four hooks; a racked sword hangs blade up from its socket.
        SceneContext.Box("Weapon rack board", c.Rack, new Vector3(0, 1.1f, .25f), new Vector3(2.2f, 1.5f, .06f));
        room.rackSlots = new ForgeWeaponRackSlot[4];
        for (int i = 0; i < 4; i++)
        {
            string name = "Rack slot " + (i + 1);
            var slot = StationTarget(name, c.Rack, new Vector3(-.75f + .5f * i, 1.1f, 0), new Vector3(.36f, 1.3f, .3f), true).AddComponent<ForgeWeaponRackSlot>();
            slot.socket = SceneContext.Empty(name + " socket", slot.transform, new Vector3(0, -.45f, 0));
            StationModel(name + " hook", slot.transform, new Vector3(0, -.5f, .12f), new Vector3(.05f, .05f, .2f));
            slot.label = SceneContext.Text(name + " label", slot.transform, new Vector3(0, -.62f, -.16f), "", .012f);
            room.rackSlots[i] = slot;
        }

        // The quota ledger and the window notice hang on the north wall beside the tribute window.
        room.ledgerText = SceneContext.Text("Ledger text", c.Window, new Vector3(-1.6f, 2.4f, .85f), "", .03f);
        room.windowText = SceneContext.Text("Window text", c.Window, new Vector3(0, 2.75f, .85f), "", .03f);
    }

    // An aimable object: a box collider of this size on an unscaled transform (so swords parented
    // beneath keep their scale), with a blank model of the same size.
    static GameObject StationTarget(string name, Transform parent, Vector3 localPosition, Vector3 size, bool trigger = false)
    {
        var target = SceneContext.Empty(name, parent, localPosition).gameObject;
        var box = target.AddComponent<BoxCollider>();
        box.size = size; box.isTrigger = trigger;
        if (!trigger) StationModel(name + " model", target.transform, Vector3.zero, size);
        return target;
    }

    // Blank geometry that the aiming ray and the physics ignore.
    static GameObject StationModel(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        var model = SceneContext.Box(name, parent, localPosition, size);
        model.GetComponent<Collider>().enabled = false;
        return model;
    }

    static ForgeItemSlot StationSlot(string name, Transform parent, Vector3 localPosition, Vector3 size, bool shop, int index)
    {
        var slot = StationTarget(name, parent, localPosition, size, true).AddComponent<ForgeItemSlot>();
        slot.shop = shop; slot.index = index;
        slot.itemVisual = StationModel(name + " relic model", slot.transform, new Vector3(0, shop ? 0 : -.08f, 0), Vector3.one * (shop ? .16f : .14f));
        slot.itemVisual.SetActive(false);
        slot.label = SceneContext.Text(name + " relic", slot.transform, new Vector3(0, shop ? .24f : .15f, -.1f), "", .012f);
        return slot;
    }
}
