using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    // The rest position of the main camera inside its rig, before the screen shake is added.
    private static Vector3 camrest;

    /// <summary>
    /// The camera follow. The main camera sits in a rig (its parent): the rig goes to the camera
    /// target (camtarget, else camtargetpos) at camspeed, kept inside the map's camera limits
    /// outside battle; the rig turns to camangleoffset at camanglespeed; the camera sits at
    /// camoffset (plus camoffset2) inside the rig at camoffsetspeed, shaken by screenshake. A speed
    /// of 1 or more snaps. It runs on the physics step, after the entities moved by their bodies
    /// and before CamLimiter's trigger checks push the rig back.
    /// </summary>
    private void FixedUpdate()
    {
        // Nothing is followed until a target or a spot is given (the title screen places the
        // camera itself).
        if (basicload && MainCamera != null && MainCamera.transform.parent != null && (camtarget != null || camtargetpos != null))
        {
            RefreshCamera();
        }
    }

    public static void RefreshCamera()
    {
        Transform rig = MainCamera.transform.parent;
        Vector3 target = rig.position;

        if (instance.camtarget != null)
        {
            target = instance.camtarget.position;
        }
        else if (instance.camtargetpos != null)
        {
            target = instance.camtargetpos.Value;
        }

        if (map != null && !instance.inbattle)
        {
            target = new Vector3(
                Mathf.Clamp(target.x, map.camlimitneg.x, map.camlimitpos.x),
                Mathf.Clamp(target.y, map.camlimitneg.y, map.camlimitpos.y),
                Mathf.Clamp(target.z, map.camlimitneg.z, map.camlimitpos.z));
        }

        rig.position = Vector3.Lerp(rig.position, target, instance.camspeed);
        rig.eulerAngles = LerpVectorAngle(rig.eulerAngles, instance.camangleoffset, instance.camanglespeed);
        camrest = Vector3.Lerp(camrest, instance.camoffset + instance.camoffset2, instance.camoffsetspeed);

        if (screenshake != Vector3.zero)
        {
            MainCamera.transform.localPosition = camrest + RandomVector(screenshake);
        }
        else
        {
            MainCamera.transform.localPosition = camrest;
        }
    }

    /// <summary>
    /// Points the camera at a transform or a fixed spot. Offset and angle change only when given.
    /// </summary>
    public static void SetCamera(Transform target, Vector3? targetpos = null, float speed = defaultcamspeed, Vector3? offset = null, Vector3? angle = null)
    {
        instance.camtarget = target;
        instance.camtargetpos = targetpos;
        instance.camspeed = speed;
        instance.changecamspeed = true;
        if (offset != null)
        {
            instance.camoffset = offset.Value;
            instance.camoffsetspeed = Mathf.Max(speed, defaultcamoffsetspeed);
        }
        if (angle != null)
        {
            instance.camangleoffset = angle.Value;
            instance.camanglespeed = Mathf.Max(speed, defaultcamanglespeed);
            instance.camanglechange = true;
        }
    }

    public static void SetCamera(Vector3 targetpos, float speed = defaultcamspeed)
    {
        SetCamera(null, targetpos, speed);
    }

    public static void SetCamera(Vector3 targetpos, Vector3 angle, float speed = defaultcamspeed)
    {
        SetCamera(null, targetpos, speed, null, angle);
    }

    public static void SetCamera(Vector3 targetpos, Vector3 angle, Vector3 offset, float speed)
    {
        SetCamera(null, targetpos, speed, offset, angle);
    }

    /// <summary>
    /// Puts the camera on the spot this very frame: rig, angle and camera offset all snap.
    /// </summary>
    public static void SetCameraInstant(Vector3 targetpos)
    {
        SetCamera(null, targetpos, 1);
        instance.camanglespeed = 1;
        instance.camoffsetspeed = 1;
        RefreshCamera();
    }

    /// <summary>
    /// Back to following the player with the map's offset and angle (the defaults when there is
    /// no map). instant snaps there at once.
    /// </summary>
    public static void ResetCamera(bool instant = false)
    {
        Vector3 offset = map != null ? map.camoffset : defaultcamoffset;
        Vector3 angle = map != null ? map.camangle : defaultcamangle;
        SetCamera(player != null ? player.transform : null, null, instant ? 1 : defaultcamspeed, offset, angle);
        instance.changecamspeed = false;
        instance.camoffset2 = Vector3.zero;
        // Speed 1 has made every part snap.
        if (instant && MainCamera != null && MainCamera.transform.parent != null)
        {
            RefreshCamera();
        }
        instance.camspeed = defaultcamspeed;
        instance.camanglespeed = defaultcamanglespeed;
        instance.camoffsetspeed = defaultcamoffsetspeed;
    }

    /// <summary>
    /// save true stores the camera target, offsets, speed and map limits; false puts them back.
    /// </summary>
    public static void SaveCameraPosition(bool save = true)
    {
        if (save)
        {
            tempcamtarget = instance.camtarget;
            tempcampos = instance.camtargetpos;
            tempcamoffset = instance.camoffset;
            tempcamangleoffset = instance.camangleoffset;
            tempcamspeed = instance.camspeed;
            if (map != null)
            {
                tempmaplp = map.camlimitpos;
                tempmapln = map.camlimitneg;
            }
        }
        else
        {
            instance.camtarget = tempcamtarget;
            instance.camtargetpos = tempcampos;
            instance.camoffset = tempcamoffset;
            instance.camangleoffset = tempcamangleoffset;
            instance.camspeed = tempcamspeed;
            if (map != null)
            {
                map.camlimitpos = tempmaplp;
                map.camlimitneg = tempmapln;
            }
        }
    }

    public static void LoadCameraPosition()
    {
        SaveCameraPosition(false);
    }

    /// <summary>
    /// CamLimiter's push: the rig goes back to the last point it had outside the limiter box,
    /// keeping its height.
    /// </summary>
    public static void PushAway(Transform obj, Vector3 point)
    {
        obj.position = new Vector3(point.x, obj.position.y, point.z);
    }
}
