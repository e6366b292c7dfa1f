using UnityEngine;

// The tribute side of the room: the window counter with its rests and gate, the hatch, the bell, the dragon
// behind the window (body, living eye, tail death), the merchant's stall, the tribute meter and warning marks,
// and the boards beside the anvil (ticket paper and calendar). Fronts face the room (-z locally).
public static partial class ForgeScene
{
    static partial void BuildDragon(SceneContext c)
    {
        var room = c.Room;

        // Tribute window: the counter the player offers at; rests lie on its top, the gate's bars stand behind.
        StationTarget("Tribute window", c.Window, new Vector3(0, .475f, 0), new Vector3(2.4f, .95f, 1.3f))
            .AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.Window;
        room.tributeRestSlots = new Transform[6];
        for (int i = 0; i < 6; i++)
            room.tributeRestSlots[i] = SceneContext.Empty("Tribute rest " + (i + 1), c.Window, new Vector3(-.9f + .36f * i, .98f, -.1f));
        var gateObject = SceneContext.Empty("Tribute gate", c.Window, new Vector3(0, 1.55f, .68f));
        var gate = gateObject.gameObject.AddComponent<ForgeTributeGate>();
        gate.bars = new Transform[9];
        for (int i = 0; i < 9; i++)
            gate.bars[i] = StationModel("Tribute gate bar " + (i + 1), gateObject, new Vector3(-1.2f + .3f * i, 0, 0), new Vector3(.05f, 1.2f, .05f)).transform;

        // Hatch: swords are fed out along issuePoint's forward, into the room.
        StationModel("Sword hatch", c.Hatch, new Vector3(0, 1, .3f), new Vector3(1, .6f, .5f));
        room.issuePoint = SceneContext.Empty("Hatch issue point", c.Hatch, new Vector3(0, 1, -.1f), Quaternion.Euler(0, 180, 0));
        room.shutter = StationModel("Hatch shutter", c.Hatch, new Vector3(0, 1, .04f), new Vector3(.9f, .45f, .04f)).transform;

        // Bell: the button itself dips when rung.
        StationModel("Bell post", c.Bell, new Vector3(0, .5f, 0), new Vector3(.12f, 1, .12f));
        var bell = StationTarget("Bell", c.Bell, new Vector3(0, 1.15f, 0), new Vector3(.32f, .32f, .32f));
        bell.AddComponent<ForgeInteractable>().kind = ForgeInteractable.Kind.Bell;
        room.bellButton = bell.transform;

        // The dragon: its root is the tribute layout's frame (facing +z, away from the room); the body moves.
        var dragonRoot = SceneContext.Empty("Dragon", c.Dragon, Vector3.zero);
        var dragon = dragonRoot.gameObject.AddComponent<ForgeDragonTribute>();
        dragon.room = room;
        dragon.body = SceneContext.Empty("Dragon body", dragonRoot, Vector3.zero);
        StationModel("Dragon head", dragon.body, new Vector3(0, 1.9f, 1.75f), new Vector3(1.4f, 1, .9f));
        StationModel("Dragon neck", dragon.body, new Vector3(0, 1.2f, 2.5f), new Vector3(.8f, 1.6f, .8f));
        dragon.eye = SceneContext.Empty("Dragon eye", dragon.body, new Vector3(0, 2.05f, 1.25f));
        dragon.eye.localScale = new Vector3(.36f, .2f, .05f);
        dragon.eyeSurface = StationModel("Dragon eye surface", dragon.eye, Vector3.zero, Vector3.one).transform;
        var eye = dragon.eye.gameObject.AddComponent<ForgeDragonEye>();
        eye.surface = dragon.eyeSurface;
        eye.pupil = StationModel("Dragon pupil", dragon.eye, new Vector3(0, 0, -.6f), new Vector3(.22f, .95f, .4f)).transform;
        dragon.LivingEye = eye;
        dragon.gate = gate;
        dragon.tailDeath = dragonRoot.gameObject.AddComponent<ForgeDragonTailDeath>();
        room.dragon = dragon;
        room.tributeMouth = SceneContext.Empty("Tribute mouth", dragonRoot, new Vector3(0, 1.05f, .15f));
        room.tributeEnd = SceneContext.Empty("Tribute end", dragonRoot, new Vector3(0, 1.2f, 1.1f));

        // Tribute meter and warning marks on the wall above the window.
        var meterObject = SceneContext.Empty("Tribute meter", c.Window, new Vector3(1.6f, 2.3f, .85f));
        var meter = meterObject.gameObject.AddComponent<ForgeTributeMeter>();
        meter.room = room;
        meter.requiredText = SceneContext.Text("Tribute meter required", meterObject, new Vector3(0, .2f, 0), "", .03f);
        meter.offeredText = SceneContext.Text("Tribute meter offered", meterObject, new Vector3(0, .05f, 0), "", .025f);
        StationModel("Tribute meter bar", meterObject, new Vector3(0, -.15f, 0), new Vector3(.9f, .08f, .02f));
        meter.fill = StationModel("Tribute meter fill", meterObject, new Vector3(0, -.15f, -.015f), new Vector3(.9f, .08f, .02f)).transform;
        var marksObject = SceneContext.Empty("Warning marks", c.Window, new Vector3(0, 2.5f, .85f));
        var marks = marksObject.gameObject.AddComponent<ForgeDragonWarningMarks>();
        marks.room = room;
        for (int i = 0; i < 3; i++)
            marks.faces[i] = StationModel("Warning mark " + (i + 1), marksObject, new Vector3(-.5f + .5f * i, 0, 0), new Vector3(.3f, .3f, .02f)).GetComponent<Renderer>();

        BuildMerchant(c);
        BuildTicketPaper(c);
        BuildCalendar(c);
    }

