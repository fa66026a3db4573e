/*
 * A singleton component that bridges two threads. A background thread repeatedly steps queued
 * NetTasks, and Update runs actions that any thread queued for the game thread. The task thread
 * starts on the first AddTask and ends itself when no tasks remain, and each queue is locked
 * because both threads use it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace EvvoVo
{
    public class Networking : MonoBehaviour
    {
        protected static Networking instance = null;

        public static Networking Instance
        {
            get
            {
                // The first access creates a "Networking" GameObject that carries this component;
                // OnDestroy clears the field, so a later access creates a new one.
                if (instance == null)
                    instance = new GameObject("Networking").AddComponent<Networking>();
                return instance;
            }
        }

        protected Stopwatch clock = Stopwatch.StartNew();

        protected List<Action> gameThreadActions = new List<Action>();

        protected List<NetTask> tasks = new List<NetTask>();
        protected NetThread networkThread = null;

        //////////////////////////////////////////////////////////////////////////

        public int GetCurrentTimeInMs()
        {
            // ElapsedMilliseconds is cast to int, so the value wraps negative after 2,147,483,647
            // ms, which is about 24.8 days.
            return (int)clock.ElapsedMilliseconds;
        }

        public static void InternalLog(DebugLevel level, string msg)
        {
            // A message prints when its level is at or below NetConfig.debugLevel in the enum's
            // order.
            if (level <= NetConfig.debugLevel)
                UnityEngine.Debug.Log(msg);
        }

        public static void InternalLogError(string msg)
        {
            if (DebugLevel.Error <= NetConfig.debugLevel)
                UnityEngine.Debug.LogError(msg);
        }

        //////////////////////////////////////////////////////////////////////////
        // Game thread

        public void RunOnGameThread(Action action)
        {
            lock (gameThreadActions)
            {
                gameThreadActions.Add(action);
            }
        }

        void Update()
        {
            Action[] actions;
            lock (gameThreadActions)
            {
                // The queue is copied and emptied under the lock and then run outside it, so an
                // action can queue more actions without deadlock; those run on the next frame.
                actions = gameThreadActions.ToArray();
                gameThreadActions.Clear();
            }
            foreach (Action action in actions)
                action();
        }

        void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        //////////////////////////////////////////////////////////////////////////
        // Network thread

        public void AddTask(NetTask task)
        {
            lock (tasks)
            {
                tasks.Add(task);
                // Only the first task after an idle period starts a thread. This check and the
                // thread's own exit both hold the tasks lock, so a task added while the thread
                // quits still gets a new thread.
                if (networkThread != null)
                    return;
                NetThread_Generic.Initialize();
                networkThread = NetThread.CreateThread(NetworkThreadProc);
                networkThread.Start();
            }
        }

        protected void NetworkThreadProc()
        {
            while (true)
            {
                NetTask[] current;
                lock (tasks)
                {
                    if (tasks.Count == 0)
                    {
                        networkThread = null;
                        return;
                    }
                    // A snapshot is stepped so that tasks can be added or removed meanwhile; new
                    // tasks wait for the next pass, about 10 ms later.
                    current = tasks.ToArray();
                }
                foreach (NetTask task in current)
                {
                    if (!task.Step())
                    {
                        lock (tasks)
                        {
                            tasks.Remove(task);
                        }
                    }
                }
                networkThread.WaitInsideThread(10);
            }
        }
    }
}
