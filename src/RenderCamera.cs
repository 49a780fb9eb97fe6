/*
 * Keeps a second camera's projection identical to a source camera's after every Vuforia tracker
 * update. Register polls once per frame until a QCARBehaviour exists and only then subscribes, so
 * nothing is copied before that.
 */
using UnityEngine;
using System.Collections;
using Vuforia;

public class RenderCamera : MonoBehaviour, ITrackerEventHandler
{
    public Camera fromCam;
    public Camera toCam;

    void Start () {
        StartCoroutine(Register());
    }

    IEnumerator Register ()
    {
        QCARBehaviour qcarbehaviour = null;
        while (qcarbehaviour == null)
        {
            qcarbehaviour = (QCARBehaviour)FindObjectOfType(typeof(QCARBehaviour));
            yield return null;
        }
        qcarbehaviour.RegisterTrackerEventHandler(this);
    }

    public void OnInitialized()
    {
        // noop
    }

    
    public void OnTrackablesUpdated()
    {
        toCam.rect = fromCam.rect;
        toCam.nearClipPlane = fromCam.nearClipPlane;
        toCam.farClipPlane = fromCam.farClipPlane;
        toCam.fieldOfView = fromCam.fieldOfView;
        toCam.isOrthoGraphic = fromCam.isOrthoGraphic;
        // This is copied last, so it replaces the projection Unity would derive from the field of
        // view and clip planes set just above.
        toCam.projectionMatrix = fromCam.projectionMatrix;
    }
}
