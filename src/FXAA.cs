using UnityEngine;

/// <summary>
/// The main camera's antialiasing pass, switched on and off by enabling the component (there is
/// no renderer to run it on).
/// </summary>
public class FXAA : MonoBehaviour
{
}
