/*
 * Times a single download of a fixed image, started as a coroutine from Start, and logs its
 * throughput in whole kilobytes per second, rounded to two decimals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DetectInternetSpeed : MonoBehaviour {

    // Use this for initialization
    void Start () {
        StartCoroutine(CallWebPage());
	}

    IEnumerator CallWebPage ()
    {
        var dt1 = System.DateTime.Now;

        WWW www = new WWW("https://static.pexels.com/photos/20974/pexels-photo.jpg");

        yield return www;

        var dt2 = System.DateTime.Now;
        Debug.Log(System.Math.Round(www.bytes.Length / 1024 / (dt2 - dt1).TotalSeconds, 2));
        www.Dispose();
    }

}