    static void BuildMerchant(SceneContext c)
    {
        var stall = SceneContext.Empty("Merchant stall", c.Merchant, Vector3.zero);
        SceneContext.Box("Merchant counter", stall, new Vector3(0, .45f, .3f), new Vector3(2.3f, .9f, .6f));
        var merchant = stall.gameObject.AddComponent<ForgeGhostMerchant>();
        merchant.room = c.Room;
        merchant.figure = StationModel("Merchant ghost", stall, new Vector3(0, 1.1f, .95f), new Vector3(.7f, 1.8f, .5f)).transform;
        // Two rows of four; the back row stands higher so the aiming ray reaches it over the front row.
        merchant.items = new ForgeMerchantItem[8];
        for (int i = 0; i < 8; i++)
        {
            string name = "Merchant item " + (i + 1);
            var item = StationTarget(name, stall, new Vector3(-.81f + .54f * (i % 4), i < 4 ? 1.05f : 1.4f, i < 4 ? .14f : .44f), new Vector3(.34f, .3f, .28f), true).AddComponent<ForgeMerchantItem>();
            item.index = i;
            item.model = StationModel(name + " goods", item.transform, Vector3.zero, Vector3.one * .18f).transform;
            item.label = SceneContext.Text(name + " label", item.transform, new Vector3(0, .2f, -.15f), "", .008f);
            merchant.items[i] = item;
        }
        c.Room.merchant = merchant;
    }

