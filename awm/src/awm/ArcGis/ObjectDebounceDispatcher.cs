using Zalnetec.Library.Data.Layers;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace zalnetec.awm.ArcGis
{
    /// <summary>
    /// Groups objects by runtime type and by update-or-not. Each group collects its objects and
    /// gets one debounced action. These maps are plain Dictionaries, so Debounce expects calls from
    /// a single thread.
    /// </summary>
    public class ObjectDebounceDispatcher
    {
        private readonly int interval;
        private readonly ConcurrentDictionary<(Type, bool), CancellationTokenSource> tokenSourceMap = new ConcurrentDictionary<(Type, bool), CancellationTokenSource>();
        private readonly Dictionary<(Type, bool), DebounceDispatcher> dispatcherMap = new Dictionary<(Type, bool), DebounceDispatcher>();
        private readonly Dictionary<(Type, bool), Dictionary<LayerObject, bool>> objectsMap = new Dictionary<(Type, bool), Dictionary<LayerObject, bool>>();

        public ObjectDebounceDispatcher(int interval)
        {
            this.interval = interval;
        }

        public void Debounce<T>(Action<Dictionary<LayerObject, bool>, ParallelOptions> action, IEnumerable<T> objects, bool forceAction, bool actionIsUpdate) where T : LayerObject
        {
            if (objects is null)
            {
                return;
            }

            foreach (var obj in objects)
            {
                if (obj is null)
                {
                    continue;
                }

                var objType = obj.GetType();

                if (!objectsMap.ContainsKey((objType, actionIsUpdate)))
                {
                    objectsMap.Add((objType, actionIsUpdate), new Dictionary<LayerObject, bool>());
                }

                var collectedObjects = objectsMap[(objType, actionIsUpdate)];

                // The force flag is sticky: once true for an object, it stays true until a run
                // has handled the object.
                lock (collectedObjects)
                {
                    collectedObjects[obj] = forceAction || (collectedObjects.TryGetValue(obj, out var p) && p);
                }

                if (tokenSourceMap.TryGetValue((objType, actionIsUpdate), out var cts))
                {
                    // Cancels any run of this group still going, so the newest batch takes over.
                    // The action has to watch options.CancellationToken for this to have any
                    // effect.
                    cts.Cancel();
                }

                tokenSourceMap[(objType, actionIsUpdate)] = new CancellationTokenSource();

                if (!dispatcherMap.TryGetValue((objType, actionIsUpdate), out var disp))
                {
                    disp = new DebounceDispatcher(objType.FullName, interval);
                    dispatcherMap.Add((objType, actionIsUpdate), disp);
                }

                //Start the dispatcher, which resets its deb'd block on every call
                //At the end of the block, the collected loadables are collected and loaded.
                disp.Debounce(() =>
                {
                    return Task.Run(() =>
                    {
                        // Reads the token when the run starts, so it is the latest token created
                        // for the group.
                        var token = tokenSourceMap[(objType, actionIsUpdate)].Token;
                        var options = new ParallelOptions { CancellationToken = token };

                        // The run works on its own copy, so later Debounce calls can add to the
                        // shared dictionary meanwhile.
                        Dictionary<LayerObject, bool> batch;
                        lock (collectedObjects)
                        {
                            batch = new Dictionary<LayerObject, bool>(collectedObjects);
                        }

                        try
                        {
                            Parallel.Invoke(options, () =>
                            {
                                action(batch, options);
                            });
                        }
                        catch (OperationCanceledException)
                        {
                            // On cancel the collected objects are kept so that the next run
                            // handles them again.
                            return false;
                        }
                        // Removes only the objects of this run, and only when no later Debounce
                        // call cancelled it; objects added since stay for the next run.
                        lock (collectedObjects)
                        {
                            if (!token.IsCancellationRequested)
                            {
                                foreach (var handled in batch.Keys)
                                {
                                    collectedObjects.Remove(handled);
                                }
                            }
                        }
                        return true;
                    });
                });
            }
        }
    }
}
