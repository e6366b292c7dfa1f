using UnityEngine;
using UnityEngine.InputSystem;

// The first-person player: walks through its CharacterController and looks with the mouse while the
// cursor is captured, stands at the anvil's work stand while working, and kicks the camera on blows.
// It runs after the pause menu (which claims Escape first) and before the room, so the room aims and
// reads capturedThisFrame with this frame's view.
[DefaultExecutionOrder(-100)]
public sealed class ForgeFirstPerson : MonoBehaviour
{
    public float eyeHeight=1.6f;
    public Vector3 workEyeOffset=new Vector3(0,-.1f,.15f);
    public float workLookPitch=42f;
    public float workFieldOfView=55f;
    // Walking speed in m/s; look speed in degrees per pixel of mouse movement at sensitivity 1.
    private const float MoveSpeed=3.4f,LookSpeed=.1f,PitchLimit=85f;
    [HideInInspector] public bool actionLocked;
    public bool working{get;private set;}
    public bool Captured=>Cursor.lockState==CursorLockMode.Locked;
    public bool capturedThisFrame=>capturedFrame==Time.frameCount;

    private CharacterController body;
    private Camera view;
    private Transform stand;
    private bool settling,kicked;
    private float baseFov,punch,reward,fall;
    private int capturedFrame=-1;
    private Vector3 kickPosition;
    private Quaternion kickRotation=Quaternion.identity;

    private Vector3 BaseEye=>new Vector3(0,eyeHeight,0);
    private Vector3 WorkEye=>BaseEye+workEyeOffset;

    private void Awake()
    {
        body=GetComponent<CharacterController>();
        view=GetComponentInChildren<Camera>();
        baseFov=view.fieldOfView;
    }

    private void OnDisable(){ClearKick();punch=reward=0;}

    public void Capture()
    {
        Cursor.lockState=CursorLockMode.Locked;Cursor.visible=false;capturedFrame=Time.frameCount;
    }

    public void ReleaseCursor(){Cursor.lockState=CursorLockMode.None;Cursor.visible=true;}

    // The camera ends at this world pose: the yaw turns the body, the pitch turns the camera, roll
    // is dropped.
    public void AdoptViewPose(Vector3 eyePosition,Quaternion rotation)
    {
        ClearKick();
        Vector3 euler=rotation.eulerAngles;
        if(!working){view.transform.localPosition=BaseEye;settling=false;}
        Teleport(eyePosition-Quaternion.Euler(0,euler.y,0)*view.transform.localPosition,euler.y);
        view.transform.localRotation=Quaternion.Euler(Mathf.Clamp(Mathf.DeltaAngle(0,euler.x),-PitchLimit,PitchLimit),0,0);
    }

    public void Place(Vector3 position,float yaw){ClearKick();Teleport(position,yaw);}

    // Work mode starts at once; the body and camera ease onto the stand in Update. A body already
    // on the stand (restore, start screen) takes the work pose immediately.
    public void BeginWork(Transform workStand)
    {
        ClearKick();stand=workStand;working=true;settling=true;
        if((transform.position-stand.position).sqrMagnitude<.0004f)SettleWork(1);
    }

    public void EndWork()
    {
        if(!working)return;
        ClearKick();working=false;stand=null;settling=true;
    }

    public void Punch(float strength){punch=Mathf.Max(punch,strength);}
    public void RewardKick(float strength){reward=Mathf.Max(reward,strength);}

    private void Update()
    {
        ClearKick();
        if(ForgeDebugConsole.BlocksInput||ForgeLanguageMenu.IsOpen)return;
        var keyboard=Keyboard.current;var mouse=Mouse.current;
        // Escape frees the cursor unless the pause menu already took that press; a click takes it
        // back.
        if(Captured){if(keyboard!=null&&keyboard.escapeKey.wasPressedThisFrame&&!ForgeLanguageMenu.ConsumedEscape)ReleaseCursor();}
        else if(mouse!=null&&mouse.leftButton.wasPressedThisFrame)Capture();
        if(working){if(settling)SettleWork(1-Mathf.Exp(-14*Time.deltaTime));return;}
        if(settling)SettleFree(1-Mathf.Exp(-10*Time.deltaTime));
        if(!Captured||actionLocked)return;
        if(mouse!=null)Look(mouse.delta.ReadValue());
        if(keyboard!=null)Walk(keyboard);
    }

