using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class Test : MonoBehaviour
{
    public float total;
    float v;
    // Use this for initialization
    void Start()
    {
        // Runs the number-format tests once at scene start.
        MegaFormatTests.RunTests();
    }

    // Update is called once per frame
    void Update()
    {
        // A million random draws per frame as a speed load. total grows without bound.
        for (var i = 0; i < 1000000; i++)
        {
            v = UnityEngine.Random.value;
            total += v;
        }
    }
}
