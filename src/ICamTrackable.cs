/*
 * Lets the camera ask an object which world position it should follow.
 */
using UnityEngine;

public interface ICamTrackable {
    Vector3 GetDesiredTrackingPos();
}
