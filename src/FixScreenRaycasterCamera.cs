/*
 * Points this object's ScreenRaycaster at the GUI Camera when the object sits under either UI
 * root, and at the main camera otherwise. The lookup runs on both Start and OnEnable, so the
 * cameras are chosen again each time the object is re-enabled. Objects without a ScreenRaycaster
 * are left alone.
 */
using UnityEngine;

public class FixScreenRaycasterCamera : MonoBehaviour
{
    public const string default_element_root_name = "Element Root";
    public const string experience_element_root_name = "Experience UI Root";

	// Use this for initialization
  void Start()
  {
    SetRaycasterCamera();
  }

  void OnEnable()
  {
    SetRaycasterCamera();
  }

  public void SetRaycasterCamera()
  {
    ScreenRaycaster screenRaycaster = this.GetComponent<ScreenRaycaster>();
    if (screenRaycaster != null)
    {
      // GameObject.Find returns only active objects, so an inactive root counts as absent and the
      // object falls through to the main camera.
      GameObject element_root = GameObject.Find(default_element_root_name);
      GameObject experience_element_root = GameObject.Find(experience_element_root_name);
      if ((element_root != null && this.transform.IsChildOf(element_root.transform)) || (experience_element_root != null && this.transform.IsChildOf(experience_element_root.transform)))
      {
        GameObject gui_camera = GameObject.Find("GUI Camera");
        if (gui_camera != null)
        {
          screenRaycaster.Cameras = new Camera[] { gui_camera.GetComponent<Camera>() };
        }
        else
        {
          // The raycaster's cameras stay as they were when the GUI Camera cannot be found.
          Debug.LogError("GUI Camera not found for UI behavior");
        }
      }
      else
      {
        screenRaycaster.Cameras = new Camera[] { Camera.main };
      }
    }
  }
}
