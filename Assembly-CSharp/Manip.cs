/*
 * Keyboard controls for this object and a map swap: Space hides map1 and shows map2, V and B grow
 * or shrink the scale, arrows move the object and R and T turn it about its up axis.
 */
using UnityEngine;

public class Manip : MonoBehaviour
{
    public float moveSpeed;
    public float rotateSpeed;

    public GameObject map1;
    public GameObject map2;
    void Start()
    {
        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            map1.SetActive(false);
            map2.SetActive(true);
        }
        if (Input.GetKey(KeyCode.V))
        {
            // Growth happens only while every axis is below 10, by 0.01 each frame; deltaTime is
            // not used, so the rate follows the frame rate.
            if (transform.localScale.x < 10 && 
                transform.localScale.y < 10 && 
                transform.localScale.z < 10)
            {
                transform.localScale += new Vector3(0.01f, 0.01f, 0.01f);
            }
        }
        if (Input.GetKey(KeyCode.B))
        {
            // Shrinking likewise stops once any axis reaches 1.
            if (transform.localScale.x > 1 && 
                transform.localScale.y > 1 && 
                transform.localScale.z > 1)
            {
                transform.localScale -= new Vector3(0.01f, 0.01f, 0.01f);
            }
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Translate works in local space by default, so the arrows move relative to the
            // object's facing at moveSpeed units per second.
            transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            transform.Translate(Vector3.back * moveSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            transform.Translate(Vector3.right * moveSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            transform.Translate(Vector3.left * moveSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.R))
        {
            transform.Rotate(Vector3.up * rotateSpeed * Time.deltaTime);
        }
        if (Input.GetKey(KeyCode.T))
        {
            // Vector3.down gives the opposite turn to R at the same speed.
            transform.Rotate(Vector3.down * rotateSpeed * Time.deltaTime);
        }
    }
}
