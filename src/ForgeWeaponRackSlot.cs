using UnityEngine;

// One hook of a weapon rack: holds at most one sword at its socket and labels it.
public sealed class ForgeWeaponRackSlot : MonoBehaviour
{
    public ForgeSword sword;
    public Transform socket;
    public TextMesh label;

    // Called after the sword changes, after a restore and after a language change.
    public void Refresh()
    {
        if(label)label.text=sword?sword.DisplayLabel:"";
    }
}
