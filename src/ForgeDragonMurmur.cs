using UnityEngine;

// The dragon's voice in the opening: a growl at the dragon that lasts while a line types out, pitched by the
// line's mood, and fades when the line is dismissed.
public sealed class ForgeDragonMurmur : MonoBehaviour
{
    public enum Mood { Dry, Question, Low, Threat, Roar }
    AudioSource source;
    float until;

    public void Initialize(Transform dragon)
    {
        transform.position=dragon.TransformPoint(new Vector3(0,1.9f,1.2f));
        source=gameObject.AddComponent<AudioSource>();
        source.playOnAwake=false;source.loop=true;source.spatialBlend=1;
    }

    public void Speak(string text,float duration,Mood mood,AudioClip growl)
    {
        source.Stop();source.clip=growl;until=Time.time+duration;
        source.pitch=mood switch{Mood.Roar=>.6f,Mood.Threat=>.75f,Mood.Low=>.85f,Mood.Question=>1.1f,_=>1f};
        source.volume=mood==Mood.Roar?1f:.7f;
        if(growl&&text.Length>0)source.Play();
    }

    public void Stop(bool immediate)
    {
        until=0;
        if(immediate&&source)source.Stop();
    }

    void Update()
    {
        // Past the line's typing time the growl fades out over 0.2 s.
        if(!source||!source.isPlaying||Time.time<until)return;
        source.volume=Mathf.MoveTowards(source.volume,0,Time.deltaTime*5);
        if(source.volume<=0)source.Stop();
    }
}
