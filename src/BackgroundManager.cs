using UnityEngine;

public class BackgroundManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Two degrees per second about z; a full turn takes 180 seconds.
        gameObject.transform.Rotate(0, 0, 2 * Time.deltaTime);
    }
}
