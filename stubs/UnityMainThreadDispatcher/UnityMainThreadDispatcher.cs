// Stand-in for the UnityMainThreadDispatcher add-on: actions queued from any thread (socket and
// MQTT handlers) run on the main thread, in the dispatcher's next Update. The scene holds one
// object with this component.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;
    private readonly Queue<Action> queue = new Queue<Action>();

    /// <summary>
    /// The scene's dispatcher; throws while the scene has none.
    /// </summary>
    public static UnityMainThreadDispatcher Instance()
    {
        UnityMainThreadDispatcher found = instance;
        if (found == null)
        {
            throw new InvalidOperationException("The scene has no UnityMainThreadDispatcher object");
        }
        return found;
    }

    /// <summary>
    /// Queues the action for the main thread; callable from any thread.
    /// </summary>
    public void Enqueue(Action action)
    {
        lock (queue)
        {
            queue.Enqueue(action);
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Runs the queued actions in order; one that throws leaves the rest for the next frame.
    /// </summary>
    void Update()
    {
        while (true)
        {
            Action next;
            lock (queue)
            {
                if (queue.Count == 0)
                {
                    return;
                }
                next = queue.Dequeue();
            }
            next();
        }
    }
}
