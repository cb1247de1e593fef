using UnityEngine;

/// <summary>
/// Empty component with no behaviour; Unity does not call a MonoBehaviour constructor for scene
/// setup.
/// </summary>
public class ARMultiTarget : MonoBehaviour
{

    public ARMultiTarget()
    {

    }
    // Use this for initialization
    void Start()
    {
        
    }
    
    // Update is called once per frame
    void Update()
    {
    
    }
}
