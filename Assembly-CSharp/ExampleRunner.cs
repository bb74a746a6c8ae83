/*
 * On start, sends Console output to the Unity log, runs the flooding example from a properties
 * file, and logs the result.
 */
using UnityEngine;
using gind_csharp_driver_examples_test_examples;


public class ExampleRunner : MonoBehaviour
{
    async void Start()
    {
       UnitySystemConsoleRedirector.Redirect();
        Aude_Flooding_Example aude = new Aude_Flooding_Example("./unified_config.properties");

        bool value = await aude.run();

        Debug.Log("Run result: " + value);
        Debug.Log("________ END TEST _________");
    }
}
