using System;
using System.Collections.Generic;
using System.Threading;

namespace Zennetia.SyraLor
{
  /// <summary>
  /// A class used to hold information about the state of a search
  /// </summary>
  /// <typeparam name="T">Either a <see cref="StreetData"/> or a <see cref="RegionData"/></typeparam>
  public class AsyncSearch<T> : IAsyncResult
  {
    private AsyncCallback asyncCallback;

    private List<T> resultsFound;
    private SearchResult result;
    private object asyncState;

    WaitHandle asyncWaitHandle;

    private bool isCompleted = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="AsyncSearch&lt;T&gt;"/> class.
    /// </summary>
    public AsyncSearch()
    {
      // The list starts empty, not null, so readers can enumerate it before any results arrive.
      ResultsFound = new List<T>();
      IsCompleted = false;
      // The handle starts unsignalled. Waiters block until something outside this class sets it.
      AsyncWaitHandle = new ManualResetEvent(false);
    }

    internal AsyncCallback AsyncCallback
    {
      get
      {
        return asyncCallback;
      }
      set
      {
        asyncCallback = value;
      }
    }

    /// <summary>
    /// The results of the search.
    /// </summary>
    public List<T> ResultsFound
    {
      get { return resultsFound; }
      internal set { resultsFound = value; }
    }

    /// <summary>
    /// The result of the search.
    /// </summary>
    public SearchResult Result
    {
      get { return result; }
      internal set { result = value; }
    }

    /// <summary>
    /// The state of the search.
    /// </summary>
    public object AsyncState
    {
      get { return asyncState; }
      internal set { asyncState = value; }
    }
    /// <summary>
    /// Waithandle to be used for waiting on the search to complete.
    /// </summary>
    public WaitHandle AsyncWaitHandle
    {
      get { return asyncWaitHandle; }
      private set { asyncWaitHandle = value; }
    }

    /// <summary>
    /// Should always be false
    /// </summary>
    public bool CompletedSynchronously
    {
      // This always reports false, so callers must go through the handle or callback and never
      // expect results on return.
      get { return false; }
    }

    /// <summary>
    /// A boolean value indicating wether the search has completed or not
    /// </summary>
    public bool IsCompleted
    {
      get { return isCompleted; }
      // This flag and the wait handle are separate. Setting one does not change the other.
      internal set { isCompleted = value; }
    }
  }
}
