/*
 * Prepare must run inside OnGUI before Caption, PanelHeight or Panel, because they read the styles
 * and the scale it caches. Caption wraps one centred text in a dark card. PanelHeight measures the
 * title, detail and prompt blocks by the same rules Panel draws them with, so a caller can size
 * the panel's rect first and then draw into it.
 */
using UnityEngine;

// The readable IMGUI cards the room draws: centred captions and the info panel, sized from a
// 1920×1080 reference so they stay legible at any resolution.
public static class ForgeReadableUI
{
    private const float Padding=14,Gap=6;
    private static GUIStyle caption,titleStyle,detailStyle,promptStyle;
    private static Font styledFont;
    private static float styledScale=-1;
    private static readonly Color Card=new Color(.035f,.029f,.02f,.86f);
    private static readonly Color Ink=new Color(.94f,.88f,.72f);

    // Never below .6, so small windows keep a readable text size.
    public static float Scale=>Mathf.Max(.6f,Mathf.Min(Screen.width/1920f,Screen.height/1080f));

    // Rebuilds the styles only when the font or the scale changed.
    public static void Prepare(Font font)
    {
        // A 1280×720 window gives a scale of about 0.667, so captions are 16 px; 800×600 gives
        // 0.417, which is raised to 0.6.
        float scale=Scale;
        if(caption!=null&&font==styledFont&&scale==styledScale)return;
        styledFont=font;styledScale=scale;
        // No padding, so the card's own pad alone places the text; the other styles copy this one
        // and change size, alignment and colour.
        caption=new GUIStyle(GUI.skin.label){font=font,fontSize=Mathf.RoundToInt(24*scale),alignment=TextAnchor.MiddleCenter,wordWrap=true,richText=true,padding=new RectOffset()};
        caption.normal.textColor=Ink;
        titleStyle=new GUIStyle(caption){fontSize=Mathf.RoundToInt(26*scale),alignment=TextAnchor.UpperLeft,fontStyle=FontStyle.Bold};
        detailStyle=new GUIStyle(caption){fontSize=Mathf.RoundToInt(20*scale),alignment=TextAnchor.UpperLeft};
        detailStyle.normal.textColor=new Color(.84f,.8f,.7f);
        promptStyle=new GUIStyle(caption){fontSize=Mathf.RoundToInt(20*scale),alignment=TextAnchor.UpperLeft};
        promptStyle.normal.textColor=new Color(.82f,.66f,.34f);
    }

    public static void Caption(float centerX,float centerY,float maxWidth,string text)
    {
        if(string.IsNullOrEmpty(text))return;
        float pad=Padding*styledScale;
        var content=new GUIContent(text);
        // Natural width, capped so the text plus both pads fits in maxWidth; longer text wraps to
        // the capped width.
        float width=Mathf.Min(caption.CalcSize(content).x,maxWidth-2*pad);
        float height=caption.CalcHeight(content,width);
        // The sides get a full pad and the top and bottom half a pad each: 200×30 text at scale 1
        // makes a 228×44 card centred on the point.
        var card=new Rect(centerX-width*.5f-pad,centerY-height*.5f-pad*.5f,width+2*pad,height+pad);
        Fill(card,Card);
        GUI.Label(new Rect(card.x+pad,card.y+pad*.5f,width,height),text,caption);
    }

    public static float PanelHeight(float width,string title,string detail,string prompt)
    {
        float pad=Padding*styledScale,inner=width-2*pad,height=2*pad;
        int blocks=0;
        foreach(var (text,style) in Blocks(title,detail,prompt))
        {
            if(string.IsNullOrEmpty(text))continue;
            height+=style.CalcHeight(new GUIContent(text),inner);blocks++;
        }
        // Gaps sit only between non-empty blocks: three blocks add two gaps, one block adds none.
        return height+Mathf.Max(0,blocks-1)*Gap*styledScale;
    }

    public static void Panel(Rect rect,string title,string detail,string prompt,Color? titleColor=null)
    {
        float pad=Padding*styledScale,inner=rect.width-2*pad,y=rect.y+pad;
        Fill(rect,Card);
        Fill(new Rect(rect.x,rect.y,rect.width,Mathf.Max(1,2*styledScale)),new Color(.82f,.66f,.34f,.9f));
        titleStyle.normal.textColor=titleColor??Ink;
        foreach(var (text,style) in Blocks(title,detail,prompt))
        {
            if(string.IsNullOrEmpty(text))continue;
            float height=style.CalcHeight(new GUIContent(text),inner);
            GUI.Label(new Rect(rect.x+pad,y,inner,height),text,style);
            // Advances by the height plus one gap, the same sums PanelHeight makes.
            y+=height+Gap*styledScale;
        }
    }

    private static (string,GUIStyle)[] Blocks(string titleText,string detailText,string promptText)
    {
        return new[]{(titleText,titleStyle),(detailText,detailStyle),(promptText,promptStyle)};
    }

    private static void Fill(Rect rect,Color color)
    {
        Color saved=GUI.color;GUI.color=color;
        GUI.DrawTexture(rect,Texture2D.whiteTexture);
        GUI.color=saved;
    }
}
