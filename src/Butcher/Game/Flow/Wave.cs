/*
 * Runs a named sequence coroutine on a host MonoBehaviour, logging when it starts and finishes,
 * and lets it be stopped.
 */
using System.Collections;
using UnityEngine;


namespace Butcher.Game.Flow
{

public sealed class Wave
{
	Coroutine coroutine;
	Coroutine innerCoroutine;
	
	MonoBehaviour parent;
	string name;
	
	/// <summary>
	/// Private, so instances come only from Run.
	/// </summary>
	Wave() {}
	
	public static Wave Run(MonoBehaviour parent, string name, IEnumerator sequenceCoroutine)
	{
	    Wave w = new Wave(){name = name, parent = parent};
	    w.coroutine = parent.StartCoroutine(w.RunningCoroutine(parent, name, sequenceCoroutine));
	    return w;
	}
	
	/// <summary>
	/// Stops both coroutines, because the sequence runs as its own coroutine on the host and
	/// stopping the outer one does not stop it.
	/// </summary>
	public void Stop()
	{
		if(coroutine != null)
		{
			parent.StopCoroutine(coroutine);
			coroutine = null;
			
		}
		if(innerCoroutine != null)
		{
			parent.StopCoroutine(innerCoroutine);
			innerCoroutine = null;
			
		}
		Debug.Log(name + " terminated.");
	}

    IEnumerator RunningCoroutine(MonoBehaviour parent, string name, IEnumerator sequenceCoroutine)
    {
        Debug.Log(name + " started.");
        innerCoroutine = parent.StartCoroutine(sequenceCoroutine);
        // Waits for the sequence to complete; the finish log is skipped if Stop ends it first.
        yield return innerCoroutine;
        Debug.Log(name + " finished.");
    }
}

}
