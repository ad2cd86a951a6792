/*
 * Lets a one-finger swipe slide the camera over the ground plane and passes a tap, meaning a touch
 * that ends without any movement, to the callback set by Init. Two callbacks are offered: one
 * hands input to HexMapEditor, and the other raycasts from the screen point and presses the button
 * of the nearest module hex. Update does nothing until Init has set a callback.
 */
using System;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.ShipGrid;
using BattleGrid;
using UnityEngine;

public class CameraZoomSwipe : MonoBehaviour
{
    public float swipeSpeed = 0.5f;

    private bool _isUI;
    private Action<Vector3> _onClick;
    private int _touches;
    private bool _moved;

    public void Init(bool isUI, Action<Vector3> onClick)
    {
        _isUI = isUI;
        _onClick = onClick;
    }

    // a touch that ends without a swipe is a click
    private void Update()
    {
        // Without Init no callback exists, so nothing moves or clicks.
        if (_onClick == null)
            return;
        if (Input.touchCount == 1 && !_isUI)
        {
            // The mouse axes map to x and z; subtracting the delta moves the camera against the
            // finger.
            Vector3 delta = new Vector3(Input.GetAxis("Mouse X"), 0, Input.GetAxis("Mouse Y"));
            if (delta.magnitude > 0)
            {
                _moved = true;
                transform.position -= delta * swipeSpeed;
            }
        }
        // Fires only on the frame the count drops from one to zero; if any movement was seen
        // during the touch, no click is sent.
        if (Input.touchCount == 0 && _touches == 1 && !_moved)
            _onClick(Input.mousePosition);
        if (Input.touchCount == 0)
            _moved = false;
        // Stored so the next frame can spot the touch ending.
        _touches = Input.touchCount;
    }

    public void CallInputFieldForBattleGrid(Vector3 position)
    {
        HexMapEditor.Current.HandleInput();
    }

    public void ClickModuleHex(Vector3 position)
    {
        RaycastHit hit;
        if (!Physics.Raycast(GetComponent<Camera>().ScreenPointToRay(position), out hit))
            return;
        ModuleHex nearest = null;
        // Linear scan over every hex, keeping the one whose centre is closest to the hit point.
        foreach (ModuleHex hex in BattleManager.Current.shipModulesGrid.grid)
            if (nearest == null || Vector3.Distance(hex.transform.position, hit.point) < Vector3.Distance(nearest.transform.position, hit.point))
                nearest = hex;
        if (nearest != null)
            nearest.btn.onClick.Invoke();
    }
}
