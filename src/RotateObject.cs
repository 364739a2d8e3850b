/*
 * Spins the object about its local up axis while Enabled, which Start sets true.
 */
using UnityEngine;
public class RotateObject : MonoBehaviour
{
  private bool __enabled;
  public bool Enabled
  {
    get
    {
      bool __temp_retval = __enabled;
      return __temp_retval;
    }
    set
    {
      __enabled = value;
    }

  }
  void  Start ()
  {
    Enabled = true;
  }
  void  Update ()
  {
    if(Enabled)
    {
      // Unscaled time keeps 90 degrees per second even when timeScale is zero.
      transform.Rotate(Vector3.up, Time.unscaledDeltaTime*90f);
    }

  }

}