    private void LateUpdate()
    {
        punch=Decay(punch,14);reward=Decay(reward,8);
        if(punch<=0&&reward<=0)return;
        // A blow nods the camera down and shakes it; a reward pushes it back and lifts it.
        kickRotation=Quaternion.Euler(punch*2.4f-reward*1.8f,0,punch*.9f*Mathf.Sin(Time.time*57));
        kickPosition=new Vector3(0,-punch*.018f,-reward*.05f);
        view.transform.localPosition+=kickPosition;view.transform.localRotation*=kickRotation;kicked=true;
    }

    private static float Decay(float value,float rate)
    {
        value*=Mathf.Exp(-rate*Time.deltaTime);
        return value<.01f?0:value;
    }

    private void ClearKick()
    {
        if(!kicked)return;
        view.transform.localPosition-=kickPosition;view.transform.localRotation*=Quaternion.Inverse(kickRotation);
        kickPosition=Vector3.zero;kickRotation=Quaternion.identity;kicked=false;
    }

    private void Look(Vector2 delta)
    {
        if(delta.sqrMagnitude<=0)return;
        var settings=ForgeUserSettings.Data;
        float speed=LookSpeed*settings.sensitivity;
        transform.rotation=Quaternion.Euler(0,transform.eulerAngles.y+delta.x*speed,0);
        float pitch=Mathf.DeltaAngle(0,view.transform.localEulerAngles.x)+(settings.invertY?delta.y:-delta.y)*speed;
        view.transform.localRotation=Quaternion.Euler(Mathf.Clamp(pitch,-PitchLimit,PitchLimit),0,0);
    }

    private void Walk(Keyboard keyboard)
    {
        if(!body||!body.enabled)return;
        float x=(keyboard.dKey.isPressed||keyboard.rightArrowKey.isPressed?1:0)-(keyboard.aKey.isPressed||keyboard.leftArrowKey.isPressed?1:0);
        float z=(keyboard.wKey.isPressed||keyboard.upArrowKey.isPressed?1:0)-(keyboard.sKey.isPressed||keyboard.downArrowKey.isPressed?1:0);
        Vector3 move=transform.right*x+transform.forward*z;
        if(move.sqrMagnitude>1)move.Normalize();
        // Gravity builds while airborne; on the ground a small downward speed keeps the body there.
        fall=body.isGrounded?-1f:fall-9.81f*Time.deltaTime;
        body.Move((move*MoveSpeed+Vector3.up*fall)*Time.deltaTime);
    }

    // Eases body, camera and field of view toward the work pose by k (1 snaps).
    private void SettleWork(float k)
    {
        Vector3 position=Vector3.Lerp(transform.position,stand.position,k);
        float yaw=Mathf.LerpAngle(transform.eulerAngles.y,stand.eulerAngles.y,k);
        view.transform.localPosition=Vector3.Lerp(view.transform.localPosition,WorkEye,k);
        float pitch=Mathf.LerpAngle(Mathf.DeltaAngle(0,view.transform.localEulerAngles.x),workLookPitch,k);
        view.fieldOfView=Mathf.Lerp(view.fieldOfView,workFieldOfView,k);
        bool done=k>=1||(position-stand.position).sqrMagnitude<1e-5f&&Mathf.Abs(Mathf.DeltaAngle(yaw,stand.eulerAngles.y))<.2f
            &&Mathf.Abs(Mathf.DeltaAngle(pitch,workLookPitch))<.2f&&Mathf.Abs(view.fieldOfView-workFieldOfView)<.05f;
        if(done)
        {
            position=stand.position;yaw=stand.eulerAngles.y;pitch=workLookPitch;
            view.transform.localPosition=WorkEye;view.fieldOfView=workFieldOfView;settling=false;
        }
        Teleport(position,yaw);
        view.transform.localRotation=Quaternion.Euler(pitch,0,0);
    }

    // After work the camera returns to eye height and the scene's field of view; the look stays.
    private void SettleFree(float k)
    {
        view.transform.localPosition=Vector3.Lerp(view.transform.localPosition,BaseEye,k);
        view.fieldOfView=Mathf.Lerp(view.fieldOfView,baseFov,k);
        if((view.transform.localPosition-BaseEye).sqrMagnitude<1e-6f&&Mathf.Abs(view.fieldOfView-baseFov)<.05f)
        {
            view.transform.localPosition=BaseEye;view.fieldOfView=baseFov;settling=false;
        }
    }

    // The controller is off while the body is set, so it does not override the new pose.
    private void Teleport(Vector3 position,float yaw)
    {
        bool controlled=body&&body.enabled;
        if(controlled)body.enabled=false;
        transform.SetPositionAndRotation(position,Quaternion.Euler(0,yaw,0));
        if(controlled)body.enabled=true;
    }
}
