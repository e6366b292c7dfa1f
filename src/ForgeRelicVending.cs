using UnityEngine;

// The relic vending machine: three shop slots, the red reroll button and the sword intake, whose
// forward points into the machine. A reroll pushes the button in and lets it spring back.
public sealed class ForgeRelicVending : MonoBehaviour
{
    public Transform intake;
    public Transform redButton;
    private const float PressDepth=.025f,PressSeconds=.28f;
    private Vector3 buttonRest;
    private float press=-1;

    public void PressReroll()
    {
        if(!redButton)return;
        // The rest pose is read only while the button is out, never mid-press.
        if(press<0)buttonRest=redButton.localPosition;
        press=0;
    }

    private void Update()
    {
        if(press<0)return;
        press+=Time.deltaTime/PressSeconds;
        float depth=press>=1?0:Mathf.Sin(press*Mathf.PI);
        redButton.localPosition=buttonRest+redButton.localRotation*Vector3.forward*(depth*PressDepth);
        if(press>=1)press=-1;
    }
}
