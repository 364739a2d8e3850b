/*
 * Each frame adds one item to this object's Stack; once the stack is full, Add adds nothing more.
 */
using UnityEngine;
using System.Collections;

public class StockpileStackTester : MonoBehaviour {

    Timer timer = new Timer(1);
    bool increment = true;

	// Update is called once per frame
	void Update () {
        Stack stack = GetComponent<Stack>();
        if( increment)
        {
            stack.Add(1);
        }
        else
        {
            stack.Remove(1);
        }
	}


}