    // The ticket paper: five rows of 32 ticket places (tickets, crosses, green additions) with a total each.
    static void BuildTicketPaper(SceneContext c)
    {
        var paperObject = SceneContext.Empty("Ticket paper", c.Boards, new Vector3(0, 1.25f, 0));
        var paper = paperObject.gameObject.AddComponent<ForgeTicketPaper>();
        Mesh cube = StationModel("Ticket paper sheet", paperObject, new Vector3(0, 0, .01f), new Vector3(1, .72f, .01f)).GetComponent<MeshFilter>().sharedMesh;
        SceneContext.Text("추 첨 표", paperObject, new Vector3(-.45f, .31f, 0), "추 첨 표", .012f).fontSize = 64;
        SceneContext.Text("× 지움    + 추가", paperObject, new Vector3(.2f, .31f, 0), "× 지움    + 추가", .008f);
        paper.totals = new TextMesh[5];
        paper.tickets = new GameObject[160]; paper.crosses = new GameObject[160]; paper.additions = new GameObject[160];
        for (int row = 0; row < 5; row++)
        {
            float y = .2f - row * .1f;
            paper.totals[row] = SceneContext.Text("Ticket total " + (row + 1), paperObject, new Vector3(.44f, y, 0), "", .012f);
            for (int j = 0; j < 32; j++)
            {
                int t = row * 32 + j; var at = new Vector3(-.42f + j * .026f, y, 0);
                paper.tickets[t] = Piece("Ticket " + (t + 1), paperObject, at, new Vector3(.02f, .06f, .004f), cube);
                paper.crosses[t] = Piece("Ticket cross " + (t + 1), paperObject, at + new Vector3(0, 0, -.004f), new Vector3(.024f, .01f, .002f), cube);
                paper.crosses[t].transform.localRotation = Quaternion.Euler(0, 0, 45);
                paper.additions[t] = Piece("Ticket addition " + (t + 1), paperObject, at + new Vector3(0, 0, -.002f), new Vector3(.02f, .06f, .002f), cube);
                Piece("Green wash", paper.additions[t].transform, Vector3.zero, Vector3.one, cube);
            }
        }
        paper.summary = SceneContext.Text("Ticket summary", paperObject, new Vector3(-.42f, -.27f, 0), "", .01f);
        paper.weight = SceneContext.Text("Ticket weight", paperObject, new Vector3(.05f, -.27f, 0), "", .01f);
    }

    // The calendar: a month page of 31 date cells with crossed-off days, merchant marks and today's ring.
    static void BuildCalendar(SceneContext c)
    {
        var calendarObject = SceneContext.Empty("Calendar", c.Boards, new Vector3(1.05f, 1.35f, 0));
        var calendar = calendarObject.gameObject.AddComponent<ForgeRoundCalendar>();
        calendar.page = SceneContext.Empty("Calendar page", calendarObject, Vector3.zero);
        Mesh cube = StationModel("Calendar sheet", calendar.page, new Vector3(0, 0, .01f), new Vector3(.8f, .86f, .01f)).GetComponent<MeshFilter>().sharedMesh;
        calendar.monthLabel = SceneContext.Text("Calendar month", calendar.page, new Vector3(0, .34f, 0), "", .02f);
        for (int i = 0; i < 31; i++)
        {
            var at = new Vector3(-.3f + .1f * (i % 7), .22f - .1f * (i / 7), 0);
            calendar.cells[i] = Piece("Calendar cell " + (i + 1), calendar.page, at + new Vector3(0, 0, .003f), new Vector3(.09f, .09f, .004f), cube);
            calendar.dates[i] = SceneContext.Text("Calendar date " + (i + 1), calendar.page, at + new Vector3(0, 0, -.004f), "", .01f);
            // The pen marks are glyphs, so `world` lists a crossed day and a merchant day.
            calendar.crosses[i] = SceneContext.Text("Calendar cross " + (i + 1), calendar.page, at + new Vector3(0, 0, -.006f), "×", .03f).gameObject;
            calendar.merchantMarks[i] = SceneContext.Text("Calendar merchant mark " + (i + 1), calendar.page, at + new Vector3(.03f, .03f, -.006f), "◆", .006f).gameObject;
        }
        calendar.todayRing = Piece("Calendar today ring", calendar.page, Vector3.zero, new Vector3(.1f, .1f, .001f), cube).transform;
    }

    // Blank geometry without a collider, for the hundreds of small marks on the boards.
    static GameObject Piece(string name, Transform parent, Vector3 localPosition, Vector3 size, Mesh mesh)
    {
        var piece = SceneContext.Empty(name, parent, localPosition).gameObject;
        piece.transform.localScale = size;
        piece.AddComponent<MeshFilter>().sharedMesh = mesh;
        piece.AddComponent<MeshRenderer>();
        return piece;
    }
}
