using UnityEngine;

// the "Editor" scene's script: the camera follows its focal point
public class EditorController : MonoBehaviour
{
    public static EditorController instance;

    public Vector3 camera_focal_point;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        GameControl.Instance.ResetCam_OnEditor();
    }
}
