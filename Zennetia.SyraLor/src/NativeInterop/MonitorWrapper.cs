/*
 * Keeps named counters, gauges and timers, each kind in its own dictionary guarded by its own
 * reader-writer lock, and creates each metric on first lookup of its bucket. The static
 * constructor hands four handlers to MetricsPublisher so that its increment, decrement, gauge and
 * timer calls reach these metrics. Every update goes through Publish, which passes the bucket and
 * value to each subscriber of MetricRecorded under the handlers lock.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;

namespace NativeInterop
{
[HostProtection(Synchronization = true)]
static class MetricRegistry
{
public delegate void RecordHandler(String bucket, Int64 value);
public delegate void BucketAction(String bucket);
/// <summary>
/// Subscribing and unsubscribing take the writer lock so the list never changes while Publish
/// enumerates it; a handler added twice is called twice, and a removal drops only one copy.
/// </summary>
public static event Action<String, Int64> MetricRecorded 
{ 
add { 
handlersLock.AcquireWriterLock(LockTimeout); 
try { handlers.Add(value); } 
finally { handlersLock.ReleaseWriterLock(); } 
} 
remove { 
handlersLock.AcquireWriterLock(LockTimeout); 
try { handlers.Remove(value); } 
finally { handlersLock.ReleaseWriterLock(); } 
} 
}
static readonly List<Action<String, Int64>> handlers = new List<Action<String, Int64>>();
static readonly ReaderWriterLock handlersLock = new ReaderWriterLock();
static readonly ReaderWriterLock gaugesLock = new ReaderWriterLock();
static readonly ReaderWriterLock timersLock = new ReaderWriterLock();
static readonly ReaderWriterLock countersLock = new ReaderWriterLock();
static readonly Dictionary<String, Gauge> gauges = new Dictionary<String, Gauge>();
static readonly Dictionary<String, TimerMetric> timers = new Dictionary<String, TimerMetric>();
static readonly Dictionary<String, Counter> counters = new Dictionary<String, Counter>();
/// <summary>
/// Milliseconds to wait for any lock; a ReaderWriterLock that times out throws instead of
/// returning.
/// </summary>
const Int32 LockTimeout = 1000;
static readonly RecordHandler timerHandler;
static readonly RecordHandler gaugeHandler;
static readonly BucketAction incrementHandler;
static readonly BucketAction decrementHandler;
static MetricRegistry() 
{
incrementHandler = IncrementCounter;
decrementHandler = DecrementCounter;
timerHandler = RecordTimer;
gaugeHandler = RecordGauge;
MetricsPublisher.RegisterIncrement(incrementHandler);
MetricsPublisher.RegisterDecrement(decrementHandler);
MetricsPublisher.RegisterGauge(gaugeHandler);
MetricsPublisher.RegisterTimer(timerHandler);
}
private static void IncrementCounter(String bucket) { GetCounter(bucket).Initialize(); }
private static void DecrementCounter(String bucket) { GetCounter(bucket).Release(); }
private static void RecordGauge(String bucket, Int64 value) { GetGauge(bucket).Accept(value); }
/// <summary>
/// The timers dictionary only ever holds TimerMetric instances, so this cast back from the
/// interface succeeds and gives access to Record.
/// </summary>
private static void RecordTimer(String bucket, Int64 value) { ((TimerMetric)GetTimer(bucket)).Record(value); }
/// <summary>
/// Handlers run while the reader lock is held, so a subscribe or unsubscribe on another thread
/// waits until all handlers return.
/// </summary>
private static void Publish(String bucket, Int64 value) 
{
handlersLock.AcquireReaderLock(LockTimeout);
try 
{
foreach (var b in handlers) 
{
b(bucket, value);
}
} 
finally 
{
handlersLock.ReleaseReaderLock();
}
}
private static T GetOrCreate<T>(string key, ReaderWriterLock itemsLock, IDictionary<String, T> items, Func<T> factory) 
{
itemsLock.AcquireReaderLock(LockTimeout);
try 
{
T result;
if (items.TryGetValue(key, out result))
{
return result;
}
// Upgrading can briefly give up the reader lock, letting another thread insert the same key, so
// the lookup is repeated before calling the factory.
itemsLock.UpgradeToWriterLock(LockTimeout);
if (items.TryGetValue(key, out result))
{
return result;
}
var c = factory();
items[key] = c;
return c;
} 
finally 
{
// ReleaseLock frees whichever lock this thread holds at this point, reader or upgraded writer.
itemsLock.ReleaseLock();
}
}
public static ICallbackRegistrar GetTimer(string bucket) 
{
// The factory captures bucket, so each metric publishes under its own key.
return GetOrCreate<MetricRegistry.TimerMetric>(bucket, timersLock, timers, () => new MetricRegistry.TimerMetric(value => Publish(bucket, value)));
}
public static ILifecycle GetCounter(string bucket) 
{
return GetOrCreate<MetricRegistry.Counter>(bucket, countersLock, counters, () => new MetricRegistry.Counter(value => Publish(bucket, value)));
}
public static ILongValueSink GetGauge(string bucket) 
{
return GetOrCreate<MetricRegistry.Gauge>(bucket, gaugesLock, gauges, () => new MetricRegistry.Gauge(value => Publish(bucket, value)));
}
class Gauge : ILongValueSink
{
private readonly Action<Int64> handler;
private Int64 lastValue;
public Gauge(Action<Int64> handler)
{
this.handler = handler;
}
public void Accept(Int64 value)
{
Interlocked.Exchange(ref lastValue, value);
handler(value);
}
}
class TimerMetric : ICallbackRegistrar
{
private readonly Action<Int64> handler;
public TimerMetric(Action<Int64> handler)
{
this.handler = handler;
}
/// <summary>
/// Times the action and publishes the elapsed TimeSpan ticks; if the action throws, nothing is
/// published.
/// </summary>
public void RegisterCompletion(Action action)
{
var a = Stopwatch.StartNew();
action();
handler(a.Elapsed.Ticks);
}
public void Record(Int64 ticks)
{
handler(ticks);
}
}
class Counter : ILifecycle
{
private readonly Action<Int64> handler;
private Int64 count;
public Counter(Action<Int64> handler)
{
this.handler = handler;
}
public void Initialize()
{
// Publishes the new count: two increments then one release publish 1, 2, 1.
handler(Interlocked.Increment(ref count));
}
public void Release()
{
handler(Interlocked.Decrement(ref count));
}
}
}
}
