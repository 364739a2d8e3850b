using TMPro;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    public TextMeshProUGUI tipText;
    public RectTransform rt;
    // Use this for initialization
    void Start()
    {
        // Replaces any RectTransform set in the inspector with this object's own.
        rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
