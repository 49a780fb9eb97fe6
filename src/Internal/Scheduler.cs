/*
 * Runs coroutines for code that has no MonoBehaviour of its own. On the first request it lazily
 * creates a hidden GameObject whose SchedulerBehavior component hosts every coroutine. Once the
 * application quit notification fires, the scheduler stays shut down, and StartCoroutine returns
 * null without running anything.
 */
using Internal;
using UnityEngine;
using System.Collections;

namespace Internal
{
	internal class SchedulerBehavior : MonoBehaviour
	{
	}
}

static internal class Scheduler
{
	private static bool killed = false;
	private static SchedulerBehavior instance = null;

	public static Coroutine StartCoroutine(IEnumerator coroutine)
	{
        if (killed)
		{
			return null;
        }
		// Initialize is idempotent: after the first call, instance is set and later calls return
		// at once, so Kill is subscribed only once.
		Initialize();
        return instance.StartCoroutine(coroutine);
	}

	static private void Initialize()
	{
		if( instance != null )
		{
			return;
		}
		ApplicationManager.DoOnApplicationQuit += Kill;
        GameObject world = new GameObject("Coroutine Scheduler");
		// HideAndDontSave keeps the host object out of the hierarchy and out of saved scenes.
		world.hideFlags = HideFlags.HideAndDontSave;
		instance = world.AddComponent<SchedulerBehavior>();
	}

	static private void Kill()
	{
		ApplicationManager.DoOnApplicationQuit -= Kill;
		killed = true;
	}
}
