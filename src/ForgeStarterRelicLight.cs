using UnityEngine;

// Lights the three free starter relics while the player chooses one: a warm lamp in front of the
// shop slots fades up on Begin and out on Clear.
public sealed class ForgeStarterRelicLight : MonoBehaviour
{
    private const float Intensity=3f;
    private Light lamp;
    private float target;

    public void Begin(ForgeRoom room)
    {
        if(!lamp)
        {
            lamp=new GameObject("Starter relic light").AddComponent<Light>();
            lamp.color=new Color(1,.8f,.52f);lamp.range=3.5f;
        }
        // The lamp hangs half a metre above and in front of the slots, on the room's side.
        Vector3 front=room.vending?-room.vending.transform.forward:Vector3.zero;
        lamp.transform.position=room.ShopSlotsCentre+front*.6f+Vector3.up*.5f;
        lamp.intensity=0;lamp.enabled=true;target=Intensity;
    }

    public void Clear(){target=0;}

    private void Update()
    {
        if(!lamp||!lamp.enabled)return;
        lamp.intensity=Mathf.MoveTowards(lamp.intensity,target,Time.deltaTime*Intensity*2.5f);
        if(target<=0&&lamp.intensity<=0)lamp.enabled=false;
    }

    private void OnDestroy(){if(lamp)Destroy(lamp.gameObject);}
}
