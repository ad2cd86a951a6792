using UnityEngine;

public class CameraRotate : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Turns 0.1 degrees per frame about an axis built from the two input axes, so the turn
        // rate depends on frame rate.
        this.transform.Rotate(new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")), 0.1f);
    }
}
