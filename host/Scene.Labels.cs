using UnityEngine;

// The room's fixed Korean captions, which ForgeSceneLocalization finds by their text and relabels in the player's
// language (the ticket paper's title and legend and the anvil board's outcome tiles come with their areas).
public static partial class ForgeScene
{
    static partial void BuildLabels(SceneContext c)
    {
        SceneContext.Text("Risk note", c.Boards, new Vector3(0, 2.05f, 0), "강화 위험은 모루 확률에 반영", .01f);
        SceneContext.Text("Required value caption", c.Window, new Vector3(.85f, 2.5f, .85f), "검 요구가치", .02f);
        SceneContext.Text("Offered value caption", c.Window, new Vector3(.85f, 2.35f, .85f), "올려놓은 가치", .02f);
        SceneContext.Text("Tribute value caption", c.Window, new Vector3(0, 1.9f, .5f), "상납 가치", .02f);
        SceneContext.Text("Relic shop caption", c.Vending, new Vector3(0, 2.3f, -.3f), "유물 상점", .03f);
    }
}
