/*
 * Each frame turns the object so its forward axis points away from the main camera and its up
 * matches the camera's up.
 */
using UnityEngine;

public class CamFacingBillboard : MonoBehaviour
{
    public Camera m_Camera;
	GameObject myContainer;

    void Awake()
    {
    }

	void Update()
    {
        m_Camera = Camera.main;
        transform.rotation = Quaternion.LookRotation(transform.position - m_Camera.transform.position, m_Camera.transform.rotation * Vector3.up);
    }
}
