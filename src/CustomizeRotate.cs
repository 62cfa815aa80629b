/*
 * Turns its object -3 degrees about its forward axis each frame.
 */
using UnityEngine;

public class CustomizeRotate : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(transform.forward, -3);
    }
}
