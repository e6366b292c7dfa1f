using UnityEngine;

// The dragon's living eye: the lid opens with SetReveal, and the slit pupil narrows or widens with the tone
// of each spoken line.
public sealed class ForgeDragonEye : MonoBehaviour
{
    // The eye's pose (in its parent, the dragon's body) while it stares through the window in the opening.
    public static readonly Vector3 StareScale=new Vector3(.5f,.28f,.05f);
    public static readonly Vector3 StareLocalPosition=new Vector3(0,1.92f,1.2f);
    public Transform surface,pupil;
    Vector3 surfaceScale,pupilScale;bool captured;
    float reveal=1,width=1,targetWidth=1;

    void Capture()
    {
        if(captured)return;captured=true;
        surfaceScale=surface.localScale;pupilScale=pupil.localScale;
    }

    public void SetReveal(float t)
    {
        Capture();reveal=Mathf.Clamp01(t);
        surface.localScale=new Vector3(surfaceScale.x,surfaceScale.y*reveal,surfaceScale.z);
        Shape();
    }

    public void Express(ForgeDragonMurmur.Mood mood)
    {
        targetWidth=mood switch
        {
            ForgeDragonMurmur.Mood.Question=>1.3f,
            ForgeDragonMurmur.Mood.Dry=>.8f,
            ForgeDragonMurmur.Mood.Threat=>.45f,
            ForgeDragonMurmur.Mood.Roar=>.25f,
            _=>1f
        };
    }

    void Update()
    {
        if(width==targetWidth)return;
        width=Mathf.MoveTowards(width,targetWidth,Time.deltaTime*3);
        Capture();Shape();
    }

    void Shape(){pupil.localScale=new Vector3(pupilScale.x*width,pupilScale.y*reveal,pupilScale.z);}
}
